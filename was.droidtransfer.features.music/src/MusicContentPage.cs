using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using was.droidtransfer.features.music.data;
using was.droidtransfer.features.music.data.readers;
using was.droidtransfer.features.music.export;
using was.droidtransfer.features.music.audio;
using was.android.communication.client;

namespace was.droidtransfer.features.music;

/// <summary>
/// The request events are static and shared by all music pages, so handlers tell pages apart
/// through the sender, which is always the raising page.
/// </summary>
public abstract class MusicContentPage : Page {
    /// <summary>
    /// Rasied by some child pages to inform about a playback request.
    /// </summary>
    public static event EventHandler RequestedPlayback;

    /// <summary>
    /// Rasied by some child pages to inform that the user wants to copy files to the media library.
    /// </summary>
    public static event EventHandler RequestedCopyToPC;

    /// <summary>
    /// Rasied by some child pages to inform that the user wants to delete the selected items.
    /// </summary>
    public static event EventHandler RequestedDeleteSelection;

    /// <summary>
    /// The connected phone's names for the empty-library texts, as the main window stores them on connecting.
    /// </summary>
    public static string PhoneFriendlyName => DeviceInformationStore.DeviceInformation?.Manufacturer;
    public static string PhoneModelName => DeviceInformationStore.DeviceInformation?.Model;

    /// <summary>
    /// Indicates whether music can be copied to the PC.
    /// </summary>
    public abstract bool HasContainersForCopying(bool selectedOnly = false);

    /// <summary>
    /// Gets music to be copied.
    /// </summary>
    public abstract Task<IEnumerable<MusicExportContainer>> GetContainersForCopying(bool selectedOnly = false);

    /// <summary>
    /// Gets all tracks and the selected index.
    /// </summary>
    public abstract (IEnumerable<TrackDetail> Tracks, int SelectedIndex) GetTracksForPlayback();

    public string SearchQuery {
        get => queryText;
        set {
            // The hook runs only on a real change; the string comparison is ordinal, and assigning
            // null while the field is still null raises nothing.
            if (value != queryText) {
                queryText = value;
                OnSearchQueryChanged();
            }

        }
    }

    public string GenreFilter {
        get => selectedGenre;
        set {
            // The field is updated before the hook runs, so overrides read the new value through
            // GenreFilter.
            if (value != selectedGenre) {
                selectedGenre = value;
                OnGenreFilterChanged();
            }
        }
    }

    protected static MusicPlayback MusicPlayback => MusicPlayback.Instance;
    /// <summary>
    /// This stays null until assigned from outside this class.
    /// </summary>
    public static DispatcherQueue AppDispatcherQueue { get; set; }

    private string selectedGenre;
    private string queryText;


    protected virtual void OnSearchQueryChanged() { }
    protected virtual void OnGenreFilterChanged() { }

    protected void RequestCopyToPC() {
        RequestedCopyToPC?.Invoke(this, EventArgs.Empty);
    }

    protected void RequestDeleteSelection() {
        RequestedDeleteSelection?.Invoke(this, EventArgs.Empty);
    }

    protected void RequestPlayback() {
        RequestedPlayback?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The three request events are static, so handlers stay attached across every page instance
    /// until removed; this drops all playback, copy-to-PC and delete-selection subscribers at once.
    /// </summary>
    public static void ResetEvents() {
        RequestedPlayback = null;
        RequestedCopyToPC = null;
        RequestedDeleteSelection = null;
    }
}
