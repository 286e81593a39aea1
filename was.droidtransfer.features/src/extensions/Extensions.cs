/*
 * Converts between .NET DateTime values and Apple-epoch seconds, which count from 2001-01-01 UTC.
 * It also formats byte counts as short size strings and hashes strings to hex. A further extension
 * lets callers await an action queued on a WinUI DispatcherQueue. The methods are independent
 * static helpers with no shared state.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace was.droidtransfer.features.extensions;

public static class Extensions
{
    /// <summary>
    /// Treats d as seconds since 2001-01-01 UTC, scaled by 10,000,000 ticks per second. For
    /// example, 86400 gives 2001-01-02 00:00 UTC before zone conversion. If the zone id is null or
    /// cannot be found, or the conversion throws, the local zone is used instead.
    /// </summary>
    public static DateTime ToDateTimeFromAppleEpoch(this double d, string? timeZoneString)
    {
        try
        {
            if (d != 0)
            {
                var appleTime = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                appleTime += new TimeSpan((long)(d * 10000000));
                try
                {
                    if (timeZoneString != null)
                    {
                        var timeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneString);
                        if (timeZone != null)
                        {
                            return TimeZoneInfo.ConvertTime(appleTime, timeZone);
                        }
                    }
                }
                catch (Exception) { }
                
                return TimeZoneInfo.ConvertTime(appleTime, TimeZoneInfo.Local);
            }
        }
        catch(Exception) {}
       
        // This is reached when d is zero or the epoch arithmetic throws, for example when it goes
        // past DateTime's range. Positive input gives MaxValue, while zero and negative input give
        // MinValue.
        return d > 0 ? DateTime.MaxValue : DateTime.MinValue;   
    }

    /// <summary>
    /// Uses the same epoch arithmetic without exception handling, so out-of-range input throws to
    /// the caller. Zero maps to MinValue.
    /// </summary>
    public static DateTime ToUTCDateTimeFromAppleEpoch(this double d)
    {
        if (d != 0)
        {
            var localAppleTime = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            localAppleTime += new TimeSpan((long)(d * 10000000));
            return TimeZoneInfo.ConvertTime(localAppleTime, TimeZoneInfo.Utc);
        }
        return DateTime.MinValue;
    }
    
    public static double ToSecondsFromAppleEpoch(this DateTime? dateTime)
    {
        if (dateTime.HasValue)
        {
            var appleTime = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var timeSpanDiff = dateTime?.ToUniversalTime().Subtract(appleTime);
            // Dividing ticks as long values truncates fractional seconds toward zero before the
            // result is widened to double.
            return timeSpanDiff?.Ticks / 10000000 ?? 0;
        }
        return 0;
    }

    public static double ToSecondsFromAppleEpoch(this DateTime dateTime)
    {
        var appleTime = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        var timeSpanDiff = dateTime.ToUniversalTime().Subtract(appleTime);
        return timeSpanDiff.Ticks / 10000000;
    }

    public static DateTime LocalDateTimeFromUtcTime(this DateTime utcDateTime)
    {
        return TimeZoneInfo.ConvertTimeFromUtc(utcDateTime, TimeZoneInfo.Local);
    }
    
    public static string ToFormattedFileSize(this long? size)
    {
        // Both null and zero become the placeholder string, so an empty file is not shown as 0B.
        return size is {} sizeVal && sizeVal != 0 ? FormatFileSize(size.Value) : "??KB";
    }
    
    public static string ToFormattedFileSize(this long size)
    {
        return size != 0 ? FormatFileSize(size) : "??KB";
    }

    /// <summary>
    /// Thresholds are strict, so exactly 1073741824 bytes falls to the MB branch as 1024MB. For
    /// example, 1500000 bytes gives 1.43MB, and 1536 bytes rounds up to 2KB.
    /// </summary>
    static string FormatFileSize(long a_size)
    {
        if (a_size > 1073741824) // crude way of checking these things
        {
            return $"{a_size / 1073741824.0:0.##}GB";
        }
        
        if (a_size > 1048576)
        {
            return $"{a_size / 1048576.0:0.##}MB";
        }
        
        if (a_size > 1024)
        {
            return $"{Math.Ceiling((double)a_size / 1024)}KB";
        }
        
        return $"{a_size}B";
    }

    public static string Hash(this string input)
    {
        if (input is not {})
        {
            return "";
        }
        // The result is SHA-1 over the UTF-8 bytes, written as uppercase hex with 40 characters.
        using var hashAlgorithm = SHA1.Create();
        
        return Convert.ToHexString(hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(input)));
    }
}

public static class DispatcherQueueExtensions
{
    /// <summary>
    /// The returned task completes after the action runs on the queue's thread. An exception thrown
    /// by the action is placed on the task instead of surfacing on that thread.
    /// </summary>
    public static Task EnqueueAsync(this DispatcherQueue dispatcherQueue, Action action)
    {
        var completionSource = new TaskCompletionSource();
        dispatcherQueue.TryEnqueue(() =>
        {
            try
            {
                action();
                completionSource.SetResult();
            }
            catch(Exception e)
            {
                completionSource.SetException(e);
            }
        });
        return completionSource.Task;
    }
}
