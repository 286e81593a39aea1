/*
 * Carries a track and its cache status to MediaCache event handlers. Track and status are fixed at
 * construction; SkipItem starts false and is writable so a WillCacheItem handler can make the loop
 * drop the track.
 */
namespace was.droidtransfer.features.music.audio
{
    using System;
    using was.droidtransfer.features.music.data;

    public class MediaCacheItemEventArgs : EventArgs
    {
        private readonly TrackDetail mediaItem;
        private readonly EMediaCacheStatus status;
        private bool skipItem;

        public TrackDetail TrackDetail => this.mediaItem;

        public EMediaCacheStatus Status => this.status;

        public bool SkipItem { get => this.skipItem; set => this.skipItem = value; }

        public MediaCacheItemEventArgs(TrackDetail mediaItem, EMediaCacheStatus status)
        {
            this.mediaItem = mediaItem;
            this.status = status;
        }
    }
}
