/*
 * Uploads one local file to an FTP server in the background and retries a failed transfer.
 * UploadFile records the path, clears Complete and starts the inherited worker. OnDoWork builds
 * the target URI and calls FtpPutFile up to three times, stopping early on success or
 * cancellation. FtpPutFile streams the file in BUFFER_SIZE chunks while reporting progress text
 * and a percentage, then reads the server response to finish the transfer. CancelAsync both raises
 * the cancel flag and aborts the live request, so a transfer blocked in a write also ends.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.IO;

namespace FTP
{
    /// <summary>
    /// Simple upload event
    /// </summary>
    public class FtpUpload : FtpBase
    {

        /// <summary>
        /// Local File Name to upload
        /// </summary>
        public string LocalFile
        {
            get { return m_localFileName; }
        }

        /// <summary>
        /// Percent of file uploaded
        /// </summary>
        public int PercentComplete
        {
            get { return _percentComplete; }
        }
        private string m_localFileName = string.Empty;
        private int _percentComplete = 0;
        /// <summary>
        /// Set by each attempt in OnDoWork; it stays false until an attempt succeeds.
        /// </summary>
        private bool m_complete = false;
        private bool _keepAlive = false;

        /// <summary>
        /// Simple constructor
        /// </summary>
        /// <param name="ipAddress">IP address of the host</param>
        /// <param name="ftpFileInfo">Info for a file or directory</param>
        public FtpUpload(string ipAddress, FtpFileInfo ftpFileInfo)
            : base(ipAddress)
        {
            m_ftpFileInfo = ftpFileInfo;
        }

        public bool KeepAlive
        {
            set { _keepAlive = value; }
        }

        /// <summary>
        /// Info about the remote files
        /// </summary>
        public FtpFileInfo FtpFileInfo
        {
            get { return m_ftpFileInfo; }
        }

        /// <summary>
        /// Check if the upload is complete or interrupted
        /// </summary>
        public bool Complete
        {
            get { return m_complete; }
        }

        /// <summary>
        /// Upload the selected file to the server, without blocking
        /// </summary>
        /// <param name="localFileName">Path of the local file</param>
        public void UploadFile(string localFileName)
        {
            // Must be set before the worker starts, because OnDoWork reads the path from this
            // field rather than from a parameter.
            m_localFileName = localFileName;
            m_complete = false;
            RunWorkerAsync();
        }

        /// <summary>
        /// This declaration hides the inherited CancelAsync rather than overriding it, so the abort
        /// runs only when the call is made through an FtpUpload reference.
        /// </summary>
        public void CancelAsync()
        {
            base.CancelAsync();
            if (_request != null)
            {
                try
                {
                    // Aborting makes a pending write or GetResponse fail with RequestCanceled,
                    // which FtpPutFile treats as a failed attempt. The retry loop then stops on
                    // CancellationPending. Errors from the abort itself are ignored.
                    _request.Abort();
                }
                catch (System.Exception)
                {

                }
            }
        }
        /// <summary>
        /// Internal method to process the request
        /// </summary>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            base.OnDoWork(e);
            // Cancellation is checked between steps, so a cancel that arrives before the transfer
            // starts avoids any network work.
            if (CancellationPending) return;

            string uri = BuildUri();
            if (CancellationPending) return;

            ReportInformation("Uploading " + uri);
            int n = 0;
            // Example: two failures then a success give attempts 1, 2 and 3 with Complete true.
            // Three failures leave Complete false with n at 3, which ends the loop.
            do
            {
                n++;
                ReportProgress(0, "Attempt " + n.ToString() + " Uploading " + uri);
                ReportInformation(" Attempt " + n.ToString() + " Uploading " + uri);

                m_complete = FtpPutFile(uri, m_localFileName);

                if (!m_complete) ReportInformation("Upload Failed, Retry!");

            } while (!m_complete && n < 3 && !CancellationPending);
        }

        private bool FtpPutFile(string _uri, string _LocalFile)
        {
            bool retVal = false;
            try
            {

                // Held as a double so the percentage below uses floating division and the counts
                // format with thousands separators.
                double numBytes = new FileInfo(_LocalFile).Length;

                ReportProgress(0, string.Format("Sending File Contents (0 / {0:0,0}) bytes", numBytes));
                _request = (FtpWebRequest)WebRequest.Create(new Uri(_uri));
                _request.UsePassive = true;
                _request.UseBinary = true;
                _request.Credentials = _credentials;
                _request.Method = WebRequestMethods.Ftp.UploadFile;
                _request.Timeout = 60000;
                // The empty proxy makes the request connect directly rather than through a
                // configured proxy.
                _request.Proxy = GlobalProxySelection.GetEmptyWebProxy();
                // send contents
                using (Stream data = _request.GetRequestStream())
                {
                    using (FileStream fs = new FileStream(_LocalFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        data.WriteTimeout = 60000;
                        byte[] buffer = new byte[BUFFER_SIZE];
                        int contentLen;
                        int addVal = 0;
                        // read from file and write to ftp stream
                        do
                        {
                            // The final read returns 0, so one zero-length write and one more
                            // progress report happen before the loop ends.
                            contentLen = fs.Read(buffer, 0, BUFFER_SIZE);
                            data.Write(buffer, 0, contentLen);
                            addVal += contentLen;
                            // Skipped for an empty file to avoid division by zero; the percentage
                            // then keeps its previous value. Example: 1,000,000 of 2,500,000 bytes
                            // gives 40.
                            if (numBytes > 0)
                            {
                                _percentComplete = (int)(((double)addVal * 100) / numBytes);
                            }
                            ReportProgress(_percentComplete, string.Format("Sending File Contents ({0:0,0} / {1:0,0}) bytes", addVal, numBytes));
                        }
                        while (contentLen != 0);

                        fs.Close();
                        data.Flush();
                        data.Close();

                        ReportProgress(100, "Sent File Contents");
                    }
                }

                // Getting the response confirms that the server accepted the upload. A failure
                // status surfaces here as a WebException.
                using (FtpWebResponse response = (FtpWebResponse)_request.GetResponse())
                {
                    using (Stream rspStream = response.GetResponseStream())
                    {
                        rspStream.Close();
                        response.Close();
                    }
                }
                retVal = true;
            }
            catch (System.Exception ex)
            {
                ReportInformation(ExceptionDetail.GetInfo(ex), System.Diagnostics.SourceLevels.Error);
                ReportProgress(-1, ExceptionDetail.GetInfo(ex));

                // Only two WebException cases are singled out. Every other error also leads to a
                // false result, and OnDoWork decides whether to retry.
                if (ex is System.Net.WebException)
                {
                    System.Net.WebException wex = (System.Net.WebException)ex;
                    if (wex.Response != null && ((System.Net.FtpWebResponse)wex.Response).StatusCode == System.Net.FtpStatusCode.NotLoggedIn)
                    {
                        // New credentials are requested through the inherited GetCredentials. The
                        // attempt still returns false, leaving the retry decision to OnDoWork.
                        GetCredentials();
                    }
                    else if (wex.Status == WebExceptionStatus.RequestCanceled)
                    {
                        return false;
                    }
                }

            }
            return retVal;
        }
    }
}
