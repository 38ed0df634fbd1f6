using System;

namespace FTP
{
    /// <summary>
    /// Base FTP Event For Job Processing
    /// </summary>
    public interface FtpEvent
    {
        /// <summary>
        /// Start the event
        /// </summary>
        /// <param name="action">Current Action A.K.A. Uploading, Downloading </param>
        /// <param name="fileName">File Name</param>
        void FtpEventStart(string action,  string fileName);

        /// <summary>
        /// Update the Overall Progress of the Event
        /// </summary>
        /// <param name="step">Steps the event has progressed</param>
        /// <param name="steps">Total steps of this event</param>
        void UpdateOverallProgress(Int32 step, Int32 steps);

        /// <summary>
        /// Update the Event Progress
        /// </summary>
        /// <param name="bytesComplete">Bytes that have been completed</param>
        /// <param name="totalBytes">Total bytes to complete</param>
        void UpdateFtpEvent(Int64 bytesComplete,  Int64 totalBytes);

        /// <summary>
        /// Mark the Event as Done
        /// </summary>
        void FtpEventDone();
    }
}
