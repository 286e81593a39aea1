/*
 * Tells whether a FilesItemViewMode equals the view mode given as an integer string parameter, so
 * XAML can bind one mode per element.
 */
using Microsoft.UI.Xaml.Data;
using System;
using was.droidtransfer.features.files.data;

namespace was.droidtransfer.features.files.converters {
	class ViewModeMatchConverter : IValueConverter {
		public object Convert( object value , Type targetType , object parameter , string language ) {
			// With a parameter of "1", the result is true only for the member whose integer value
			// is 1. An empty or non-numeric parameter gives false.
			if( value is FilesItemViewMode  viewMode
				&&  parameter is string  p
				&&  0 < p  .Length
			)
				return int.TryParse( p , out int  parameterValue ) &&  parameterValue  ==  ( ( int ) viewMode );
			else
				return false;
		}

		public object ConvertBack(object value, Type targetType, object parameter, string language)
			=> throw new NotImplementedException();
	}
}
