/*
 * Stores the track and album sort choices in the app's local settings under "Music_TrackSort" and
 * "Music_AlbumSort". Each value is written as an int and cast back to its enum on read. When a key
 * is missing, the getter returns Name.
 */
using was.droidtransfer.features.music.data;
using Windows.Storage;

namespace was.droidtransfer.features.music.options
{
    class MusicSortSettings
    {
        public static ETrackSort TrackSort
        {
            get
            {
                // A null LocalSettings makes the check false, so the getter falls back to Name.
                if (ApplicationData.Current.LocalSettings?.Values.ContainsKey("Music_TrackSort") ?? false)
                {
                    // A stored null becomes 0 before the cast. A stored int that is not a declared
                    // member is returned unchecked.
                    return (ETrackSort)(ApplicationData.Current.LocalSettings?.Values["Music_TrackSort"] ?? 0);
                }
                else
                {
                    return ETrackSort.Name;
                }
            }
            set
            {
                // Written as an int to match the cast in the getter.
                ApplicationData.Current.LocalSettings.Values["Music_TrackSort"] = (int)value;
            }
        }

        public static EAlbumSort AlbumSort
        {
            get
            {
                if (ApplicationData.Current.LocalSettings?.Values.ContainsKey("Music_AlbumSort") ?? false)
                {
                    return (EAlbumSort)(ApplicationData.Current.LocalSettings?.Values["Music_AlbumSort"] ?? 0);
                }
                else
                {
                    return EAlbumSort.Name;
                }
            }
            set
            {
                ApplicationData.Current.LocalSettings.Values["Music_AlbumSort"] = (int)value;
            }
        }
    }
}
