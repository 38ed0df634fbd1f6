/*
 * Checks that WebSocketConnection sends and reads whole messages of 600, 40000 and 70000
 * characters. The two helpers stand in for the host side of a socket pair on loopback: ReadFrame
 * unmasks what the program sends, and Frame builds the unmasked frames the program must read.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xunit;

public class WebSocketConnectionTests
{
    // a frame as the program masks it
    static string ReadFrame(BinaryReader reader)
    {
        // The first byte holds the FIN bit and opcode and is skipped.
        reader.ReadByte();
        // The high bit is the mask flag; the low 7 bits are the length or the marker 126 or 127.
        long length = reader.ReadByte() & 127;
        if (length == 126)
            length = (ushort)IPAddress.NetworkToHostOrder(reader.ReadInt16());
        else if (length == 127)
            length = IPAddress.NetworkToHostOrder(reader.ReadInt64());
        byte[] mask = reader.ReadBytes(4), data = reader.ReadBytes((int)length);
        for (int i = 0; i < data.Length; i++)
            data[i] ^= mask[i % 4];
        return Encoding.ASCII.GetString(data);
    }

    // a frame as the host sends it, unmasked
    static byte[] Frame(string text)
    {
        MemoryStream frame = new MemoryStream();
        // 129 sets FIN and the text opcode, and the mask bit stays clear in the next byte.
        frame.WriteByte(129);
        frame.WriteByte((byte)(text.Length < 65536 ? 126 : 127));
        // The length is written big-endian in 2 or 8 bytes; 70000 gives 00 00 00 00 00 01 11 70.
        for (int i = text.Length < 65536 ? 1 : 7; i >= 0; i--)
            frame.WriteByte((byte)((long)text.Length >> (8 * i)));
        frame.Write(Encoding.ASCII.GetBytes(text), 0, text.Length);
        return frame.ToArray();
    }

    [Fact]
    public void LongMessagesAreSentAndReadWhole()
    {
        Assert.NotNull(App.Home);   // the connection logs: FileLogger is to keep the settings that App gives it
        // Port 0 lets the system choose a free port.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using (TcpClient program = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
        using (TcpClient host = listener.AcceptTcpClient())
        {
            listener.Stop();
            // A five-second timeout makes a missing frame fail the read instead of hanging the
            // test.
            host.ReceiveTimeout = 5000;
            WebSocketConnection connection = new WebSocketConnection(program);
            MethodInfo getFrame = typeof(WebSocketConnection).GetMethod("getFrame", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (int length in new[] { 600, 40000, 70000 })
            {
                string message = new string('x', length - 1) + "!";
                // sendFrame runs on another task so the host can read the frame while it is being
                // written; Wait then passes on any exception it threw.
                Task sent = Task.Run(() => connection.sendFrame(message));
                Assert.Equal(message, ReadFrame(new BinaryReader(host.GetStream())));
                sent.Wait();
                byte[] frame = Frame(message);
                host.GetStream().Write(frame, 0, frame.Length);
                Assert.Equal(message, getFrame.Invoke(connection, null));
            }
        }
    }
}
