/*
 * Fetches the phone's call log through the Android client and turns it into one CallLog per
 * contact. It makes sure contacts are loaded, sends the request, groups the returned entries by
 * number, resolves each number to a contact or builds a placeholder, and merges groups that share
 * a contact id. Failures are reported to Application Insights and end in null rather than an
 * exception, so callers must handle a null list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using was.android.communication.client;
using was.android.connect.common;
using was.android.connect.common.calllog;
using was.azure.applicationinsights;
using was.droidtransfer.features.calllogs.data;
using was.std.android.contacts.data;
using was.std.android.contacts.services;

// ReSharper disable once CheckNamespace
namespace was.droidtransfer.features.calllogs.data;

public static class CallLogRetriever
{
    public static async Task<List<CallLog>> RetrieveAsync(AndroidClient androidClient)
    {
        // Any failure while loading contacts is ignored. Retrieval continues, and numbers may then
        // fail to resolve to contacts.
        try
        {
            if (!ContactsService.HasContactsLoaded)
            {
                await ContactsService.LoadContactsFromDeviceAsync(androidClient);
            }
        }
        catch (Exception)
        {
        }

        try
        {
            var request = new AndroidRequest(StringTable.Lookup(29204));
            var response = await androidClient.SendAsync(request, RequestMode.User);

            // A null response and a response of the wrong type each log an error trace with the
            // same message and a different property value, then return null.
            if (response == null)
            {
                ApplicationInsights.TrackTrace(StringTable.Lookup(32128), SeverityLevel.Error,
                    new Dictionary<string, string>
                    {
                        [StringTable.Lookup(32032)] = StringTable.Lookup(32118)
                    });

                return null;
            }

            var callLogEntries = response.responseObject as List<CallLogEntry>;

            if (callLogEntries == null)
            {
                ApplicationInsights.TrackTrace(StringTable.Lookup(32128), SeverityLevel.Error,
                    new Dictionary<string, string>
                    {
                        [StringTable.Lookup(32032)] = StringTable.Lookup(31910)
                    });

                return null;
            }

            var callLogsByContact = new Dictionary<long, CallLog>();
            // Entries with a null, empty or whitespace-only number all fall into one group with a
            // null key, which becomes an empty string below.
            var groups = callLogEntries.GroupBy(entry => !string.IsNullOrWhiteSpace(entry.Number) ? entry.Number : null);

            foreach (var group in groups)
            {
                var number = group.Key ?? string.Empty;
                var contact = await ContactsService.GetContactWithAddressAsync(number);

                // When no contact matches, a placeholder is built. Its name is the first non-blank
                // display name in the group, or a string-table fallback.
                if (contact == null)
                {
                    var name = group
                               .Where(entry => !string.IsNullOrWhiteSpace(entry.DisplayName))
                               .FirstOrDefault()?.DisplayName ??
                               StringTable.Lookup(17222);

                    var existingContact = await ContactsService.GetContactWithAddressAsync(number);

                    // The placeholder id is the negated hash of the name, so unknown numbers that
                    // share a name get the same id and are merged into one CallLog. String hash
                    // codes can differ between runs, so these ids are not stable.
                    contact = existingContact ?? new VCardContent
                    {
                        ContactId = -name.GetHashCode(),
                        Fn = name,
                        Tel = new List<TelDefinition>
                        {
                            new TelDefinition
                            {
                                TelephoneNumber = number,
                                LocationType = Location.None
                            }
                        }
                    };
                }

                // Groups whose numbers resolve to the same contact id share one log. The contact
                // is added as a participant only when the log is first created.
                if (!callLogsByContact.TryGetValue(contact.ContactId, out var callLog))
                {
                    callLog = new CallLog();
                    callLog.Participants.Add(contact);
                    callLogsByContact.Add(contact.ContactId, callLog);
                }

                callLog.Entries.AddRange(group);
            }

            var result = callLogsByContact.Values.ToList();

            // Each log's entries are put in ascending Date order, oldest first.
            result.ForEach(log => log.Entries.Sort((ena, enb) => ena.Date.CompareTo(enb.Date)));

            return result;
        }
        catch (Exception exception)
        {
            // Any other exception, including one from contact lookup or the request, is tracked
            // and turns into a null result.
            ApplicationInsights.TrackException(exception, null);

            return null;
        }
    }
}
