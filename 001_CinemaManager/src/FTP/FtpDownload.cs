/*
 * Downloads one remote file over FTP on a background worker into a temporary file, then copies it
 * to its final place on request. DownloadFiles clears Complete and starts the worker, and OnDoWork
 * runs Download. Download builds the URI and makes up to three attempts through FtpGetFile, each
 * into a fresh temp file, reporting progress and messages through the base class. Once Complete is
 * true, SaveAs copies the temp file to the target path, waiting up to about ten seconds while the
 * target is locked, and then deletes the temp file. CancelAsync sets the cancellation flag and
 * aborts the request that FtpGetFile keeps in _request.
 */
using System;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;

namespace FTP
{
    public class FtpDownload : FtpBase
    {
        /// <summary>
        /// Bytes written so far in the current attempt, reset to 0 at the start of each attempt.
        /// </summary>
        private long m_currentFilePos = 0;
        /// <summary>
        /// Path of the current attempt's temp file, or null before the first attempt; SaveAs needs
        /// this file to still exist.
        /// </summary>
        private string m_tempFileName = null;

        public long CurrentFilePos
        {
            get { return m_currentFilePos; }
        }
        /// <summary>
        /// Keeps its previous value when the remote size is unknown, that is 0 or less.
        /// </summary>
        private int _percentComplete = 0;
        public int PercentComplete
        {
            get { return _percentComplete; }
        }
        /// <summary>
        /// Result of the last attempt made by Download.
        /// </summary>
        private bool m_complete = false;
        private bool _keepAlive = false;

        public FtpDownload(string ipAddress, FtpFileInfo ftpFileInfo) :
            base(ipAddress)
        {
            m_ftpFileInfo = ftpFileInfo;
        }

        public bool KeepAlive
        {
            set { _keepAlive = value; }
        }

        public string ParentDirectory
        {
            get { return m_ftpFileInfo.ParentDirectory; }
        }

        public FtpFileInfo GetFileInfo()
        {
            return m_ftpFileInfo;
        }
        public string Name
        {
            get { return m_ftpFileInfo.Name; }
        }

        public bool Complete
        {
            get { return m_complete; }
        }

        public void DownloadFiles()
        {
            m_complete = false;
            this.RunWorkerAsync();
        }


        /// <summary>
        /// Returns true only for a sharing violation, found from the low 16 bits of HResult being
        /// 32. Any other IOException, such as a missing file, returns false, and other exception
        /// types propagate.
        /// </summary>
        public bool CheckIfFileIsBeingUsed(string fileName)
        {
            try
            {
                using (File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.None)) { }
            }
            catch (IOException e)
            {
                Trace.WriteLine(ExceptionDetail.GetInfo(e), _ipAddress);
                if ((e.HResult & 0xFFFF) == 32)   // ERROR_SHARING_VIOLATION, whatever the message's language
                {
                    return true;
                }

            }
            return false;
        }

        public string TempFileName { get { return m_tempFileName; } }

        /// <summary>
        /// Throws when no temp file exists, which is the case before any download and after three
        /// failed attempts, because failed temp files are deleted. The temp file is deleted only
        /// after a successful copy, so a failed save can be tried again.
        /// </summary>
        public void SaveAs(string newFileName)
        {
            Trace.WriteLine("Save As New File: " + newFileName, _ipAddress);
            Trace.WriteLine("Save As Temp File: " + m_tempFileName, _ipAddress);
            if (m_tempFileName != null && File.Exists(m_tempFileName))
            {
               
                try
                {
                    DateTime t = DateTime.Now;
                    bool saved = false;
                    // A sharing violation on the target sleeps one second and retries. Once 10
                    // seconds have passed without a copy, an IOException is thrown; any other
                    // error is rethrown at once.
                    while (DateTime.Now.Subtract(t).TotalSeconds < 10)
                    {
                        try
                        {
                            FileInfo fi = new FileInfo(newFileName);
                            // Creates the missing target directory first; the copy overwrites an
                            // existing target file.
                            if (!fi.Directory.Exists)
                            {
                                fi.Directory.Create();
                            }

                            File.Copy(m_tempFileName, newFileName, true);
                            saved = true;
                            break;
                        }
                        catch (IOException e)
                        {
                            Trace.WriteLine(ExceptionDetail.GetInfo(e), _ipAddress);
                            if ((e.HResult & 0xFFFF) == 32)   // ERROR_SHARING_VIOLATION
                            {
                                System.Threading.Thread.Sleep(1000);
                            }
                            else
                            {
                                throw e;
                            }
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine(ExceptionDetail.GetInfo(e), _ipAddress);
                            throw e;
                        }
                    }
                    if (!saved)
                    {
                        throw new IOException("File still in use: " + newFileName);
                    }

                }
                catch (Exception e)
                {
                    Trace.WriteLine(ExceptionDetail.GetInfo(e), _ipAddress);
                    throw e;
                }
                this.ReportInformation("File Saved as " + newFileName);

                if (m_tempFileName != null && File.Exists(m_tempFileName))
                {
                    File.Delete(m_tempFileName);
                }



            }
            else
            {
                throw new Exception("File Download Not Completed");
            }
        }

