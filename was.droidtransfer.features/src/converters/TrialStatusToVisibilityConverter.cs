/*
 * Decides an element's visibility from trial or purchase state, choosing the rule by the store
 * mode string in the application resources. The parameter is a list of ids separated by '|', and
 * an id that applies to the current mode collapses the element.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using was.winui.dna;
using was.droidtransfer.features.data;

namespace was.droidtransfer.features.converters;

public class TrialStatusToVisibilityConverter : IValueConverter {
	public object Convert(object value, Type targetType, object parameter, string language) {
		// A null or non-string parameter gives an empty array, and for example "a | |b" splits
		// into the two trimmed entries "a" and "b".
		string[] paramSplit = (parameter as string ?? string.Empty)!
			.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

		// Bindings whose target is not Visibility always get Visible, whatever the parameter says.
		if (!(targetType == typeof(Visibility))) {
			return Visibility.Visible;
		}

		if (Application.Current.Resources[data.Constants.ResourceKeys.StoreMode] as string ==
			Constants.StoreMode.StoreContext) {
			if (paramSplit.Any(p => p.Equals(Constants.Dna.TrialNotStartedId, StringComparison.OrdinalIgnoreCase))) {
				return Visibility.Collapsed;
			}

			try {
				bool isTrialStarted = false;
				return isTrialStarted;
			} catch (Exception) {
				return Visibility.Collapsed;
			}
		} else {
			if (paramSplit.Any(p => p.Equals(Constants.Dna.PaidId, StringComparison.OrdinalIgnoreCase))) {
				return Visibility.Collapsed;
			}

			// Outside store-context mode, a true DNA status collapses the element and a false
			// status shows it.
			return DNA.FetchCurrentDNAStatus()
				? Visibility.Collapsed
				: Visibility.Visible;
		}
	}

	public object ConvertBack(object value, Type targetType, object parameter, string language) {
		throw new NotSupportedException();
	}
}
