/*
 * Plays the device end of the link: a loopback listener on a free port, one accepted client at a
 * time, and a background reader that splits the client's byte stream into frames. Each frame is a
 * ten-byte header followed by a UTF-8 XML body. The header goes to Headers and the parsed root
 * element to Received, so tests can wait on either with a timeout. Frame and Send build frames in
 * the same layout for the other direction.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using AdvanceGuardCommon.Services.GalvazaApi.Types;

namespace AdvanceGuardCommon.Tests
{
    /// <summary>
    /// The device side of a Galvaza LT link on 127.0.0.1: accepts the client, sends it frames and
    /// collects the frames it sends.
    /// </summary>
    internal sealed class LtSide : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which Info then reads back from the listener.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private TcpClient _client;

        public BlockingCollection<XElement> Received { get; } = new BlockingCollection<XElement>();
        public BlockingCollection<byte[]> Headers { get; } = new BlockingCollection<byte[]>();
        public Task Closed { get; private set; }

        public LtSide()
        {
            _listener.Start();
        }

        public GalvazaInfo Info => new GalvazaInfo { Host = "127.0.0.1", Port = (ushort)((IPEndPoint)_listener.LocalEndpoint).Port };

        public async Task Accept()
        {
            var accepting = _listener.AcceptTcpClientAsync();
            Xunit.Assert.True(await Task.WhenAny(accepting, Task.Delay(TimeSpan.FromSeconds(15))) == accepting, "no client connected");
            // On a reconnect the previous client is disposed before the new one replaces it.
            _client?.Dispose();
            _client = accepting.Result;
            var stream = _client.GetStream();
            // Closed finishes when ReadExact reports end of stream or a socket error, that is,
            // when the client disconnects or the socket is disposed.
            Closed = Task.Run(() =>
            {
                var header = new byte[10];
                while (ReadExact(stream, header))
                {
                    // The header buffer is reused on every pass, so a copy is stored.
                    Headers.Add(header.ToArray());
                    // Bytes 6 to 9 hold the body length, big-endian; for example, bytes 0, 0, 1,
                    // 44 give 256 + 44 = 300.
                    var body = new byte[(header[6] << 24) | (header[7] << 16) | (header[8] << 8) | header[9]];
                    ReadExact(stream, body);
                    Received.Add(XDocument.Parse(Encoding.UTF8.GetString(body)).Root);
                }
            });
        }

        public Task SendReport(string xml) => Send(Frame(0, Encoding.UTF8.GetBytes(xml)));

        public Task SendHeartbeat() => Send(Frame(1, new byte[0]));

        public Task Send(byte[] frame) => _client.GetStream().WriteAsync(frame, 0, frame.Length);

        public static byte[] Frame(byte type, byte[] body)
        {
            // The length is written big-endian, which matches how the reader decodes it.
            var length = new[] { (byte)(body.Length >> 24), (byte)(body.Length >> 16), (byte)(body.Length >> 8), (byte)body.Length };
            return Encoding.ASCII.GetBytes("AA55").Concat(new byte[] { 1, type }).Concat(length).Concat(body).ToArray();
        }

        /// <summary>
        /// The next frame the client sent with this root element, skipping the others.
        /// </summary>
        public XElement Next(string rootName, double seconds = 5)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            // The remaining time is clamped at zero because TryTake rejects negative timeouts
            // other than infinite. Frames with other root names are taken and dropped.
            while (Received.TryTake(out var root, until - DateTime.Now > TimeSpan.Zero ? until - DateTime.Now : TimeSpan.Zero))
            {
                if (root.Name.LocalName == rootName)
                {
                    return root;
                }
            }
            return null;
        }

        public void Dispose()
        {
            _client?.Dispose();
            _listener.Stop();
        }

        /// <summary>
        /// Fills the whole buffer, looping over partial reads. End of stream, or an IO or
        /// disposed-socket error, returns false instead of throwing, even partway through the
        /// buffer.
        /// </summary>
        private static bool ReadExact(NetworkStream stream, byte[] buffer)
        {
            try
            {
                for (var offset = 0; offset < buffer.Length;)
                {
                    var count = stream.Read(buffer, offset, buffer.Length - offset);
                    if (count == 0)
                    {
                        return false;
                    }
                    offset += count;
                }
                return true;
            }
            catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException)
            {
                return false;
            }
        }
    }
}
