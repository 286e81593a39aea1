/*
 * Turns a boolean into an opacity: 1 when true, and 0.5 when false or when the value is not a
 * bool.
 */
using Microsoft.UI.Xaml.Data;
using System;

namespace was.droidtransfer.features.files.converters
{
	class BoolToOpacityConverter : IValueConverter
	{
		public Object Convert(
			Object value,
			Type targetType,
			Object parameter,
			String language)
		{
			if( value is Boolean isVisible )
				return isVisible
					? 1
					: 0.5;

			return 0.5;
		}

		/// <summary>
		/// The converter is one-way only.
		/// </summary>
		public Object ConvertBack(
			Object value,
			Type targetType,
			Object parameter,
			String language)
			=> throw new NotImplementedException();
	}
}
