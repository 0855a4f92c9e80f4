/*
 * Handles one request given as a raw URL. It splits the URL into a callback name and a REQ
 * payload, then converts the payload with the ConvertService from AppConfig. The result goes over
 * a loopback TCP socket, with an XOR check byte appended, to the VALVITRAOneCAP process. The reply
 * is converted back and sent through the HTTPServer, either as normal output or as a JSON error
 * object. The ValvitraInput and ValvitraOutput held by this instance are passed to both conversion
 * steps, so the output step sees what the input step set.
 */
using System;
using System.Net.Sockets;
using System.Net;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Threading;
using System.Text.RegularExpressions;

namespace RalreLix
{
    class OnecapService
    {
        HTTPServer httpServer = null;
        /// <summary>
        /// Created once per service and reused for every onMessage call instead of being recreated
        /// per request.
        /// </summary>
        public ValvitraInput valvitraInput;
        public ValvitraOutput valvitraOutput;
        public OnecapService(HTTPServer httpServer)
        {
            this.httpServer = httpServer;
            valvitraInput = new ValvitraInput();
            valvitraOutput = new ValvitraOutput();
        }

        /// <summary>
        /// Expects exactly two '&amp;'-separated parts, with callback first and REQ second. For
        /// example, "x?callback=cb1&amp;REQ=abc" gives callbackName "cb1" and reqData "abc". A REQ
        /// value that itself contains '&amp;' makes three parts and is rejected with E11. Each
        /// parse failure reports its own code and returns before any socket work.
        /// </summary>
        public void onMessage(string rawurl)
        {
            //요청구문 파싱
            string[] transUrlSplit = rawurl.Split('&'); //&로 분리
            if (transUrlSplit.Length != 2)
            {
                httpServer.ErrorRecv("E11");
                return;
            }
            int callbackIdx = transUrlSplit[0].IndexOf("callback=");
            if (callbackIdx == -1)
            {
                httpServer.ErrorRecv("E12");
                return;
            }
            //callbackName 추출
            string callbackName = transUrlSplit[0].Substring(callbackIdx + "callback=".Length);
            // Only dotted identifier names pass, so the name stored on the server holds letters,
            // digits, '_', '$' and '.' only.
            if (!IsCallbackName(callbackName))
            {
                httpServer.ErrorRecv("E12");
                return;
            }
            httpServer.callbackName = callbackName;

            int reqIdx = transUrlSplit[1].IndexOf("REQ=");
            if (reqIdx == -1)
            {
                httpServer.ErrorRecv("E13");
                return;
            }

            string reqData = transUrlSplit[1].Substring(reqIdx + "REQ=".Length);
            // A new AppConfig and ConvertService are built for each request.
            AppConfig appConfig = new AppConfig();
            ConvertService convertService = appConfig.convertService();
            string convertOutputData = "";
            convertService.convertInput(valvitraInput, valvitraOutput, reqData, ref convertOutputData);
            httpServer.callTextEventHandler("[VALVITRAOneCAP Output] : " + convertOutputData);

            string onecapInputData = "";
            // When Connect returns false it has already sent an E10 response, so this method sends
            // nothing further.
            Boolean connectResult = Connect(convertOutputData, ref onecapInputData);
            // Cleared because the same variable now receives the converted reply.
            convertOutputData = "";
            
            if (connectResult)
            {
                convertService.convertOutput(valvitraInput, valvitraOutput, onecapInputData, ref convertOutputData);
                // responseCode is read after convertOutput has run. E95 is in this list but has no
                // case in ErrorRes, so it is sent with the default message.
                if ("E80".Equals(valvitraOutput.responseCode) || // OneCap 타임아웃
                        "E81".Equals(valvitraOutput.responseCode) || // 리더기 오류
                        "E82".Equals(valvitraOutput.responseCode) || // 핀패드 오류
                        "E83".Equals(valvitraOutput.responseCode) || // 무결성 오류
                        "E84".Equals(valvitraOutput.responseCode) || // 서명패드 오류
                        "E85".Equals(valvitraOutput.responseCode) || // 서명 실패
                        "E86".Equals(valvitraOutput.responseCode) || // 핀패드 실패
                        "E87".Equals(valvitraOutput.responseCode) || // 리더기 취소
                        "E88".Equals(valvitraOutput.responseCode) || // 핀패드 취소
                        "E89".Equals(valvitraOutput.responseCode) || // 직전거래 해당 없음
                        "E90".Equals(valvitraOutput.responseCode) || // 현금IC 오류
                        "E91".Equals(valvitraOutput.responseCode) || // 타임아웃
                        "E92".Equals(valvitraOutput.responseCode) || // 리더기 거래정보요청실패
                        "E93".Equals(valvitraOutput.responseCode) || // 거래 전 카드리딩 요망
                        "E94".Equals(valvitraOutput.responseCode) || // 무서명 기준금액 미만
                        "E95".Equals(valvitraOutput.responseCode))
                {
                    ErrorRes(valvitraOutput.responseCode, valvitraOutput.responseDisplay);
                }
                else
                {
                    httpServer.sendData(convertOutputData); // 정상 출력 응답
                }
            }
        }

