/*
 * Reads one request from the browser on standard input and writes one answer on standard output,
 * each framed as the class comment says.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Evrinex.SigIDExtLite
{
    /// <summary>
    /// Native messaging with the browser: each message is a 4-byte length in native byte order,
    /// then that many bytes of UTF-8 JSON.
    /// </summary>
    public static class Support
    {
        public static JSONMessageIN readInputMessage()
        {
            Stream stdin = Console.OpenStandardInput();
            // BitConverter reads the prefix in the machine's byte order, which matches the
            // native-order length. A stream that ends before 4 bytes throws EndOfStreamException.
            int length = BitConverter.ToInt32(readBytes(stdin, 4), 0);
            return JsonConvert.DeserializeObject<JSONMessageIN>(Encoding.UTF8.GetString(readBytes(stdin, length)));
        }

        public static void writeOutputMessage(JSONMessageOUT message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
            Stream stdout = Console.OpenStandardOutput();
            // The prefix counts UTF-8 bytes, not characters, so "é" counts as 2.
            stdout.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
            stdout.Write(bytes, 0, bytes.Length);
            stdout.Flush();
        }

        private static byte[] readBytes(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                // A single Read may return fewer bytes than asked for, hence the loop. A return of
                // 0 means end of stream, and without the throw the loop would never end.
                n = stream.Read(bytes, read, count - read);
                if (n == 0)
                    throw new EndOfStreamException();
            }
            return bytes;
        }
    }
}
