namespace was.droidtransfer.features.data
{
    /// <summary>
    /// Define a structure for the progress events
    /// </summary>
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);

    /// <summary>
    /// Interface to implement a report progress
    /// </summary>
    public interface IReportProgress
    {
        /// <summary>
        /// Occurs when progress is made.
        /// </summary>
        event ProgressEventHandler Progressed;
    }
}
