/*
 * Answers a request for one offer issue by reading the exchange segment and issue ID from the
 * request and building a select on IPOOFSIssues in the configured database's dialect. Each
 * matching row goes back as its own response of tagged string fields. An empty result or any
 * exception becomes a single FAILURE response instead. The DataSet held in a field is released in
 * the finally block.
 */
using System;
using System.Data;
using OmneWrapDotNet;
using MultiDBAptr;


namespace nexus_eipo
{
    public class pg_get_company_ofs_issue : IWrpStdPage
    {
        /// <summary>
        /// These are instance fields, so their values carry over between Notify calls on the same
        /// object; dst is set back to null at the end of each call.
        /// </summary>
        string sQry = "";
        DataSet dst;

        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sLogTag = "[" + this.GetType().Name + ".Notify]: ";

            try
            {
                CGeneral.LogReqReceived(oReadMsg, sLogTag);

                // A missing field becomes an empty string before trimming. Anything other than
                // exactly bse_ipo, including empty or differently cased text, falls back to
                // nse_ipo, so only these two values reach the query.
                string exchSeg = ((oReadMsg.MsgGetDataString(63001) ?? "").Trim());
                if (exchSeg != "bse_ipo") { exchSeg = "nse_ipo"; }

                string issueID = ((oReadMsg.MsgGetDataString(63032) ?? "").Trim());

                string sIssueOpenSel = "";
                string sIssueCloseSel = "";
                string sFinalModifDateSel = "";

                // Only MSSQL and MySQL assign sQry; for any other type the select runs whatever
                // the field already holds.
                switch (MDBOps.oDBType)
                {
                    case MDBType.MSSQL:
                        // Style 103 gives day/month/four-digit-year text, the same shape as the
                        // MySQL '%d/%m/%Y' format below, so both branches return identical date
                        // strings.
                        sIssueOpenSel = "convert(varchar,IssueOpen,103) IssueOpen";
                        sIssueCloseSel = "convert(varchar,IssueClose,103) IssueClose";
                        sFinalModifDateSel = "convert(varchar,FinalModifDate,103) FinalModifDate";
                        // Single quotes in the issue ID are doubled so the value stays inside its
                        // quoted literal. Group is bracketed because it is a reserved word.
                        sQry = @"select IssueId,IssueType,InstrumentType,FaceValue,LowBand,HighBand,"
                                   + sIssueOpenSel + "," + sIssueCloseSel + "," + sFinalModifDateSel
                                   + @",BidLot,IssueSize,MinBidAmt,MultQty,
                                        IsENAMCert,RHProspectusURL,Notes,Symbol,SymbolName,[Group],AppNoStart,AppNoEnd,
                                        CloseTime,ChequeOrDD,ChequeBranch,ChequePayableTo,RetailLimit,NonInstLimit,
                                        IPOPartialPrice,IPODiscountPerc,TickSize,DiscVP,CutoffAllowed,ISIN
                                        from IPOOFSIssues (nolock) where ExchSeg='" + exchSeg + @"' and IssueId='" + issueID.Replace("'", "''") + @"' ";
                        break;

                    case MDBType.MySQL:
                        sIssueOpenSel = "date_format(IssueOpen,'%d/%m/%Y') IssueOpen";
                        sIssueCloseSel = "date_format(IssueClose,'%d/%m/%Y') IssueClose";
                        sFinalModifDateSel = "date_format(FinalModifDate,'%d/%m/%Y') FinalModifDate";
                        // MySQL string literals also treat backslash as an escape, so backslashes
                        // are doubled before the quotes are. Backticks quote the reserved word
                        // Group.
                        sQry = @"select IssueId,IssueType,InstrumentType,FaceValue,LowBand,HighBand,"
                               + sIssueOpenSel + "," + sIssueCloseSel + "," + sFinalModifDateSel
                               + @",BidLot,IssueSize,MinBidAmt,MultQty,
                                    IsENAMCert,RHProspectusURL,Notes,Symbol,SymbolName,`Group`,AppNoStart,AppNoEnd,
                                    CloseTime,ChequeOrDD,ChequeBranch,ChequePayableTo,RetailLimit,NonInstLimit,
                                    IPOPartialPrice,IPODiscountPerc,TickSize,DiscVP,CutoffAllowed,ISIN
                                    from IPOOFSIssues where ExchSeg='" + exchSeg + @"' and IssueId='" + issueID.Replace("\\", "\\\\").Replace("'", "''") + @"' ";
                        break;
                }

                dst = MDBOps.ExecSelect(CommandType.Text, sQry);

                Int32 iCount = dst.Tables[0].Rows.Count;
                // Throwing routes the empty case through the catch block, which answers "FAILURE:
                // No data found.".
                if (iCount <= 0)
                {
                    throw new Exception("No data found.");
                }

                for (Int32 x = 0; x < iCount; x++)
                {
                    DataRow dr = dst.Tables[0].Rows[x];
                    WrpMsg oRewriteMsg = new WrpMsg();

                    // ToString on a NULL column yields an empty string, so missing values are sent
                    // as empty fields rather than causing an error.
                    oRewriteMsg.MsgAddDataString(63032, dr["IssueID"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(63017, dr["IssueType"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(10116, dr["InstrumentType"].ToString().Trim());
                    oRewriteMsg.MsgAddDataString(13041, dr["FaceValue"].ToString().Trim());
                    // Some tags repeat: LowBand and HighBand share 43433, the three dates share
                    // 107, and BidLot and IssueSize share 55. The values under one tag differ only
                    // in the order they are added, so these lines must keep their order.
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
                    // With three rows, for example, the second message ends with SUCCESS followed
                    // by "Record 2 of 3.".
                    oRewriteMsg.MsgAddDataString(49166, "SUCCESS");
                    oRewriteMsg.MsgAddDataString(49166, ("Record " + (x + 1).ToString() + " of " + iCount.ToString() + "."));

                    CGeneral.SendAndLogResponse(oRewriteMsg, oResponseMessage, sLogTag);
                }
            }
            catch (Exception ex)
            {
                // If a failure happens partway through the loop, the rows already sent stay sent
                // and this FAILURE message follows them.
                WrpMsg oRewriteMsg = new WrpMsg();
                oRewriteMsg.MsgAddDataString(49166, "FAILURE: " + ex.Message);
                CGeneral.SendAndLogResponse(oRewriteMsg, oResponseMessage, sLogTag);
            }
            finally
            {
                // Clearing, disposing and nulling the field means the next call starts with no
                // leftover result.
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
