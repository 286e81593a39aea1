/*
 * Small WinUI binding converters. One turns a flag into an opacity. The others turn a
 * MusicPlaybackState into an enabled flag, a play or pause glyph and a visibility. Each one treats
 * an unexpected input type as a neutral default.
 */
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml;
using System;
using was.droidtransfer.features.music.audio;

namespace was.droidtransfer.features.music.converters;

class BoolToOpacityConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, string language)
	{
		if (value is bool)
		{
			bool x = (bool)value;
			// True dims the element to 0.4; false or a non-bool keeps it fully opaque at 1.0.
			return x ? 0.4 : 1.0;
		}
		else
			return 1.0;
	}
	public object ConvertBack(object value, Type targetType, object parameter, string language)
	{
		return null;
	}
}
public class PlaybackStateToEnabledConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, string language)
	{
		// Enabled in every state except Buffering; a value that is not a state gives false.
		return value is MusicPlaybackState x && x != MusicPlaybackState.Buffering;
	}

	public object ConvertBack(object value, Type targetType, object parameter, string language)
	{
		throw new NotSupportedException();
	}
}

class PlaybackStateToLabelConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, string language)
	{
		if (value is MusicPlaybackState x)
			switch (x)
			{
				case MusicPlaybackState.Playing:
				case MusicPlaybackState.Buffering:
					// Playing and Buffering both show the pause glyph; every other state, and any
					// non-state value, falls through to the play glyph.
					return "" /*Pause*/;
			}
		return "" /*Play*/;
	}

	public object ConvertBack(object value, Type targetType, object parameter, string language)
	{
		throw new NotSupportedException();
	}
}

public class PlaybackStateToVisibilityConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, string language)
	{
		// Visible in every state except Stopped; a value that is not a state collapses the
		// element.
		return value is MusicPlaybackState x && x != MusicPlaybackState.Stopped ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
	}

	public object ConvertBack(object value, Type targetType, object parameter, string language)
	{
		throw new NotSupportedException();
	}
}
