using System.Net;

namespace FTP
{
    /// <summary>
    /// Delegates to be used throughout the FTP Engine
    /// </summary>
    public static class Delegates
    {
        /// <summary>
        /// Invoked when an operation needs login details; the handler returns the credentials to
        /// use.
        /// </summary>
        public delegate NetworkCredential RequestCredentialsHandler(object sender);
        public delegate void InformationHandler(object sender, InformationEventArgs args);
    }
}
