namespace was.droidtransfer.features.music.sync
{
    /// <summary>
    /// Abstract base class for combining Android and source tracks
    /// Puts common code for creating MusicTracks into a single place
    /// </summary>
    /// <typeparam name="T0">Android track type</typeparam>
    /// <typeparam name="T1">Source track type</typeparam>
    internal abstract class TrackPair<T0, T1>
    {
        /// <summary>
        /// Both sides set means the track exists in both places, so PrimaryTrack gives null.
        /// </summary>
        public bool HasBothSources => firstSource != null && secondSource != null;

        /// <summary>
        /// Sets the Android track if it is not populated yet
        /// </summary>
        /// <param name="androidTrack">Android track</param>
        public void SetFirstSource(T0 androidTrack)
        {
            // The first value wins; later calls never overwrite a side that is already set.
            if (firstSource == null)
            {
                firstSource = androidTrack;
            }
        }

        /// <summary>
        /// Sets the source track if it is not populated yet
        /// </summary>
        /// <param name="sourceTrack">Source track</param>
        public void SetSecondSource(T1 sourceTrack)
        {
            if (secondSource == null)
            {
                secondSource = sourceTrack;
            }
        }

        /// <summary>
        /// Builds a track only when exactly one side is set; null when both or neither are.
        /// </summary>
        public MusicTrack PrimaryTrack
        {
            get
            {
                if (firstSource != null && secondSource == null)
                {
                    return CreateTrack(firstSource);
                }
                if (firstSource == null && secondSource != null)
                {
                    return CreateTrack(secondSource);
                }
                return null;
            }
        }

        /// <summary>
        /// Implemented by derivers to create a MusicTrack based on the Android track
        /// </summary>
        protected abstract MusicTrack CreateTrack(T0 nextAndroidTrack);

        /// <summary>
        /// Implemented by derivers to create a MusicTrack based on the source track
        /// </summary>
        protected abstract MusicTrack CreateTrack(T1 nextSourceTrack);

        /// <summary>
        /// Each constructor sets exactly one side; the other can be added later through its setter.
        /// </summary>
        protected TrackPair(T0 androidTrack)
        {
            firstSource = androidTrack;
        }

        protected TrackPair(T1 sourceTrack)
        {
            secondSource = sourceTrack;
        }

        protected T0 firstSource;
        protected T1 secondSource;
    }
}
