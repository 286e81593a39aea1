/*
 * Shows a DeviceFile's size formatted by the ToFormattedFileSize extension.
 */
using Microsoft.UI.Xaml.Data;
using System;
using was.droidtransfer.features.extensions;
using was.droidtransfer.features.files.data;

namespace was.droidtransfer.features.files.converters {
	class FileSizeConverter : IValueConverter {
		public Object Convert(
			Object value,
			Type targetType,
			Object parameter,
			String language) {
            // A size of zero or less, or a value that is not a DeviceFile, gives an empty string.
            if( value is DeviceFile  file       &&
                0 < ( file.Size ) )
                return  ( file.Size )  .ToFormattedFileSize();
            else
                return  String.Empty;
        }

		public Object ConvertBack(
			Object value,
			Type targetType,
			Object parameter,
			String language)
			=> throw new NotImplementedException();
	}
}
