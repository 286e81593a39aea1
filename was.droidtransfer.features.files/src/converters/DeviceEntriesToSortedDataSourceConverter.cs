/*
 * Turns a bound collection of device entries into a SortedSet ordered by
 * DeviceEntryComparer.ForUIDisplay. It can filter to folders only and can drop hidden entries
 * first.
 */
using was.droidtransfer.features.files.data;
using Microsoft.UI.Xaml.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace was.droidtransfer.features.files.converters {
    public class DeviceEntriesToSortedDataSourceConverter : IValueConverter {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            string language ) {
            IEnumerable<IDeviceEntry>?  e   = null;

            // Only a parameter equal to resource string 23110 restricts the result to DeviceFolder
            // entries.
            if( parameter is string  p   &&  p  ==  StringResources.GetString( 23110 ) )
                e   = ( value
                        as  IEnumerable<IDeviceEntry> )
                        ?.Where( entry  =>  entry is DeviceFolder );
            else
                e   = value
                        as  IEnumerable<IDeviceEntry>;

            // Any value that is not an IEnumerable<IDeviceEntry>, including null, yields null.
            if( e   is  null )
                return  null;

            // The static ShowHiddenFiles setting is read on each conversion.
            if( !FilesSettingsPage.ShowHiddenFiles )
                e   = e.Where( e  =>  !e.IsHidden  );

            // SortedSet silently drops any entry that the comparer ranks equal to one it already
            // holds.
            return  new SortedSet<IDeviceEntry>(
                                                e
                                                , DeviceEntryComparer.ForUIDisplay
                                                );
        }

        public object ConvertBack( object value , Type targetType , object parameter , string language )
            => throw new System.NotImplementedException();
    }
}
