/*
 * Maps a bound value to a shown or hidden result, returning true or false when the target type is
 * bool and a Visibility value for any other target. The value counts as empty or set by its exact
 * runtime type, and a parameter holding the inverse token swaps the two results.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.data;

namespace was.droidtransfer.features.converters;

public class ValueToVisibilityConverter : IValueConverter {
	public object Convert(object value, Type targetType, object parameter, string language) {
		object trueValue;
		object falseValue;
		// This is a substring match, so the token still applies when it sits inside a longer
		// parameter string.
		if ((parameter as string)?.Contains(Constants.Parameters.InverseVisibilityParam,
			StringComparison.OrdinalIgnoreCase) == true) {
			if (targetType == typeof(bool)) {
				trueValue = false;
				falseValue = true;
			} else {
				trueValue = Visibility.Collapsed;
				falseValue = Visibility.Visible;
			}
		}
		else {
			if (targetType == typeof(bool)) {
				trueValue = true;
				falseValue = false;
			} else {
				trueValue = Visibility.Visible;
				falseValue = Visibility.Collapsed;
			}
		}

		// Null, DateTime.MinValue, empty text, false, zero and a DateFilterOptions with no range
		// all count as empty.
		if (value == null) {
			return falseValue;
		}

		if (value.GetType() == typeof(DateTime) && (DateTime)value == DateTime.MinValue) {
			return falseValue;
		}

		// Types are compared exactly, so a TextBlock subclass or another numeric type such as
		// short goes on to the final default.
		if (value.GetType() == typeof(TextBlock)) {
			if (!string.IsNullOrEmpty(((TextBlock)value).Text)) {
				return trueValue;
			}

			return falseValue;
		}

		if (value.GetType() == typeof(string)) {
			if (!string.IsNullOrEmpty((string)value)) {
				return trueValue;
			}

			return falseValue;
		}

		if (value.GetType() == typeof(bool)) {
			if (!(bool)value) {
				return falseValue;
			}

			return trueValue;
		}

		if (value.GetType() == typeof(int)) {
			if ((int)value != 0) {
				return trueValue;
			}

			return falseValue;
		}

		if (value.GetType() == typeof(uint)) {
			if ((uint)value != 0) {
				return trueValue;
			}

			return falseValue;
		}

		if (value.GetType() == typeof(long)) {
			if ((long)value != 0) {
				return trueValue;
			}

			return falseValue;
		}

		if (value.GetType() == typeof(DateFilterOptions)) {
			if (!((DateFilterOptions)value).HasRange) {
				return falseValue;
			}

			return trueValue;
		}


		// Any type not matched above counts as set, so a double 0.0 gives the true result.
		return trueValue;
	}

	public object ConvertBack(object value, Type targetType, object parameter, string language) {
		throw new NotSupportedException();
	}
}
