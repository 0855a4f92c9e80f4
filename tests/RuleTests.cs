/*
 * Checks the converter directly, without sockets. Each test builds a ConvertService from a new
 * AppConfig and runs convertInput on a REQ string to get the request frame and the filled
 * ValvitraInput. Where a test needs it, convertOutput then turns an answer built with
 * OneCapPeer.frame into JSON. convert passes one input and one output to both calls, the way a
 * single request would use them.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static RalreLix.Tests.OneCapPeer;

namespace RalreLix.Tests
{
    /// <summary>
    /// The converter's rules that the jobs rest on, through the service the program builds from AppConfig.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Returns only the request frame; the caller keeps input to look at what convertInput
        /// filled in.
        /// </summary>
        private static string convertInput(string req, ValvitraInput input)
        {
            string request = "";
            new AppConfig().convertService().convertInput(input, new ValvitraOutput(), req, ref request);
            return request;
        }

        private static JObject convert(string req, string answer)
        {
            ConvertService service = new AppConfig().convertService();
            ValvitraInput input = new ValvitraInput();
            ValvitraOutput output = new ValvitraOutput();
            string json = "";
            string request = "";
            service.convertInput(input, output, req, ref request);
            service.convertOutput(input, output, answer, ref json);
            return JObject.Parse(json);
        }

        [Theory]
        [InlineData("DF00000500", "A", "546", "54", "500")]
        [InlineData("DF00001100", "A", "0", "0", "1100")]
        [InlineData("DF00000500", "M100", "500", "100", "500")]
        [InlineData("", "F", "0", "0", "1100")]
        public void splitsVatAndTakesTheTaxFreeAmountFromCashKind(string cashKind, string tax, string amt, string vat, string taxFree)
        {
            ValvitraInput input = new ValvitraInput();
            convertInput(Pos.req(0, "D1", 1, cashKind, 2, "1100", 12, tax), input);
            Assert.Equal(new[] { amt, vat, taxFree }, new[] { input.amt, input.tax, input.tax_free });
        }

        [Theory]
        [InlineData("B1", "00", "", "", "BA")]
        [InlineData("B1", "01", "", "", "BB")]
        [InlineData("B3", "00", "", "", "BE")]
        [InlineData("B2", "01", "", "", "BD")]
        [InlineData("B4", "00", "", "", "BF")]
        [InlineData("M3", "", "OC", "", "MA")]
        [InlineData("M4", "", "LP", "", "MD")]
        [InlineData("M8", "", "OC", "", "ME")]
        [InlineData("D1", "", "", "B W", "W1")]
        public void picksTheOneCapCodeAndKeepsTheTransCode(string transCode, string cashKind, string pointKind, string ezFlag, string code)
        {
            ValvitraInput input = new ValvitraInput();
            string request = convertInput(Pos.req(0, transCode, 1, cashKind, 2, "1000", 15, pointKind, 20, ezFlag), input);
            Assert.Equal(code, request.Substring(1, 2));
            Assert.Equal(transCode, input.trans_code);
        }

        [Theory]
        [InlineData("J1^00^1100^03^^^^^^^^^A^^^^^^^^^;4518=2512", "J1\u001CB1100\u001CT\u001Cb\u001Cf\u001Cq4518=2512\u001Cj03")]
        [InlineData("J4^00^1100^03^261201^12345678^^^^^^^^^^^^^^^^;4518=2512", "J4\u001CB1100\u001CC1201\u001Ca12345678\u001Cq4518=2512\u001Cj03")]
        public void sendsTheJFramesAmountsAndCardInTheirOwnFields(string req, string request)
        {
            Assert.Equal(STX + request, convertInput(req, new ValvitraInput()));
        }

        [Theory]
        [InlineData("Z1", "", "", ";8012345678", "qZPYQ0108012345678")]
        [InlineData("D1", "B W", "", ";8012345678", "qQ8012345678")]
        [InlineData("D1", "", "", ";hQVDUFY12", "qhQVDUFY12")]
        [InlineData("D1", "", "123456", ";8012345678", "q#123456")]
        [InlineData("B3", "", "", ";8012345678", "qM0100001234")]
        public void prefixesTrack2(string transCode, string ezFlag, string cancelNumber, string track2, string q)
        {
            string request = convertInput(Pos.req(0, transCode, 1, "00", 2, "1000", 19, cancelNumber, 20, ezFlag, 21, track2), new ValvitraInput());
            Assert.Equal(q, request.Split(FS).Last());
        }

        [Theory]
        [InlineData("M3", "OC", "s000000000004900000000100", "RS17", "OCB001#                              #1000   #100    #49000  ")]
        [InlineData("M8", "OC", "s000000000004900000000100", "RS17", "OCB001#                              #100    #49000  ")]
        [InlineData("M3", "LP", "s1000\u001D5000\u001D4000", "RS16", "   포인트 사용  사용 P      1000가용 P      4000")]
        [InlineData("M3", "LP", "s1000\u001D5000\u001D4000", "RS17", "LPT001#000001000#000000000#000004000#000000#+#000005000#")]
        public void writesThePointNotice(string transCode, string pointKind, string cardInfo, string key, string notice)
        {
            JObject answer = convert(Pos.req(0, transCode, 2, "1000", 15, pointKind), frame("MA", "000", "B1000", cardInfo));
            Assert.StartsWith(notice, (string)answer[key]);
        }

        [Theory]
        [InlineData("Z1", "", "", "ZP", "B")]
        [InlineData("D1", "B W", "", "WP", "B")]
        [InlineData("D1", "", "3O", "AP", "B")]
        [InlineData("D1", "", "3G", "NP", "B")]
        [InlineData("D1", "", "3D t0030", "KM", "B")]
        [InlineData("D1", "", "3D", "KC", "B")]
        [InlineData("D1", "", "t0503", "SP", "B")]
        [InlineData("D1", "", "3X", "", "A")]
        public void mapsTheSimplePayCode(string transCode, string ezFlag, string fields, string payCode, string cardInput)
        {
            JObject answer = convert(Pos.req(0, transCode, 2, "1000", 20, ezFlag), frame("D1", "000", fields.Split(' ')));
            Assert.Equal(payCode, (string)answer["RS21"]);
            Assert.Equal(cardInput, (string)answer["RQ03"]);
        }

        [Theory]
        [InlineData("C1", "0000")]
        [InlineData("D1", "074")]
        public void counts074AsDoneForPointSettlementOnly(string transCode, string responseCode)
        {
            Assert.Equal(responseCode, (string)convert(Pos.req(0, transCode, 2, "1000"), frame("C1", "074", "B1000"))["RS04"]);
        }

        [Theory]
        [InlineData("CI", "\u0002R6\u0003", "000", "q9410123456781234", "MSG", "9410123456781234")]
        [InlineData("SR", "", "000", "zSIGN01", "MSG", "SIGN01")]
        [InlineData("CR^FB^11^32^01", "\u0002R1\u0003", "S08", "", "RDATA", "010")]
        [InlineData("CR^SS^1^2^3", "\u0002R7\u001CT1\u001CC2\u001CN3\u0003", "000", "T1 C2 N3 Lmedia.txt", "RDATA", "media.txt")]
        public void sendsReaderAndSignPadCommands(string req, string request, string response, string fields, string key, string value)
        {
            Assert.Equal(request, convertInput(req, new ValvitraInput()));
            Assert.Equal(value, (string)convert(req, frame("R1", response, fields.Split(' ')))[key]);
        }
    }
}
