/*
 * Handles a cancel request for a stored IPO bid. It reads the same keys as the pay-gate handler,
 * loads the bid and the client details, and checks the current status against a cancellable set
 * that differs between AMO and other bids. It then marks the bid "cancel order req received" and
 * replies SUCCESS. After that it either finishes the cancel locally for AMO bids or sends a CANCEL
 * to the adapter. Errors before the reply become a FAILURE reply; errors after it are only logged.
 */
using System;
using OmneWrapDotNet;
using MultiDBAptr;

namespace nexus_eipo
{
    public class pg_cancel_ipo_order : IWrpStdPage
    {
        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sMethodName = "[" + GetType().Name + ".Notify]: ";
            bool bPostOK = false;
            try
            {
                #region Validations

                CGeneral.LogReqReceived(oReadMsg, sMethodName);

                string sAppNo = (oReadMsg.MsgGetDataString((int)eOmneChannelTag.ixChnl_alph_appno, 0) ?? "").Trim();

                int iBidNo;
                if (!int.TryParse((oReadMsg.MsgGetDataString((int)eOmneChannelTag.ixChnl_bidno, 0) ?? "").Trim(), out iBidNo))
                    throw new Exception("Invalid input [" + (int)eOmneChannelTag.ixChnl_bidno + " 1 iBidNo].");

                string sIPOAccountId = (oReadMsg.MsgGetDataString((int)eOmneChannelTag.ixChnl_accountid, 0) ?? "").Trim();
                string sIssueId = (oReadMsg.MsgGetDataString((int)eOmneChannelTag.ixChnl_ipo_issueid, 0) ?? "").Trim();

                string sExchSeg = (oReadMsg.MsgGetDataString((int)eOmneChannelTag.ixChnl_ipo_exchseg, 0) ?? "").Trim();
                // Any value other than exactly "bse_ipo" falls back to "nse_ipo".
                if (sExchSeg != "bse_ipo")
                    sExchSeg = "nse_ipo";
                #endregion

                string sIPOData = CIPO.GetIPODataString(sAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg);
                if (sIPOData == "")
                    throw new Exception("Bid info not found in IPOOrderMrv.");

                string sDPDetails = CIPO.GetClientDetails(sIPOAccountId, sExchSeg);
                string sDPId = CGeneral.GetCol(sDPDetails, "~", 2);
                string sClId = CGeneral.GetCol(sDPDetails, "~", 3);
                string sBAcNo = CGeneral.GetCol(sDPDetails, "~", 4);

                // Same column layout as the pay-gate handler: 74 is the order type, 40 the app
                // number, 62 and 43 the sequence numbers, and 44 the status.
                string sOrdType = CGeneral.GetCol(sIPOData, "~", 74);
                long lAppNo = long.Parse(CGeneral.GetCol(sIPOData, "~", 40));
                long lSeq = long.Parse(CGeneral.GetCol(sIPOData, "~", 62));
                long lNestSeq = long.Parse(CGeneral.GetCol(sIPOData, "~", 43));
                string sStatus = CGeneral.GetCol(sIPOData, "~", 44);

                // AMO bids are checked against CIPO.sltIPOAMOMCStats and all others against
                // CIPO.sltIPOMCStats. A status that is not in the matching set stops here with a
                // FAILURE reply and no status change.
                if (sOrdType == "amo")
                {
                    if (!CIPO.sltIPOAMOMCStats.Contains(sStatus))
                        throw new Exception("Bid is not in amo-cancellable status.");
                }
                else if (!CIPO.sltIPOMCStats.Contains(sStatus))
                    throw new Exception("Bid is not in cancellable status.");

                // The interim status is written before the reply. If building or sending the reply
                // then throws, the caller gets FAILURE while this status stays recorded.
                CIPO.UpdateIPOAdHocStatus(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, "cancel order req received");

                WrpMsg oWrpMsg = new WrpMsg();
                oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_ipo_exchseg, sExchSeg);
                oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_alph_appno, sAppNo);
                oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_bidno, iBidNo.ToString());
                oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_orderseq, lSeq.ToString());
                oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_filler30, lNestSeq.ToString());
                oWrpMsg.MsgAddDataString(10303, "cancel order req received.");
                oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_text, "SUCCESS");

                CGeneral.SendAndLogResponse(oWrpMsg, oResponseMessage, sMethodName);
                // From here on failures are logged rather than replied, since the SUCCESS reply is
                // already out.
                bPostOK = true;

                if (sOrdType == "amo")
                {
                    // An AMO bid is closed locally with the final "cancelled" status and no
                    // adapter call.
                    CIPO.UpdateIPOAdHocStatus(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, "cancelled");
                    CGeneral.LogToFile(sMethodName + "Cancelled AMO Bid (" +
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
                    // The status read before the interim write is passed in the slot where the
                    // modify path sends previous block data.
                    CIPO.SendIPOOrderToAdptr("CANCEL", lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, sIPOData, sDPId, sClId, sBAcNo, sStatus, sMethodName);
                }
            }
            catch (Exception ex)
            {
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
