/*
 * Shows an element only when the converter parameter matches the store mode string in the
 * application resources, ignoring case, and collapses it otherwise.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.data;

namespace was.droidtransfer.features.converters;

public class StoreModeToVisibilityConverter : IValueConverter {
	public object Convert(object value, Type targetType, object parameter, string language) {
		if ((parameter as string) is string parameterString &&
			Application.Current.Resources[Constants.ResourceKeys.StoreMode] is string currentStoreMode &&
			parameterString.ToLower() == currentStoreMode.ToLower()) {
			return Visibility.Visible;
		}

		return Visibility.Collapsed;
	}

	/// <summary>
	/// Converting back is not supported, so this always hands null back to the binding.
	/// </summary>
	public object ConvertBack(object value, Type targetType, object parameter, string language) {
		return null;
	}
}
