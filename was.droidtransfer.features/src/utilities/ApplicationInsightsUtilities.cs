using System;
using System.Collections.Generic;
using was.azure.applicationinsights;

namespace was.droidtransfer.features.utilities
{

    /// <summary>
    /// Throttles exception telemetry per exception key so that repeated failures do not flood
    /// Application Insights.
    /// </summary>
    public static class ApplicationInsightsUtilities
    {
        // Lock used to ensure tracking exceptions is done in a thread safe way
        private static readonly object trackExceptionLock = new object();

        // Controls the number of times a given exception is tracked and the time interval
        private static readonly Dictionary<string, (DateTime LastTracked, int Count)> exceptionTracker
            = new Dictionary<string, (DateTime LastTracked, int Count)>();

        /// <summary>
        /// With the default timeLimit, every call is tracked and the count is reset to 1 each time.
        /// trackLimit counts tracked sends inside one window, including the first send.
        /// </summary>
        public static void TrackException(Exception exception, Dictionary<string, string> properties = null,
                                          TimeSpan timeLimit = default, int trackLimit = 1)
        {
            // Check if we can track the exception based on the control
            // parameters (timeLimit, trackLimit)
            if (!CanTrackException(exception, timeLimit, trackLimit))
            {
                return;
            }
            ApplicationInsights.TrackException(exception, properties);
        }

        private static bool CanTrackException(Exception exception, TimeSpan timeLimit, int trackLimit)
        {

            // Get exception key
            string exceptionKey = exception.GetType().Name + "-" + (exception.Source ?? "No Source");
            lock (trackExceptionLock)
            {
                // Logic to controlling number of times an exception is tracked within a time period
                if (timeLimit == default || !exceptionTracker.TryGetValue(exceptionKey, out var exceptionInfo) || DateTime.UtcNow - exceptionInfo.LastTracked >= timeLimit)
                {
                    exceptionTracker[exceptionKey] = (DateTime.UtcNow, 1);
                    return true;
                }

                if (trackLimit > exceptionInfo.Count)
                {
                    exceptionTracker[exceptionKey] = (exceptionInfo.LastTracked, ++exceptionInfo.Count);
                    return true;
                }
            }

            return false;
        }
    }
}
