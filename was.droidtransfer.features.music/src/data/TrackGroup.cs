/*
 * Pairs a key with a list of tracks so a grouped set can serve both as a List and as an IGrouping.
 * Each constructor copies the given tracks into the list when it runs.
 */
using System.Collections.Generic;
using System.Linq;

namespace was.droidtransfer.features.music.data
{
    /// <summary>
    /// Used to group TrackDetails by a specified key.
    /// </summary>
    class TrackGroup : List<TrackDetail>, IGrouping<object, TrackDetail>
    {
        private readonly object _key;

        public object Key
        {
            get { return _key; }
        }

        public TrackGroup(IGrouping<object, TrackDetail> o)
            : base(o)
        {
            _key = o.Key;
        }

        /// <summary>
        /// The char key, such as a first letter, is boxed into the object key.
        /// </summary>
        public TrackGroup(IGrouping<char, TrackDetail> o)
            : base(o)
        {
            _key = o.Key;
        }

        public TrackGroup(object key, IEnumerable<TrackDetail> items)
            : base(items)
        {
            _key = key;
        }
    }
}
