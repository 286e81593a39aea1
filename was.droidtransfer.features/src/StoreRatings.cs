using Microsoft.UI.Xaml;
using System;
using System.Threading.Tasks;
using Windows.Storage;
using was.winui.microsoft.store;

namespace was.droidtransfer.features
{
    public static class StoreRatings
    {
        /// <summary>
        /// Streamlines the process of requesting the app to be rated. The request is made the fifth time the app is opened.
        /// </summary>
        /// <remarks>Call this method to initiate a rating request for the application. If the MarketSegment resource is not set to 'Store', the method completes without
        /// performing any action.</remarks>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public static Task RequestUserRatingAsync()
        {
            var resourceValue = Application.Current.Resources["MarketSegment"] as string;
            // Any other or missing MarketSegment value, such as a non-Store build, finishes at
            // once without touching the open counter.
            if (resourceValue is not null && resourceValue.Equals("Store", StringComparison.InvariantCultureIgnoreCase) == true)
            {
                return HandleRatingRequestAsync();
            }
            else
            {
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Notifies the user that it may be appropriate for them to rate the app.
        /// </summary>
        /// <returns></returns>
        private static async Task HandleRatingRequestAsync()
        {
            // Make sure we are running in Store context.
            if (MSAppStore.LocalProductContextValidity == true)
            {
                // Present the rating control if we should and also have a window
                if (ShouldProcessRequest() && FeaturePage.AppWindow is Window mainWindow)
                {
                    // Get the rating request product ID from a custom resource.
                    var ratingCommonId = Application.Current.Resources["rating_product"] as string;
                    // An empty or absent product ID skips the prompt even though the open has
                    // already been counted.
                    if (ratingCommonId is not null && !string.IsNullOrEmpty(ratingCommonId))
                    {
                        // Default to common header prompt text if not specified 
                        var titleText = Application.Current.Resources["rating_prompt_title_text"] as string ?? "Rate the DroidTransfer App";

                        // Request a rating prompt from the store with app title
                        await MSAppStore.RequestRatingWithPromptAsync(mainWindow, ratingCommonId, titleText);
                    }
                }
            }
        }

        /// <summary>
        /// Simple counter mechanism to count opens.
        /// </summary>
        /// <returns>true, when you should prompt for rating. false otherwise.</returns>
        private static bool ShouldProcessRequest()
        {
            // A stored value that is missing or not an int counts as zero opens; the clamp lifts a
            // negative stored count to zero.
            int openCount = ApplicationData.Current.LocalSettings.Values["rating_open_count"] is int storedCount ? Math.Clamp(storedCount, 0, int.MaxValue) : 0;
            // Once the count passes five it is no longer written, so later launches skip the
            // settings write. Note it only reaches six after the fifth launch prompts.
            if (openCount > 5)
            {
                return false;
            }

            openCount++;

            ApplicationData.Current.LocalSettings.Values["rating_open_count"] = openCount;

            // Only the launch that raises the count to exactly five asks for a rating; earlier and
            // later launches return false.
            return openCount == 5;
        }
    }
}
