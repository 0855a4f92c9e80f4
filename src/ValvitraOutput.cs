/*
 * Holds one answer from the agent on port 8002 as strings that start empty, so a field the answer
 * lacks reads as empty rather than null. RuleTests pass one instance to convertInput and then the
 * same one to convertOutput, so both steps of a request share it.
 */
namespace RalreLix
{
    /// <summary>
    /// One OneCAP answer as convertOutput reads it, field by field.
    /// </summary>
    class ValvitraOutput
    {
        public string transDateCode = "";
        public string transDate = "";
        public string responseCode = "";
        public string amt = "";
        public string acctType = "";
        public string cat_id = "";
        public string draft_capture = "";
        public string approveNum = "";
        public string retail_id = "";
        public string responseDisplay = "";
        public string seqNo = "";
        public string creditMonth = "";
        public string cardName = "";
        public string track2Data = "";
        public string cardInfo = "";
        public string buyingBankCode = "";
        public string issuerBankCode = "";
        public string buying_bank = "";
        public string noticeData = "";
        public string cardKind = "";
        public string signData = "";
        public string sale_number = "";
        public string trans_number = "";
        public string issuerBank = "";
        public string simplePaymentCode = "";
        public string mediaReq = "";
        public string mediaFunc = "";
        public string mediaNum = "";
        public string mediaFileList = "";
    }
}
