/*
 * Processes the after-market-order trigger for IPO bids. It first calls
 * CIPO.UpdateIPOAMOTriggStatus, then reads the keys of the bids to process and replies SUCCESS
 * with their count. Only then does it loop over the keys, loading each bid and its client details
 * and sending each as a SET order to the adapter. Each bid runs in its own try block, so a bad
 * record is logged and counted without stopping the rest.
 */
using System;
using OmneWrapDotNet;
using MultiDBAptr;
using System.Data;

namespace nexus_eipo
{
    internal class pg_ipo_amo_trigger : IWrpStdPage
    {
        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sMethodName = "[" + GetType().Name + ".Notify]: ";
            DataTable dtAMOTriggKeys = null;
            bool bPostOK = false;
            try
            {
                #region Receiving Bids

                CGeneral.LogReqReceived(oReadMsg, sMethodName);

                // Runs before the keys are read, so the key query sees whatever this call changes.
                CIPO.UpdateIPOAMOTriggStatus();

                dtAMOTriggKeys = CIPO.GetIPOAMOTriggKeys();
                int iRecordCount = dtAMOTriggKeys.Rows.Count;

                WrpMsg oWrpMsg = new WrpMsg();
                oWrpMsg.MsgAddDataString(10303, "ipo amo trigger received.");
                // The count is taken before processing, so it includes bids that may later fail.
                oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_reccount, "Number of bids to be processed: " + iRecordCount.ToString());
                oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_text, "SUCCESS");

                CGeneral.SendAndLogResponse(oWrpMsg, oResponseMessage, sMethodName);
                // The reply is final from here; per-bid outcomes appear only in the log.
                bPostOK = true;

                string sAppNo;
                int iBidNo;
                string sIPOAccountId;
                string sIssueId;
                string sExchSeg;
                int iIPOErrors = 0;


                CGeneral.LogToFile(sMethodName + "Processing IPO AMO trigger (num recs: " + iRecordCount.ToString() + ").");

                for (int i = 0; i < iRecordCount; i++)
                {
                    try
                    {
                        DataRow oRow = dtAMOTriggKeys.Rows[i];
                        // Keys come from the trigger table, not the request. int.Parse throws on a
                        // bad BidNo, which counts as an error for that record only.
                        sAppNo = oRow["AlphaAppNo"].ToString();
                        iBidNo = int.Parse(oRow["BidNo"].ToString());
                        sIPOAccountId = oRow["IPOAccountId"].ToString();
                        sIssueId = oRow["IssueId"].ToString();
                        sExchSeg = oRow["ExchSeg"].ToString();

                        string sIPOData = CIPO.GetIPODataString(sAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg);
                        if (sIPOData == "")
                            throw new Exception("Bid info not found in IPOOrderMrv.");

                        string sDPDetails = CIPO.GetClientDetails(sIPOAccountId, sExchSeg);
                        string sDPId = CGeneral.GetCol(sDPDetails, "~", 2);
                        string sClId = CGeneral.GetCol(sDPDetails, "~", 3);
                        string sBAcNo = CGeneral.GetCol(sDPDetails, "~", 4);

                        // Only the numeric app number is taken from the stored record; the order
                        // type and status are not checked here.
                        long lAppNo = long.Parse(CGeneral.GetCol(sIPOData, "~", 40));

                        // Sent as a new order with an empty previous-block argument, as on the
                        // non-AMO approval path.
                        CIPO.SendIPOOrderToAdptr("SET", lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, sIPOData, sDPId, sClId, sBAcNo, "", sMethodName);
                    }
                    catch (Exception ex)
                    {
                        iIPOErrors++;
                        // Record numbers in the log are one-based, matching row i+1.
                        CGeneral.LogToFile(sMethodName + "[Error (rec: " + (i+1).ToString() + ")]: " + ex.Message);
                    }
                }

                // The error count is the only summary; successes are not counted separately.
                CGeneral.LogToFile(sMethodName + "IPO AMO trigger processed (num error recs: " + iIPOErrors.ToString() + ").");

                #endregion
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
            finally
            {
                if (dtAMOTriggKeys != null)
                {
                    // Runs on every exit path once the key table has been loaded; if the key query
                    // throws, the field is still null and this is skipped.
                    dtAMOTriggKeys.Clear();
                    dtAMOTriggKeys.Dispose();
                }
            }
        }
    }
}
