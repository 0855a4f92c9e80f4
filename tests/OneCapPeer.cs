using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalreLix.Tests
{
    /// <summary>
    /// Plays OneCAP for one request on 127.0.0.1:8002: checks the request's LRC, keeps the request
    /// and answers with the frame it is given, its LRC xored with lrcError.
    /// </summary>
    class OneCapPeer : IDisposable
    {
        public const char STX = (char)2;
        public const char ETX = (char)3;
        public const char FS = (char)0x1C;
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 8002);
        public string request;

        public OneCapPeer(string answer, byte lrcError = 0)
        {
            listener.Start();
            new Thread(() => serve(answer, lrcError)) { IsBackground = true }.Start();
        }

        private void serve(string answer, byte lrcError)
        {
            try
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    byte[] data = new byte[2048];
                    // The loop ends only when all 2048 bytes are in, so the sender's frame is read
                    // together with its zero padding.
                    for (int n = 0; n < data.Length; )
                    {
                        n += stream.Read(data, n, data.Length - n);
                    }
                    // The padding is zeros, so the last non-zero byte is taken as the LRC; an LRC
                    // of 0 cannot be told apart from the padding.
                    int last = Array.FindLastIndex(data, b => b != 0);
                    // On an LRC mismatch request stays null, so a test comparing it fails; with no
                    // non-zero byte at all, request becomes "".
                    if (last < 0 || lrc(data, last) == data[last])
                    {
                        request = Encoding.UTF8.GetString(data, 0, Math.Max(last, 0));
                    }
                    byte[] body = Encoding.Default.GetBytes(answer);
                    // The LRC covers the body from index 1, skipping STX but including ETX; a
                    // non-zero lrcError makes it wrong on purpose.
                    byte[] frame = body.Concat(new[] { (byte)(lrc(body, body.Length) ^ lrcError) }).ToArray();
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (SocketException)
            {
                // disposed before any request came
            }
        }

        /// <summary>
        /// XORs bytes 1 to length-1; for STX "A" ETX it gives 0x41 ^ 0x03 = 0x42.
        /// </summary>
        private static byte lrc(byte[] data, int length)
        {
            byte result = 0;
            for (int i = 1; i < length; i++)
            {
                result ^= data[i];
            }
            return result;
        }

        public static string frame(string code, string response, params string[] fields)
        {
            // frame("D1", "000", "B1000") gives STX D1 261213120000 000 FS B1000 ETX, with a fixed
            // date and time between the code and the response.
            return STX + code + "261213120000" + response + string.Concat(fields.Select(f => FS + f)) + ETX;
        }

        public void Dispose()
        {
            // Stopping the listener ends a pending AcceptTcpClient with the SocketException that
            // serve catches.
            listener.Stop();
        }
    }

    /// <summary>
    /// The POS page's side: a request's fields by index, and a JSONP call to the program's port.
    /// </summary>
    static class Pos
    {
        /// <summary>
        /// Takes index-value pairs, fills 23 slots and joins them with '^'; req(0, "M8", 15, "LP")
        /// sets slots 0 and 15, leaves the rest empty and has 22 carets. An index above 22 throws.
        /// </summary>
        public static string req(params object[] indexAndValue)
        {
            string[] fields = Enumerable.Repeat("", 23).ToArray();
            for (int i = 0; i < indexAndValue.Length; i += 2)
            {
                fields[(int)indexAndValue[i]] = (string)indexAndValue[i + 1];
            }
            return string.Join("^", fields);
        }

        public static JObject get(string query)
        {
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                string body = client.DownloadString("http://127.0.0.1:" + HTTPServer.PORT + "/?" + query);
                // Only then is the body expected as cb(...), and the three leading and one
                // trailing characters are cut off before parsing.
                bool wrapped = query.StartsWith("callback=cb&"); // the callback name is read
                Assert.Equal(wrapped, body.StartsWith("cb(") && body.EndsWith(")"));
                return JObject.Parse(wrapped ? body.Substring(3, body.Length - 4) : body);
            }
        }

        public static JObject call(string req)
        {
            return get("callback=cb&REQ=" + req);
        }
    }

    /// <summary>
    /// The program's HTTP server, as the window starts it, with the texts it logs.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        internal readonly HTTPServer server = new HTTPServer();
        internal readonly List<string> log = new List<string>();

        public ServerFixture()
        {
            // The handler runs on the server thread, so adds to the log are locked.
            server.textEventHandler += text => { lock (log) log.Add(text); };
            server.start();
        }

        public void Dispose()
        {
            server.stop();
        }
    }
}
