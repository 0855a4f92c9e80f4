using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static RalreLix.Tests.OneCapPeer;

namespace RalreLix.Tests
{
    /// <summary>
    /// One test a job, from the POS page's JSONP call through the program's own server and service.
    /// </summary>
    public class JobTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture fixture;
        /// <summary>
        /// The expected q fields carry this text without its leading ';', behind APPQ0 and 21, its
        /// 21-character length.
        /// </summary>
        private const string TRACK2 = ";4518123412341234=2512";

        public JobTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void approvesACardPayment()
        {
            using (OneCapPeer peer = new OneCapPeer(frame("D1", "000", "B1000", "a12345678", "yC")))
            {
                // REQ fields are split by '^': index 0 is the trans code, 2 the amount, 12 the tax
                // kind and 21 the track2; 1100 with tax A goes out as B1000.
                JObject answer = Pos.call("D1^00^1100^00^^^^^^^^^A^^^^^^^^^" + TRACK2);
                Assert.Equal(string.Join(FS.ToString(), STX + "D1", "B1000", "D", "O100", "T", "b", "f", "h", "j00",
                    "qAPPQ0214518123412341234=2512"), peer.request);
                Assert.Equal(new[] { "00", "D1", "0000", "12345678", "N*" },
                    new[] { "SUC", "RQ01", "RS04", "RS09", "RS10" }.Select(k => (string)answer[k]));
            }
        }

        [Theory]
        [InlineData("A")]
        [InlineData("M100")]
        public void cancelsWithTheOriginalDateAndApprovalNumber(string tax)
        {
            using (OneCapPeer peer = new OneCapPeer(frame("D4", "000", "B1100", "a12345678")))
            {
                // The cancel date 261201 travels only as its last four digits (C1201), yet RQ11
                // gives back all six; both tax kinds yield the same frame.
                JObject answer = Pos.call(Pos.req(0, "D4", 1, "00", 2, "1100", 3, "00", 4, "261201", 5, "12345678", 12, tax, 21, TRACK2));
                Assert.Equal(string.Join(FS.ToString(), STX + "D4", "B1100", "C1201", "a12345678", "j00",
                    "qAPPQ0214518123412341234=2512"), peer.request);
                Assert.Equal("00", (string)answer["SUC"]);
                Assert.Equal("261201", (string)answer["RQ11"]);
            }
        }

        [Fact]
        public void asksTheLPointBalance()
        {
            using (OneCapPeer peer = new OneCapPeer(frame("MF", "000", "s300\u001D5000\u001D4700")))
            {
                JObject answer = Pos.call(Pos.req(0, "M8", 15, "LP", 21, TRACK2));
                Assert.Equal(STX + "MF" + FS + "h" + FS + "qAPPQ0214518123412341234=2512" + ETX, peer.request);
                // The balance 5000 and available 4700 come from the s field's GS-separated values
                // and are padded into the notice text.
                Assert.Equal("   포인트 조회  보유 P      5000가용 P      4700", (string)answer["RS16"]);
                Assert.StartsWith("LPT001#000004700#000000000#+#000005000#", (string)answer["RS17"]);
            }
        }

        [Fact]
        public void readsTheCardReaderState()
        {
            using (OneCapPeer peer = new OneCapPeer(frame("00", "000", "q02")))
            {
                JObject answer = Pos.call("CR^FB^11^50^R");
                // A reader state query sends the peer an empty request, and the peer's q02 answer
                // becomes RDATA 0.
                Assert.Equal("", peer.request);
                Assert.Equal("0", (string)answer["RDATA"]);
            }
        }

        [Theory]
        [InlineData("callback=cb", "E11")]
        [InlineData("a=1&REQ=D1", "E12")]
        [InlineData("callback=1cb&REQ=D1", "E12")]
        [InlineData("callback=cb&X=D1", "E13")]
        public void answersABadRequestWithItsError(string query, string code)
        {
            JObject answer = Pos.get(query);
            Assert.Equal("01", (string)answer["SUC"]);
            Assert.Equal(Common.ErrorCodes[code], (string)answer["MSG"]);
        }

        [Fact]
        public void triesToStartOneCapAndAnswersE10WhenNothingAnswers()
        {
            // No peer listens here, so the program logs that it starts its agent and still answers
            // with the text for a failed connection.
            JObject answer = Pos.call("D1^00^1100");
            Assert.Equal("내부 소켓 통신 오류", (string)answer["MSG"]);
            Assert.Contains(fixture.log, text => text.StartsWith("[NOTIFY] : VALVITRAOneCAP 실행"));
        }

        [Theory]
        [InlineData("000", 0x5A, "내부 소켓 통신 오류")]
        [InlineData("E87", 0, "리더기 취소")]
        [InlineData("E82", 0, "핀패드 오류")]
        public void answersAWrongLrcOrAnOneCapErrorWithItsText(string response, byte lrcError, string message)
        {
            // 0x5A spoils the answer's LRC and gives the connection error; the E87 case shows that
            // MSG follows the response code rather than the g field.
            using (new OneCapPeer(frame("D1", response, "g핀패드 오류"), lrcError))
            {
                JObject answer = Pos.call("D1^00^1100");
                Assert.Equal("01", (string)answer["SUC"]);
                Assert.Equal(message, (string)answer["MSG"]);
            }
        }
    }
}
