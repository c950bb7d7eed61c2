/*
 * Handles the payment-gateway authorisation result for an IPO bid that is waiting on it. The
 * request's keys locate the stored bid through CIPO.GetIPODataString, which returns it as a
 * tilde-separated record, and CIPO.GetClientDetails supplies the client's depository details. A
 * SUCCESS reply is sent only once the bid's status is confirmed to end in "pay gate pending".
 * After that reply the handler writes the approved or rejected status and, for approved non-AMO
 * bids, passes the order to the adapter. Errors before the reply go back as FAILURE; errors after
 * it are only logged, because a reply has already gone out.
 */
using System;
using OmneWrapDotNet;
using MultiDBAptr;

namespace nexus_eipo
{
    public class pg_auth_ipo_pay_gate_order : IWrpStdPage
    {
        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sMethodName = "[" + GetType().Name + ".Notify]: ";
            // Set to true right after the SUCCESS reply; the catch block reads it so that no
            // second, contradictory FAILURE reply is sent for the same request.
            bool bPostOK = false;
            try
            {
                #region Validations

                CGeneral.LogReqReceived(oReadMsg, sMethodName);

                // Each input is null-coalesced and trimmed, so a missing tag becomes "" rather
                // than null; only the bid number and the auth status are rejected outright when
                // bad.
                string sAppNo = (oReadMsg.MsgGetDataString((int)eOmneChannelTag.ixChnl_alph_appno, 0) ?? "").Trim();

                int iBidNo;
                // A bid number that is missing, blank or not a valid Int32 throws here and returns
                // a FAILURE reply.
                if (!int.TryParse((oReadMsg.MsgGetDataString((int)eOmneChannelTag.ixChnl_bidno, 0) ?? "").Trim(), out iBidNo))
                    throw new Exception("Invalid input [" + (int)eOmneChannelTag.ixChnl_bidno + " 1 iBidNo].");

                string sIPOAccountId = (oReadMsg.MsgGetDataString((int)eOmneChannelTag.ixChnl_accountid, 0) ?? "").Trim();
                string sIssueId = (oReadMsg.MsgGetDataString((int)eOmneChannelTag.ixChnl_ipo_issueid, 0) ?? "").Trim();

                string sExchSeg = (oReadMsg.MsgGetDataString((int)eOmneChannelTag.ixChnl_ipo_exchseg, 0) ?? "").Trim();
                // Any segment other than exactly "bse_ipo", including an empty or misspelled one,
                // is treated as "nse_ipo".
                if (sExchSeg != "bse_ipo")
                    sExchSeg = "nse_ipo";

                string sOrderAuthStatus = (oReadMsg.MsgGetDataString((int)eOmneChannelTag.ixChnl_ipo_order_auth_status, 0) ?? "").Trim();
                // The comparison is case-sensitive, so "ok" or "not_ok" is rejected.
                if (sOrderAuthStatus != "OK" && sOrderAuthStatus != "NOT_OK")
                    throw new Exception("Invalid input [" + (int)eOmneChannelTag.ixChnl_ipo_order_auth_status + " 1 sOrderAuthStatus(OK / NOT_OK)].");
                #endregion

                string sIPOData = CIPO.GetIPODataString(sAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg);
                // An empty string from the lookup is the not-found signal.
                if (sIPOData == "")
                    throw new Exception("Bid info not found in IPOOrderMrv.");

                string sDPDetails = CIPO.GetClientDetails(sIPOAccountId, sExchSeg);
                string sDPId = CGeneral.GetCol(sDPDetails, "~", 2);
                string sClId = CGeneral.GetCol(sDPDetails, "~", 3);
                string sBAcNo = CGeneral.GetCol(sDPDetails, "~", 4);

                // Columns are counted by CGeneral.GetCol over the "~" separator: 74 holds the
                // order type, 40 the numeric app number, 62 and 43 the two sequence numbers echoed
                // in the reply, and 44 the current status. long.Parse throws on a non-numeric
                // field, which still gives a FAILURE reply because nothing has been sent yet.
                string sOrdType = CGeneral.GetCol(sIPOData, "~", 74);
                long lAppNo = long.Parse(CGeneral.GetCol(sIPOData, "~", 40));
                long lSeq = long.Parse(CGeneral.GetCol(sIPOData, "~", 62));
                long lNestSeq = long.Parse(CGeneral.GetCol(sIPOData, "~", 43));
                string sStatus = CGeneral.GetCol(sIPOData, "~", 44);

                // EndsWith lets both "pay gate pending" and "modify pay gate pending" through with
                // one test. A status that ends with this phrase but matches neither exact case
                // below still gets the SUCCESS reply and no status change.
                if (!sStatus.EndsWith("pay gate pending"))
                    throw new Exception("Bid status not awaiting pay gate auth (" +
                                        "AppNo: " + sAppNo +
                                        ", BidNo: " + iBidNo.ToString() +
                                        ", AccountId: " + sIPOAccountId +
                                        ", IssueId: " + sIssueId +
                                        ", ExchSeg: " + sExchSeg +
                                        ", Status: " + sStatus +
                                        ")");

                // The reply echoes the bid keys and both sequence numbers so the caller can match
                // it to its request.
                WrpMsg oWrpMsg = new WrpMsg();
                oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_ipo_exchseg, sExchSeg);
                oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_alph_appno, sAppNo);
                oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_bidno, iBidNo.ToString());
                oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_orderseq, lSeq.ToString());
                oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_filler30, lNestSeq.ToString());
                oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_ipo_order_auth_status, sOrderAuthStatus);
                oWrpMsg.MsgAddDataString(10303, "auth ipo pay gate order req received.");
                oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_text, "SUCCESS");

                // The reply goes out before any status write or adapter call, so it tells the
                // caller only that the request was accepted, not how the later steps turned out.
                CGeneral.SendAndLogResponse(oWrpMsg, oResponseMessage, sMethodName);
                bPostOK = true;

                switch (sOrderAuthStatus)
                {
                    case "NOT_OK":
                        switch (sStatus)
                        {
                            case "pay gate pending":
                                // A rejected new bid is only marked; nothing goes to the adapter.
                                CIPO.UpdateIPOAdHocStatus(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, "pay gate rejected");
                                break;

                            case "modify pay gate pending":
                                CIPO.UpdateIPOAdHocStatus(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, "modify pay gate rejected");
                                // For a rejected modification, the bid's earlier open state is
                                // restored through CIPO.RevertIPOPreviousOpen with
                                // CIPO.sIPOPreviousOpenStats, after the rejected status has been
                                // written.
                                CIPO.RevertIPOPreviousOpen(lAppNo, iBidNo, sIPOAccountId, sIssueId, CIPO.sIPOPreviousOpenStats, sExchSeg);
                                break;
                        }
                        break;

                    case "OK":

                        switch (sStatus)
                        {
                            case "pay gate pending":
                                CIPO.UpdateIPOAdHocStatus(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, "pay gate approved");
                                // AMO bids are marked approved but not sent; the log line is the
                                // only other action taken here.
                                if (sOrdType == "amo")
                                {
                                    CGeneral.LogToFile(sMethodName + "Bid Parked for AMO Trigger (" +
                                                        "AppNo: " + lAppNo.ToString() +
                                                        ", BidNo: " + iBidNo.ToString() +
                                                        ", AccountId: " + sIPOAccountId +
                                                        ", IssueId: " + sIssueId +
                                                        ", ExchSeg: " + sExchSeg +
                                                        ", NestOrderNo: " + lSeq.ToString() +
                                                        ")");
                                }
                                else
                                {
                                    // The empty argument fills the previous-block slot, which the
                                    // new-order path leaves blank.
                                    CIPO.SendIPOOrderToAdptr("SET", lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, sIPOData, sDPId, sClId, sBAcNo, "", sMethodName);
                                }
                                break;
                            case "modify pay gate pending":
                                CIPO.UpdateIPOAdHocStatus(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, "modify pay gate approved");
                                if (sOrdType == "amo")
                                {
                                    CGeneral.LogToFile(sMethodName + "Bid Parked for AMO Trigger (" +
                                                        "AppNo: " + lAppNo.ToString() +
                                                        ", BidNo: " + iBidNo.ToString() +
                                                        ", AccountId: " + sIPOAccountId +
                                                        ", IssueId: " + sIssueId +
                                                        ", ExchSeg: " + sExchSeg +
                                                        ", NestOrderNo: " + lSeq.ToString() +
                                                        ")");
                                }
                                else
                                {
                                    // Column 63 goes to the adapter as previous block data along
                                    // with the modified order; the new-order path passes "" in
                                    // this slot instead.
                                    string sPreviousBlockData = CGeneral.GetCol(sIPOData, "~", 63);
                                    CIPO.SendIPOOrderToAdptr("MODIFY", lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, sIPOData, sDPId, sClId, sBAcNo, sPreviousBlockData, sMethodName);
                                }
                                break;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // After the reply, an exception from a status update or adapter call leaves the
                // steps that already ran in place and is only logged.
                if (bPostOK)
                {
                    CGeneral.LogToFile(sMethodName + "[PostOKResp Exception]: " + ex.Message);
                }
                else
                {
                    WrpMsg oErrWrpMsg = new WrpMsg();
                    oErrWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_text, "FAILURE: " + ex.Message);
                    CGeneral.SendAndLogResponse(oErrWrpMsg, oResponseMessage, sMethodName);
                }
            }
        }
    }
}
