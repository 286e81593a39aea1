/*
 * Holds a fixed batch of TrackDetail items for export, with an optional name. The constructors
 * copy the given tracks into a private list in order, and nothing else in the class adds or
 * removes any. Count, IsEmpty, the indexer and enumeration all read that same list.
 */
using System.Collections;
using System.Collections.Generic;
using was.droidtransfer.features.music.data;

namespace was.droidtransfer.features.music.export
{
    public class MusicExportContainer : IEnumerable<TrackDetail>
    {
        /// <summary>
        /// Set only by the three-argument constructor. With the other two constructors it stays
        /// null, so IsNamed is false.
        /// </summary>
        private readonly string _name;
        private readonly List<TrackDetail> _trackDetails = new List<TrackDetail>();

        /// <summary>
        /// An optional playlist  name associated with the batch.  
        /// </summary>
        public string Name
        {
            get
            {
                return this._name;
            }
        }

        public int Count
        {
            get
            {
                return this._trackDetails.Count;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return this._trackDetails.Count == 0;
            }
        }

        public bool IsNamed
        {
            get
            {
                // Only null and empty are treated as unnamed, so a name made of spaces counts as
                // named.
                return !string.IsNullOrEmpty(this.Name);
            }
        }

        public TrackDetail this[int index]
        {
            get
            {
                // Indexes straight into the list, so an index outside 0 to Count - 1 throws.
                return this._trackDetails[index];
            }
        }

        public MusicExportContainer(TrackDetail trackDetail)
        {
            _trackDetails.Add(trackDetail);
        }

        public MusicExportContainer(IEnumerable<TrackDetail> trackDetails)
        {
            // The tracks are copied into the list here, so later changes to the source sequence do
            // not affect the container.
            _trackDetails.AddRange(trackDetails);
        }

        public MusicExportContainer(string name, IEnumerable<TrackDetail> trackDetails)
        {
            _name = name;
            _trackDetails.AddRange(trackDetails);
        }

        public IEnumerator<TrackDetail> GetEnumerator()
        {
            return this._trackDetails.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
