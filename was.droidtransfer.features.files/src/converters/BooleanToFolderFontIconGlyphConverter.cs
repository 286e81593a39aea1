/*
 * Picks the resource string with id 23114 for a boxed true, and the one with id 23076 for false,
 * null or any other value. Converting back throws.
 */
using Microsoft.UI.Xaml.Data;
using System;

namespace was.droidtransfer.features.files.converters
{
	public class BooleanToFolderFontIconGlyphConverter : IValueConverter
	{
		public object Convert( object value , Type targetType , object parameter , string language )
		{
			if( value is Boolean
				&&  ( bool ) value
			)
				return StringResources.GetString( 23114 );
			else
				return StringResources.GetString( 23076 );
		}

		public object ConvertBack( object value , Type targetType , object parameter , string language )
			=> throw new NotImplementedException();
	}
}