        /// <summary>
        /// Declared with new, so it runs only through a reference typed as FtpDownload. Aborting
        /// the request makes a blocked GetResponse or Read throw a WebException with status
        /// RequestCanceled, which FtpGetFile turns into a false result. _request is null before the
        /// first attempt, and errors from Abort are ignored.
        /// </summary>
        public new void CancelAsync()
        {
            base.CancelAsync();
            if (_request != null)
            {
                try
                {
                    _request.Abort();
                }
                catch (Exception)
                {
                }
            }

        }

        /// <summary>
        /// Names the thread for trace output, runs the base handlers, then downloads synchronously
        /// on the worker thread.
        /// </summary>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            Thread.CurrentThread.Name = this.GetType().ToString();
            base.OnDoWork(e);
            this.Download();
        }

        public void Download()
        {
            // Cancellation is checked before and after building the URI, so a cancel issued early
            // avoids opening a connection.
            if (CancellationPending) return;


            string uri = this.BuildUri();
            if (CancellationPending) return;
            int attempts = 0;
            // The loop stops on the first success, after the third attempt, or on cancellation.
            // For example, two failures and then a success end with attempts at 3 and m_complete
            // true.
            do
            {
                attempts++;
                this.ReportProgress(0, "Attempt " + attempts + " Downloading " + uri);
                ReportInformation(" Attempt " + attempts + " Downloading " + uri);
                // Path.GetTempFileName creates an empty file and returns its full path, and
                // Path.Combine returns that rooted path unchanged.
                m_tempFileName = Path.Combine(Path.GetTempPath(), Path.GetTempFileName());
                Trace.WriteLine("Temp File: " + m_tempFileName, _ipAddress);

                m_complete = FtpGetFile(uri, m_tempFileName, m_ftpFileInfo.Size);
                if (!m_complete)
                {
                    ReportInformation("Download Failed, Retry!");
                    // The partial file is removed, but m_tempFileName still names it, so SaveAs
                    // throws until a later attempt succeeds.
                    File.Delete(m_tempFileName);
                }

            } while (!m_complete && attempts < 3 && !CancellationPending);

            if (CancellationPending)
            {
                return;
            }

        }

        /// <summary>
        /// Returns true only when the whole response stream was read without an exception. It uses
        /// passive mode, binary transfer, no proxy, and 60-second timeouts for the request and for
        /// each read.
        /// </summary>
        private bool FtpGetFile(string _uri, string _LocalFile, long fileLength)
        {
            bool success = false;
            try
            {
                ReportProgress(0, "Opening Connection");
                _request = (FtpWebRequest)WebRequest.Create(new Uri(_uri));
                _request.UsePassive = true; // true equals PASV
                _request.UseBinary = true;
                _request.Credentials = _credentials;
                _request.Method = WebRequestMethods.Ftp.DownloadFile;
                _request.Timeout = 60000;
                _request.Proxy = GlobalProxySelection.GetEmptyWebProxy();

                using (FtpWebResponse response = (FtpWebResponse)_request.GetResponse())
                {
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        using (FileStream fileStream = new FileStream(_LocalFile, FileMode.Create))
                        {
                            responseStream.ReadTimeout = 60000;

                            ReportProgress(0, "Retrieving File Contents");

                            byte[] buffer = new byte[BUFFER_SIZE];


                            long length = 0;
                            int readsize = 0;

                            m_currentFilePos = 0;


                            // Reads until Read returns 0 at the end of the stream; the last pass
                            // writes no bytes and reports progress once more.
                            do
                            {
                                readsize = responseStream.Read(buffer, 0, BUFFER_SIZE);
                                fileStream.Write(buffer, 0, readsize);
                                length += readsize;
                                m_currentFilePos += readsize;
                                if (fileLength > 0)
                                {
                                    // The product is computed as a long before the cast; for
                                    // example, 512 of 2048 bytes gives 25.
                                    _percentComplete = (int)(m_currentFilePos * 100 / fileLength);
                                }
                                ReportProgress(_percentComplete, string.Format("Retrieving File Contents ({0:0,0}) bytes", length));
                            } while (readsize != 0);

                            responseStream.Close();
                            fileStream.Flush();
                            fileStream.Close();

                            this.ReportProgress(100, "Retrieved File Contents");

                            responseStream.Close();
                            response.Close();
                        }
                    }
                }

                success = true;
            }
            catch (Exception ex)
            {
                ReportInformation(ExceptionDetail.GetInfo(ex), SourceLevels.Error);
                this.ReportProgress(-1, ExceptionDetail.GetInfo(ex));
                // A NotLoggedIn reply calls GetCredentials before the next attempt, and a
                // cancelled request returns false at once. Any other error also returns false, so
                // Download may retry.
                if (ex is WebException)
                {
                    WebException wex = (WebException)ex;
                    if (wex.Response != null &&
                        ((FtpWebResponse)wex.Response).StatusCode == FtpStatusCode.NotLoggedIn)
                    {
                        this.GetCredentials();
                    }
                    else if (wex.Status == WebExceptionStatus.RequestCanceled)
                    {
                        return false;
                    }
                }

            }

            return success;
        }
    }
}
