using Microsoft.UI.Xaml;
using was.droidtransfer.features.data;

namespace was.droidtransfer.features.dialogs;

/// <summary>
/// Which kind of package the app runs as: a Store build sets the store mode resource to the Store value.
/// </summary>
internal static class Package
{
    internal static bool IsStore =>
        Application.Current.Resources.TryGetValue(Constants.ResourceKeys.StoreMode, out var mode) &&
        mode as string == Constants.StoreMode.StoreContext;
}
