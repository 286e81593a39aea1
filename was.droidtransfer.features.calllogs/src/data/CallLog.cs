/*
 * Groups the calls with one or more contacts as a list of entries plus the participant contacts.
 * It derives a display name and a last-update time from them and offers two comparisons for
 * sorting lists of logs. Both lists are created once in the constructor and handed out directly,
 * so code such as CallLogRetriever fills them in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using was.android.communication.client;
using was.android.connect.common.calllog;
using was.droidtransfer.features.calllogs.data;
using was.std.android.contacts.data;

// ReSharper disable once CheckNamespace
namespace was.droidtransfer.features.calllogs.data;

public class CallLog
{
    private readonly List<CallLogEntry> entries;
    private readonly List<VCardContent> participants;

    public List<CallLogEntry> Entries
    {
        get { return entries; }
    }

    public List<VCardContent> Participants
    {
        get { return participants; }
    }

    public string DisplayName
    {
        // Joins the distinct contact names with a string-table separator. Participants that share
        // a name contribute it only once.
        get { return string.Join(StringTable.Lookup(29656), Participants.Select(participant => participant.ContactName).Distinct()); }
    }

    public DateTime LastUpdated
    {
        get
        {
            // The latest entry is chosen by Date, but the value returned is that entry's
            // LastUpdatedTime. An empty log yields default(DateTime).
            var latest = Entries.OrderByDescending(entry => entry.Date)
                                .FirstOrDefault();

            return latest != null ? latest.LastUpdatedTime : default;
        }
    }

    /// <summary>
    /// The serial number of the connected phone the calls come from; null before the device has
    /// told it.
    /// </summary>
    public string GetSerialNumber()
    {
        return DeviceInformationStore.DeviceInformation?.SerialNumber;
    }

    public CallLog()
    {
        entries = new List<CallLogEntry>();
        participants = new List<VCardContent>();
    }

    /// <summary>
    /// Builds a new log with the same participant references and only the entries that pass the
    /// filter, leaving this log's lists unchanged.
    /// </summary>
    public CallLog FilteringEntries(Func<CallLogEntry, bool> filter)
    {
        var result = new CallLog();
        var resultParticipants = result.Participants;

        resultParticipants.AddRange(Participants);

        var resultEntries = result.Entries;

        resultEntries.AddRange(Entries.Where(filter));

        return result;
    }

    /// <summary>
    /// The arguments are swapped relative to a normal ascending compare, so the most recently
    /// updated log sorts first.
    /// </summary>
    public static int CompareByLastUpdated(CallLog clA, CallLog clB)
    {
        return (clB.LastUpdated)
            .CompareTo(clA.LastUpdated);
    }

    /// <summary>
    /// Empty names sort after non-empty ones. Names starting with a digit or '+' sort after names
    /// that start otherwise. Names of the same kind compare case-insensitively in the invariant
    /// culture. Example: "Anna" against "+4912" returns -1, so Anna comes first.
    /// </summary>
    public static int CompareByDisplayName(CallLog clA, CallLog clB)
    {
        if (clA.DisplayName.Length == 0 || clB.DisplayName.Length == 0)
        {
            if (clA.DisplayName.Length != 0 || clB.DisplayName.Length != 0)
            {
                if (clB.DisplayName.Length != 0)
                {
                    return 1;
                }

                return -1;
            }

            return 0;
        }

        var clAIsNumber = char.IsNumber(clA.DisplayName[0]) || clA.DisplayName[0] == '+';
        var clBIsNumber = char.IsNumber(clB.DisplayName[0]) || clB.DisplayName[0] == '+';

        if (!clBIsNumber || clAIsNumber)
        {
            if (!clAIsNumber || clBIsNumber)
            {
                return string.Compare(clA.DisplayName, clB.DisplayName, StringComparison.InvariantCultureIgnoreCase);
            }

            return 1;
        }

        return -1;
    }
}
