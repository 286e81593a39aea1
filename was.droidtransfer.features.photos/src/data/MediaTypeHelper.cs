using System.Collections.Generic;
using System.Linq;

namespace was.droidtransfer.features.photos.data;

using ExtensionsHelper = was.droidtransfer.features.data.MediaFileExtensions;

/// <summary>
/// Defines file extensions helpers, specifically for photos/videos.
/// </summary>
internal static class MediaTypeHelper
{
    #region Public properties

    /// <summary>
    /// Gets all image and video file extensions
    /// </summary>
    public static IEnumerable<string> AllMediaExtensions => MediaTypeHelper.ImageFileExtensions.Concat(MediaTypeHelper.VideoFileExtensions);

    /// <summary>
    /// Gets all image file extensions
    /// </summary>
    public static IEnumerable<string> ImageFileExtensions => ExtensionsHelper.ImageExtensions;

    /// <summary>
    /// Gets all video file extensions
    /// </summary>
    public static IEnumerable<string> VideoFileExtensions => ExtensionsHelper.VideoExtensions;
    #endregion

    #region Public methods

    /// <summary>
    /// Returns a value indicating whether the <paramref name="extension"/> matches image and video file extensions
    /// </summary>
    /// <param name="extension">Extension to filter</param>
    /// <returns>Returns <see langword="true" /> if the <paramref name="extension"/> matches a supported file extension; otherwise <see langword="false" />.</returns>
    public static bool IsSupportedMediaExtension(string extension)
    {
        // Null, empty or blank input returns false before ToLower runs, which avoids a null
        // dereference. Only the argument is lowercased, so this matches only if the helper lists
        // lowercase entries in the same form as the callers pass, for example with or without the
        // leading dot. AllMediaExtensions concatenates both lists again on every call.
        return !string.IsNullOrWhiteSpace(extension) && MediaTypeHelper.AllMediaExtensions.Contains(extension.ToLower());
    }

    /// <summary>
    /// Returns a value indicating whether the <paramref name="extension"/> matches image file extensions
    /// </summary>
    /// <param name="extension">Extension to filter</param>
    /// <returns>Returns <see langword="true" /> if the <paramref name="extension"/> matches a supported file extension; otherwise <see langword="false" />.</returns>
    public static bool IsImageExtension(string extension)
    {
        // This follows the same rule as IsSupportedMediaExtension. ToLower uses the current
        // culture, so the lowercased value can differ between cultures for some letters.
        return !string.IsNullOrWhiteSpace(extension) && MediaTypeHelper.ImageFileExtensions.Contains(extension.ToLower());
    }

    /// <summary>
    /// Returns a value indicating whether the <paramref name="extension"/> matches video file extensions
    /// </summary>
    /// <param name="extension">Extension to filter</param>
    /// <returns>Returns <see langword="true" /> if the <paramref name="extension"/> matches a supported file extension; otherwise <see langword="false" />.</returns>
    public static bool IsVideoExtension(string extension)
    {
        // This follows the same rule as IsSupportedMediaExtension. An extension found in both
        // lists makes IsImageExtension and IsVideoExtension both true.
        return !string.IsNullOrWhiteSpace(extension) && MediaTypeHelper.VideoFileExtensions.Contains(extension.ToLower());
    }
    #endregion
}
