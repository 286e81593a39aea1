// Replaces the maker's Microsoft Store library (was.winui.microsoft.store), called by 009
// StoreRatings. This stand-in answers unpaid: the app holds no Store product licence, so no rating
// is asked for. Nothing sets it otherwise.
using Microsoft.UI.Xaml;

namespace was.winui.microsoft.store;

public static class MSAppStore
{
    /// <summary>Whether the app runs with a valid Store product licence: never here.</summary>
    public static bool LocalProductContextValidity => false;

    /// <summary>Asks the Store to show its rating prompt; with no Store, no rating is made: false.</summary>
    public static Task<bool> RequestRatingWithPromptAsync(Window window, string productId, string title) => Task.FromResult(false);
}
