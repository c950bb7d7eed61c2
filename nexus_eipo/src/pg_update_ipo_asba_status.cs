/*
 * Accepts an ASBA status update for an IPO application, stores it through CIPO.UpdateIPOASBAStatus
 * and then broadcasts it. The segment, issue id and application number identify the application.
 * The status must be OK or NOT_OK, the reason is cut to 150 characters, and the reserved amount
 * defaults to 0. Bid 1 of the application in IPOOrderMrv must exist; it supplies the account id
 * and client name, which are used only in the broadcast. The steps run in a fixed order (validate,
 * look up, update, reply SUCCESS, broadcast), and bPostOKFlag stops a failing broadcast from
 * producing a FAILURE reply after the SUCCESS one.
 */
using System;
using OmneWrapDotNet;
using System.Data;
using MultiDBAptr;

namespace nexus_eipo
{
    public class pg_update_ipo_asba_status : IWrpStdPage
    {
        public void Notify(WrpMsg oReadMsg, string sAdminSocket,
            string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sLogPrefix = "[" + this.GetType().Name + ".Notify]: ";
            bool bPostOKFlag = false;

            try
            {
                CGeneral.LogReqReceived(oReadMsg, sLogPrefix);

                string sExchSeg = (oReadMsg.MsgGetDataString((int) EIPO_FIX.SenderLocationID, 0) ?? "").Trim();
                // Any non-empty segment is accepted here, and it is passed through CSqlText.Quote
                // when placed in the query.
                if (sExchSeg == "") { throw new Exception("Expected [" + (int) EIPO_FIX.SenderLocationID + " 1 sExchSeg]."); }

                string sIssueId = (oReadMsg.MsgGetDataString((int) EIPO_FIX.SecondaryIssueID, 0) ?? "").Trim();
                if (sIssueId == "") { throw new Exception("Expected [" + (int)EIPO_FIX.SecondaryIssueID + " 1 sIssueId]."); }

                string sAppNo = (oReadMsg.MsgGetDataString((int) EIPO_FIX.IPOMasterApplicationNumber, 0) ?? "").Trim();
                if (sAppNo == "") { throw new Exception("Expected [" + (int)EIPO_FIX.IPOMasterApplicationNumber + " 1 lAppNo]."); }
                long lAppNo;
                if (!long.TryParse(sAppNo, out lAppNo)) { throw new Exception("Invalid input [" + (int)EIPO_FIX.IPOMasterApplicationNumber + " 1 lAppNo]."); }

                string sASBAStatus = (oReadMsg.MsgGetDataString((int) EIPO_FIX.ASBAStatusCode, 0) ?? "").Trim();
                // The comparison is exact and case-sensitive, so "ok" or "Not_OK" is rejected.
                if (sASBAStatus != "OK" && sASBAStatus != "NOT_OK") { throw new Exception("Invalid input [" + (int)EIPO_FIX.ASBAStatusCode + " 1 sASBAStatus(OK/NOT_OK)]."); }

                string sASBAStatusReason = (oReadMsg.MsgGetDataString((int)EIPO_FIX.ASBA_StatusReason, 0) ?? "").Trim();
                // A 200-character reason keeps only its first 150 characters, and that shortened
                // text is what gets stored, echoed and broadcast.
                if (sASBAStatusReason.Length > 150) { sASBAStatusReason = sASBAStatusReason.Substring(0, 150); }

                string sASBAAmt = (oReadMsg.MsgGetDataString((int)EIPO_FIX.ASBA_ReservedAmt, 0) ?? "").Trim();
                // A missing or empty amount becomes "0", so only a present but non-numeric value
                // is rejected.
                if (sASBAAmt == "") { sASBAAmt = "0"; }
                double dASBAAmt;
                if (!double.TryParse(sASBAAmt, out dASBAAmt)) { throw new Exception("Invalid input [" + (int)EIPO_FIX.ASBA_ReservedAmt + " 1 dASBAAmt]."); }

                //--- Get AccId, ClientName
                string sAccId = "";
                string sClientName = "";
                string sQry = "";
                switch (MDBOps.oDBType)
                {
                    case MDBType.MSSQL:
                        sQry = "select IPOAccountId,ClientName from IPOOrderMrv (nolock) where AppNo=" +
                            lAppNo + " and BidNo=1 and IssueId='" + CSqlText.Quote(sIssueId) + "' and ExchSeg='" + CSqlText.Quote(sExchSeg) + "' ";
                        break;
                    case MDBType.MySQL:
                        sQry = "select IPOAccountId,ClientName from IPOOrderMrv where AppNo=" +
                            lAppNo + " and BidNo=1 and IssueId='" + CSqlText.Quote(sIssueId) + "' and ExchSeg='" + CSqlText.Quote(sExchSeg) + "' ";
                        break;
                }

                // The lookup runs before the update, so an unknown application is rejected before
                // any stored status changes.
                DataTable dtIPOBids = MDBOps.ExecSelect(CommandType.Text, sQry).Tables[0];
                if (dtIPOBids.Rows.Count <= 0) { throw new Exception("Bid not found (AppNo: " + lAppNo + ", IssueId: " + sIssueId + ", ExchSeg: " + sExchSeg + ")"); }
                DataRow drIPOBids = dtIPOBids.Rows[0];
                sAccId = drIPOBids["IPOAccountId"].ToString();
                sClientName = drIPOBids["ClientName"].ToString();

                // The update happens before any reply, so a failure here reaches the client as
                // FAILURE.
                CIPO.UpdateIPOASBAStatus(sExchSeg, sIssueId, lAppNo, sASBAStatus, sASBAStatusReason, dASBAAmt);

                //--- Return Success response
                WrpMsg oRespMsg = new WrpMsg();
                oRespMsg.MsgAddDataString((int)EIPO_FIX.SenderLocationID, sExchSeg);
                oRespMsg.MsgAddDataString((int)EIPO_FIX.SecondaryIssueID, sIssueId);
                oRespMsg.MsgAddDataString((int)EIPO_FIX.IPOMasterApplicationNumber, lAppNo.ToString());
                oRespMsg.MsgAddDataString((int)EIPO_FIX.ASBAStatusCode, sASBAStatus);
                oRespMsg.MsgAddDataString((int)EIPO_FIX.ASBA_ReservedAmt, dASBAAmt.ToString());
                oRespMsg.MsgAddDataString((int)EIPO_FIX.ASBA_StatusReason, sASBAStatusReason);
                oRespMsg.MsgAddDataString((int)EIPO_FIX.HumanReadableText, "update_ipo_asba_status req received.");
                oRespMsg.MsgAddDataString((int)EIPO_FIX.Status, "SUCCESS");
                CGeneral.SendAndLogResponse(oRespMsg, oResponseMessage, sLogPrefix);
                // From this point on, errors are no longer reported to the client.
                bPostOKFlag = true;

                //--- Send bcast ---
                WrpMsg oBcastMsg = new WrpMsg();
                // The broadcast carries the literal "ipo_asba_status" under tag 54211, the same
                // fields as the reply, and the account id and client name from the lookup.
                oBcastMsg.MsgAddDataString(54211, "ipo_asba_status");
                oBcastMsg.MsgAddDataString((int)EIPO_FIX.SenderLocationID, sExchSeg);
                oBcastMsg.MsgAddDataString((int)EIPO_FIX.SecondaryIssueID, sIssueId);
                oBcastMsg.MsgAddDataString((int)EIPO_FIX.IPOMasterApplicationNumber, lAppNo.ToString());
                oBcastMsg.MsgAddDataString((int)EIPO_FIX.ASBAStatusCode, sASBAStatus);
                oBcastMsg.MsgAddDataString((int)EIPO_FIX.ASBA_ReservedAmt, dASBAAmt.ToString());
                oBcastMsg.MsgAddDataString((int)EIPO_FIX.ASBA_StatusReason, sASBAStatusReason);
                oBcastMsg.MsgAddDataString((int)EIPO_FIX.ClientID, sAccId);
                oBcastMsg.MsgAddDataString((int)EIPO_FIX.ClientName, sClientName);
                // Sent through EngREQ's engine and device. If this throws, the client has already
                // received SUCCESS and the exception is only logged.
                CGeneral.SendAndLogBcast(oBcastMsg, EngREQ.oEngine, EngREQ.sDevice, sLogPrefix);
            }
            catch (Exception ex)
            {
                // True only when the SUCCESS reply has already gone out, meaning the failure came
                // from the broadcast step.
                if (bPostOKFlag)
                {
                    CGeneral.LogToFile(sLogPrefix + "[PostOKResp Exception]: " + ex.Message);
                }
                else
                {
                    WrpMsg oRespMsg = new WrpMsg();
                    oRespMsg.MsgAddDataString((int)EIPO_FIX.Status, "FAILURE: " + ex.Message);
                    CGeneral.SendAndLogResponse(oRespMsg, oResponseMessage, sLogPrefix);
                }
            }
        }
    }
}
