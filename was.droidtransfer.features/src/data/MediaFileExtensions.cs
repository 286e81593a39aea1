/*
 * Lists the image, video and audio extensions the app handles, each with its leading dot, and
 * checks a given extension against them. Each check rejects null or whitespace and lowercases the
 * input before an exact match, so ".MP4" matches but "mp4" without the dot does not.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace was.droidtransfer.features.data
{
	public static class MediaFileExtensions
	{
		private static readonly string[] IMAGE_EXTENSIONS = new string[] { ".png", ".jpg", ".gif", ".jpeg", ".raw", ".bmp", ".tiff", ".svg" };
		private static readonly string[] VIDEO_EXTENSIONS = new string[] { ".mp4", ".avi", ".wmv", ".mov", ".flw" };
		private static readonly string[] AUDIO_EXTENSIONS = new string[] { ".mp3", ".flac", ".aac", ".amr", ".ogg" };

		/// <summary>
		/// Builds a new concatenated sequence on each access, in the order image, video, audio.
		/// </summary>
		public static IEnumerable<string> Extensions => IMAGE_EXTENSIONS.Concat(VIDEO_EXTENSIONS).Concat(AUDIO_EXTENSIONS);
		public static IEnumerable<string> AudioExtensions => AUDIO_EXTENSIONS;
		public static IEnumerable<string> ImageExtensions => IMAGE_EXTENSIONS;
		public static IEnumerable<string> VideoExtensions => VIDEO_EXTENSIONS;

		public static bool IsSupportedExtension(string? extension)
		{
			return !string.IsNullOrWhiteSpace(extension) && Extensions.Contains(extension.ToLower());
		}

		public static bool IsSupportedImageExtension(string? extension)
		{
			return !string.IsNullOrWhiteSpace(extension) && IMAGE_EXTENSIONS.Contains(extension.ToLower());
		}

		public static bool IsSupportedVideoExtension(string? extension)
		{
			return !string.IsNullOrWhiteSpace(extension) && VIDEO_EXTENSIONS.Contains(extension.ToLower());
		}

		public static bool IsSupportedAudioExtension(string? extension)
		{
			return !string.IsNullOrWhiteSpace(extension) && AUDIO_EXTENSIONS.Contains(extension.ToLower());
		}
	}
}
