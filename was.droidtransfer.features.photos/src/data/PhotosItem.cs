using System;
using was.android.connect.common.media;
using was.droidtransfer.features.data;

namespace was.droidtransfer.features.photos.data;
/// <summary>
/// Photos/Videos item
/// </summary>
public class PhotosItem : IClientFile
{
    #region Public properties

    /// <summary>
    /// Gets unique identifier.
    /// </summary>
    /// <value>Unique identifier</value>
    public long Id { get; }

    /// <summary>
    /// Gets item's name
    /// </summary>
    /// <value>Name of the item</value>
    public string Name { get; }

    /// <summary>
    /// Gets the data path
    /// </summary>
    /// <value>Path to item on the device</value>
    public string DataPath { get; }

    /// <summary>
    /// Gets item's size in bytes
    /// </summary>
    /// <value>Size of the item</value>
    public long Size { get; }

    /// <summary>
    /// Gets album's name
    /// </summary>
    /// <value>Name of the corresponding album</value>
    public string AlbumName { get; }

    /// <summary>
    /// Gets the date the image was taken (UTC)
    /// </summary>
    /// <value>The UTC date and time the image/video was taken.</value>
    public DateTime DateUtc { get; }

    /// <summary>
    /// Gets the date the image was taken (local timezone)
    /// </summary>
    /// <value>The date and time (according to local timezone) the image/video was taken.</value>
    public DateTime Date => this.DateUtc == default ? default : this.DateUtc.ToLocalTime();

    /// <summary>
    /// Gets the orientation of the image.
    /// </summary>
    public int Orientation { get; }

    /// <summary>
    /// Gets a value indicating whether this image/video belongs to internal storage
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is internal; otherwise, <c>false</c>.
    ///   <c>false</c> indicates it belongs to a media storage on the device (and possibly removable)
    /// </value>
    public bool IsInternal { get; }

    /// <summary>
    /// Gets a value indicating whether this instance represents a video item
    /// </summary>
    public bool IsVideo { get; }

    /// <summary>
    /// Gets a value indicating whether this item refers to a HEIC file (applies to images)
    /// </summary>
    public bool IsHEIC => Name.EndsWith(".heif", StringComparison.OrdinalIgnoreCase) || Name.EndsWith(".heic", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets a value indicating whether this item refers to a RAW file (applies to images)
    /// </summary>
    public bool IsRAW => Name.EndsWith(".raw", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets or sets a value indicating whether this item is marked for deletion
    /// </summary>
    public bool IsMarkedForDeletion { get; set; }

    /// <summary>
    /// Gets the date the file was last modified, in seconds since the Unix epoch (0 when unknown); the
    /// thumbnail cache keys on it.
    /// </summary>
    public long DateModified { get; }
    #endregion

    #region Constructor and destructor

    /// <summary>
    /// Initializes a new instance of the <see cref="PhotosItem" /> class
    /// </summary>
    /// <param name="photoMediaEntry">Input data</param>
    public PhotosItem(PhotoMediaEntry photoMediaEntry)
        : this((MediaEntry)photoMediaEntry)
    {
        // A missing bucket name falls back to a localized placeholder, so AlbumName is never null
        // for photos.
        this.AlbumName = photoMediaEntry.BucketDisplayName ?? Properties.Resources.DirectoryUnknown;
        this.Orientation = photoMediaEntry.Orientation;
        this.DateModified = photoMediaEntry.DateModified;

        // DateTaken is in milliseconds and DateModified is in seconds since the Unix epoch, so
        // they need different Add calls. For example, DateTaken 1000 gives 00:00:01 UTC. If
        // neither value is positive, DateUtc stays default, and Date then also returns default
        // instead of converting the minimum value to local time.
        this.DateUtc = photoMediaEntry.DateTaken > 0
            ? DateTime.UnixEpoch.AddMilliseconds(photoMediaEntry.DateTaken)
            : (photoMediaEntry.DateModified > 0 ? DateTime.UnixEpoch.AddSeconds(photoMediaEntry.DateModified) : default);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PhotosItem" /> class
    /// </summary>
    /// <param name="videoMediaEntry">Input data</param>
    public PhotosItem(VideoMediaEntry videoMediaEntry)
        :this((MediaEntry)videoMediaEntry)
    {
        // This is the only place that sets IsVideo. Items built from photo entries keep false, and
        // Orientation keeps 0.
        this.IsVideo = true;
        this.AlbumName = videoMediaEntry.BucketDisplayName ?? Properties.Resources.DirectoryUnknown;
        this.DateModified = videoMediaEntry.DateModified;

        // This uses the same fallback order and units as the photo constructor.
        this.DateUtc = videoMediaEntry.DateTaken > 0
            ? DateTime.UnixEpoch.AddMilliseconds(videoMediaEntry.DateTaken)
            : (videoMediaEntry.DateModified > 0 ? DateTime.UnixEpoch.AddSeconds(videoMediaEntry.DateModified) : default);
    }

    /// <summary>
    /// The public constructors run this shared part first, so their own assignments come after it.
    /// </summary>
    private PhotosItem(MediaEntry entry)
    {
        this.Id = entry.Id;
        // Name is never null here, because the IsHEIC and IsRAW checks call EndsWith on it.
        this.Name = entry.DisplayName ?? Properties.Resources.FileUnknown;
        // DataPath is copied without a null fallback, unlike Name.
        this.DataPath = entry.DataPath;
        this.IsInternal = entry.IsInternal;
        this.Size = entry.Size;
    }

    #endregion
}
