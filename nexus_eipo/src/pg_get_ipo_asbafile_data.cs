/*
 * Streams ASBA file rows for one issue and exchange segment within an open and close date window.
 * It requires both dates in dd/mm/yyyy form plus a non-empty issue id and segment, and passes all
 * four as strings to the IPO_GetAsbaFileData procedure. Each returned row becomes its own reply
 * message with a SUCCESS marker and a record counter. Any failure, including an empty result, ends
 * in one FAILURE message, which may follow rows that were already sent.
 */
using System;
using OmneWrapDotNet;
using MultiDBAptr;
using System.Data;

namespace nexus_eipo
{
    public class pg_get_ipo_asbafile_data : IWrpStdPage
    {
        /// <summary>
        /// Cleared, disposed and nulled in finally so that each call starts without a leftover
        /// result.
        /// </summary>
        DataSet dst;

        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sMethodName = "[" + GetType().Name + ".Notify]: ";
            try
            {
                #region Validations

                CGeneral.LogReqReceived(oReadMsg, sMethodName);

                string sOpenDate;
                string sCloseDate;
                string sIssueId;
                string sExchSeg;

                // Both dates come from the same message tag, the open date at index 0 and the
                // close date at index 1. If either is missing, the error shows the expected format
                // for both.
                sOpenDate = (oReadMsg.MsgGetDataString((int)eOmneChannelTag.ixChnl_msg, 0) ?? "").Trim();
                if (sOpenDate == "")
                    throw new Exception("Expected [" + (int)eOmneChannelTag.ixChnl_msg + " 1 sOpenDate(dd/mm/yyyy) " + (int)eOmneChannelTag.ixChnl_msg + " 1 sCloseDate(dd/mm/yyyy)] ");
                DateTime dOpenDate;
                // The parsed value only gates the request; the trimmed text is what reaches the
                // procedure.
                if (!CGeneral.TryParseDateBrit(sOpenDate, out dOpenDate))
                    throw new Exception("Invalid input [" + (int)eOmneChannelTag.ixChnl_msg + " 1 sOpenDate(dd/mm/yyyy)] ");

                sCloseDate = (oReadMsg.MsgGetDataString((int)eOmneChannelTag.ixChnl_msg, 1) ?? "").Trim();
                if (sCloseDate == "")
                    throw new Exception("Expected [" + (int)eOmneChannelTag.ixChnl_msg + " 1 sOpenDate(dd/mm/yyyy) " + (int)eOmneChannelTag.ixChnl_msg + " 1 sCloseDate(dd/mm/yyyy)] ");
                DateTime dCloseDate;
                if (!CGeneral.TryParseDateBrit(sCloseDate, out dCloseDate))
                    throw new Exception("Invalid input [" + (int)eOmneChannelTag.ixChnl_msg + " 1 sCloseDate(dd/mm/yyyy)] ");

                sIssueId = (oReadMsg.MsgGetDataString((int)eOmneChannelTag.ixChnl_ipo_issueid, 0) ?? "").Trim();
                // Unlike in the bid handlers, an empty segment is rejected here rather than
                // defaulted.
                if (sIssueId == "")
                    throw new Exception("Expected [" + (int)eOmneChannelTag.ixChnl_ipo_issueid + " 1 sIssueId] ");

                sExchSeg = (oReadMsg.MsgGetDataString((int)eOmneChannelTag.ixChnl_ipo_exchseg, 0) ?? "").Trim();
                if (sExchSeg == "")
                    throw new Exception("Expected [" + (int)eOmneChannelTag.ixChnl_ipo_exchseg + " 1 sExchSeg] ");

                #endregion

                var oProc = new MDBOps.Proc("IPO_GetAsbaFileData");
                // All four parameters are sent as VarChar with size 50.
                oProc.AddParam("sOpenDate", MDBParamType.VarChar, ParameterDirection.Input, 50, sOpenDate);
                oProc.AddParam("sCloseDate", MDBParamType.VarChar, ParameterDirection.Input, 50, sCloseDate);
                oProc.AddParam("sIssueId", MDBParamType.VarChar, ParameterDirection.Input, 50, sIssueId);
                oProc.AddParam("sExchSeg", MDBParamType.VarChar, ParameterDirection.Input, 50, sExchSeg);
                dst = oProc.ExecSelect();

                int iCnt = dst.Tables[0].Rows.Count;

                if (iCnt <= 0)
                {
                    throw new Exception("No data found.");
                }

                for (int i = 0; i < iCnt; i++)
                {
                    DataRow oRow = dst.Tables[0].Rows[i];

                    WrpMsg oWrpMsg = new WrpMsg();

                    // Each field is trimmed, and a DBNull column becomes an empty string through
                    // ToString. SecuritySymbol goes out under the issue-id tag.
                    oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_ipo_issueid, oRow["SecuritySymbol"].ToString().Trim());
                    oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_ipo_accountnumber, oRow["AccountNumber"].ToString().Trim());
                    oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_alph_appno, oRow["ApplicationNo"].ToString().Trim());
                    oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_date, oRow["ApplicationDate"].ToString().Trim());
                    oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_ipo_clientid, oRow["ClientID"].ToString().Trim());
                    oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_ipo_benefacctno, oRow["BenefAcctNo"].ToString().Trim());
                    oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_ipo_clname, oRow["ClientName"].ToString().Trim());
                    oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_ipo_subcategory, oRow["SubCategory"].ToString().Trim());
                    oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_ipo_depository, oRow["Depository"].ToString().Trim());
                    oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_ipo_dpid, oRow["DPId"].ToString().Trim());
                    oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_ipo_pan, oRow["PAN"].ToString().Trim());
                    oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_ipo_bid1qty, oRow["Bid1Qty"].ToString().Trim());
                    oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_ipo_bid1rate, oRow["Bid1Rate"].ToString().Trim());
                    oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_ipo_bid2qty, oRow["Bid2Qty"].ToString().Trim());
                    oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_ipo_bid2rate, oRow["Bid2Rate"].ToString().Trim());
                    oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_ipo_bid3qty, oRow["Bid3Qty"].ToString().Trim());
                    oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_ipo_bid3rate, oRow["Bid3Rate"].ToString().Trim());

                    oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_text, "SUCCESS");
                    // The counter is one-based: with 3 rows the messages read "Record 1 of 3.",
                    // "Record 2 of 3." and "Record 3 of 3.".
                    oWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_text, "Record " + (i + 1).ToString() + " of " + iCnt.ToString() + ".");

                    // Each row is sent as soon as it is built, so an exception partway through
                    // leaves the earlier rows delivered before the FAILURE message.
                    CGeneral.SendAndLogResponse(oWrpMsg, oResponseMessage, sMethodName);
                }

            }
            catch (Exception ex)
            {
                WrpMsg oErrWrpMsg = new WrpMsg();
                oErrWrpMsg.MsgAddDataString((int)eOmneChannelTag.ixChnl_text, "FAILURE: " + ex.Message);
                CGeneral.SendAndLogResponse(oErrWrpMsg, oResponseMessage, sMethodName);
            }
            finally
            {
                // Runs on both success and failure.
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
