/*
 * Wraps one audio entry for data binding. It exposes album and artist text, their first letters,
 * artwork, year and date added, and raises change notifications when the text or artwork is set.
 * Setting Entry clears the artwork and refreshes both names from the new entry.
 */
using System.ComponentModel;
using Microsoft.UI.Xaml.Media;
using was.android.connect.common.media;

namespace was.droidtransfer.features.music.data;

internal class AudioEntryViewModel : INotifyPropertyChanged
{
    private bool isSelected;

    private AudioMediaEntry entry;

    private ImageSource artImageSource;

    private string albumName;

    private string artistName;

    public event PropertyChangedEventHandler? PropertyChanged;

    public bool IsSelected
    {
        get => isSelected;
        // Setting this raises no change notification, so bound views do not see changes made in
        // code.
        set => isSelected = value;
    }

    public AudioMediaEntry Entry
    {
        get => entry;
        set
        {
            entry = value;
            Artwork = null;
            // A missing album shows the fallback label, while a missing artist shows empty text.
            AlbumTitle = value.Album ?? UnknownLabels.gly();
            ArtistName = value.Artist ?? string.Empty;
        }
    }

    /// <summary>
    /// The first character of the title, or empty text; for example, "Abbey Road" gives "A".
    /// </summary>
    public string AlbumInitial
    {
        get
        {
            if (string.IsNullOrEmpty(AlbumTitle))
            {
                return string.Empty;
            }
            return AlbumTitle.Substring(0, 1);
        }
    }

    public string ArtistInitial
    {
        get
        {
            if (string.IsNullOrEmpty(ArtistName))
            {
                return string.Empty;
            }
            return ArtistName.Substring(0, 1);
        }
    }

    public ImageSource Artwork
    {
        get => artImageSource;
        set
        {
            artImageSource = value;
            // The name raised here matches the property name, so bindings to "Artwork" are
            // refreshed by it.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Artwork)));
        }
    }

    public string AlbumTitle
    {
        // Never returns null, so the initial properties can take a substring after their empty
        // check.
        get => albumName ?? string.Empty;
        set
        {
            albumName = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AlbumName"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AlbumNameInitial"));
        }
    }

    public string ArtistName
    {
        get => artistName ?? string.Empty;
        set
        {
            artistName = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ArtistName"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ArtistNameInitial"));
        }
    }

    /// <summary>
    /// Year and DateAdded read through Entry on each access, so they follow whichever entry is
    /// current and raise no notification.
    /// </summary>
    public int Year => Entry.Year;

    public long DateAdded => Entry.DateAdded;

    internal AudioEntryViewModel(AudioMediaEntry entry)
    {
        this.entry = entry;
        // Going through the setter fills the artwork, title and artist on first use.
        Entry = entry;
    }
}
