// Stand-in for the OneCAP payment agent (VALVITRAOneCAP.exe). The real one drives the card reader,
// PIN pad and sign pad and talks to the card company; this one has none of them. It answers
// RalreLix on 127.0.0.1:8002 from what each request carries, so that RalreLix's jobs can be run here.
// Started with an error code as its argument (for example E87), it answers every request with it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Win32;

namespace VALVITRAOneCAP
{
    static class Program
    {
        // Its settings.
        const string CAT_ID = "2390001";                 // terminal id (E)
        const string RETAIL_ID = "00912345";             // merchant id (d)
        const string READER_CARD = "9410123456781234";   // card number the reader holds (R6)
        const string SIGN_DATA = "SIGN0001";             // sign pad data (z)
        const string REGNO = "1234567890";               // business number (RECENT_REGNO1)
        const int EXPIRING_POINT = 100;                  // points due to expire (OC)

        const char STX = (char)2;
        const char ETX = (char)3;
        const char FS = (char)0x1C;
        const char GS = (char)0x1D;

        static int point = 50000;
        static int seq = 0;

        static void Main(string[] args)
        {
            string errorCode = args.Length > 0 ? args[0] : "";
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\VALVITRA_VAN\VALVITRAOneCAP\TCP"))
            {
                key.SetValue("RECENT_REGNO1", REGNO);
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, 8002);
            listener.Start();
            Console.WriteLine("OneCAP stand-in on 127.0.0.1:8002 " + errorCode);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    byte[] data = new byte[2048];
                    int length = 0;
                    int n;
                    while (length < data.Length && (n = stream.Read(data, length, data.Length - length)) > 0)
                    {
                        length += n;
                    }
                    if (length == 0)
                    {
                        continue; // closed without a request
                    }
                    // the message, its LRC byte, then zeros; an LRC of 0 is not told apart from the zeros
                    int last = Array.FindLastIndex(data, b => b != 0);
                    byte lrc = 0;
                    for (int i = 1; i < last; i++)
                    {
                        lrc ^= data[i];
                    }
                    if (last > 0 && lrc != data[last])
                    {
                        Console.WriteLine("[request] LRC error");
                        continue;
                    }
                    int messageLength = last > 0 && data[last] == ETX ? last + 1 : Math.Max(last, 0);
                    string request = Encoding.UTF8.GetString(data, 0, messageLength).Trim(STX, ETX);
                    Console.WriteLine("[request] " + request.Replace(FS, '|'));
                    string answer = answerTo(request, errorCode);
                    Console.WriteLine("[answer] " + answer.Replace(FS, '|').Trim(STX, ETX));
                    byte[] body = Encoding.Default.GetBytes(answer);
                    byte[] frame = new byte[body.Length + 1];
                    Array.Copy(body, frame, body.Length);
                    for (int i = 1; i < body.Length; i++)
                    {
                        frame[body.Length] ^= body[i];
                    }
                    stream.Write(frame, 0, frame.Length);
                }
            }
        }

        static string answerTo(string request, string errorCode)
        {
            string[] parts = request.Split(FS);
            string code = parts[0].Length > 0 ? parts[0] : "00"; // an empty request has no code of its own
            Dictionary<char, string> fields = new Dictionary<char, string>();
            foreach (string part in parts.Skip(1).Where(p => p.Length > 0))
            {
                fields[part[0]] = part.Substring(1);
            }
            Func<char, string> field = letter => fields.ContainsKey(letter) ? fields[letter] : "";
            string response = "000";
            List<string> answer = new List<string>();
            if (errorCode.Length > 0)
            {
                response = errorCode;
            }
            else if (code == "R1")
            {
                response = "S08"; // the reader is ready
            }
            else if (code == "R6")
            {
                answer.Add("q" + READER_CARD);
            }
            else if (code == "R7")
            {
                answer.AddRange(new[] { "T" + field('T'), "C" + field('C'), "N" + field('N'), "L" });
            }
            else if (code == "00")
            {
                answer.AddRange(new[] { "q02", "z" + SIGN_DATA });
            }
            else if (code == "C1")
            {
                answer.Add("B" + field('B'));
            }
            else if (fields.ContainsKey('B'))
            {
                seq++;
                bool cancel = fields.ContainsKey('a'); // a cancel carries the original approval number
                answer.Add("B" + field('B'));
                answer.Add("a" + (cancel ? field('a') : Convert.ToString(10000000 + seq)));
                answer.Add("E" + CAT_ID);
                answer.Add("d" + RETAIL_ID);
                answer.Add("h" + seq.ToString("D6"));
                answer.Add("8" + seq.ToString("D12"));
                answer.Add("q" + maskedCard(field('q')));
                answer.Add("yC");
                answer.Add("g" + (cancel ? "정상취소" : "정상승인"));
            }
            if (errorCode.Length == 0 && new[] { "MA", "MB", "MC", "MD", "ME", "MF" }.Contains(code))
            {
                // MA/MB use points, MC/MD cancel a use, ME/MF ask the balance; MA, MC and ME are OC's
                int amount = field('B').Length > 0 ? Convert.ToInt32(field('B')) : 0;
                if (code == "MA" || code == "MB")
                {
                    point -= amount;
                }
                else if (code == "MC" || code == "MD")
                {
                    point += amount;
                }
                answer.Add("s" + ("MA MC ME".Contains(code)
                    ? "0000000" + point.ToString("D9") + EXPIRING_POINT.ToString("D8")
                    : amount + GS.ToString() + point + GS + point));
            }
            string header = STX + code + DateTime.Now.ToString("yyMMddHHmmss") + response;
            return header + string.Concat(answer.Select(a => FS + a)) + ETX;
        }

        static string maskedCard(string q)
        {
            if (q.StartsWith("APPQ0") || q.StartsWith("ZPYQ0"))
            {
                q = q.Substring(5);
                // the length of the rest follows the prefix; it may be one more when the request's last
                // character was taken for its LRC
                for (int d = 1; d < q.Length && d <= 3; d++)
                {
                    int rest;
                    if (int.TryParse(q.Substring(0, d), out rest) && rest - (q.Length - d) >= 0 && rest - (q.Length - d) <= 1)
                    {
                        q = q.Substring(d);
                        break;
                    }
                }
            }
            q = q.TrimStart('Q', '#');
            string card = q.Split('=')[0];
            return card.Length > 6 ? card.Substring(0, 6) + new string('*', card.Length - 6) : card;
        }
    }
}
