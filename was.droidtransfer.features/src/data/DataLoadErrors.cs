/*
 * Keeps one error message per device functionality in a static dictionary guarded by a lock. By
 * default the first message set for a feature is kept, and later ones replace it only when
 * overwrite is true. GetError falls back to Dict.Error when no feature or no entry is found. Clear
 * removes all entries or one.
 */
using System.Collections.Generic;

namespace was.droidtransfer.features.data
{
	public static class DataLoadErrors
    {
		private static readonly Dictionary<EDeviceFunctionality, string> ERRORS = new Dictionary<EDeviceFunctionality, string>();
        private static readonly object LOCK = new object();


		public static void SetError(EDeviceFunctionality deviceFeature, string error, bool overwrite = false)
		{
			lock (LOCK)
			{
				if (overwrite || !ERRORS.ContainsKey(deviceFeature))
				{
					ERRORS[deviceFeature] = error;
				}
			}
		}

		public static void SetErrorIf(bool condition, EDeviceFunctionality deviceFeature, string error, bool overwrite = false)
		{
			if (condition)
			{
				SetError(deviceFeature, error, overwrite);
			}
		}

		public static string GetError(EDeviceFunctionality? deviceFeature)
		{
			lock (LOCK)
			{
				if (deviceFeature.HasValue && ERRORS.TryGetValue(deviceFeature.Value, out string error))
				{
					return error;
				}

				return Dict.Error;
			}
		}

		public static void Clear()
		{
			lock (LOCK)
			{
				ERRORS.Clear();
			}
		}

		public static void Clear(EDeviceFunctionality deviceFeature)
        {
            lock (LOCK)
            {
                ERRORS.Remove(deviceFeature);
            }
        }
	}
}
