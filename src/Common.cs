using System.Collections.Generic;

namespace RalreLix
{
    static class Common
    {
        /// <summary>
        /// Start-of-text, end-of-text and field-separator ASCII control bytes used to frame
        /// messages.
        /// </summary>
        public const byte CAT_STX = 0x02;
        public const byte CAT_ETX = 0x03;
        public const byte CAT_FS = 0x1C;

        /// <summary>
        /// Keys are error codes; values are the texts reported for them.
        /// </summary>
        public static readonly Dictionary<string, string> ErrorCodes = new Dictionary<string, string>()
        {
            // 벤에게 응답전문을 요청했지만, 어떠한 이유로 실패함
            {"E10", "원캡 통신 오류"},
            // 요청이 callback, REQ 두 파라미터가 아님
            {"E11", "요청 파라미터 오류"},
            // callback 이름이 없거나 올바르지 않음
            {"E12", "callback 이름 오류"},
            // REQ 파라미터가 없음
            {"E13", "REQ 파라미터 없음"}
        };
    }
}
