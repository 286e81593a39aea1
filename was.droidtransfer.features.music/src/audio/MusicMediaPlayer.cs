/*
 * Lists player states and media-cache outcomes, and under the data namespace adds a delegate for
 * operation-change notices and a one-method interface for cancelling an operation.
 */
namespace was.droidtransfer.features.music.audio
{

        public enum MusicPlaybackState
        { 
     		  Stopped,
              Playing,
              Paused,
             Buffering,
        }

    public enum EMediaCacheStatus
    {
        Pending,
        Cached,
        Failed,
    }
}

namespace was.droidtransfer.features.music.data
{

    internal delegate void OperationChangedHandler(object obj, StringSequenceHolder args);

        internal interface ICancellableOperation
        {

            void CancelOperation();

        }
}
