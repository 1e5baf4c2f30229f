// Stand-in for the Galvaza LT radar controller, a device reached over TCP: a console server on
// 127.0.0.1 that speaks the LT's framing. Once a client connects it sends each report file named
// on the command line, then a heartbeat every second, and prints every frame it receives.
// Frame: 10-byte header "AA55", version 1, type (0 report, 1 heartbeat), big-endian 32-bit
// length, then the UTF-8 XML.
// Usage: GalvazaLt <port> [report.xml ...]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace GalvazaLt
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var port = int.Parse(args[0]);
            var reports = args.Skip(1).Select(File.ReadAllBytes).ToArray();
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"LT listening on 127.0.0.1:{port}");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                Task.Run(() => Serve(client, reports));
            }
        }

        private static async Task Serve(TcpClient client, byte[][] reports)
        {
            Console.WriteLine("LT client connected");
            using (client)
            {
                var stream = client.GetStream();
                var reading = Task.Run(() => Read(stream));
                try
                {
                    foreach (var report in reports)
                    {
                        await Send(stream, 0, report);
                    }
                    while (!reading.IsCompleted)
                    {
                        await Send(stream, 1, new byte[0]);
                        await Task.WhenAny(reading, Task.Delay(TimeSpan.FromSeconds(1)));
                    }
                }
                catch (IOException)
                {
                }
            }
            Console.WriteLine("LT client disconnected");
        }

        private static Task Send(Stream stream, byte type, byte[] xml)
        {
            var length = BitConverter.GetBytes(xml.Length);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(length);
            }
            var frame = Encoding.ASCII.GetBytes("AA55").Concat(new byte[] { 1, type }).Concat(length).Concat(xml).ToArray();
            return stream.WriteAsync(frame, 0, frame.Length);
        }

        private static void Read(Stream stream)
        {
            var header = new byte[10];
            while (ReadExact(stream, header))
            {
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(header, 6, 4);
                }
                var body = new byte[BitConverter.ToInt32(header, 6)];
                if (!ReadExact(stream, body))
                {
                    break;
                }
                var xml = Encoding.UTF8.GetString(body);
                Console.WriteLine($"LT received {XDocument.Parse(xml).Root.Name.LocalName}: {xml}");
            }
        }

        private static bool ReadExact(Stream stream, byte[] buffer)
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
    }
}
