namespace was.droidtransfer.features.converters
{
    using System;
    using Microsoft.UI.Xaml.Data;

    /// <summary>
    /// The location icon of a contact's address, phone or e-mail (ContactsContentPage's
    /// LocationTo*IconConverter keys). The icon images (the Icons bytes LocationToImageConverter reads)
    /// are not in the tree, so no location has an icon: every value gives no image.
    /// </summary>
    public class LocationToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
