/*
 * Holds an FTP server address, its credentials and the current FtpWebRequest. It can ask the
 * caller for credentials and abort a request in progress. No request is created here: Request is
 * set from outside, and Abort acts on whatever was set.
 */
using System;
using System.Diagnostics;
using System.Net;

namespace FTP
{
  public class FtpClient
  {
    #region Public Member Variables

    public delegate bool RequestCredentialsHandler(string ipAddress, NetworkCredential credentials);
    public event RequestCredentialsHandler RequestCredentials;

    public FtpWebRequest Request
    {
      get { return m_request; }

      set { m_request = value; }
    }

    public NetworkCredential Credentials
    {
      get { return m_credentials; }

      set { m_credentials = value; }
    }
    #endregion

    #region Internal Member Variables

    protected string m_ipAddress = null;
    protected FtpWebRequest m_request = null;
    protected NetworkCredential m_credentials = new NetworkCredential("<username>", "<password>");

    #endregion

    #region Construction

    public FtpClient(string ipAddress)
    {
      m_ipAddress = ipAddress;
    }

    #endregion

    public string IpAddress
    {
      get { return m_ipAddress; }
    }

    /// <summary>
    /// The handler gets the same credential object and may fill it in; false means the caller
    /// declined and null is returned, while having no handler throws.
    /// </summary>
    public virtual NetworkCredential RequestCredentialsEx()
    {
      if (RequestCredentials != null)
      {
        bool validUserNameAndPassword = RequestCredentials(m_ipAddress, m_credentials);
        if (!validUserNameAndPassword)
        {
          return null;
        }
      }
      else
      {
        throw new Exception("Credentials Required");
      }
      return m_credentials;
    }

    #region Common FTP Methods

    #region Abort
    /// <summary>
    /// Does nothing when no request is set; exceptions from aborting are traced under the server
    /// address and not rethrown.
    /// </summary>
    public void Abort()
    {
      if (m_request != null)
      {
        try
        {
          m_request.Abort();
        }
        catch (Exception ex)
        {
          Trace.WriteLine(ex.ToString(), m_ipAddress);
        }
      }
    }
    #endregion

    #endregion
  }
}
