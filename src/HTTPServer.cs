using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace RalreLix
{
    /// <summary>
    /// Local HTTP server for the POS page's JSONP calls, one request at a time on 127.0.0.1:PORT.
    /// </summary>
    class HTTPServer
    {
        public const int PORT = 8001;

        /// <summary>
        /// Trans code to OneCAP command code. A two-character trans code is its own command code;
        /// each three-character one has a two-character code of its own. These are the codes the
        /// OneCAP stand-in in stubs/ answers to.
        /// </summary>
        public static readonly Dictionary<string, string> transCodeDic = new Dictionary<string, string>()
        {
            {"D1", "D1"}, {"D4", "D4"}, {"U1", "U1"}, {"U4", "U4"},
            {"B1", "B1"}, {"B2", "B2"}, {"B3", "B3"}, {"B4", "B4"},
            {"B11", "BA"}, {"B12", "BB"}, {"B21", "BC"}, {"B22", "BD"}, {"B31", "BE"}, {"B41", "BF"},
            {"Z1", "Z1"}, {"Z2", "Z2"}, {"W1", "W1"}, {"W2", "W2"},
            {"M3", "M3"}, {"M4", "M4"}, {"M8", "M8"},
            {"M3O", "MA"}, {"M3L", "MB"}, {"M4O", "MC"}, {"M4L", "MD"}, {"M8O", "ME"}, {"M8L", "MF"},
            {"J1", "J1"}, {"J4", "J4"}, {"C1", "C1"}
        };

        /// <summary>
        /// run empties this before each request, so a callback name left from one request never
        /// wraps the next answer.
        /// </summary>
        public string callbackName = "";
        public event Action<string> textEventHandler;
        private HttpListener listener;
        /// <summary>
        /// Holds the request being handled; sendData writes to it, so answers only reach the page
        /// while run is inside that request.
        /// </summary>
        private HttpListenerContext context;

        public void start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + PORT + "/");
            listener.Start();
            callTextEventHandler("[NOTIFY] : HTTPServer 시작 127.0.0.1:" + PORT);
            // A background thread does not keep the process alive once the window's thread ends.
            Thread thread = new Thread(run);
            thread.IsBackground = true;
            thread.Start();
        }

        public void stop()
        {
            listener.Close();
        }

        private void run()
        {
            while (true)
            {
                try
                {
                    // Blocks until the next request arrives, so requests are handled strictly one
                    // after another.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stop() closed the listener
                }
                callbackName = "";
                // The raw URL still has its path, so the page's query arrives as "/?callback=...",
                // which is the form the window test finds in the log.
                string rawurl = Uri.UnescapeDataString(context.Request.RawUrl);
                callTextEventHandler("[POS Request] : " + rawurl);
                try
                {
                    new OnecapService(this).onMessage(rawurl);
                }
                catch (Exception ex)
                {
                    callTextEventHandler("[ERROR] : " + ex.Message);
                }
                // Runs even when the service throws, so the page always gets a response; if
                // nothing was written, the body is empty.
                context.Response.Close();
            }
        }

        public void sendData(string text)
        {
            // With callbackName "cb" and text {"SUC":"00"}, the body is cb({"SUC":"00"}); with no
            // name the JSON goes out bare.
            string body = callbackName.Length > 0 ? callbackName + "(" + text + ")" : text;
            byte[] data = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = "application/javascript; charset=utf-8";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            callTextEventHandler("[POS Response] : " + body);
        }

        public void ErrorRecv(string code)
        {
            // SUC "01" marks a failure, and MSG takes the text stored under the code in
            // Common.ErrorCodes.
            JObject jobj = new JObject(new JProperty("SUC", "01"),
                                        new JProperty("MSG", Common.ErrorCodes[code]));
            sendData(jobj.ToString());
        }

        public void callTextEventHandler(string text)
        {
            // With no subscriber the text is dropped; subscribers run on the server thread, not
            // the window's.
            textEventHandler?.Invoke(text);
        }
    }
}
