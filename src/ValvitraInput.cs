/*
 * Holds one POS request's values as strings that start empty, never null. In the tests,
 * convertInput fills trans_code, amt, tax and tax_free. For 1100 with cash kind DF00000500 and tax
 * A, the tests expect amt 546, tax 54 and tax_free 500, which add back up to 1100.
 */
namespace RalreLix
{
    /// <summary>
    /// One POS request as the converter reads it from REQ and rewrites it for OneCAP.
    /// </summary>
    class ValvitraInput
    {
        public string trans_code = "";
        public string cash_kind = "";
        public string amt = "";
        public string credit_month = "";
        public string cancel_date_pelbefen = "";
        public string approve_num = "";
        public string product_code = "";
        public string temp_sale_num = "";
        public string tax = "";
        public string point_kind = "";
        public string point_category = "";
        public string pin = "";
        public string cancel_number = "";
        public string ezFlag = "";
        public string track2data = "";
        public string servfee = "";
        public string bunus_wcc = "";
        public string tax_free = "";
        public string cardInput = "";
        public string isSign = "";
        public string cust_id = "";
        public string cancel_date = "";
    }
}
