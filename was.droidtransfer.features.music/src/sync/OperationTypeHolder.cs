namespace was.droidtransfer.features.music.sync
{
    /// <summary>
    /// Args for our operation type event
    /// </summary>
    internal sealed class OperationTypeHolder
    {
        /// <summary>
        /// New operation type
        /// </summary>
        public MusicSyncOperationType OperationType => operationType;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="operationType"></param>
        public OperationTypeHolder(MusicSyncOperationType operationType)
        {
            // Immutable; one instance carries a single change of operation type.
            this.operationType = operationType;
        }

        private readonly MusicSyncOperationType operationType;
    }

}
