/*
 * Lists the offer issues whose date window covers today for one exchange segment. The query is
 * built in the configured database's dialect. Each matching row is sent back as a separate
 * response of tagged string fields, marked SUCCESS and numbered "Record x of n.". No matching
 * rows, or any exception, produce one FAILURE response instead. The DataSet stored in a field is
 * cleared and released in the finally block.
 */
using System;
using System.Data;
using OmneWrapDotNet;
using MultiDBAptr;

namespace nexus_eipo
{
    public class pg_get_current_ofs_issues : IWrpStdPage
    {
        /// <summary>
        /// These are shared by every Notify call on the same instance; dst is reset to null in the
        /// finally block after each call.
        /// </summary>
        string sQry = "";
        DataSet dst;

        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sLogTag = "[" + this.GetType().Name + ".Notify]: ";

            try
            {
                CGeneral.LogReqReceived(oReadMsg, sLogTag);

                // A null field counts as empty. Every value except exactly bse_ipo becomes
                // nse_ipo, so the segment is always one of these two fixed strings and is
                // concatenated without escaping.
                string exchSeg = ((oReadMsg.MsgGetDataString(63001) ?? "").Trim());
                if (exchSeg != "bse_ipo") { exchSeg = "nse_ipo"; }

                string sIssueOpenSel = "";
                string sIssueCloseSel = "";
                string sFinalModifDateSel = "";
                string sCurrDt = "";
                string sPrevDt = "";

                // Only MSSQL and MySQL set sQry; another database type would execute whatever text
                // the field already holds.
                switch (MDBOps.oDBType)
                {
                    case MDBType.MSSQL:
                        // Style 103 produces day/month/four-digit-year text, the same shape as the
                        // MySQL branch, so callers get one date format from either database.
                        sIssueOpenSel = "convert(varchar,IssueOpen,103) IssueOpen";
                        sIssueCloseSel = "convert(varchar,IssueClose,103) IssueClose";
                        sFinalModifDateSel = "convert(varchar,FinalModifDate,103) FinalModifDate";
                        // Converting getdate() to day/month/year text and back drops the time of
                        // day, giving today at midnight. sPrevDt does the same for the day before.
                        sCurrDt = @"convert(datetime,convert(varchar,getdate(),103),103)";
                        sPrevDt = @"convert(datetime,convert(varchar,dateadd(d,-1,getdate()),103),103)";
                        // Suppose the date columns hold plain dates and the query runs on day D.
                        // IssueOpen<=D keeps issues already open, and IssueClose>D-1 keeps issues
                        // closing on D or later. So an issue running from D-2 to D is listed,
                        // while one that closed on D-1 is not. An IssueOpen stored with a time
                        // later than midnight on D is excluded.
                        sQry = @"select IssueId,IssueType,InstrumentType,FaceValue,LowBand,HighBand,"
                                   + sIssueOpenSel + "," + sIssueCloseSel + "," + sFinalModifDateSel
                                   + @",BidLot,IssueSize,MinBidAmt,MultQty,
                                        IsENAMCert,RHProspectusURL,Notes,Symbol,SymbolName,[Group],AppNoStart,AppNoEnd,
                                        CloseTime,ChequeOrDD,ChequeBranch,ChequePayableTo,RetailLimit,NonInstLimit,
                                        IPOPartialPrice,IPODiscountPerc,TickSize,DiscVP,CutoffAllowed,ISIN
                                        from IPOOFSIssues (nolock) where ExchSeg='" + exchSeg + @"' and IssueOpen<=" + sCurrDt + @" and IssueClose>" + sPrevDt + @" ";
                        break;

                    case MDBType.MySQL:
                        sIssueOpenSel = "date_format(IssueOpen,'%d/%m/%Y') IssueOpen";
                        sIssueCloseSel = "date_format(IssueClose,'%d/%m/%Y') IssueClose";
                        sFinalModifDateSel = "date_format(FinalModifDate,'%d/%m/%Y') FinalModifDate";
                        // The MySQL version does the same truncation: now() is formatted to
                        // day/month/year and parsed back with str_to_date, giving midnight of
                        // today and of yesterday.
                        sCurrDt = @"str_to_date(date_format(now(),'%d/%m/%Y'),'%d/%m/%Y')";
                        sPrevDt = @"str_to_date(date_format(date_add(now(),interval -1 day),'%d/%m/%Y'),'%d/%m/%Y')";
                        // Backticks quote the reserved word Group; only the segment and today's
                        // date limit the rows returned.
                        sQry = @"select IssueId,IssueType,InstrumentType,FaceValue,LowBand,HighBand,"
                               + sIssueOpenSel + "," + sIssueCloseSel + "," + sFinalModifDateSel
                               + @",BidLot,IssueSize,MinBidAmt,MultQty,
                                    IsENAMCert,RHProspectusURL,Notes,Symbol,SymbolName,`Group`,AppNoStart,AppNoEnd,
                                    CloseTime,ChequeOrDD,ChequeBranch,ChequePayableTo,RetailLimit,NonInstLimit,
                                    IPOPartialPrice,IPODiscountPerc,TickSize,DiscVP,CutoffAllowed,ISIN
                                    from IPOOFSIssues where ExchSeg='" + exchSeg + @"' and IssueOpen<=" + sCurrDt + @" and IssueClose>" + sPrevDt + @" ";
                        break;
                }

                dst = MDBOps.ExecSelect(CommandType.Text, sQry);

                Int32 iCount = dst.Tables[0].Rows.Count;
                // Throwing sends the empty case into the catch block, which replies "FAILURE: No
                // data found.".
                if (iCount <= 0)
                {
                    throw new Exception("No data found.");
                }

                for (Int32 x = 0; x < iCount; x++)
                {
                    DataRow dr = dst.Tables[0].Rows[x];
                    WrpMsg oRewriteMsg = new WrpMsg();

                    // A NULL column converts to an empty string through ToString, so such fields
                    // are sent empty instead of failing the row.
                    oRewriteMsg.MsgAddDataString(63032, dr["IssueID"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(63017, dr["IssueType"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(10116, dr["InstrumentType"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(13041, dr["FaceValue"].ToString().Trim());
                    // 43433 is used for both LowBand and HighBand, 107 for all three dates, and 55
                    // for BidLot and IssueSize. Values under the same tag are distinguished only
                    // by the order they are added, so reordering these lines changes what the
                    // receiver reads.
                    oRewriteMsg.MsgAddDataString(43433, dr["LowBand"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(43433, dr["HighBand"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(107, dr["IssueOpen"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(107, dr["IssueClose"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(107, dr["FinalModifDate"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(55, dr["BidLot"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(55, dr["IssueSize"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(30024, dr["MinBidAmt"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(10027, dr["MultQty"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(10303, dr["IsENAMCert"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(10046, dr["RHProspectusURL"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(13004, dr["Notes"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(10100, dr["Symbol"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(3, dr["SymbolName"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(10610, dr["Group"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(67, dr["CloseTime"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(64836, dr["ChequeOrDD"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(64929, dr["ChequeBranch"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(64928, dr["ChequePayableTo"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(54009, dr["RetailLimit"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(64211, dr["NonInstLimit"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(66, dr["IPOPartialPrice"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(12019, dr["IPODiscountPerc"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(63005, dr["TickSize"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(12020, dr["DiscVP"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(63059, dr["CutoffAllowed"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(61002, dr["ISIN"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(49166, "SUCCESS"); 
                    // For example, with four current issues the last message ends with SUCCESS and
                    // "Record 4 of 4.".
                    oRewriteMsg.MsgAddDataString(49166, ("Record " + (x + 1).ToString() + " of " + iCount.ToString() + "."));

                    CGeneral.SendAndLogResponse(oRewriteMsg, oResponseMessage, sLogTag);
                }
            }
            catch (Exception ex)
            {
                // An exception thrown after some rows were sent leaves those responses in place
                // and adds this FAILURE message after them.
                WrpMsg oRewriteMsg = new WrpMsg();
                oRewriteMsg.MsgAddDataString(49166, "FAILURE: " + ex.Message);
                CGeneral.SendAndLogResponse(oRewriteMsg, oResponseMessage, sLogTag);
            }
            finally
            {
                // The null check skips cleanup when no select result was stored. Nulling the field
                // keeps a later call from reusing this result.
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
