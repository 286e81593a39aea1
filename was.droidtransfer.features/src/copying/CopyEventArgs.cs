/*
 * Carries the details of one copy step to event handlers: status, destination, title, item
 * position and a cancel flag. Every property is a plain settable field with no checks, so a
 * handler can change the values it receives.
 */
namespace was.droidtransfer.features.copying
{
    using System;
    using was.std.android.contacts.data;

    public class CopyEventArgs : EventArgs
    {
        private ECopyStatus copyStatus;
        private string destinationPath;
        private string title;
        private int itemIndex;
        private int maximumItemIndex;
        private bool shouldCancel;

        /// <summary>
        /// Only the destination is set here; CopyStatus starts at the enum's zero value, Title is
        /// null, both indexes are 0 and ShouldCancel is false.
        /// </summary>
        public CopyEventArgs(string destination) => this.DestinationPath = destination;

        public ECopyStatus CopyStatus
        {
            get { return this.copyStatus; }
            set { this.copyStatus = value; }
        }

        public string DestinationPath
        {
            get { return destinationPath; }
            set { destinationPath = value; }
        }

        public string Title
        {
            get { return title; }
            set { this.title = value; }
        }

        public int ItemIndex
        {
            get { return itemIndex; }
            set { this.itemIndex = value; }
        }

        public int MaximumItemIndex
        {
            get { return maximumItemIndex; }
            set { this.maximumItemIndex = value; }
        }

        public bool ShouldCancel
        {
            get { return this.shouldCancel; }
            set { this.shouldCancel = value; }
        }
    }
}
