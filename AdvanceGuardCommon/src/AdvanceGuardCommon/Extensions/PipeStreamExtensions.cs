/*
 * Reads one whole message from a pipe in message mode, gathering every chunk in memory and then
 * decoding the bytes with Encoding.Default.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace AdvanceGuardCommon.Extensions
{
    public static class PipeStreamExtensions
    {
        /// <summary>
        /// Read a message from a NamedPipeServerStream/NamedPipeClientStream.
        /// </summary>
        public static async Task<string> ReadMessage(this PipeStream me)
        {
            string message = string.Empty;
            byte[] buffer = new byte[1024];

            using (var ms = new MemoryStream()) 
            {
                do
                {
                    // A 2500-byte message arrives as reads of 1024, 1024 and 452 bytes, and
                    // IsMessageComplete turns true only after the last one.
                    int numBytes = await me.ReadAsync(buffer, 0, buffer.Length);
                    await ms.WriteAsync(buffer, 0, numBytes);
                }
                while (!me.IsMessageComplete);

                // Decoding happens once, after all chunks, so a multi-byte character split across
                // two reads still decodes correctly.
                message = Encoding.Default.GetString(ms.ToArray());
            }

            return message;
        }
    }
}
