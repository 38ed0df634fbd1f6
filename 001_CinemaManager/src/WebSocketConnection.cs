/*
 * Serves one WebSocket client over a TcpClient on its own background thread. start launches
 * HandleConnection, which reads the client's HTTP upgrade headers into _header. It then loops
 * reading frames, decoding each payload as ASCII and raising OnMessage with it. sendFrame writes a
 * text frame back on the same stream, and sendServerHandshake builds the upgrade reply from the
 * stored Key and Host headers. Any error while reading or sending is logged and leads to Close,
 * which disposes the reader and socket, sets _socket to null so the read loop ends, and raises
 * OnDisconnect.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Collections;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class WebSocketConnection
{
    public event EventHandler OnConnect;
    public event EventHandler OnDisconnect;
    public event CinemaManager.WebSocketServer.MessageReceivedHandler OnMessage;

    private static Object _sync = new Object();
    private byte[] _readBuffer = new byte[512];
    private byte[] _writeBuffer = new byte[512];
    private object _newdataLock = new object();
    private TcpClient _socket;
    private Hashtable _header = new Hashtable();
    /// <summary>
    /// Public so the owner can assign it; BuildJson uses it as the message source.
    /// </summary>
    public string SessionId;
    private string _id;
    private StreamReader _dis;


    public WebSocketConnection(TcpClient socket)
    {
        FileLogger.Info("WebSocket", "New Web Socket Connection to " + ((IPEndPoint)socket.Client.RemoteEndPoint).Address.ToString());
        // The remote address and port are captured at construction, so GetId still answers after
        // Close has dropped the socket.
        _id = socket.Client.RemoteEndPoint.ToString();
        _socket = socket;
        try
        {
            _dis = new StreamReader(socket.GetStream());
        }
        catch (IOException ex)
        {
            string s = String.Format("Exception: {0} \n\nStack: {1}", ex.Message, ex.StackTrace);
            FileLogger.Error(null, s);
        }
    }

    public bool Connected
    {
        get
        {
            return (_socket != null) ? _socket.Connected : false;
        }
    }

    public string Host
    {
        get
        {
            // Null once the connection is closed or dropped, since there is then no endpoint to
            // read.
            return (_socket != null && _socket.Connected) ? ((IPEndPoint)_socket.Client.RemoteEndPoint).Address.ToString() : null;
        }
    }
    public string GetId()
    {
        return _id;
    }
    private void HandleConnection()
    {
        try
        {
            FileLogger.Info("WebSocket", "Handle web socket connection");
            getClientHandshake();
            // The loop ends when Close sets _socket to null. A read error instead throws out of
            // the loop into the catch, which calls Close.
            while (_socket != null)
            {
                string s = getFrame();
                if (OnMessage != null)
                {
                    OnMessage(this, new CinemaManager.WebSocketServer.MessageReceivedArgs(s));
                }
            }
        }
        catch (Exception ex)
        {
            string s = String.Format("Exception: {0} \n\nStack: {1}", ex.Message, ex.StackTrace);
            FileLogger.Error(null, s);
            Close();
        }
    }

    /// <summary>
    /// Null checks release the reader and socket only once, but OnDisconnect is raised on every
    /// call.
    /// </summary>
    public void Close()
    {
        try
        {
            if (_dis != null)
            {
                _dis.Close();
                _dis = null;
            }
            if (_socket != null)
            {
                _socket.Close();
                _socket = null;
            }
            if(OnDisconnect != null)
            {
                OnDisconnect(this, new EventArgs());
            }
        }
        catch (IOException ex)
        {
            string s = String.Format("Exception: {0} \n\nStack: {1}", ex.Message, ex.StackTrace);
            FileLogger.Error(null, s);
        }
    }
    public void start()
    {
        Thread t = new Thread(new ThreadStart(this.HandleConnection));
        // A background thread does not keep the process alive on exit.
        t.IsBackground = true;
        t.Start();
    }
    public void sendFrame(string message)
    {
        FileLogger.Debug(null, "SEND -->: " + message.Replace("\r\n", ""));
        try
        {
            // Worst-case overhead: 2 header bytes, 8 extended-length bytes and 4 mask bytes.
            _writeBuffer = new byte[message.Length + 14];   // the longest header and mask, then the message
            int pos = 0;
            // 129 is the final-fragment bit plus the text opcode.
            _writeBuffer[pos++] = 129;
            int len = message.Length;
            // Up to 125 fits in the second byte; up to 65535 uses marker 126 and two big-endian
            // bytes; anything larger uses 127 and eight bytes. Example: a length of 300 gives 126,
            // 1, 44, so the mask starts at offset 4 and the payload at offset 8.
            if (len <= 125)
            {
                _writeBuffer[pos++] = (byte)len;
            }
            else if (len < 65536)
            {
                _writeBuffer[pos++] = 126;
                _writeBuffer[pos++] = (byte)((len >> 8) & 255);
                _writeBuffer[pos++] = (byte)(len & 255);
            }
            else
            {
                _writeBuffer[pos++] = 127;
                for (int i = 7; i >= 0; i--)
                {
                    _writeBuffer[pos++] = (byte)(((long)len >> (8 * i)) & 255);
                }
            }
            // Sets the mask bit in the second byte after the length is written, whichever length
            // form was chosen.
            _writeBuffer[1] |= (byte)128;

            byte[] mask = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                mask[i] = (byte)((new Random()).Next(0, 255));
            }
            Array.Copy(mask, 0, _writeBuffer, pos, 4);
            pos += 4;

            byte[] bytes = ASCIIEncoding.ASCII.GetBytes(message);

            // Each payload byte is XORed with the mask byte at its position modulo 4.
            for (int i = 0; i < len; i++)
            {
                _writeBuffer[i + pos] = (byte)((bytes[i] ^ mask[i % 4]));
            }

            _socket.GetStream().Write(_writeBuffer, 0, message.Length + pos);
        }
        catch (Exception ex)
        {
            string s = String.Format("Exception: {0} \n\nStack: {1}", ex.Message, ex.StackTrace);
            FileLogger.Error(null, s);
            Close();
        }
    }

    private string getFrame()
    {
        FileLogger.Info("WebSocket", "Get Frame");
        if (_socket == null || _socket.GetStream() == null) return null;
        BinaryReader reader = new BinaryReader(_socket.GetStream());
        byte byte1 = reader.ReadByte();
        FileLogger.Info("WebSocket", "byte1 " + byte1);
        // The low four bits of the first byte are the opcode; it is logged but not acted on.
        int opCode = (byte1 & 15);
        FileLogger.Info("WebSocket", "opcode " + opCode);
        byte byte2 = reader.ReadByte();
        FileLogger.Info("WebSocket", "byte2 " + byte2);
        bool isMask = (byte2 & 128) == 0 ? false : true;
        FileLogger.Info("WebSocket", "mask " + isMask);
        // The low seven bits hold a length up to 125, or 126 or 127, meaning a 16- or 64-bit
        // big-endian length follows.
        int remaining = byte2 & 127;
        FileLogger.Info("WebSocket", "len " + remaining);
        if (remaining == 126)
        {
            // NetworkToHostOrder converts the big-endian value, and the ushort cast keeps lengths
            // above 32767 positive.
            remaining = (ushort)IPAddress.NetworkToHostOrder(reader.ReadInt16());
            FileLogger.Info("WebSocket", "len " + remaining);
        }
        else if (remaining == 127)
        {
            remaining = (int)IPAddress.NetworkToHostOrder(reader.ReadInt64());
            FileLogger.Info("WebSocket", "len " + remaining);
        }
        try
        {
            FileLogger.Info("WebSocket", "read " + remaining + " bytes");
            _readBuffer = reader.ReadBytes(remaining);
            FileLogger.Info("WebSocket", remaining + " bytes read");
        }
        catch (Exception ex)
        {
            throw ex;
        }
        string res = ASCIIEncoding.ASCII.GetString(_readBuffer, 0, remaining);
        FileLogger.Info("WebSocket", res + " recevied");
        return res;
    }

    private void sendServerHandshake()
    {
        string host = (string)_header["Host"];
        string secWebSocketKey = (string)_header["Sec-WebSocket-Key"];
        // The client key plus the fixed GUID defined by the WebSocket protocol is hashed with
        // SHA-1 and Base64-encoded to form the accept value the client checks.
        byte[] buffer = ASCIIEncoding.ASCII.GetBytes(secWebSocketKey + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11");
        byte[] hash = new byte[20];
        SHA1 b = new SHA1CryptoServiceProvider();
        hash = b.ComputeHash(buffer);
        string secWebSocketAccept = Convert.ToBase64String(hash);
        // WebSocket-Location drops the port by taking the Host text before the first colon. A
        // missing Host header makes that Split throw.
        string s = "HTTP/1.1 101 Web Socket Protocol handshake\r\n" +
                        "Upgrade: WebSocket\r\n" +
                        "Connection: Upgrade\r\n" +
                        "WebSocket-Origin: http://" + host + "\r\n" +
                        "WebSocket-Location: ws://" + host.Split(':')[0] + "\r\n" +
                        "Sec-WebSocket-Accept: " + secWebSocketAccept + "\r\n" +
                        "Sec-WebSocket-Version: 8\r\n" +
                        "\r\n";
        _socket.GetStream().Write(ASCIIEncoding.ASCII.GetBytes(s), 0, s.Length);
        _socket.GetStream().Flush();
    }

    private bool getClientHandshake()
    {
        FileLogger.Info("WebSocket", "get response headers");
        string input;
        // Reads until the blank line that ends the headers, or until the stream ends. The GET
        // request line and lines without a colon are skipped. Each value is split at the first
        // colon only, so a Host value keeps its port. A repeated header name makes Hashtable.Add
        // throw, which HandleConnection's catch turns into Close.
        while ((input = readLine()) != null)
        {
            FileLogger.Info("WebSocket", "header line read: " + input);
            if (input.Equals(""))
                break;
            if (input.StartsWith("GET"))
            {
                continue;
            }
            int len = input.IndexOf(':');
            if (len < 0)
                continue;
            String key = input.Substring(0, len);
            String value = input.Substring(len + 1);
            _header.Add(key.Trim(), value.Trim());
        }
        return true;
    }

    // a header line, read byte by byte: a buffered reader would also take the frames that follow the headers
    private string readLine()
    {
        StringBuilder line = new StringBuilder();
        int b;
        while ((b = _socket.GetStream().ReadByte()) != -1 && b != '\n')
        {
            if (b != '\r')
                line.Append((char)b);
        }
        // The result is null only when the stream ends before any byte of the line. A blank header
        // line gives an empty string, which ends the header loop. Carriage returns are dropped.
        return (b == -1 && line.Length == 0) ? null : line.ToString();
    }

    /// <summary>
    /// SessionId becomes the source, so it should be set before this is called; otherwise the
    /// source value is null.
    /// </summary>
    public JObject BuildJson(string dest, string command, string value)
    {
        JObject obj = new JObject();
        obj.Add("source", new JValue(this.SessionId));
        obj.Add("dest", new JValue(dest));
        obj.Add("command",new JValue(command));
        obj.Add("value", new JValue(value));
        return obj;
    }
}
