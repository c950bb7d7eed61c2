/*
 * Handles a request to delete all stored allotment rows for one exchange segment and issue, then
 * answers with a single SUCCESS message echoing both, or a FAILURE message carrying the exception
 * text.
 */
using System;
using OmneWrapDotNet;
using System.Data;
using MultiDBAptr;

namespace nexus_eipo
{
    public class pg_clear_ipo_allotment : IWrpStdPage
    {
        string sQry = "";
        DataSet dst = null;
        public void Notify(WrpMsg oReadMsg, string sAdminSocket,
            string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sLogPrefix = "[" + this.GetType().Name + ".Notify]: ";
            // Set once the success reply is sent, so a later exception is only logged and the
            // caller never gets a second, failure reply.
            bool bPostOKFlag = false;

            try
            {
                CGeneral.LogReqReceived(oReadMsg, sLogPrefix);

                string sExchSeg = (oReadMsg.MsgGetDataString((int)EIPO_FIX.SenderLocationID, 0) ?? "").Trim();
                // Only the exact lower-case values nse_ipo and bse_ipo pass, so sExchSeg is one of
                // those two strings when it is placed into the query unquoted.
                if (sExchSeg != "nse_ipo" && sExchSeg != "bse_ipo") { throw new Exception("Expected [" + (int)EIPO_FIX.SenderLocationID + " 1 sExchSeg(nse_ipo/bse_ipo)]."); }

                string sIssueId = (oReadMsg.MsgGetDataString((int)EIPO_FIX.SecondaryIssueID, 0) ?? "").Trim();
                // An issue id that is blank after trimming is rejected before any SQL runs.
                if (sIssueId == "") { throw new Exception("Expected [" + (int)EIPO_FIX.SecondaryIssueID + " 1 sIssueId]."); }

                switch (MDBOps.oDBType)
                {
                    case MDBType.MSSQL:
                        sQry = "delete from IPOAllotments where ExchSeg='" + sExchSeg + "' and IssueId='" + CSqlText.Quote(sIssueId) + "' ";
                        break;
                    case MDBType.MySQL:
                        sQry = "delete from IPOAllotments where ExchSeg='" + sExchSeg + "' and IssueId='" + CSqlText.Quote(sIssueId) + "' ";
                        break;
                }
                // A delete that matches no rows still counts as success.
                MDBOps.ExecNonSelect(CommandType.Text, sQry);

                WrpMsg oRespMsg = new WrpMsg();
                oRespMsg.MsgAddDataString((int)EIPO_FIX.SenderLocationID, sExchSeg);
                oRespMsg.MsgAddDataString((int)EIPO_FIX.SecondaryIssueID, sIssueId);
                oRespMsg.MsgAddDataString((int)EIPO_FIX.HumanReadableText, "clear_ipo_allotment req received.");
                oRespMsg.MsgAddDataString((int)EIPO_FIX.Status, "SUCCESS");
                CGeneral.SendAndLogResponse(oRespMsg, oResponseMessage, sLogPrefix);
                bPostOKFlag = true;
            }
            catch (Exception ex)
            {
                if (bPostOKFlag) {
                    CGeneral.LogToFile(sLogPrefix + "[PostOKResp Exception]: " + ex.Message);
                } else {
                    WrpMsg oRespMsg = new WrpMsg();
                    // Failure replies carry only Status, with no segment or issue echoed.
                    oRespMsg.MsgAddDataString((int)EIPO_FIX.Status, "FAILURE: " + ex.Message);
                    CGeneral.SendAndLogResponse(oRespMsg, oResponseMessage, sLogPrefix);
                }
            }
            finally
            {
                if (dst != null) { dst.Clear(); dst.Dispose(); }
            }
        }
    }
}
