using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Net;

namespace FTP
{
  /// <summary>
  /// Runs FTP work on a BackgroundWorker with cancellation and progress reporting enabled.
  /// </summary>
  public class FtpBase: BackgroundWorker
  {
    protected const int BUFFER_SIZE = 2048;

    #region Protected Member Variables
    protected FtpFileInfo m_ftpFileInfo = null;
    /// <summary>
    /// These defaults stay in use until GetCredentials replaces them.
    /// </summary>
    protected NetworkCredential _credentials = new NetworkCredential("<username>", "<password>");
    protected string _ipAddress = null;
    protected FtpWebRequest _request = null;
    #endregion
    

    #region emitInformation

    #region Delegates
    public event Delegates.InformationHandler Information;
    #endregion

    protected void ReportInformation(string message)
    {
      ReportInformation(message, SourceLevels.Information);
    }

    protected void ReportInformation(string message, SourceLevels level)
    {
      // Off suppresses only the Trace output; Information listeners are still raised.
      if (level != SourceLevels.Off)
      {
        Trace.WriteLine(message, _ipAddress);
      }
      if (Information != null)
      {
        Information(this, new InformationEventArgs(message, level));
      }
    }
    #endregion emitInformation

    public event Delegates.RequestCredentialsHandler RequestCredentials;

    public NetworkCredential Credentials
    {
      get { return _credentials; }
      set { _credentials = value; }
    }

    public string IpAddress
    {
      get { return _ipAddress; }
    }

    public FtpBase(string ipAddress)
    {
      _ipAddress = ipAddress;
      this.WorkerSupportsCancellation = true;
      this.WorkerReportsProgress = true;
    }

    /// <summary>
    /// Returns false when no handler is attached or the handler returns null. In both cases
    /// Credentials is left unchanged.
    /// </summary>
    protected bool GetCredentials()
    {
      if (RequestCredentials != null)
      {
        NetworkCredential credentials = RequestCredentials(this);
        if (credentials != null)
        {
          Credentials = credentials;
        }
        else
        {
          // User canceled entering credentials.
          return false;
        }
      }
      else
      {
        // no Request Credentials event handler attached
        ReportInformation("No Request Credentials event listener attached");
        return false;
      }
      return true;
    }

    protected string BuildUri()
    {
      // ftp://<server ip addr>/dir/filename.ext
      // ftp://<server ip addr>/dir
      // ftp://<server ip addr>/filename/ext
      string uriString = "ftp://" + _ipAddress;
      // ensure that the ip address ends with a single /
      uriString = uriString.Trim(new char[] { '/' });
      
      if (m_ftpFileInfo.ParentDirectory != null)
      {
        // This writes the trimmed value back into m_ftpFileInfo, changing the caller's object.
        m_ftpFileInfo.ParentDirectory = m_ftpFileInfo.ParentDirectory.Trim(new char[] { '/' });
      }

      uriString += "/";
      if (m_ftpFileInfo.ParentDirectory != null && !m_ftpFileInfo.ParentDirectory.Equals(string.Empty))
      {
        uriString += m_ftpFileInfo.ParentDirectory.TrimStart(new char[] { '/' });
      }

      if (!uriString.EndsWith("/")) uriString += "/";

      if (m_ftpFileInfo.Name != null && !m_ftpFileInfo.Name.Equals(string.Empty))
      {
        // If we don't know what the file name is then we are not going to add any file
        // name or extension. Otherwise, we will get prompts to see if we want to overwrite
        // the file that was just transferred.
        uriString += m_ftpFileInfo.Name;
      }
      return uriString;
    }
  }
}
