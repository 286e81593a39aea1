namespace was.droidtransfer.features
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using System.Xml.Serialization;
    using was.azure.applicationinsights;

    public partial class TokenAllowance
    {
        private const string TOKENS_DICTIONARY = "tokendictionary";
        private const string TOKEN_VERSION = "tokenversion";

        private static readonly object _internalTokensLock = new object();
        private static readonly object _internalVerifyLock = new object();

        /// <summary>
        /// Initilaizes the token counts once per application version.
        /// The counts are written when no version is stored yet or the stored version is older than the running one.
        /// </summary>
        /// <param name="keyTokensDictionary"></param>
        public static void Initilaize(IDictionary<string, int> keyTokensDictionary)
        {
            lock (_internalTokensLock)
            {
                try
                {
                    // A missing entry assembly version is routed to the InvalidOperationException
                    // handler, so nothing is written.
                    var version = System.Reflection.Assembly.GetEntryAssembly()?.GetName()?.Version ?? throw new InvalidOperationException("Parameter required.");

                    // The out flag is true when the version file exists; a null result with the
                    // flag set means the file exists but could not be read or parsed.
                    var resdiskVersion = GetVersion(out bool doesPreviouslyExisted);
                    // An unreadable version file leaves the stored allowances as they are rather
                    // than resetting them.
                    if (resdiskVersion == null && doesPreviouslyExisted)
                    {
                        return; // do nothing
                    }

                    // Allowances reset only when the stored version is older or the allowance file
                    // cannot be read. A same-version restart keeps the remaining counts.
                    if (resdiskVersion != null && resdiskVersion >= version && ReadTokenDictionary() != null)
                    {
                        // this instance is already initialzed and has maximum available tokens
                        return;
                    }

                    // Write the new version and token counts to disk
                    WriteVersion(version);
                    // Each pair is stored as "key|count", for example {"export", 3} becomes
                    // "export|3"; a key containing '|' would later fail the two-part split.
                    WriteTokenDictionary(Enumerable.ToList(Enumerable.Select(keyTokensDictionary, pair => $"{pair.Key}|{pair.Value}")));
                }
                catch (InvalidOperationException ve)
                {
                    // errors must be suppresed to provide the greatest experience for the user.
                    WriteVerificationException(ve, null, TimeSpan.FromMinutes(5), 1);
                }
                catch (Exception e)
                {
                    ApplicationInsights.TrackException(e);
                }
            }
        }

        public static bool IsAllowedForKey(string key, int count = 1)
        {
            if (0 >= count)
            {
                return false;
            }

            lock (_internalTokensLock)
            {
                // this value is updated within a lock throughout its use
                var internalTokens = ReadTokenDictionary();
                if (internalTokens == null)
                {
                    return false;
                }

                // The key is matched by prefix, not exact equality, so "exp" would match
                // "export|3"; the first match wins.
                string? fileValue = Enumerable.FirstOrDefault(Enumerable.Where(internalTokens, (Func<string, bool>)(token => token.StartsWith(key))));
                if (fileValue == null)
                {
                    return false;
                }

                var split = fileValue.Split('|', StringSplitOptions.None);
                // A malformed entry or one with fewer than count tokens left is treated as not
                // allowed.
                return split.Length == 2 && int.TryParse(split[1], out var val) && val >= count;
            }
        }

        public static void DecrementCountForKey(string key, int count = 1)
        {
            if (0 >= count)
            {
                return;
            }

            lock (_internalTokensLock)
            {
                // this value is updated within a lock throughout its use
                var internalTokens = ReadTokenDictionary();
                if (internalTokens == null)
                {
                    return;
                }

                string? fileValue = Enumerable.FirstOrDefault(Enumerable.Where(internalTokens, (Func<string, bool>)(token => token.StartsWith(key))));
                if (fileValue == null)
                {
                    return;
                }
                // The old entry is removed before parsing, so a malformed entry that fails the
                // split check is dropped in memory but not written back.
                _ = internalTokens.Remove(fileValue);

                var split = fileValue.Split('|', StringSplitOptions.None);
                if (split.Length != 2)
                {
                    return;
                }

                // An unparsable count is treated as zero, so the rewritten entry becomes "key|0".
                if (!int.TryParse(split[1], out var val))
                {
                    val = 0;
                }

                // The count never goes below zero: with 2 left and count 3 the entry becomes
                // "key|0". The rewritten entry moves to the end of the list.
                internalTokens.Add($"{split[0]}|{Math.Max(0, val - count)}");
                WriteTokenDictionary(internalTokens);
            }
        }

        public static int GetAllowanceForKey(string key)
        {
            lock (_internalTokensLock)
            {
                // this value is updated within a lock throughout its use
                var internalTokens = ReadTokenDictionary();
                if (internalTokens == null)
                {
                    return 0;
                }
                var fileValue = Enumerable.FirstOrDefault(Enumerable.Where(internalTokens, (Func<string, bool>)(token => token.StartsWith(key))));
                if (fileValue == null)
                {
                    return 0;
                }

                var split = fileValue.Split('|', StringSplitOptions.None);
                // Negative stored counts are reported as zero.
                return split.Length == 2 && int.TryParse(split[1], out var val) ? Math.Max(val, 0) : 0;
            }
        }

        /// <summary>
        /// Reports a failure of the allowance store, throttled like ApplicationInsightsUtilities.TrackException:
        /// at most trackLimit reports of one kind of exception within timeLimit.
        /// </summary>
        private static void WriteVerificationException(Exception exception, Dictionary<string, string>? properties, TimeSpan timeLimit, int trackLimit)
        {
            utilities.ApplicationInsightsUtilities.TrackException(exception, properties, timeLimit, trackLimit);
        }

        /// <summary>
        /// Writes a collection of strings to a machine-scoped isolated storage file in XML format.
        /// </summary>
        /// <param name="val"></param>
        private static void WriteTokenDictionary(List<string>? val)
        {
            // File access takes the second lock, which is always acquired after
            // _internalTokensLock when both are held, keeping a single lock order.
            lock (_internalVerifyLock)
            {
                using IsolatedStorageFile machineStorage = IsolatedStorageFile.GetMachineStoreForApplication();
                try
                {
                    // Truncate replaces the previous contents of an existing file; CreateNew is
                    // used only when the file is absent.
                    var fmOpen = machineStorage.FileExists(TOKENS_DICTIONARY) ? FileMode.Truncate : FileMode.CreateNew;

                    using IsolatedStorageFileStream stream = new IsolatedStorageFileStream(TOKENS_DICTIONARY, fmOpen, FileAccess.Write, FileShare.ReadWrite, machineStorage);
                    if (!stream.CanWrite)
                    {
                        return;
                    }

                    var writer = new XmlSerializer(typeof(List<string>), new XmlRootAttribute() { ElementName = "tokens" });
                    // A null list is passed to the serializer as is.
                    writer.Serialize(stream, val);
                }
                catch (InvalidOperationException ie)
                {
                    WriteVerificationException(ie, null, TimeSpan.FromMinutes(5), 1);
                }
                catch (Exception e)
                {
                    ApplicationInsights.TrackException(e);
                }
                finally
                {
                    machineStorage.Close();
                }
            }
        }

        /// <summary>
        /// A null result means no usable allowance data; callers then report zero or not allowed.
        /// </summary>
        private static List<string>? ReadTokenDictionary()
        {
            lock (_internalVerifyLock)
            {
                using IsolatedStorageFile machineStorage = IsolatedStorageFile.GetMachineStoreForApplication();
                try
                {
                    if (!machineStorage.FileExists(TOKENS_DICTIONARY))
                    {
                        return null;
                    }

                    using IsolatedStorageFileStream stream = new IsolatedStorageFileStream(TOKENS_DICTIONARY, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, machineStorage);
                    if (!stream.CanRead)
                    {
                        return null;
                    }

                    var reader = new XmlSerializer(typeof(List<string>), new XmlRootAttribute() { ElementName = "tokens" });
                    // Any deserialized value that is not a List<string> falls through to the final
                    // null return.
                    if (reader.Deserialize(stream) is List<string> keyResults)
                    {
                        return keyResults;
                    }
                }
                catch (InvalidOperationException ie)
                {
                    WriteVerificationException(ie, null, TimeSpan.FromMinutes(5), 1);
                }
                catch (Exception e)
                {
                    ApplicationInsights.TrackException(e);
                }
                finally
                {
                    machineStorage.Close();
                }

                return null;
            }
        }

        /// <summary>
        /// Writes the specified version information to persistent storage.
        /// </summary>
        /// <remarks>The version information is saved to a file in machine-scoped isolated storage. No exceptions
        /// are thrown if the write operation fails; instead, telemetry is recorded to assist with issue tracking and
        /// diagnostics.</remarks>
        /// <param name="val">The version object containing the version information to write. Cannot be null.</param>
        private static void WriteVersion(Version val)
        {
            lock (_internalVerifyLock)
            {
                using IsolatedStorageFile machineStorage = IsolatedStorageFile.GetMachineStoreForApplication();
                try
                {
                    // Same replace-or-create rule as the allowance file, so the version file holds
                    // a single line.
                    var fmOpen = machineStorage.FileExists(TOKEN_VERSION) ? FileMode.Truncate : FileMode.CreateNew;

                    using IsolatedStorageFileStream stream = new IsolatedStorageFileStream(TOKEN_VERSION, fmOpen, FileAccess.Write, FileShare.ReadWrite, machineStorage);
                    if (!stream.CanWrite)
                    {
                        return;
                    }

                    using StreamWriter writer = new StreamWriter(stream);
                    writer.WriteLine(val.ToString());
                }
                catch (InvalidOperationException ie)
                {
                    WriteVerificationException(ie, null, TimeSpan.FromMinutes(5), 1);
                }
                catch (Exception e)
                {
                    ApplicationInsights.TrackException(e);
                }
                finally
                {
                    machineStorage.Close();
                }
            }
        }

        /// <summary>
        /// Retrieves the version information stored in the application's machine-level isolated storage.
        /// </summary>
        /// <param name="doesPreviouslyExisted">When this method returns, contains true if the machine-level version that was supposed to be found previously existed; otherwise, false.</param>
        /// <returns>The version object parsed from the stored version information, or null if no version is found or the
        /// version cannot be read.</returns>
        private static Version? GetVersion(out bool doesPreviouslyExisted)
        {
            doesPreviouslyExisted = false;
            lock (_internalVerifyLock)
            {
                using IsolatedStorageFile machineStorage = IsolatedStorageFile.GetMachineStoreForApplication();
                try
                {
                    if (!machineStorage.FileExists(TOKEN_VERSION))
                    {
                        return null;
                    }

                    // The flag is set before reading, so a read or parse failure still reports
                    // that the file exists.
                    doesPreviouslyExisted = true;

                    using IsolatedStorageFileStream stream = new IsolatedStorageFileStream(TOKEN_VERSION, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, machineStorage);
                    if (!stream.CanRead)
                    {
                        return null;
                    }
                    using StreamReader reader = new StreamReader(stream);

                    // Only the first line is parsed; text that is not a version yields null.
                    return Version.TryParse(reader.ReadLine(), out Version? val) ? val : null;
                }
                catch (InvalidOperationException ie)
                {
                    WriteVerificationException(ie, null, TimeSpan.FromMinutes(5), 1);
                }
                catch (Exception e)
                {
                    ApplicationInsights.TrackException(e);
                }
                finally
                {
                    machineStorage.Close();
                }

                return null;
            }
        }
    }
}
