/*
 * Fills the placeholders of a template string from a TrackDetail, using the binding parameter as
 * the template or a built-in default; resource strings stand in for a missing track name, artist
 * or album.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.UI.Xaml.Data;

namespace was.droidtransfer.features.music.converters;

public class TrackDetailToPlaybackInfoConverter : IValueConverter
{
    /// <summary>
    /// The match ignores case, so &lt;Track&gt; is also found.
    /// </summary>
    private static readonly Regex rx = new Regex("(?<track><track>)|(?<artist><artist>)|(?<album><album>)|(?<progress><progress>)", RegexOptions.IgnoreCase);

    public object Convert(object value, Type targetType, object parameter, string language)
    {
        if (!(value is data.TrackDetail track))
        {
            return string.Empty;
        }

        // A parameter that is not a string gives null here, so the default template is used.
        StringBuilder params1 = new StringBuilder(parameter as string ?? "<track><artist> - <album> (<progress>)");

        // get rid of duplicates
        foreach (string @group in rx.Matches(params1.ToString()).Select((Match m) => m.Value).Distinct()
                     .ToArray())
        {
            // Each distinct spelling is replaced once, everywhere it appears. The lowercased form
            // picks the value, and <progress> falls to the default case, so it always shows the
            // PlaybackPosition resource.
            params1.Replace(@group, (@group.ToLower() switch
            {
                "<track>" => track.TrackName ?? Properties.Resources.UnknownTitle,
                "<album>" => track.Album ?? Properties.Resources.UnknownAlbum,
                "<artist>" => track.Artist ?? Properties.Resources.UnknownArtist,
                _ => Properties.Resources.PlaybackPosition,
            }));
        }

        return params1.ToString();
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotImplementedException();
    }
}