        /// <summary>
        /// Returns true with the decoded reply in outputData, or false after it has already sent an
        /// E10 error response itself. The socket is disposed on every path by the using block.
        /// </summary>
        public bool Connect(string inputData, ref string outputData)
        {
            byte[] send_data = new byte[2048];
            byte[] recv_data = new byte[2048];

            using (Socket transferSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP))
            {
                try
                {
                    transferSock.Connect(new IPEndPoint(IPAddress.Loopback, 8002));
                }
                catch(Exception ex)
                {
                    httpServer.callTextEventHandler("[ERROR] : transferSock.Connect 첫번째 시도 실패" + ex.Message);
                    // On the first failure it checks whether a VALVITRAOneCAP process exists and
                    // starts the executable from the application folder only if none does. It then
                    // tries to connect once more.
                    try
                    {
                        string onecapexe = System.Windows.Forms.Application.StartupPath + @"\VALVITRAOneCAP.exe";
                        Process[] prc = Process.GetProcessesByName("VALVITRAOneCAP");
                        bool onecapRunning = prc.Length != 0;
                        foreach(var item in prc)
                        {
                            // The process handles are only needed for the count, so each is
                            // released right away.
                            item.Dispose();
                        }
                        if (!onecapRunning)
                        {
                            httpServer.callTextEventHandler("[NOTIFY] : VALVITRAOneCAP 실행" + ex.Message);
                            Process.Start(onecapexe);
                            // Waits 6 seconds for the started process before the single retry; a
                            // second failure ends with E10.
                            Thread.Sleep(6000);
                        }
                        transferSock.Connect(new IPEndPoint(IPAddress.Loopback, 8002));
                    }
                    catch(Exception ex2)
                    {
                        httpServer.callTextEventHandler("[ERROR] : VALVITRAOneCAP 실행 예외 발생 or Connect 두번째 실패" + ex2.Message);
                        ErrorRes("E10", "");
                        return false;
                    }
                }

                httpServer.callTextEventHandler("[NOTIFY] : VALVITRAOneCAP 접속 성공");
                // The payload must encode to at most 2047 bytes, because the check byte is written
                // at index send_dataTemp.Length inside the 2048-byte buffer. The full 2048 bytes
                // are sent, zero padding included.
                byte[] send_dataTemp = System.Text.Encoding.UTF8.GetBytes(inputData);
                Array.Copy(send_dataTemp, send_data, send_dataTemp.Length);
                // The check byte goes right after the payload and covers payload bytes 1 to
                // length-1, leaving byte 0 out.
                send_data[send_dataTemp.Length] = makeLRC(send_data, send_dataTemp.Length);
                try
                {
                    transferSock.Send(send_data);
                    // Only one Receive is made, so the reply must arrive in a single read and fit
                    // in 2048 bytes.
                    int recv_length = transferSock.Receive(recv_data, 0, recv_data.Length, SocketFlags.None);
                    // The reply's last byte is its check byte, compared with the XOR of bytes 1 to
                    // recv_length-2. The recv_length < 1 test short-circuits first, so index -1 is
                    // never read when Receive returns 0.
                    if (recv_length < 1 || makeLRC(recv_data, recv_length - 1) != recv_data[recv_length - 1])
                    {
                        ErrorRes("E10", "");
                        httpServer.callTextEventHandler("[ERROR] : Receive LRC Error ");
                        return false;
                    }
                    // Zeroing the check byte lets TrimEnd drop it together with the unused buffer
                    // tail. The reply is decoded with Encoding.Default, while the request was
                    // encoded as UTF-8.
                    recv_data[recv_length - 1] = 0;
                    outputData = System.Text.Encoding.Default.GetString(recv_data).TrimEnd('\0');
                    httpServer.callTextEventHandler("[VALVITRAOneCAP Input] : " + outputData);
                    return true;
                }
                catch (SocketException ex)
                {
                    ErrorRes("E10", "");
                    httpServer.callTextEventHandler("[ERROR] : transferSock.Send / Receieve " + ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Maps a code to a fixed message and sends a JSON object with SUC "01" and MSG. Codes
        /// without a case, such as E95, get the default message.
        /// </summary>
        public void ErrorRes(string errorCode, string submsg)
        {
            string errorMessage = "";
            switch (errorCode)
            {
                case "E10":
                    errorMessage = "내부 소켓 통신 오류";
                    break;
                case "E80":
                    errorMessage = "OneCAP 타임아웃";
                    break;
                case "E81":
                    errorMessage = "리더기 오류";
                    break;
                case "E82":
                    // Only E82 uses submsg; onMessage passes valvitraOutput.responseDisplay for
                    // it.
                    errorMessage = submsg;
                    break;
                case "E83":
                    errorMessage = "무결성 체크 요망";
                    break;
                case "E84":
                    errorMessage = "서명패드 세팅 확인 요망";
                    break;
                case "E85":
                    errorMessage = "서명 실패";
                    break;
                case "E86":
                    errorMessage = "핀패드 실패";
                    break;
                case "E87":
                    errorMessage = "리더기 취소";
                    break;
                case "E88":
                    errorMessage = "핀패드 취소";
                    break;
                case "E89":
                    errorMessage = "직전거래 확인 해당거래 없음";
                    break;
                case "E90":
                    errorMessage = "현금IC 오류";
                    break;
                case "E91":
                    errorMessage = "리더기 타임아웃";
                    break;
                case "E92":
                    errorMessage = "리더기 거래정보요청 실패";
                    break;
                case "E93":
                    errorMessage = "거래 전 카드리딩 요망";
                    break;
                case "E94":
                    errorMessage = "무서명 기준금액 미만";
                    break;
                default:
                    errorMessage = "알수 없는 오류";
                    break;
            }
            JObject jobj = new JObject(new JProperty("SUC", "01"),
                                        new JProperty("MSG", errorMessage));
            httpServer.sendData(jobj.ToString());
        }
        private static bool IsCallbackName(string name)
        {
            // Each segment starts with a letter, '_' or '$' and may continue with digits, and
            // segments are joined by single dots. For example, "jq1.cb_2" passes, while "a.b.",
            // "1cb" and the empty string fail.
            return Regex.IsMatch(name, @"^[A-Za-z_$][0-9A-Za-z_$]*(\.[A-Za-z_$][0-9A-Za-z_$]*)*$");
        }

        /// <summary>
        /// XORs data[1] through data[length-1], skipping index 0, and returns 0 when length is 1 or
        /// less. For example, {0x02, 0x31, 0x32} with length 3 gives 0x31 ^ 0x32 = 0x03.
        /// </summary>
        public byte makeLRC(byte[] data, int length)
        {
            byte LRC = 0;
            for (int lrccnt = 1; lrccnt < length; lrccnt++)
            {
                LRC = (byte)(LRC ^ data[lrccnt]);
            }
            return LRC;
        }
    }
    
}
