/*
 * Handles a request for IPO application records. It reads and validates a from/to date pair, an
 * issue id and an exchange segment from the request, passes them as strings to the stored
 * procedure IPO_GetAppliedInfo, and sends each returned row back as its own response message. A
 * validation failure, an empty result or a database error ends in one FAILURE response carrying
 * the exception text. The DataSet is kept in a field so the finally block can clear and release it
 * however the try ends.
 */
using System;
using OmneWrapDotNet;
using System.Data;
using MultiDBAptr;

namespace nexus_eipo
{
    public class pg_get_ipo_applied_info : IWrpStdPage
    {
        /// <summary>
        /// Instance field so that finally can reach it; it is assigned only after ExecSelect
        /// returns, so it is still null when validation throws.
        /// </summary>
        DataSet dst = null;
        public void Notify(WrpMsg oReadMsg, string sAdminSocket,
            string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sLogPrefix = "[" + this.GetType().Name + ".Notify]: ";

            try
            {
                CGeneral.LogReqReceived(oReadMsg, sLogPrefix);

                // Both dates arrive as repeated values of the same TradeDate tag: index 0 is the
                // start and index 1 is the end. A missing value comes back as null and becomes "",
                // so the emptiness check catches it.
                string sFromDate = (oReadMsg.MsgGetDataString((int)EIPO_FIX.TradeDate, 0) ?? "").Trim();
                if (sFromDate == "") { throw new Exception("Expected [" + (int)EIPO_FIX.TradeDate + " 1 sFromDate(dd/mm/yyyy) " + (int)EIPO_FIX.TradeDate + " 1 sToDate(dd/mm/yyyy)] "); }
                DateTime dtFromDate;
                // The parsed DateTime only rejects bad input; the trimmed text, not dtFromDate, is
                // what goes to the procedure.
                if (!CGeneral.TryParseDateBrit(sFromDate, out dtFromDate)) { throw new Exception("Invalid input [" + (int)EIPO_FIX.TradeDate + " 1 sFromDate(dd/mm/yyyy)] "); }

                string sToDate = (oReadMsg.MsgGetDataString((int)EIPO_FIX.TradeDate, 1) ?? "").Trim();
                // Uses the same message as a missing start date, so the caller sees the full
                // expected pair whichever value is absent.
                if (sToDate == "") { throw new Exception("Expected [" + (int)EIPO_FIX.TradeDate + " 1 sFromDate(dd/mm/yyyy) " + (int)EIPO_FIX.TradeDate + " 1 sToDate(dd/mm/yyyy)] "); }
                DateTime dtToDate;
                // The two dates are not compared with each other here; the procedure receives the
                // range as given.
                if (!CGeneral.TryParseDateBrit(sToDate, out dtToDate)) { throw new Exception("Invalid input [" + (int)EIPO_FIX.TradeDate + " 1 sToDate(dd/mm/yyyy)] "); }

                string sIssueId = (oReadMsg.MsgGetDataString((int)EIPO_FIX.SecondaryIssueID, 0) ?? "").Trim();
                if (sIssueId == "") { throw new Exception("Expected [" + (int)EIPO_FIX.SecondaryIssueID + " 1 sIssueId] "); }
                string sExchSeg = (oReadMsg.MsgGetDataString((int)EIPO_FIX.SenderLocationID, 0) ?? "").Trim();
                if (sExchSeg == "") { throw new Exception("Expected [" + (int)EIPO_FIX.SenderLocationID + " 1 sExchSeg] "); }

                // All four inputs are sent as 50-character VarChar input parameters, so the dates
                // travel in their dd/mm/yyyy text form.
                MDBOps.Proc oProc = new MDBOps.Proc("IPO_GetAppliedInfo");
                oProc.AddParam("sFromDate", MDBParamType.VarChar, ParameterDirection.Input, 50, sFromDate);
                oProc.AddParam("sToDate", MDBParamType.VarChar, ParameterDirection.Input, 50, sToDate);
                oProc.AddParam("sIssueId", MDBParamType.VarChar, ParameterDirection.Input, 50, sIssueId);
                oProc.AddParam("sExchSeg", MDBParamType.VarChar, ParameterDirection.Input, 50, sExchSeg);
                dst = oProc.ExecSelect();

                int iNoRecs = dst.Tables[0].Rows.Count;
                // An empty first table is reported as FAILURE through the catch block, not as
                // SUCCESS with no records.
                if (iNoRecs <= 0) { throw new Exception("No data found."); }

                // One response is sent per row. With 3 rows the messages carry "Record 1 of 3.",
                // "Record 2 of 3." and "Record 3 of 3.", each after SUCCESS as a second value of
                // the Status tag.
                for (int i = 0; i < iNoRecs; i++)
                {
                    DataRow dr = dst.Tables[0].Rows[i];
                    WrpMsg oRespWrpMsg = new WrpMsg();
                    // Each column is converted with ToString and trimmed, so a DBNull value goes
                    // out as an empty string. Quantity, rate and status for bids 1, 2 and 3 are
                    // each written to their own fixed tag.
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.IPOMasterApplicationNumber, dr["AppNo"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.ApplicableSession, dr["AppDate"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.SecondaryIssueID, dr["IssueId"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.ClientID, dr["ClientId"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.ClientName, dr["ClientName"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.UTC_BankID, dr["BankAccountNo"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.PartyIDSource, dr["Depository"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.PartyIDExecutingTrader, dr["DPAccountNo"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.CPPartyIDExecutingTrader, dr["PAN"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.OrderQty, dr["Bid1Qty"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.Price, dr["Bid1Rate"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.OrdStatus, dr["Bid1Status"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.ASBARecordVersionNumber, dr["Bid2Qty"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.ASBA7_DaysInWorkingDays, dr["Bid2Rate"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.ASBA7_MinimumPricePublicOffering, dr["Bid2Status"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.ASBA6_VBD_OutputInDays, dr["Bid3Qty"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.ASBA6_LastUpdatedTime, dr["Bid3Rate"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.ASBA7_QualifiedInstitutionalFlag, dr["Bid3Status"].ToString().Trim());
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.Status, "SUCCESS");
                    oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.Status, "Record " + (i + 1) + " of " + iNoRecs + ".");
                    // If a send throws on record k, records 1 to k-1 have already gone out, and
                    // the catch then sends a FAILURE message after them.
                    CGeneral.SendAndLogResponse(oRespWrpMsg, oResponseMessage, sLogPrefix);
                }
            }
            catch (Exception ex)
            {
                WrpMsg oRespWrpMsg = new WrpMsg();
                oRespWrpMsg.MsgAddDataString((int)EIPO_FIX.Status, "FAILURE: " + ex.Message);
                CGeneral.SendAndLogResponse(oRespWrpMsg, oResponseMessage, sLogPrefix);
            }
            finally
            {
                // Reset to null so the next request on this instance starts with no leftover
                // DataSet.
                if (dst != null) { dst.Clear(); dst.Dispose(); dst = null; }
            }
        }
    }
}
