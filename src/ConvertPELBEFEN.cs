/*
 * Translates a caret-delimited request string into a framed terminal message, and translates the
 * terminal's tagged reply into a JSON result. convertInput splits the request into fields on
 * valvitraInput and adjusts the amount, tax and tax-free values and the track data. It then picks
 * a frame layout by trans_code. Some codes are rewritten to variants only long enough to look up
 * HTTPServer.transCodeDic, and are restored afterwards. convertOutput walks the reply one tag
 * letter at a time into valvitraOutput, normalizes the response code, card kind and simple-payment
 * code, and builds a JObject whose shape again depends on trans_code. Because convertOutput
 * rereads trans_code, cash_kind, cardInput, isSign and point_kind from valvitraInput, its results
 * match the request when it is handed the same object convertInput filled.
 */
using System;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace RalreLix
{
    /// <summary>
    /// Inherits from ConvertVan; neither public method returns a value, both write their text
    /// result through a ref string parameter and mutate the two objects passed in.
    /// </summary>
    class ConvertPELBEFEN : ConvertVan
    {
        /// <summary>
        /// Fills valvitraInput from input and writes the frame to outputData. outputData is left as
        /// passed in when trans_code matches no branch, or when a CR request matches none of its
        /// sub-cases. valvitraOutput is written only in the C1 branch.
        /// </summary>
        public void convertInput(ValvitraInput valvitraInput, ValvitraOutput valvitraOutput, string input, ref string outputData)
        {

            // The separator and framing characters come from Common; GS is used only to join the
            // parts of the C1 cancel_number field, and is the same character that convertOutput
            // splits LP card info on.
            char SE = (char)Common.CAT_FS;
            char GS = (char)29;
            char ETX = (char)Common.CAT_ETX;
            char STX = (char)Common.CAT_STX;  
            
            // Fields are positional: index i of the split decides the property, and positions
            // missing from the switch are ignored. A request with fewer parts leaves the later
            // properties at whatever values they already had, so the Length checks below run on
            // those values.
            String[] inputSplit = input.Split(new char[] { '^' });

            
            // Example: "D1^00^11000^00" sets trans_code D1, cash_kind 00, amt 11000 and
            // credit_month 00, and touches nothing else.
            for (int i = 0; i < inputSplit.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        valvitraInput.trans_code = inputSplit[i];
                        break;
                    case 1:
                        valvitraInput.cash_kind = inputSplit[i];
                        break;
                    case 2:
                        valvitraInput.amt = inputSplit[i];
                        break;
                    case 3:
                        valvitraInput.credit_month = inputSplit[i];
                        break;
                    case 4:
                        valvitraInput.cancel_date_pelbefen = inputSplit[i];
                        break;
                    case 5:
                        valvitraInput.approve_num = inputSplit[i];
                        break;
                    case 6:
                        valvitraInput.product_code = inputSplit[i];
                        break;
                    case 7:
                        valvitraInput.temp_sale_num = inputSplit[i];
                        break;
                    case 12:
                        valvitraInput.tax = inputSplit[i];
                        break;
                    case 15:
                        valvitraInput.point_kind = inputSplit[i];
                        break;
                    case 16:
                        valvitraInput.point_category = inputSplit[i];
                        break;
                    case 17:
                        valvitraInput.pin = inputSplit[i];
                        break;
                    case 19:
                        valvitraInput.cancel_number = inputSplit[i];
                        break;
                    case 20:
                        valvitraInput.ezFlag = inputSplit[i];
                        break;
                    case 21:
                        valvitraInput.track2data = inputSplit[i];
                        break;
                    case 22:
                        valvitraInput.servfee = inputSplit[i];
                        break;
                    case 34:
                        valvitraInput.bunus_wcc = inputSplit[i];
                        break;                                                                        
                }
            }

            // subAmt keeps the amount as received. Every later branch either leaves it alone or
            // sets it back to the same original value, so cancel frames send the full total even
            // after amt has been reduced to the taxable net.
            String subAmt = valvitraInput.amt;

            //면세금액 입력시 면세금액 및 총액 변경
           
            if (valvitraInput.cash_kind.Length > 0) {
                // A tax-free amount is carried inside cash_kind as DF followed by exactly eight
                // digits; e.g. cash_kind "00DF00005000" gives tax_free "5000". Fewer than eight
                // characters after DF make Substring throw, and non-digits make ToInt32 throw.
                if (valvitraInput.cash_kind.Contains("DF"))
                {
                    valvitraInput.tax_free = valvitraInput.cash_kind.Substring(valvitraInput.cash_kind.IndexOf("DF") + 2, 8);
                    // Round-tripping through int removes leading zeros, which the string
                    // comparison with amt below relies on.
                    valvitraInput.tax_free = Convert.ToString(Convert.ToInt32(valvitraInput.tax_free));
                }
            }
            
            // tax selects how amt is split. A means the tax is included and must be calculated, F
            // means the whole amount is tax-free, and anything else is an explicit tax amount,
            // optionally prefixed by M.
            if (valvitraInput.tax.Length > 0)
            {
                if ("A".Equals(valvitraInput.tax))
                {
                    // Compared as strings, so "5000" equals "5000" but would not equal "05000".
                    // When the whole amount is tax-free, both amt and tax become zero.
                    if (valvitraInput.tax_free.Equals(valvitraInput.amt))
                    {
                        valvitraInput.amt = "0";
                        valvitraInput.tax = "0";
                    }
                    else
                    {
                        // Worked example: amt 12100 with tax_free 1100 leaves 11000 taxable. tax =
                        // (int)(10 * 11000 / 110) = 1000 and amt becomes 10000, so amt ends up net
                        // of both tax and the tax-free part.
                        double ratio = 10;
                        int amt = Convert.ToInt32(valvitraInput.amt);
                        int src_amt = amt;
                        if (valvitraInput.tax_free.Length > 0)
                        {
                            amt = amt - Convert.ToInt32(valvitraInput.tax_free);
                        }

                        // The product is computed in double and truncated toward zero. For
                        // example, 10001 gives 909.18, so tax is 909 and amt becomes 9092.
                        int tax = (int)(ratio * amt / (ratio + 100));
                        amt = amt - tax;
                        valvitraInput.amt = Convert.ToString(amt);
                        valvitraInput.tax = Convert.ToString(tax);
                        subAmt = Convert.ToString(src_amt);
                    }
                   
                }
                else if ("F".Equals(valvitraInput.tax))
                {
                    // All of amt moves to tax_free, overriding any DF value taken from cash_kind.
                    valvitraInput.tax_free = valvitraInput.amt;
                    valvitraInput.amt = "0";
                    valvitraInput.tax = "0";
                }else{
                    // Example: amt 11000 with tax "M1000" and no tax_free gives amt 10000 and tax
                    // "1000". An empty tax after the replace counts as zero.
                    valvitraInput.tax = valvitraInput.tax.Replace("M","");

                    int amt = Convert.ToInt32(valvitraInput.amt);

                    int tax = 0;

                    if (valvitraInput.tax.Length > 0)
                    {
                        tax = Convert.ToInt32(valvitraInput.tax);
                    }

                    int tax_free = 0;
                    if(valvitraInput.tax_free.Length > 0){
                        tax_free = Convert.ToInt32(valvitraInput.tax_free);
                    }

                    // amt is reduced so it has the same meaning as in the A branch: net of tax and
                    // of tax_free.
                    amt = amt - tax - tax_free;

                    valvitraInput.amt = Convert.ToString(amt);

                }                                               
            }


          
            // The first character of track2data is always dropped. Then at most one prefix is
            // added, chosen in this order: ezFlag set (Q only when it is "B W", nothing
            // otherwise), then Z1, then one of D1, D4, M3, M4 or M8.
            if (valvitraInput.track2data.Length > 0) // 잘못보내던 값 삭제
            {
                valvitraInput.track2data = valvitraInput.track2data.Substring(1);

                if (valvitraInput.ezFlag.Length > 0)
                {
                    if ("B W".Equals(valvitraInput.ezFlag))
                    {
                        valvitraInput.track2data = valvitraInput.track2data.Insert(0, "Q");
                    }
                }else if ("Z1".Equals(valvitraInput.trans_code)){
                    // The prefix carries the length of the already-trimmed data, written without
                    // padding after the literal 0; a 37-character value becomes "ZPYQ037" followed
                    // by the data.
                    int len = valvitraInput.track2data.Length;
                    string szLen = "ZPYQ0" + Convert.ToString(len);
                    valvitraInput.track2data = valvitraInput.track2data.Insert(0, szLen);
                }else if ("D1".Equals(valvitraInput.trans_code) 
                    || "D4".Equals(valvitraInput.trans_code) 
                    || "M3".Equals(valvitraInput.trans_code) 
                    || "M4".Equals(valvitraInput.trans_code)
                    || "M8".Equals(valvitraInput.trans_code)){
                    int len = valvitraInput.track2data.Length;

                    // Values containing this marker are left without the length prefix.
                    if (valvitraInput.track2data.Contains("hQVDUFY"))
                    {
                        //미니콘 IC 신용카드의 경우 ^ 미포함
                    }
                    else
                    {
                        string szLen = "APPQ0" + Convert.ToString(len);
                        valvitraInput.track2data = valvitraInput.track2data.Insert(0, szLen);
                    }
                }
            }
          
            // Runs after the track handling, so a non-empty cancel_number replaces whatever
            // track2data was built above.
            if (valvitraInput.cancel_number.Length > 0) //cancel_number는 track2가 변경되어 입력됨
            {
               valvitraInput.track2data = "#" + valvitraInput.cancel_number;
            }

            
            // Approval codes. The variants set in this block (M3O, M3L, W1, B11, B12, B31) exist
            // only for the dictionary lookup and are mapped back once the frame is built.
            if ("D1".Equals(valvitraInput.trans_code) 
                || "U1".Equals(valvitraInput.trans_code) 
                || "B1".Equals(valvitraInput.trans_code) 
                || "B3".Equals(valvitraInput.trans_code) 
                || "Z1".Equals(valvitraInput.trans_code) || "M3".Equals(valvitraInput.trans_code))
            { //승인            
                // Every approval starts with cardInput A and isSign Y; point and B codes later
                // switch isSign to N, and the B variants switch cardInput to @.
                valvitraInput.cardInput = "A"; //approve_num 앞을 뛰우고 인식하기 때문에 오류 발생, 무조건 카드로 읽어준다 . 0000-> A
                valvitraInput.isSign = "Y";
                // M3 is split by point_kind. OC also sets cust_id, which is sent just ahead of tax
                // in the O field.
                if ("M3".Equals(valvitraInput.trans_code) && "OC".Equals(valvitraInput.point_kind))
                {
                    //S3006C_301.pdf ocb trans_code M3O
                    valvitraInput.trans_code = "M3O";
                    valvitraInput.cust_id = "05";
                    valvitraInput.isSign = "N";
                }
                else if ("M3".Equals(valvitraInput.trans_code) && "LP".Equals(valvitraInput.point_kind))
                {
                    valvitraInput.trans_code = "M3L";
                    valvitraInput.isSign = "N";
                }
                // Checked after the point rewrite, so "B W" turns any approval code, including M3O
                // or M3L, into W1.
                if (valvitraInput.ezFlag.Length > 0)
                {
                    if ("B W".Equals(valvitraInput.ezFlag))
                    {
                        valvitraInput.trans_code = "W1"; // kicc는 간편결제 승인이지만 MINICON 매뉴얼상에는 삼성페이 eys_flag[SP] 
                    }
                }
                

                // cash_kind must have at least two characters here, or Substring throws. A prefix
                // other than 00 or 01 keeps B1 and cardInput A.
                if ("B1".Equals(valvitraInput.trans_code))
                {
                    valvitraInput.isSign = "N";
                    if ("00".Equals(valvitraInput.cash_kind.Substring(0, 2)))
                    {
                        valvitraInput.trans_code = "B11";
                        valvitraInput.cardInput = "@";
                    }
                    else if ("01".Equals(valvitraInput.cash_kind.Substring(0, 2)))
                    {
                        valvitraInput.trans_code = "B12";
                        valvitraInput.cardInput = "@";
                    }
                }
                else if ("B3".Equals(valvitraInput.trans_code))
                {
                    valvitraInput.isSign = "N";
                    // Only the 00 prefix gets a variant. For B31, track2data is replaced by a
                    // fixed value, which also overrides anything taken from cancel_number.
                    if ("00".Equals(valvitraInput.cash_kind.Substring(0, 2)))
                    {
                        valvitraInput.trans_code = "B31";
                        valvitraInput.cardInput = "@";
                        valvitraInput.track2data = "M0100001234"; //현금영수증. 사업자번호는 공백, @병합시 track2 무시
                    }
                }
                
                // Frame field order: B net amount, D empty, O cust_id plus tax, T servfee, b pin,
                // f tax-free, h empty, j, q. The lookup needs an entry for every code this block
                // can produce, including the temporary variants.
                outputData = STX + HTTPServer.transCodeDic[valvitraInput.trans_code]
                                      + SE + "B" + valvitraInput.amt //총합
                                      + SE + "D" //카드종류 건강카드 입력 X
                                      + SE + "O" + valvitraInput.cust_id + valvitraInput.tax //부가세
                                      + SE + "T" + valvitraInput.servfee
                                      + SE + "b" + valvitraInput.pin
                                      + SE + "f" + valvitraInput.tax_free //면세
                                      + SE + "h"
                                      + SE + "j" + valvitraInput.credit_month
                                      + SE + "q" + valvitraInput.track2data;

                // Restores the base code so that convertOutput and the RQ01 field of the JSON see
                // the code the caller sent. The exception is W1, which always becomes D1 whatever
                // approval code it came from.
                if ("B11".Equals(valvitraInput.trans_code) || "B12".Equals(valvitraInput.trans_code))
                {
                    valvitraInput.trans_code = "B1";
                }
                else if ("B31".Equals(valvitraInput.trans_code) || "B32".Equals(valvitraInput.trans_code))
                {
                    valvitraInput.trans_code = "B3";
                }
                else if ("M3O".Equals(valvitraInput.trans_code) || "M3L".Equals(valvitraInput.trans_code))
                {
                    valvitraInput.trans_code = "M3";
                }
                else if ("W1".Equals(valvitraInput.trans_code))
                {
                    valvitraInput.trans_code = "D1";
                }
            }
            else if ("D4".Equals(valvitraInput.trans_code)
                || "U4".Equals(valvitraInput.trans_code)
                || "B2".Equals(valvitraInput.trans_code)
                || "B4".Equals(valvitraInput.trans_code)
                || "Z2".Equals(valvitraInput.trans_code)
                || "M4".Equals(valvitraInput.trans_code))
            {
                // Cancellation codes follow the same rewrite-and-restore pattern as approvals,
                // with M4O, M4L, W2, B21, B22 and B41 as the temporary variants.
                valvitraInput.isSign = "Y";
                valvitraInput.cardInput = "A"; 
                if ("M4".Equals(valvitraInput.trans_code) && "OC".Equals(valvitraInput.point_kind))
                {
                    valvitraInput.trans_code = "M4O";
                    valvitraInput.cust_id = "05";
                    valvitraInput.isSign = "N";
                }
                else if ("M4".Equals(valvitraInput.trans_code) && "LP".Equals(valvitraInput.point_kind))
                {
                    valvitraInput.trans_code = "M4L";
                    valvitraInput.isSign = "N";
                }
                // cancel_date is set only from a six-character cancel_date_pelbefen, keeping its
                // last four characters; e.g. "ABCDEF" gives "CDEF". Any other length leaves
                // cancel_date at its prior value.
                if (valvitraInput.cancel_date_pelbefen.Length == 6)
                {
                    valvitraInput.cancel_date = valvitraInput.cancel_date_pelbefen.Substring(2, 4);
                }
                if (valvitraInput.ezFlag.Length > 0)
                {
                    if ("B W".Equals(valvitraInput.ezFlag))
                    {
                        valvitraInput.trans_code = "W2"; // kicc는 간편결제 승인이지만 MINICON 매뉴얼상에는 삼성페이 eys_flag[SP] 
                    }
                }
                // The cash_kind prefix 00 or 01 picks B21 or B22, as in the B1 approval, and again
                // needs at least two characters.
                if ("B2".Equals(valvitraInput.trans_code))
                {
                    valvitraInput.isSign = "N";
                    if ("00".Equals(valvitraInput.cash_kind.Substring(0, 2)))
                    {
                        valvitraInput.trans_code = "B21";
                        valvitraInput.cardInput = "@";
                    }
                    else if ("01".Equals(valvitraInput.cash_kind.Substring(0, 2)))
                    {
                        valvitraInput.trans_code = "B22";
                        valvitraInput.cardInput = "@";
                    }
                }
                else if ("B4".Equals(valvitraInput.trans_code))
                {
                    valvitraInput.isSign = "N";
                    // B41 replaces track2data with the same fixed value used for B31.
                    if ("00".Equals(valvitraInput.cash_kind.Substring(0, 2)))
                    {
                        valvitraInput.trans_code = "B41";
                        valvitraInput.cardInput = "@";
                        valvitraInput.track2data = "M0100001234"; //현금영수증. 사업자번호는 공백, @병합시 track2 무시
                    }
                }
                // Cancels send subAmt, the total as received before tax splitting, along with the
                // original approval date and number; tax, tax-free and pin are not sent.
                outputData = STX + HTTPServer.transCodeDic[valvitraInput.trans_code]
                                      + SE + "B" + subAmt //변경전 금액
                                      + SE + "C" + valvitraInput.cancel_date //승인년월일
                                      + SE + "a" + valvitraInput.approve_num //승인번호
                                      + SE + "j" + valvitraInput.credit_month
                                      + SE + "q" + valvitraInput.track2data;
                
                // W2 becomes D4 regardless of which cancel code it came from.
                if ("B21".Equals(valvitraInput.trans_code) || "B22".Equals(valvitraInput.trans_code))
                {
                    valvitraInput.trans_code = "B2";
                }
                else if ("B41".Equals(valvitraInput.trans_code) || "B42".Equals(valvitraInput.trans_code))
                {
                    valvitraInput.trans_code = "B4";
                }
                else if ("M4O".Equals(valvitraInput.trans_code) || "M4L".Equals(valvitraInput.trans_code))
                {
                    valvitraInput.trans_code = "M4";
                }
                else if ("W2".Equals(valvitraInput.trans_code))
                {
                    valvitraInput.trans_code = "D4";
                }

            }
            else 
            { //나머지 전표
                if ("J1".Equals(valvitraInput.trans_code))
                {
                    valvitraInput.isSign = "N";
                    valvitraInput.cardInput = "A"; 

                    // J1 rebuilds the gross from the split parts. With tax A and amt 11000, amt is
                    // now 10000 and tax 1000, so B carries 11000. tax is numeric or empty after
                    // any of the three tax branches, and empty counts as zero.
                    outputData = STX + HTTPServer.transCodeDic[valvitraInput.trans_code]
                                      + SE + "B" + Convert.ToString(Convert.ToInt32(valvitraInput.amt) + (valvitraInput.tax.Length > 0 ? Convert.ToInt32(valvitraInput.tax) : 0)) //총합
                                      + SE + "T" + valvitraInput.servfee
                                      + SE + "b"
                                      + SE + "f" + valvitraInput.tax_free //면세
                                      + SE + "q" + valvitraInput.track2data
                                      + SE + "j" + valvitraInput.credit_month;
                }
                else if ("J4".Equals(valvitraInput.trans_code)) {
                    valvitraInput.isSign = "N";
                    valvitraInput.cardInput = "A";
                    
                    
                    // Same six-character rule as in the cancellation branch.
                    if (valvitraInput.cancel_date_pelbefen.Length == 6)
                    {
                        valvitraInput.cancel_date = valvitraInput.cancel_date_pelbefen.Substring(2, 4);
                    }
                    
                    // As in the other cancels, B carries subAmt rather than the reduced amt.
                    outputData = STX + HTTPServer.transCodeDic[valvitraInput.trans_code] 
                                      + SE + "B" + subAmt  //변경전 금액
                                      + SE + "C" + valvitraInput.cancel_date //승인년월일
                                      + SE + "a" + valvitraInput.approve_num //승인번호
                                      + SE + "q" + valvitraInput.track2data
                                      + SE + "j" + valvitraInput.credit_month;                   
                }
                else if ("C1".Equals(valvitraInput.trans_code))
                {
                    // C1 builds its frame from cancel_number and credit_month instead of track
                    // data.
                    valvitraInput.cardInput = "O";
                    valvitraInput.isSign = "N";
                    string kind= "";
                    string noInt = "";

                    // credit_month chooses kind: 42 gives 3 and 31 gives 2. Anything else gives 4
                    // and is also passed on as noInt inside cInfo.
                    if ("42".Equals(valvitraInput.credit_month))
                    {
                        kind = "3";
                    }
                    else if ("31".Equals(valvitraInput.credit_month))
                    {
                        kind = "2";
                    }
                    else {
                        kind = "4";
                        noInt = valvitraInput.credit_month;                    
                    }

                    string cInfo = "";

                    // cancel_number is cut into GS-separated parts by its length. For 15
                    // characters the first insert is at 8 and the second at 12, which is position
                    // 11 in the original value, giving parts of 8, 3 and 4 characters. noInt and
                    // cancel_date_pelbefen are then appended, each after its own GS.
                    if (valvitraInput.cancel_number.Length == 15)
                    {
                        cInfo = valvitraInput.cancel_number.Insert(8, GS.ToString());
                        cInfo = cInfo.Insert(12, GS.ToString());
                        cInfo = cInfo + GS + noInt + GS + valvitraInput.cancel_date_pelbefen;
                    }
                    else if (valvitraInput.cancel_number.Length == 14)
                    {
                        // For 14 characters the second insert at 11 gives parts of 8, 2 and 4
                        // characters.
                        cInfo = valvitraInput.cancel_number.Insert(8, GS.ToString());
                        cInfo = cInfo.Insert(11, GS.ToString());
                        cInfo = cInfo + GS + noInt + GS + valvitraInput.cancel_date_pelbefen;
                    }
                    else if (valvitraInput.cancel_number.Length == 11
                        || valvitraInput.cancel_number.Length == 10){
                        // For 10 or 11 characters only the first eight are split off and nothing
                        // is appended. Any other length sends an empty N field.
                        cInfo = valvitraInput.cancel_number.Insert(8, GS.ToString());
                    }


                    outputData = STX + HTTPServer.transCodeDic[valvitraInput.trans_code]
                                     + SE + "B" + valvitraInput.amt //변경전 금액
                                     + SE + "L" + kind  //할부
                                     + SE + "N" + cInfo //DOS
                                     + ETX;

                    // Stored before the reply arrives; convertOutput overwrites them if the reply
                    // carries B or q tags.
                    valvitraOutput.amt = valvitraInput.amt;
                    valvitraOutput.track2Data = valvitraInput.cancel_number;
                }
                else if ("CR".Equals(valvitraInput.trans_code))
                {
                    // CR sub-commands are recognized by exact values in the positional fields.
                    // convertOutput repeats the same tests to build the matching JSON, so both
                    // places must change together. This first case leaves outputData empty.
                    if ("FB".Equals(valvitraInput.cash_kind) 
                        && "11".Equals(valvitraInput.amt)
                        && "50".Equals(valvitraInput.credit_month)
                        && "R".Equals(valvitraInput.cancel_date_pelbefen))
                    {
                        outputData = "";
                    }
                    else if ("FB".Equals(valvitraInput.cash_kind) 
                        && "11".Equals(valvitraInput.amt) 
                        && "32".Equals(valvitraInput.credit_month)
                        && "01".Equals(valvitraInput.cancel_date_pelbefen))
                    {
                        // A fixed frame that carries no fields.
                        outputData = STX + "R1"
                                    + ETX;
                    }
                    else if ("SS".Equals(valvitraInput.cash_kind))
                    {
                        // For SS, the amt, credit_month and cancel_date_pelbefen positions carry
                        // the T, C and N values verbatim.
                        outputData = STX + "R7"
                                     + SE + "T" + valvitraInput.amt
                                     + SE + "C" + valvitraInput.credit_month
                                     + SE + "N" + valvitraInput.cancel_date_pelbefen
                                     + ETX;   
                    }

                }
                else if ("CI".Equals(valvitraInput.trans_code))
                {
                    // CI always sends the same fixed frame, whatever the other fields hold.
                    outputData = STX + "R6"
                                     + ETX;
                }
                else if ("SR".Equals(valvitraInput.trans_code))
                {
                     // SR sends nothing, yet convertOutput still returns signData for it.
                     outputData = "";
                }
                else if ("M8".Equals(valvitraInput.trans_code))
                {
                    // A point_kind other than OC or LP keeps M8, which then needs its own
                    // dictionary entry.
                    if ("OC".Equals(valvitraInput.point_kind))
                    {
                        valvitraInput.trans_code = "M8O";
                    }else if ("LP".Equals(valvitraInput.point_kind))
                    {
                        valvitraInput.trans_code = "M8L";
                    }
                    outputData = STX + HTTPServer.transCodeDic[valvitraInput.trans_code]
                                     + SE + "h"
                                     + SE + "q" + valvitraInput.track2data
                                     + ETX;

                    // Restored so that convertOutput takes its point-balance branch for this
                    // lookup.
                    valvitraInput.trans_code = "M8";
                }
            }
            
        }

        /// <summary>
        /// Parses input as a run of fields, each introduced by a one-character tag right after STX
        /// or a separator, and writes the JSON to output.
        /// </summary>
        public void convertOutput(ValvitraInput valvitraInput, ValvitraOutput valvitraOutput, String input, ref String output)
        {
            // data_pos and data_len describe the field being read and are reset for every
            // character the loop examines.
            int data_pos = 0;
            int data_len = 0;

            char SE = (char)Common.CAT_FS;
            char ETX = (char)Common.CAT_ETX;
            char STX = (char)Common.CAT_STX;

            int len = input.Length;

            // After a field is read, i points at its terminating SE or ETX, and the loop increment
            // moves it onto the next tag character. Each field must be terminated before the end
            // of input, because the inner loops index without checking the length.
            for (int i = 0; i < len; i++)
            {
                data_pos = 0;
                data_len = 0;

                if (input[i] == STX)
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    
                    // The header after STX must be at least 17 characters long: characters 2 to 13
                    // become transDate and characters 14 to 16 the three-character responseCode.
                    valvitraOutput.transDateCode = input.Substring(data_pos, data_len);
                    valvitraOutput.transDate = valvitraOutput.transDateCode.Substring(2, 12);
                    valvitraOutput.responseCode = valvitraOutput.transDateCode.Substring(14, 3);

                }else if (input[i] == 'B')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.amt = input.Substring(data_pos, data_len);
                }
                else if (input[i] == 'D')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.acctType = input.Substring(data_pos, data_len);
                }
                else if (input[i] == 'E')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.cat_id = input.Substring(data_pos, data_len);
                }
                else if (input[i] == 'P')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.draft_capture = input.Substring(data_pos, data_len);
                }
                else if (input[i] == 'a')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.approveNum = input.Substring(data_pos, data_len);
                }
                else if (input[i] == 'd')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.retail_id = input.Substring(data_pos, data_len);
                }
                else if (input[i] == 'g')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.responseDisplay = input.Substring(data_pos, data_len);
                }
                else if (input[i] == 'h')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.seqNo = input.Substring(data_pos, data_len);
                }
                else if (input[i] == 'j')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.creditMonth = input.Substring(data_pos, data_len);
                }
                else if (input[i] == 'p')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.cardName = input.Substring(data_pos, data_len);
                }
                else if (input[i] == 'q')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.track2Data = input.Substring(data_pos, data_len);
                }
                else if (input[i] == 's')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.cardInfo = input.Substring(data_pos, data_len);
                }
                else if (input[i] == 't')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.buyingBankCode = input.Substring(data_pos, data_len);
                }
                else if (input[i] == 'u')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.issuerBankCode = input.Substring(data_pos, data_len);
                }
                else if (input[i] == 'v')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.buying_bank = input.Substring(data_pos, data_len);
                }
                else if (input[i] == 'w')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.noticeData = input.Substring(data_pos, data_len);
                }
                else if (input[i] == 'y')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.cardKind = input.Substring(data_pos, data_len);
                }
                else if (input[i] == 'z')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.signData = input.Substring(data_pos, data_len);
                }
                else if (input[i] == '0')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.sale_number = input.Substring(data_pos, data_len);
                }
                else if (input[i] == '8')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.trans_number = input.Substring(data_pos, data_len);
                }
                else if (input[i] == '1')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.issuerBank = input.Substring(data_pos, data_len);
                }
                else if (input[i] == '3')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.simplePaymentCode = input.Substring(data_pos, data_len);
                }
                else if (input[i] == 'T')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    // T, C, N and L are read into the media fields, which only the CR SS reply
                    // uses.
                    valvitraOutput.mediaReq = input.Substring(data_pos, data_len);
                }
                else if (input[i] == 'C')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.mediaFunc = input.Substring(data_pos, data_len);
                }
                else if (input[i] == 'N')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.mediaNum = input.Substring(data_pos, data_len);
                }
                else if (input[i] == 'L')
                {
                    i++;
                    data_pos = i;
                    while (input[i] != SE && input[i] != ETX)
                    {
                        data_len++;
                        i++;
                    }
                    valvitraOutput.mediaFileList = input.Substring(data_pos, data_len);
                }
            }

            // Both the normal success code and, for C1 only, 074 are reported as 0000.
            if ("000".Equals(valvitraOutput.responseCode)) {
                valvitraOutput.responseCode = "0000";
            }
            else if ("074".Equals(valvitraOutput.responseCode) && "C1".Equals(valvitraInput.trans_code))
            {
                //포인트 차감정산 074(변경 고유번호 불일치) PELBEFEN 승인번호별도공지 전체취소인 경우 pos단에서 전체 취소된 것으로는 보이지 않기에 에러코드 0000으로 변경   
                valvitraOutput.responseCode = "0000";
            }

            // Single-letter card kinds are mapped to the codes sent in RS10; any other value,
            // including none, becomes empty.
            if ("C".Equals(valvitraOutput.cardKind))
            {
                valvitraOutput.cardKind = "N*";
            }
            else if ("D".Equals(valvitraOutput.cardKind))
            {
                valvitraOutput.cardKind = "Y*";
            }
            else if ("G".Equals(valvitraOutput.cardKind))
            {
                valvitraOutput.cardKind = "G*";
            }
            else if ("F".Equals(valvitraOutput.cardKind)) 
            {
                valvitraOutput.cardKind = "F*";
            }
            else {
                valvitraOutput.cardKind = "";

            }

            // recentRegNo is read from the current user's registry and sent as RS19. It stays
            // empty if the key or the value is absent.
            String recentRegNo = "";
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey("Software\\VALVITRA_VAN\\VALVITRAOneCAP\\TCP"))
            {
                if (regKey != null)
                {
                    object regNo = regKey.GetValue("RECENT_REGNO1");

                    if (regNo != null)
                    {
                        recentRegNo = Convert.ToString(regNo);
                    }
                }
            }

            // The simple-payment code is decided in this order: trans_code Z1 or Z2, then ezFlag
            // "B W", then the reply's own code O, G or D, then buying bank 0503. The first match
            // wins and sets cardInput to B, which is sent as RQ03. When none matches, the code is
            // cleared and cardInput keeps the value convertInput gave it.
            if ("Z1".Equals(valvitraInput.trans_code)
              || "Z2".Equals(valvitraInput.trans_code))
            {
                valvitraInput.cardInput = "B";
                valvitraOutput.simplePaymentCode = "ZP";
            }
            else if ("B W".Equals(valvitraInput.ezFlag))
            {
                valvitraInput.cardInput = "B";
                valvitraOutput.simplePaymentCode = "WP";
            }
            else if ("O".Equals(valvitraOutput.simplePaymentCode)) {
                valvitraInput.cardInput = "B";
                valvitraOutput.simplePaymentCode = "AP";
            }
            else if ("G".Equals(valvitraOutput.simplePaymentCode))
            {
                valvitraInput.cardInput = "B";
                valvitraOutput.simplePaymentCode = "NP";
            }
            else if ("D".Equals(valvitraOutput.simplePaymentCode))
            {
                valvitraInput.cardInput = "B";
                // For D, the buying bank code decides between KM and KC.
                if ("0030".Equals(valvitraOutput.buyingBankCode))
                {
                    valvitraOutput.simplePaymentCode = "KM";
                }
                else
                {
                    valvitraOutput.simplePaymentCode = "KC";
                }
            }
            else if ("0503".Equals(valvitraOutput.buyingBankCode))
            {
                valvitraInput.cardInput = "B";
                valvitraOutput.simplePaymentCode = "SP";
            }
            else {
                valvitraOutput.simplePaymentCode = "";
            }

            JObject valvitraOutputJson = null;

            // The CR tests repeat those in convertInput, so the reply is read under the same
            // sub-case that built the request.
            if ("CR".Equals(valvitraInput.trans_code)) {

                if ("FB".Equals(valvitraInput.cash_kind)
                        && "11".Equals(valvitraInput.amt)
                        && "50".Equals(valvitraInput.credit_month)
                        && "R".Equals(valvitraInput.cancel_date_pelbefen))
                {
                    string rdata;
                    string rHexData;
                    // RDATA depends on the reply's q field in this case and on responseCode in the
                    // next one; each RDATA comes with its own paired fixed RHEXDATA.
                    if ("02".Equals(valvitraOutput.track2Data))
                    {
                        rdata = "0";
                        rHexData = "$30";
                    }
                    else
                    {
                        rdata = "1";
                        rHexData = "$31";
                    }
                    valvitraOutputJson = new JObject(
                      new JProperty("SUC", "00"),
                      new JProperty("CMD", "00"),
                      new JProperty("GCD", "00"),
                      new JProperty("JCD", "00"),
                      new JProperty("RCD", "00"),
                      new JProperty("RDATA", rdata),
                      new JProperty("RHEXDATA", rHexData));
                }
                else if ("FB".Equals(valvitraInput.cash_kind)
                        && "11".Equals(valvitraInput.amt)
                        && "32".Equals(valvitraInput.credit_month)
                        && "01".Equals(valvitraInput.cancel_date_pelbefen))
                {
                    string rdata;
                    string rHexData;
                    if ("S08".Equals(valvitraOutput.responseCode))
                    {
                        rdata = "010";
                        rHexData = "$303130";
                    }
                    else
                    {
                        rdata = "011";
                        rHexData = "$303131";
                    }
                    valvitraOutputJson = new JObject(
                      new JProperty("SUC", "00"),
                      new JProperty("CMD", "FB"),
                      new JProperty("GCD", "11"),
                      new JProperty("JCD", "32"),
                      new JProperty("RCD", "00"),
                      new JProperty("RDATA", rdata),
                      new JProperty("RHEXDATA", rHexData));
                }
                else if ("SS".Equals(valvitraInput.cash_kind))
                {
                    // SS returns the four media fields parsed from the T, C, N and L tags.
                    valvitraOutputJson = new JObject(
                      new JProperty("SUC", "00"),
                      new JProperty("CMD", "SS"),
                      new JProperty("GCD", valvitraOutput.mediaReq),
                      new JProperty("JCD", valvitraOutput.mediaFunc),
                      new JProperty("RCD", valvitraOutput.mediaNum),
                      new JProperty("RDATA", valvitraOutput.mediaFileList),
                      new JProperty("RHEXDATA", ""));
                }
            }
            else if ("CI".Equals(valvitraInput.trans_code)) {
                // CI returns the reply's q field as MSG.
                valvitraOutputJson = new JObject(
                      new JProperty("SUC", "00"),
                      new JProperty("MSG", valvitraOutput.track2Data));
            }
            else if ("SR".Equals(valvitraInput.trans_code)) {
                // SR returns the reply's z field as MSG.
                valvitraOutputJson = new JObject(
                     new JProperty("SUC", "00"),
                     new JProperty("MSG", valvitraOutput.signData));
            }
            else if ("M3".Equals(valvitraInput.trans_code) ||
                "M4".Equals(valvitraInput.trans_code) ||
                "M8".Equals(valvitraInput.trans_code))
            {


                // The balance block is rebuilt only for OC with a 24-character s field; otherwise
                // noticeData keeps what the w tag supplied.
                if ("OC".Equals(valvitraInput.point_kind) && valvitraOutput.cardInfo.Length == 24)
                {
                    int used_amt = 0; //사용 점수
                    // M8 is not a spending call here, so used_amt stays 0 and the reply's B field
                    // is not parsed as a number.
                    if (!"M8".Equals(valvitraInput.trans_code)) {
                        used_amt = Convert.ToInt32(valvitraOutput.amt); // 사용 점수
                    }
                    
                    // Characters 7 to 15 and 16 to 23 of cardInfo are parsed as numbers. ToInt32
                    // drops leading zeros, so "000012345" becomes 12345, and non-digits throw.
                    int bal_point = Convert.ToInt32(valvitraOutput.cardInfo.Substring(7, 9)); //잔여 가능점수
                    int revo_point = Convert.ToInt32(valvitraOutput.cardInfo.Substring(16, 8)); //소멸예정점수



                    // Each number in the block is left-aligned in seven characters with trailing
                    // spaces; e.g. 1500 becomes "1500   ". Longer numbers are not cut.
                    String stOCB = "OCB";
                    String stOCB_VERSION = "001";
                    String stRetail_no = " ";
                    String stSTX = "#";

                    if ("M3".Equals(valvitraInput.trans_code) || "M4".Equals(valvitraInput.trans_code))
                    {
                        // Layout: prefix and version, #, 30 spaces, #, used, #, expiring, #,
                        // balance, with no trailing #.
                        valvitraOutput.noticeData = stOCB + stOCB_VERSION//OCB+001
                                              + stSTX //+ OCB 거래참조 번호(ReferenceNumber)
                                              + stRetail_no.PadRight(30, ' ') + stSTX//31개
                                              + Convert.ToString(used_amt).PadRight(7, ' ') + stSTX//사용 점수
                                              + Convert.ToString(revo_point).PadRight(7, ' ') + stSTX//소멸 예정 점수
                                              + Convert.ToString(bal_point).PadRight(7, ' ');//잔여 가능 점수
                    }
                    else if ("M8".Equals(valvitraInput.trans_code))// OCB은 잔액. 가맹점 포인트액 표현없음
                    {
                        // The M8 layout drops the used-points slot, since used_amt is computed
                        // only for M3 and M4.
                        valvitraOutput.noticeData = stOCB + stOCB_VERSION
                                              + stSTX
                                              + stRetail_no.PadRight(30, ' ') + stSTX//31개
                                              + Convert.ToString(revo_point).PadRight(7, ' ') + stSTX//소멸 예정 점수
                                              + Convert.ToString(bal_point).PadRight(7, ' ');//잔여 가능 점수
                    }
                    
                                    
                }

                // LP expects cardInfo to hold three GS-separated numbers. Any other count leaves
                // noticeData and responseDisplay as parsed from the w and g tags.
                if ("LP".Equals(valvitraInput.point_kind)) {
                    String[] inputSplit = valvitraOutput.cardInfo.Split(new char[] { '\u001D' });
                    if (inputSplit.Length == 3) {
                        int total_point_amt = Convert.ToInt32(inputSplit[0]); //사용 가능 총 포인트
                        int total_save_point = Convert.ToInt32(inputSplit[1]); //적립 포인트
                        int total_paymt_point = Convert.ToInt32(inputSplit[2]); //잔여 가능 포인트
                        
                        String stLPT = "LPT";
                        String stVersion = "001";
                        String stSTX = "#";
                        // Fixed slots are sent as constant strings: zero-filled nine-digit
                        // placeholders and long blank fields.
                        String stIncomePoint = "000000000";//수입 포인트
                        String stHS = "+"; //부호
                        String stApprove_time = "                                                                ";
                        String stEventAccumulateMessage = "                                                                                                                                                                                                                                                                ";


                                 
                         if ("M3".Equals(valvitraInput.trans_code) || "M4".Equals(valvitraInput.trans_code))
                         {
                            String stCurrentRemainPoint = "000000000"; //승인 잔여 포인트
                            String stCumulativePoint = "000000000"; //누적사용포인트 2018-02-09 회의결과 0 발송키로
                            String stMinAccumulationPoint = "000000000"; //최소 적립 금액
                            String stMinUsePoint = "000000000"; //최소 사용 금액
                                                                                                  
                            
                            // Numbers are right-aligned with leading zeros to nine digits; e.g.
                            // 1234 becomes "000001234". Each slot, including the last, ends with
                            // #.
                            valvitraOutput.noticeData = stLPT + stVersion + stSTX
                                                  + Convert.ToString(total_point_amt).PadLeft(9, '0') + stSTX
                                                  + stIncomePoint + stSTX
                                                  + Convert.ToString(total_paymt_point).PadLeft(9, '0') + stSTX
                                                  + "000000" + stSTX
                                                  + stHS + stSTX
                                                  + Convert.ToString(total_save_point).PadLeft(9, '0') + stSTX
                                                  + stApprove_time + stSTX
                                                  + stEventAccumulateMessage + stSTX
                                                  + stCurrentRemainPoint + stSTX
                                                  + stCumulativePoint + stSTX
                                                  + stMinAccumulationPoint + stSTX
                                                  + stMinUsePoint + stSTX;

                            if ("M3".Equals(valvitraInput.trans_code))
                            {
                                // The display puts the label text first and each number
                                // right-aligned in nine spaces, so 1234 shows as five spaces
                                // followed by 1234.
                                valvitraOutput.responseDisplay =
                                "   포인트 사용  사용 P " //24
                                + Convert.ToString(total_point_amt).PadLeft(9, ' ')//9
                                + "가용 P "
                                + Convert.ToString(total_paymt_point).PadLeft(9, ' ');
                            }
                            else if ("M4".Equals(valvitraInput.trans_code))
                            {
                                valvitraOutput.responseDisplay =
                                " 포인트 사용취소취소 P " //24
                                + Convert.ToString(total_point_amt).PadLeft(9, ' ')//9
                                + "가용 P "
                                + Convert.ToString(total_paymt_point).PadLeft(9, ' ');
                            }
                        }
                        else if ("M8".Equals(valvitraInput.trans_code))
                        {
                            // The M8 layout starts with total_paymt_point instead of
                            // total_point_amt, leaves three one-space slots and ends after the
                            // event message.
                            valvitraOutput.noticeData = stLPT + stVersion + stSTX
                                                  + Convert.ToString(total_paymt_point).PadLeft(9, '0') + stSTX
                                                  + stIncomePoint + stSTX
                                                  + stHS + stSTX
                                                  + Convert.ToString(total_save_point).PadLeft(9, '0') + stSTX
                                                  + " " + stSTX
                                                  + " " + stSTX
                                                  + " " + stSTX
                                                  + stApprove_time + stSTX
                                                  + stEventAccumulateMessage + stSTX;

                            // The lookup display shows total_save_point, whereas M3 and M4 show
                            // total_point_amt.
                            valvitraOutput.responseDisplay =
                                "   포인트 조회  보유 P "
                                + Convert.ToString(total_save_point).PadLeft(9, ' ')
                                + "가용 P "
                                + Convert.ToString(total_paymt_point).PadLeft(9, ' ');
                        }
                        
                        

                    }
                }

                // Point transactions report point_kind in RQ16, omit RQ08 and always send N in
                // RS18 instead of isSign.
                valvitraOutputJson = new JObject(
                     new JProperty("SUC", "00"),
                     new JProperty("RQ01", valvitraInput.trans_code),
                     new JProperty("RQ02", valvitraOutput.cat_id),
                     new JProperty("RQ03", valvitraInput.cardInput),
                     new JProperty("RQ04", valvitraOutput.track2Data),
                     new JProperty("RQ05", "****"),
                     new JProperty("RQ06", valvitraInput.credit_month),
                     new JProperty("RQ07", valvitraOutput.amt),
                     new JProperty("RQ09", ""),
                     new JProperty("RQ10", valvitraInput.approve_num),
                     new JProperty("RQ11", valvitraInput.cancel_date_pelbefen),
                     new JProperty("RQ12", ""),
                     new JProperty("RQ13", valvitraInput.tax),
                     new JProperty("RQ16", valvitraInput.point_kind),
                     new JProperty("RQ17", "VALVITRA"),
                     new JProperty("RS01", ""),
                     new JProperty("RS02", ""),
                     new JProperty("RS03", valvitraOutput.seqNo),
                     new JProperty("RS04", valvitraOutput.responseCode),
                     new JProperty("RS05", valvitraOutput.buyingBankCode),
                     new JProperty("RS06", "0000"),
                     new JProperty("RS07", valvitraOutput.transDate),
                     new JProperty("RS08", valvitraOutput.trans_number),
                     new JProperty("RS09", valvitraOutput.approveNum),
                     new JProperty("RS10", valvitraOutput.cardKind),
                     new JProperty("RS11", valvitraOutput.issuerBankCode),
                     new JProperty("RS12", valvitraOutput.issuerBank),
                     new JProperty("RS13", valvitraOutput.retail_id),
                     new JProperty("RS14", valvitraOutput.buying_bank),
                     new JProperty("RS15", "D"),
                     new JProperty("RS16", valvitraOutput.responseDisplay),
                     new JProperty("RS17", valvitraOutput.noticeData),
                     new JProperty("RS18", "N"),
                     new JProperty("RS19", recentRegNo),
                     new JProperty("RS20", valvitraOutput.signData),
                     new JProperty("RS21", valvitraOutput.simplePaymentCode)
                   );
            }
            else
            {
                // Other transactions add cash_kind as RQ08, send the fixed 40 in RQ16 and report
                // isSign, as set by convertInput, in RS18. RQ01 carries the restored code, so
                // variants such as B11 never appear here.
                valvitraOutputJson = new JObject(
                     new JProperty("SUC", "00"),
                     new JProperty("RQ01", valvitraInput.trans_code),
                     new JProperty("RQ02", valvitraOutput.cat_id),
                     new JProperty("RQ03", valvitraInput.cardInput),
                     new JProperty("RQ04", valvitraOutput.track2Data),
                     new JProperty("RQ05", "****"),
                     new JProperty("RQ06", valvitraInput.credit_month),
                     new JProperty("RQ07", valvitraOutput.amt),
                     new JProperty("RQ08", valvitraInput.cash_kind),
                     new JProperty("RQ09", ""),
                     new JProperty("RQ10", valvitraInput.approve_num),
                     new JProperty("RQ11", valvitraInput.cancel_date_pelbefen),
                     new JProperty("RQ12", ""),
                     new JProperty("RQ13", valvitraInput.tax),
                     new JProperty("RQ16", "40"),
                     new JProperty("RQ17", "VALVITRA"),
                     new JProperty("RS01", ""),
                     new JProperty("RS02", ""),
                     new JProperty("RS03", valvitraOutput.seqNo),
                     new JProperty("RS04", valvitraOutput.responseCode),
                     new JProperty("RS05", valvitraOutput.buyingBankCode),
                     new JProperty("RS06", "0000"),
                     new JProperty("RS07", valvitraOutput.transDate),
                     new JProperty("RS08", valvitraOutput.trans_number),
                     new JProperty("RS09", valvitraOutput.approveNum),
                     new JProperty("RS10", valvitraOutput.cardKind),
                     new JProperty("RS11", valvitraOutput.issuerBankCode),
                     new JProperty("RS12", valvitraOutput.issuerBank),
                     new JProperty("RS13", valvitraOutput.retail_id),
                     new JProperty("RS14", valvitraOutput.buying_bank),
                     new JProperty("RS15", "D"),
                     new JProperty("RS16", valvitraOutput.responseDisplay),
                     new JProperty("RS17", valvitraOutput.noticeData),
                     new JProperty("RS18", valvitraInput.isSign),
                     new JProperty("RS19", recentRegNo),
                     new JProperty("RS20", valvitraOutput.signData),
                     new JProperty("RS21", valvitraOutput.simplePaymentCode)
                   );
            }

            // Only the CR case can leave the JSON unset; output then keeps its incoming value.
            if (valvitraOutputJson != null)
            {
                output = valvitraOutputJson.ToString();
            }
        }
        
    }
}
