/*
 * Answers a request for one user's IPO order history over a range of application dates, sending
 * one reply message per matching row. Notify reads the from-date, to-date and user id from the
 * request and rejects any that are missing or unparsable. It then builds a select on IPOOrderHist
 * in the SQL dialect given by MDBOps.oDBType, runs it, and copies each row into its own WrpMsg
 * with a "Record i of n." counter. Any exception, including an empty result, becomes a single
 * FAILURE reply. The result DataSet lives in a field and is released in the finally block of every
 * call.
 */
using MultiDBAptr;
using OmneWrapDotNet;
using System;
using System.Data;

namespace nexus_eipo
{
    /// <summary>
    /// Request handler whose only entry point is Notify; all replies go out through the
    /// WrpResponseMessage passed in.
    /// </summary>
    public class pg_get_ipo_order_log : IWrpStdPage
    {
        /// <summary>
        /// Query text for the current request. Each switch case assigns it fresh with "=" before
        /// appending, so text from an earlier call is replaced rather than extended.
        /// </summary>
        string sQry = "";
        /// <summary>
        /// Holds the result between ExecSelect and the finally block, which clears, disposes and
        /// nulls it. As a field it is shared by every call on the same instance.
        /// </summary>
        DataSet dst;

        /// <summary>
        /// Doubles single quotes, the standard SQL way to write a quote inside a '...' literal. On
        /// MySQL it first doubles backslashes, because MySQL treats backslash as an escape in
        /// string literals. The order matters: a\'b becomes a\\'b and then a\\''b. Doing the quotes
        /// first would leave the backslash before the doubled quote.
        /// </summary>
        private static string SqlSafe(string sValue)
        {
            string sEsc = sValue;
            if (MDBOps.oDBType == MDBType.MySQL)
                sEsc = sEsc.Replace("\\", "\\\\");
            return sEsc.Replace("'", "''");
        }

