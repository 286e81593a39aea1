/*
 * Builds the fixed catalogue of device features, pairing each feature's localized label with its
 * device functionality value, a WinUI icon symbol and the page type for that feature. Callers read
 * the static FeatureList property, and nothing is cached or shared between reads.
 */
using droid_transfer.Properties;
using was.droidtransfer.features;
using was.droidtransfer.features.calendars;
using was.droidtransfer.features.calllogs;
using was.droidtransfer.features.clipboard;
using was.droidtransfer.features.contacts;
using was.droidtransfer.features.files;
using was.droidtransfer.features.messaging.messages;
using was.droidtransfer.features.music;
using was.droidtransfer.features.photos;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Controls;

namespace droid_transfer.DeviceContent
{
    class FeatureListItems
    {
        /// <summary>
        /// Every get builds a new list of eight items, so a caller may reorder or remove entries
        /// without affecting other callers, at the cost of a new allocation on each read.
        /// </summary>
        public static List<FeatureListViewItemData> FeatureList
        {
            get
            {
                var featureList = new List<FeatureListViewItemData>();

                // Entries come back in the order they are added here, with Messages first and
                // Clipboard last.
                featureList.Add(new FeatureListViewItemData(Strings.Messages, EDeviceFunctionality.Messages, Symbol.Message, typeof(MessagesFeaturePage)));
                featureList.Add(new FeatureListViewItemData(Strings.Music, EDeviceFunctionality.Music, Symbol.MusicInfo, typeof(MusicFeaturePage)));
                featureList.Add(new FeatureListViewItemData(Strings.Photos, EDeviceFunctionality.Photos, Symbol.Pictures, typeof(PhotosFeaturePage)));
                featureList.Add(new FeatureListViewItemData(Strings.Calendars, EDeviceFunctionality.Calendars, Symbol.Calendar, typeof(CalendarsFeaturePage)));
                featureList.Add(new FeatureListViewItemData(Strings.Contacts, EDeviceFunctionality.Contacts, Symbol.Contact, typeof(ContactsFeaturePage)));
                featureList.Add(new FeatureListViewItemData(Strings.CallLogs, EDeviceFunctionality.CallLogs, Symbol.Phone, typeof(CallLogsFeaturePage)));
                featureList.Add(new FeatureListViewItemData(Strings.Files, EDeviceFunctionality.Files, Symbol.Document, typeof(FilesFeaturePage)));
                featureList.Add(new FeatureListViewItemData(Strings.Clipboard, EDeviceFunctionality.Clipboard, Symbol.Copy, typeof(ClipboardFeaturePage)));

                return featureList;
            }
        }
    }
}
