/*
 * Records an IPO allotment for one application. It validates the segment, issue id, quantity and
 * price, resolves the application number, and reads the account id and broker from bid 1 of that
 * application in IPOOrderMrv. It then inserts a row into IPOAllotments stamped with the database's
 * current time. For nse_ipo the application number comes straight from the request; for bse_ipo it
 * is looked up from the exchange order number through CIPO. bPostOKFlag records that SUCCESS was
 * sent, so any later exception is only logged instead of causing a second, conflicting FAILURE
 * reply.
 */
using System;
using OmneWrapDotNet;
using System.Data;
using System.Globalization;
using MultiDBAptr;

namespace nexus_eipo
{
    public class pg_update_ipo_allotment : IWrpStdPage
    {
        string sQry = "";
        DataSet dst = null;
        public void Notify(WrpMsg oReadMsg, string sAdminSocket,
            string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sLogPrefix = "[" + this.GetType().Name + ".Notify]: ";
            // Set only after the SUCCESS response has been sent; the catch reads it to choose
            // between logging and replying.
            bool bPostOKFlag = false;

            try
            {
                CGeneral.LogReqReceived(oReadMsg, sLogPrefix);

                //--- Validate inputs
                string sExchSeg = (oReadMsg.MsgGetDataString((int)EIPO_FIX.SenderLocationID, 0) ?? "").Trim();
                // Only nse_ipo and bse_ipo pass this check, so exactly one of the two branches
                // below runs and sets lAppNo.
                if (sExchSeg != "nse_ipo" && sExchSeg != "bse_ipo") { throw new Exception("Expected [" + (int)EIPO_FIX.SenderLocationID + " 1 sExchSeg(nse_ipo/bse_ipo)]."); }

                string sIssueId = (oReadMsg.MsgGetDataString((int)EIPO_FIX.SecondaryIssueID, 0) ?? "").Trim();
                if (sIssueId == "") { throw new Exception("Expected [" + (int)EIPO_FIX.SecondaryIssueID + " 1 sIssueId]."); }
                long lAppNo = 0;
                if (sExchSeg == "nse_ipo") {
                    string sAppNo = (oReadMsg.MsgGetDataString((int)EIPO_FIX.IPOMasterApplicationNumber, 0) ?? "").Trim();
                    if (sAppNo == "") { throw new Exception("Expected [" + (int)EIPO_FIX.IPOMasterApplicationNumber + " 1 lAppNo(reqd. for nse_ipo)]."); }
                    if (!long.TryParse(sAppNo, out lAppNo)) { throw new Exception("Invalid input [" + (int)EIPO_FIX.IPOMasterApplicationNumber + " 1 lAppNo]."); }
                }

                string sExchOrderNo = "";
                if (sExchSeg == "bse_ipo")
                {
                    sExchOrderNo = (oReadMsg.MsgGetDataString((int)EIPO_FIX.OrderID, 0) ?? "").Trim();
                    if (sExchOrderNo == "") { throw new Exception("Expected [" + (int)EIPO_FIX.OrderID + " 1 sExchOrderNo(reqd. for bse_ipo)]."); }
                    try
                    {
                        // Any lookup error is rewrapped, so the client sees "Could not fetch AppNo
                        // for ExchOrderNo: " followed by the original message.
                        lAppNo = CIPO.GetIPOAppNoFromExchOrdNo(sExchOrderNo, sExchSeg);
                    }
                    catch (Exception ex) {
                        throw new Exception("Could not fetch AppNo for ExchOrderNo: " + ex.Message);
                    }
                }

                string sAllotQty = (oReadMsg.MsgGetDataString((int)EIPO_FIX.IPOSlaveApplicationNumber, 0) ?? "").Trim();
                if (sAllotQty == "") { throw new Exception("Expected [" + (int)EIPO_FIX.IPOSlaveApplicationNumber + " 1 dAllotQty]."); }
                double dAllotQty;
                // The insert below formats quantity and price with InvariantCulture, so the SQL
                // text always uses a dot as the decimal separator; 1234.5 is written as 1234.5
                // even under a culture that displays 1234,5.
                if (!double.TryParse(sAllotQty, out dAllotQty)) { throw new Exception("Invalid input [" + (int)EIPO_FIX.IPOSlaveApplicationNumber + " 1 dAllotQty]."); }

                string sAllotPrice = (oReadMsg.MsgGetDataString((int)EIPO_FIX.MinimumPublicOfferingPrice, 0) ?? "").Trim();
                if (sAllotPrice == "") { throw new Exception("Expected [" + (int)EIPO_FIX.MinimumPublicOfferingPrice + " 1 dAllotPrice]."); }
                double dAllotPrice;
                if (!double.TryParse(sAllotPrice, out dAllotPrice)) { throw new Exception("Invalid input [" + (int)EIPO_FIX.MinimumPublicOfferingPrice + " 1 dAllotPrice]."); }

                //--- Get appliedinfo - IPOOrderMrv - acct_id, broker
                string sAccId = "", sBroker = "";
                switch (MDBOps.oDBType)
                {
                    case MDBType.MSSQL:
                        // Only bid 1 of the application is read; it supplies the account id and
                        // broker for the allotment row. The segment is embedded unquoted because
                        // it can only be one of the two values accepted above.
                        sQry = "select IPOAccountId,Broker from IPOOrderMrv (nolock) where AppNo=" +
                            lAppNo + " and BidNo=1 and IssueId='" + CSqlText.Quote(sIssueId) + "' and ExchSeg='" + sExchSeg + "' ";
                        break;
                    case MDBType.MySQL:
                        sQry = "select IPOAccountId,Broker from IPOOrderMrv where AppNo=" +
                            lAppNo + " and BidNo=1 and IssueId='" + CSqlText.Quote(sIssueId) + "' and ExchSeg='" + sExchSeg + "' ";
                        break;
                }

                // Kept in the field so the finally block can dispose of it.
                dst = MDBOps.ExecSelect(CommandType.Text, sQry);
                DataTable dtIPOBids = dst.Tables[0];
                // With no matching bid, nothing is inserted and the client gets FAILURE naming the
                // AppNo, IssueId and ExchSeg it searched for.
                if (dtIPOBids.Rows.Count <= 0) { throw new Exception("Bid not found (AppNo: " + lAppNo + ", IssueId: " + sIssueId + ", ExchSeg: " + sExchSeg + ")"); }
                DataRow drIPOBids = dtIPOBids.Rows[0];
                sAccId = drIPOBids["IPOAccountId"].ToString();
                sBroker = drIPOBids["Broker"].ToString();


                switch (MDBOps.oDBType)
                {
                    case MDBType.MSSQL:
                        // getdate() here and now() in the MySQL branch fill DtTime from the
                        // database server's clock.
                        sQry = "insert into IPOAllotments (DtTime,ExchSeg,IssueId,AccountId,Broker,AppNo,AllotQty,AllotPrice) values(getdate()," +
                            "'" + sExchSeg + "','" + CSqlText.Quote(sIssueId) + "','" + CSqlText.Quote(sAccId) + "','" + CSqlText.Quote(sBroker) + "'," + lAppNo + "," + dAllotQty.ToString(CultureInfo.InvariantCulture) + "," + dAllotPrice.ToString(CultureInfo.InvariantCulture) + ")";
                        break;
                    case MDBType.MySQL:
                        sQry = "insert into IPOAllotments (DtTime,ExchSeg,IssueId,AccountId,Broker,AppNo,AllotQty,AllotPrice) values(now()," +
                            "'" + sExchSeg + "','" + CSqlText.Quote(sIssueId) + "','" + CSqlText.Quote(sAccId) + "','" + CSqlText.Quote(sBroker) + "'," + lAppNo + "," + dAllotQty.ToString(CultureInfo.InvariantCulture) + "," + dAllotPrice.ToString(CultureInfo.InvariantCulture) + ")";
                        break;
                }
                // Each successful request adds one new row to IPOAllotments.
                MDBOps.ExecNonSelect(CommandType.Text, sQry);

                WrpMsg oRespMsg = new WrpMsg();
                oRespMsg.MsgAddDataString((int)EIPO_FIX.SenderLocationID, sExchSeg);
                oRespMsg.MsgAddDataString((int)EIPO_FIX.SecondaryIssueID, sIssueId);
                oRespMsg.MsgAddDataString((int)EIPO_FIX.IPOMasterApplicationNumber, lAppNo.ToString());
                // Here quantity and price use the default ToString, so their text follows the
                // current culture, unlike the values written into the SQL.
                oRespMsg.MsgAddDataString((int)EIPO_FIX.IPOSlaveApplicationNumber, dAllotQty.ToString());
                oRespMsg.MsgAddDataString((int)EIPO_FIX.MinimumPublicOfferingPrice, dAllotPrice.ToString());
                oRespMsg.MsgAddDataString((int)EIPO_FIX.HumanReadableText, "update_ipo_allotment req received.");
                oRespMsg.MsgAddDataString((int)EIPO_FIX.Status, "SUCCESS");
                CGeneral.SendAndLogResponse(oRespMsg, oResponseMessage, sLogPrefix);
                bPostOKFlag = true;
            }
            catch (Exception ex)
            {
                // After SUCCESS, exceptions are only written to the log file, so the client never
                // receives both SUCCESS and FAILURE.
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
            finally
            {
                // dst is set only once the bid query runs, so failures during validation skip this
                // cleanup.
                if (dst != null) { dst.Clear(); dst.Dispose(); }
            }
        }
    }
}
