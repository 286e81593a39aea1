/*
 * Returns Visible when DNA.IsEnterprise is true and Collapsed otherwise; the bound value,
 * parameter and target type are ignored, so the result changes only with that flag, and converting
 * back throws.
 */
namespace was.droidtransfer.features.converters
{
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Data;
    using System;
    using was.winui.dna;

    public class EnterpriseModeToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (DNA.IsEnterprise)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
