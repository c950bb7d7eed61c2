/*
 * Returns every IPO issue in the NSE or BSE IPO segment whose subscription window covers today.
 * Issues open on or before today's date and closing after yesterday's date are selected, with both
 * bounds computed by the database as midnight values. The row format matches the single-issue
 * lookup, with one reply per row carrying SUCCESS and a "Record i of n." counter. No match, or any
 * error, yields one FAILURE reply.
 */
using OmneWrapDotNet;
using System;
using System.Data;

namespace nexus_eipo
{
    public class pg_get_current_issues : IWrpStdPage
    {
        /// <summary>
        /// The query text and result set are kept on the instance and are cleared in the finally
        /// block after each request.
        /// </summary>
        string sQry = "";
        DataSet dst;

        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sMethod = "[" + this.GetType().Name + ".Notify]: ";

            try
            {
                CGeneral.LogReqReceived(oReadMsg, sMethod);

                string sExchSeg = (oReadMsg.MsgGetDataString((int)WrpFields.ExchseqmntExchange) ?? "").Trim();
                // Any segment value other than "bse_ipo" falls back to "nse_ipo".
                if (sExchSeg != "bse_ipo") { sExchSeg = "nse_ipo"; }

                string sDateField1 = "", sDateField2 = "", sDateField3 = "", sCurrDt = "", sPrevDt = "";
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sDateField1 = "convert(varchar,IssueOpen,103) IssueOpen";
                        sDateField2 = "convert(varchar,IssueClose,103) IssueClose";
                        sDateField3 = "convert(varchar,FinalModifDate,103) FinalModifDate";
                        // Converting getdate() to dd/mm/yyyy text and back removes the time of
                        // day, giving midnight of the current date.
                        sCurrDt = "convert(datetime,convert(varchar,getdate(),103),103)";
                        // The same round trip applied to getdate() minus one day gives midnight of
                        // the previous date.
                        sPrevDt = "convert(datetime,convert(varchar,dateadd(d,-1,getdate()),103),103)";
                        // With day D as today, an issue qualifies when IssueOpen is on or before D
                        // at midnight and IssueClose is later than D-1 at midnight. A close stored
                        // as D-1 is excluded, while a close stored as D is included.
                        sQry = "select IssueId,IssueType,InstrumentType,FaceValue,LowBand,HighBand"
                                + "," + sDateField1 + "," + sDateField2 + "," + sDateField3 + ",BidLot,IssueSize,MinBidAmt,MultQty,IsENAMCert"
                                + ",RHProspectusURL,Notes,Symbol,SymbolName,[Group]"
                                + ",AppNoStart,AppNoEnd,CloseTime,ChequeOrDD,ChequeBranch,ChequePayableTo,RetailLimit,NonInstLimit"
                                + ",IPOPartialPrice,IPODiscountPerc,TickSize,DiscVP,TPIssueRef from IPOIssues (nolock) where ExchSeg='" + sExchSeg + "' and IssueOpen<=" + sCurrDt + " and IssueClose>" + sPrevDt + " ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sDateField1 = "date_format(IssueOpen,'%d/%m/%Y') IssueOpen";
                        sDateField2 = "date_format(IssueClose,'%d/%m/%Y') IssueClose";
                        sDateField3 = "date_format(FinalModifDate,'%d/%m/%Y') FinalModifDate";
                        // MySQL builds the same midnight bounds by formatting now() as dd/mm/yyyy
                        // and parsing it back with str_to_date.
                        sCurrDt = "str_to_date(date_format(now(),'%d/%m/%Y'),'%d/%m/%Y')";
                        sPrevDt = "str_to_date(date_format(date_add(now(),interval -1 day),'%d/%m/%Y'),'%d/%m/%Y')";
                        sQry = "select IssueId,IssueType,InstrumentType,FaceValue,LowBand,HighBand"
                                + "," + sDateField1 + "," + sDateField2 + "," + sDateField3 + ",BidLot,IssueSize,MinBidAmt,MultQty,IsENAMCert"
                                + ",RHProspectusURL,Notes,Symbol,SymbolName,`Group`"
                                + ",AppNoStart,AppNoEnd,CloseTime,ChequeOrDD,ChequeBranch,ChequePayableTo,RetailLimit,NonInstLimit"
                                + ",IPOPartialPrice,IPODiscountPerc,TickSize,DiscVP,TPIssueRef from IPOIssues where ExchSeg='" + sExchSeg + "' and IssueOpen<=" + sCurrDt + " and IssueClose>" + sPrevDt + " ";
                        break;
                }
                dst = MDBOps.ExecSelect(CommandType.Text, sQry);
                int iCount = dst.Tables[0].Rows.Count;
                // When no issue is open today the reply is "FAILURE: No data found."
                if (iCount <= 0) { throw new Exception("No data found."); }
                // Each current issue is sent as a separate reply in the order the database returns
                // the rows.
                for(int i = 0; i < iCount; i++)
                {
                    DataRow dr = dst.Tables[0].Rows[i];

                    WrpMsg oMsg = new WrpMsg();
                    oMsg.MsgAddDataString((int)WrpFields.IpoIssueId, dr["IssueID"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoIssueType, dr["IssueType"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.InstrumentInstType, dr["InstrumentType"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.InstrumentFaceValue, dr["FaceValue"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoLowBand, dr["LowBand"].ToString().Trim());
                    // Paired values share one tag, such as low then high band here and the three
                    // dates below, so clients read them by index in the same layout the edit
                    // request uses.
                    oMsg.MsgAddDataString((int)WrpFields.IpoLowBand, dr["HighBand"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoOpenDate, dr["IssueOpen"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoOpenDate, dr["IssueClose"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoOpenDate, dr["FinalModifDate"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoBidLot, dr["BidLot"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoBidLot, dr["IssueSize"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoMinBid, dr["MinBidAmt"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoMultQty, dr["MultQty"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoIsAssuredCode, dr["IsENAMCert"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoWebLink, dr["RHProspectusURL"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.InstrumentRemarks, dr["Notes"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.InstrumentSymbol, dr["Symbol"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.InstrumentTradingSymbol, dr["SymbolName"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoGroup, dr["Group"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoCloseTime, dr["CloseTime"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoChequeOrDD, dr["ChequeOrDD"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoChqBranch, dr["ChequeBranch"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoChqPayableTo, dr["ChequePayableTo"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.SwpSwpLimit, dr["RetailLimit"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.UamNiRetailLimit, dr["NonInstLimit"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoPartialPrice, dr["IPOPartialPrice"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoDiscountPrice, dr["IPODiscountPerc"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoTickSize, dr["TickSize"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoDiscVP, dr["DiscVP"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoTPIssueRef, dr["TPIssueRef"].ToString().Trim());

                    oMsg.MsgAddDataString((int)WrpFields.Status, "SUCCESS");
                    oMsg.MsgAddDataString((int)WrpFields.Status, "Record " + (i + 1).ToString() + " of " + iCount.ToString() + ".");

                    // Each row's message is sent immediately, before the next row is built.
                    CGeneral.SendAndLogResponse(oMsg, oResponseMessage, sMethod);
                }
            }
            catch (Exception rr)
            {
                WrpMsg oMsg = new WrpMsg();
                oMsg.MsgAddDataString((int)WrpFields.Status, "FAILURE: " + rr.Message);
                CGeneral.SendAndLogResponse(oMsg, oResponseMessage, sMethod);
            }
            finally
            {
                // The result set is cleared, disposed and set to null after every request, whether
                // it succeeded or failed.
                if (dst != null) { dst.Clear(); dst.Dispose(); dst = null; }
            }
        }
    }
}
