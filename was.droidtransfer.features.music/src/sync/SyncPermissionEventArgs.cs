using System;

namespace was.droidtransfer.features.music.sync
{
    /// <summary>
    /// Args for processing the permission fired when determining whether we should perform a certain sync operation
    /// </summary>
    public sealed class SyncPermissionEventArgs : EventArgs
    {
        /// <summary>
        /// Number of tracks to sync
        /// </summary>
        public int TrackCount => _trackCount;

        /// <summary>
        /// Whether we have permission to perform the sync
        /// </summary>
        public bool HasPermission
        {  get { return _hasPermission; } set { _hasPermission = value; } }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="trackCount">Number of tracks</param>
        public SyncPermissionEventArgs(int trackCount)
        {
            _trackCount = trackCount;
            // Handlers must set HasPermission to true; if none does, the sync is not allowed.
            _hasPermission = false; // default to no permission
        }

        private readonly int _trackCount;
        private bool _hasPermission;
    }
}