        /// <summary>
        /// On success the caller gets one message per row, numbered in query order. On failure it
        /// gets one "FAILURE: ..." message. If an exception happens partway through the row loop,
        /// the rows already sent stay sent, and the FAILURE message follows them.
        /// </summary>
        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            // Prefix for log lines, e.g. "[pg_get_ipo_order_log.Notify]: ".
            string sMethodName = "[" + this.GetType().Name + ".Notify]: ";
            try
            {
                CGeneral.LogReqReceived(oReadMsg, sMethodName);
                // Occurrence 0 of TAG_TYPE_TAG is the from-date and occurrence 1 is the to-date.
                // The ?? "" makes a missing tag and a blank value behave the same: both become ""
                // and fail the checks below.
                string sFromAppDate = (oReadMsg.MsgGetDataString((int)eFixTags.TAG_TYPE_TAG, 0) ?? "").Trim();
                string sToAppDate = (oReadMsg.MsgGetDataString((int)eFixTags.TAG_TYPE_TAG, 1) ?? "").Trim();
                // The user id is escaped before it is checked for emptiness. Escaping never turns
                // "" into anything else, so the emptiness check still works.
                string sUser = SqlSafe((oReadMsg.MsgGetDataString((int)eFixTags.TAG_USERID, 0) ?? "").Trim());

                // The from-date is mandatory here. TryParseDateBrit only validates the value, and
                // dValue is discarded. The raw dd/mm/yyyy string is what goes into the SQL, where
                // the database parses it again.
                if (sFromAppDate != "")
                {
                    DateTime dValue;
                    if (CGeneral.TryParseDateBrit(sFromAppDate, out dValue) == false)
                        throw new Exception("Invalid input [" + ((int)eFixTags.TAG_TYPE_TAG).ToString() + " 1 sFromAppDate(dd/mm/yyyy)] ");
                }
                else
                {
                   // The same message is used whenever either date is absent, and it lists both
                   // expected fields.
                   throw new Exception("Expected [" + ((int)eFixTags.TAG_TYPE_TAG).ToString() + " 1 sFromAppDate(dd/mm/yyyy) " + ((int)eFixTags.TAG_TYPE_TAG).ToString() + " 1 sToAppDate(dd/mm/yyyy)] ");
                }

                if (sToAppDate != "")
                {
                    DateTime dValue;
                    if (CGeneral.TryParseDateBrit(sToAppDate, out dValue) == false)
                        throw new Exception("Invalid input [" + ((int)eFixTags.TAG_TYPE_TAG).ToString() + " 1 sToAppDate(dd/mm/yyyy)] ");
                }
                else
                {
                    throw new Exception("Expected [" + ((int)eFixTags.TAG_TYPE_TAG).ToString() + " 1 sFromAppDate(dd/mm/yyyy) " + ((int)eFixTags.TAG_TYPE_TAG).ToString() + " 1 sToAppDate(dd/mm/yyyy)] ");
                }

                // An empty user id is rejected, so the query below always filters on one exact
                // UserId.
                if (sUser == "")
                {
                    throw new Exception("Expected [" + ((int)eFixTags.TAG_USERID).ToString() + " 1 sUser] ");
                }

                string sCol_DtTime = "";
                string sCol_AppDate = "";
                string sCond_AppFromDate = "";
                string sCond_AppToDate = "";

                // Both cases select the same columns under the same names, so the row loop reads
                // identical column names whichever database is in use.
                switch (MDBOps.oDBType)
                {
                    case MDBType.MSSQL:
                        // Style 103 gives dd/mm/yyyy and style 108 gives hh:mi:ss, so DtTime comes
                        // back as text in the form "dd/mm/yyyy hh:mm:ss" and AppDate as date-only
                        // text.
                        sCol_DtTime = "convert(varchar,O.DtTime,103)+' '+convert(varchar,O.DtTime,108) DtTime";
                        sCol_AppDate = "convert(varchar,O.AppDate,103) AppDate";
                        sCond_AppFromDate = "O.AppDate>=convert(datetime,'" + sFromAppDate + "',103)";
                        // The upper bound is exclusive and set one day after the to-date, so rows
                        // on the to-date are included at any time of day. With from = to = day D,
                        // the filter is AppDate >= D 00:00 and AppDate < D+1 00:00, which is the
                        // whole of D.
                        sCond_AppToDate = "O.AppDate<dateadd(d,1,convert(datetime,'" + sToAppDate + "',103))";

                        // PriceType is derived in SQL: CutOff 'Y' gives 'MKT', and any other
                        // value, including NULL, gives 'L'.
                        sQry = "select " + sCol_DtTime + ",O.AlphaAppNo," + sCol_AppDate
                              + ",O.BidNo,O.SeqNo,O.UserId,O.IPOAccountId,O.ClientName,O.Category,O.LocationId,O.RouteToRMS,O.ExchUser,"
                              + "O.DPType,O.DPId,O.DPName,O.BeneficiaryId,O.BankAccountNo,O.BankName,O.BankBranch,O.BankAddress,"
                              + "O.IssueId,O.Symbol,O.SymbolName,O.Series,O.TransactionType,O.QuanToFill,O.PriceToFill,O.Amount,"
                              + "O.OrderType,O.CutOff,O.MarginRate,O.MinQty,O.MultQty,O.LowBand,O.HighBand,O.RefundType,"
                              + "O.CustomerFirm,O.OrderDuration,O.Broker,O.ExchSeg,O.RMSValidated,O.ReportLevel,O.ReportType,"
                              + "O.ReportDate,O.ReportTime,O.ExchOrderNo,O.ExchangeTime,O.ExchOrderUpdateTime,O.Status,O.Text,"
                              + "case when O.CutOff='Y' then 'MKT' else 'L' end PriceType,"
                              + "O.ExchBrokerId,O.ExchBranchId,O.ChequeNo,O.PANNo1,O.NestOrderNumber,O.IPORMSAmt,O.OrderSource,O.OrderGenerationType";
                        // The nolock hint reads without taking shared locks, so rows from
                        // uncommitted transactions can appear.
                        sQry += " from IPOOrderHist O (nolock) where " + sCond_AppFromDate + " and " + sCond_AppToDate + " and O.UserId='" + sUser + "' ";
                        // This ordering fixes the "Record i of n" numbering that the caller sees.
                        sQry += "order by O.DtTime,O.AppNo,O.BidNo,O.SeqNo ";
                        break;
                    case MDBType.MySQL:
                        // %T is 24-hour hh:mm:ss, matching the MSSQL text shape so the loop below
                        // sees the same format.
                        sCol_DtTime = "date_format(O.DtTime,'%d/%m/%Y %T') DtTime";
                        sCol_AppDate = "date_format(O.AppDate,'%d/%m/%Y') AppDate";
                        sCond_AppFromDate = "O.AppDate>=str_to_date('" + sFromAppDate + "','%d/%m/%Y')";
                        // The same exclusive next-day upper bound as the MSSQL branch, built with
                        // date_add and interval 1 day.
                        sCond_AppToDate = "O.AppDate<date_add(str_to_date('" + sToAppDate + "','%d/%m/%Y'),interval 1 day)";

                        sQry = "select " + sCol_DtTime + ",O.AlphaAppNo," + sCol_AppDate
                              + ",O.BidNo,O.SeqNo,O.UserId,O.IPOAccountId,O.ClientName,O.Category,O.LocationId,O.RouteToRMS,O.ExchUser,"
                              + "O.DPType,O.DPId,O.DPName,O.BeneficiaryId,O.BankAccountNo,O.BankName,O.BankBranch,O.BankAddress,"
                              + "O.IssueId,O.Symbol,O.SymbolName,O.Series,O.TransactionType,O.QuanToFill,O.PriceToFill,O.Amount,"
                              + "O.OrderType,O.CutOff,O.MarginRate,O.MinQty,O.MultQty,O.LowBand,O.HighBand,O.RefundType,"
                              + "O.CustomerFirm,O.OrderDuration,O.Broker,O.ExchSeg,O.RMSValidated,O.ReportLevel,O.ReportType,"
                              + "O.ReportDate,O.ReportTime,O.ExchOrderNo,O.ExchangeTime,O.ExchOrderUpdateTime,O.Status,O.Text,"
                              + "case when O.CutOff='Y' then 'MKT' else 'L' end PriceType,"
                              + "O.ExchBrokerId,O.ExchBranchId,O.ChequeNo,O.PANNo1,O.NestOrderNumber,O.IPORMSAmt,O.OrderSource,O.OrderGenerationType";
                        sQry += " from IPOOrderHist O where " + sCond_AppFromDate + " and " + sCond_AppToDate + " and O.UserId='" + sUser + "' ";
                        sQry += "order by O.DtTime,O.AppNo,O.BidNo,O.SeqNo ";
                        break;
                }

                // Only the first table of the returned DataSet is read.
                dst = MDBOps.ExecSelect(CommandType.Text, sQry);

                int iRowCnt = dst.Tables[0].Rows.Count;
                // Zero rows are treated as an error, so the caller receives a single "FAILURE: No
                // data found." reply instead of an empty success.
                if (iRowCnt <= 0)
                {
                    throw new Exception("No data found.");
                }

                // Each message is sent inside the loop rather than collected first, so a failure
                // on row k still leaves rows 1 to k-1 delivered.
                for (int i = 0; i < iRowCnt; i++)
                {
                    DataRow oRow = dst.Tables[0].Rows[i];
                    WrpMsg oWriteMessage = new WrpMsg();

                    // Every value goes through ToString().Trim(), so a NULL column (DBNull) is
                    // sent as an empty string. Tag names often differ from the column they carry;
                    // this pairing is what defines the reply layout.
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ORDER_MAP_COMMENT, oRow["DtTime"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ESIGN_ENCRY_SEQ_NO, oRow["AlphaAppNo"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_EXCH_REPLY_CATEGORY, oRow["AppDate"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_IPO_BID_NO, oRow["BidNo"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ESIGN_SEQ_NO, oRow["SeqNo"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_CLIENT_ID, oRow["SeqNo"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_USERID, oRow["UserId"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ACCOUNT, oRow["IPOAccountId"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_EXCH_REPLY_GROUP, oRow["ClientName"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_NSETCMBAPSAUTOUPD, oRow["Category"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_DYNAMIC_ACCT_UPDATE_TIME, oRow["LocationId"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_USERID_FOR_EXCH, oRow["RouteToRMS"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_TRADE_USER_ID, oRow["ExchUser"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_SOURCE_ID, oRow["DPType"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_DPID, oRow["DPId"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_MBOSATCI, oRow["DPId"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_DEPOSITORY_NAME, oRow["DPName"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_BENEFICIARY_ID, oRow["BeneficiaryId"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_EXCH_OR_SORCE_NODE_SPO_END, oRow["BankAccountNo"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_BROKER_NAME, oRow["BankName"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_BRANCH_NAME, oRow["BankBranch"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_BRANCH_ADDRESS, oRow["BankAddress"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ISSUE_ID, oRow["IssueId"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_SYMBOL, oRow["Symbol"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_SECURITY_DESC, oRow["SymbolName"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_SERIES, oRow["Series"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_TRANSACTION_TYPE, oRow["TransactionType"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ORDER_QTY, oRow["QuanToFill"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ORDER_PRICE, oRow["PriceToFill"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_AMOUNT, oRow["Amount"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_IPO_ORDER_TYPE, oRow["OrderType"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_CUT_OFF_PRICE, oRow["CutOff"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_MARGIN_RATE, oRow["MarginRate"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_MIN_QTY, oRow["MinQty"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_FROM_QTY, oRow["MultQty"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_LOW_BAND_MIPS, oRow["LowBand"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_HIGH_BAND_MIPS, oRow["HighBand"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_SUCCESS_REPORT_FLAG, oRow["RefundType"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_SETTLMENTTYPE, oRow["CustomerFirm"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_TIME_IN_FORCE, oRow["OrderDuration"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_COMB_NAME, oRow["Broker"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_TEI_EXT, oRow["ExchSeg"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_RMS_VALIDATED, oRow["RMSValidated"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_REPORT_LEVEL, oRow["ReportLevel"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_REPORT_TYPE, oRow["ReportType"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_REPORT_DATE, oRow["ReportDate"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_REPORT_TIME, oRow["ReportTime"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ORDER_NO, oRow["ExchOrderNo"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_APPLICATION_DATE, oRow["ExchangeTime"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_VALIDITY_TIME, oRow["ExchOrderUpdateTime"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ORDER_STATUS, oRow["Status"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_TEXT, oRow["Text"].ToString().Trim());
                    // PriceType is the computed MKT/L column from the select, not a stored field.
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_SPRDORDVAL, oRow["PriceType"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_EXCH_BROKERID, oRow["ExchBrokerId"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_EXCHDOMAINCONTEXT, oRow["ExchBranchId"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_CHEQUE_NO, oRow["ChequeNo"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_PAN_NUMBER, oRow["PANNo1"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_NEST_ORD_NO, oRow["NestOrderNumber"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ORIG_ORD_STATUS, oRow["IPORMSAmt"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ORDER_SOURCE, oRow["OrderSource"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ORDER_GENERATION_TYPE, oRow["OrderGenerationType"].ToString().Trim());

                    // Two values go under TAG_REPLY_TEXT: first "SUCCESS", then the counter. For
                    // example, i = 0 with 3 rows yields "Record 1 of 3.".
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_REPLY_TEXT, "SUCCESS");

                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_REPLY_TEXT, "Record " + (i + 1).ToString() + " of " + iRowCnt.ToString() + ".");

                    CGeneral.SendAndLogResponse(oWriteMessage, oResponseMessage, sMethodName);
                }
            }
            catch (Exception oExp)
            {
                // A fresh message carries only the failure text, with no row fields.
                WrpMsg oWriteMessage = new WrpMsg();

                oWriteMessage.MsgAddDataString((int)eFixTags.TAG_REPLY_TEXT, "FAILURE: " + oExp.Message);

                CGeneral.SendAndLogResponse(oWriteMessage, oResponseMessage, sMethodName);
            }
            finally
            {
                // The finally block runs on both success and failure. dst is null only if the
                // exception came before ExecSelect assigned it.
                if (dst != null)
                {
                    dst.Clear();
                    dst.Dispose();
                    dst = null;
                }
            }
        }
    }
}
