/*
 * Returns the full stored details of one IPO issue, chosen by segment and issue id, using the same
 * field tags and value order that the edit request expects. Dates are formatted as dd/mm/yyyy
 * strings by the database so a client can send them back unchanged. One reply is sent for each
 * matching row, each carrying SUCCESS and a "Record i of n." counter. No match, or any error,
 * yields a single FAILURE reply.
 */
using OmneWrapDotNet;
using System;
using System.Data;

namespace nexus_eipo
{
    public class pg_get_company_issue : IWrpStdPage
    {
        /// <summary>
        /// The query text and result set live on the instance; the finally block empties and
        /// releases dst after each call.
        /// </summary>
        string sQry = "";
        DataSet dst;

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal, and also doubles backslashes
        /// when the database is MySQL, where a backslash is an escape character.
        /// </summary>
        static string SqlEscape(string sValue)
        {
            sValue = (sValue ?? "").Replace("'", "''");
            if (MDBOps.oDBType == MultiDBAptr.MDBType.MySQL) { sValue = sValue.Replace("\\", "\\\\"); }
            return sValue;
        }

        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sMethod = "[" + this.GetType().Name + ".Notify]: ";

            try
            {
                CGeneral.LogReqReceived(oReadMsg, sMethod);

                string sExchSeg = (oReadMsg.MsgGetDataString((int)WrpFields.ExchseqmntExchange) ?? "").Trim();
                if (sExchSeg != "bse_ipo") { sExchSeg = "nse_ipo"; }
                // An empty or missing issue id is not rejected; it is used as an empty string and
                // normally matches no row, leading to the "No data found." failure.
                string sid = (oReadMsg.MsgGetDataString((int)WrpFields.IpoIssueId) ?? "").Trim();

                string sDateField1 = "", sDateField2 = "", sDateField3 = "";
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        // Style 103 makes SQL Server format each date as dd/mm/yyyy text, and the
                        // alias keeps the original column name so the row lookups below find it.
                        sDateField1 = "convert(varchar,IssueOpen,103) IssueOpen";
                        sDateField2 = "convert(varchar,IssueClose,103) IssueClose";
                        sDateField3 = "convert(varchar,FinalModifDate,103) FinalModifDate";
                        // Group is quoted with brackets on SQL Server and with backticks on MySQL
                        // because GROUP is a reserved word; Symbol and Group are returned here
                        // although the edit handler does not write them.
                        sQry = "select IssueId,IssueType,InstrumentType,FaceValue,LowBand,HighBand"
                                + "," + sDateField1 + "," + sDateField2 + "," + sDateField3 + ",BidLot,IssueSize,MinBidAmt,MultQty,IsENAMCert"
                                + ",RHProspectusURL,Notes,Symbol,SymbolName,[Group]"
                                + ",AppNoStart,AppNoEnd,CloseTime,ChequeOrDD,ChequeBranch,ChequePayableTo,RetailLimit,NonInstLimit"
                                + ",IPOPartialPrice,IPODiscountPerc,TickSize,DiscVP,TPIssueRef from IPOIssues (nolock) where ExchSeg='" + sExchSeg + "' and IssueId='" + SqlEscape(sid) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        // date_format with %d/%m/%Y produces the same dd/mm/yyyy text on MySQL.
                        sDateField1 = "date_format(IssueOpen,'%d/%m/%Y') IssueOpen";
                        sDateField2 = "date_format(IssueClose,'%d/%m/%Y') IssueClose";
                        sDateField3 = "date_format(FinalModifDate,'%d/%m/%Y') FinalModifDate";
                        sQry = "select IssueId,IssueType,InstrumentType,FaceValue,LowBand,HighBand"
                                + "," + sDateField1 + "," + sDateField2 + "," + sDateField3 + ",BidLot,IssueSize,MinBidAmt,MultQty,IsENAMCert"
                                + ",RHProspectusURL,Notes,Symbol,SymbolName,`Group`"
                                + ",AppNoStart,AppNoEnd,CloseTime,ChequeOrDD,ChequeBranch,ChequePayableTo,RetailLimit,NonInstLimit"
                                + ",IPOPartialPrice,IPODiscountPerc,TickSize,DiscVP,TPIssueRef from IPOIssues where ExchSeg='" + sExchSeg + "' and IssueId='" + SqlEscape(sid) + "' ";
                        break;
                }
                // The only user text in the query is the escaped id; the segment is one of two
                // constants.
                dst = MDBOps.ExecSelect(CommandType.Text, sQry);
                int iCount = dst.Tables[0].Rows.Count;
                if (iCount <= 0) { throw new Exception("No data found."); }
                // Each row is sent as its own reply, so n matching rows give n messages numbered 1
                // to n.
                for(int i = 0; i < iCount; i++)
                {
                    DataRow dr = dst.Tables[0].Rows[i];

                    WrpMsg oMsg = new WrpMsg();
                    // The query selects IssueId but the lookup uses "IssueID"; DataRow column
                    // lookup falls back to a case-insensitive match, so the value is found.
                    oMsg.MsgAddDataString((int)WrpFields.IpoIssueId, dr["IssueID"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoIssueType, dr["IssueType"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.InstrumentInstType, dr["InstrumentType"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.InstrumentFaceValue, dr["FaceValue"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoLowBand, dr["LowBand"].ToString().Trim());
                    // High band goes out as the second value of the IpoLowBand tag, and the three
                    // dates below share the IpoOpenDate tag in open, close, final-modification
                    // order, mirroring how the edit request reads them.
                    oMsg.MsgAddDataString((int)WrpFields.IpoLowBand, dr["HighBand"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoOpenDate, dr["IssueOpen"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoOpenDate, dr["IssueClose"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoOpenDate, dr["FinalModifDate"].ToString().Trim());
                    oMsg.MsgAddDataString((int)WrpFields.IpoBidLot, dr["BidLot"].ToString().Trim());
                    // Issue size follows bid lot under the IpoBidLot tag, matching the index the
                    // edit handler reads it from.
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

                    // Two Status values are sent: "SUCCESS", then a counter such as "Record 2 of
                    // 3." for the second of three rows.
                    oMsg.MsgAddDataString((int)WrpFields.Status, "SUCCESS");
                    oMsg.MsgAddDataString((int)WrpFields.Status, "Record " + (i + 1).ToString() + " of " + iCount.ToString() + ".");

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
                // Runs after success or failure, releasing the result set and resetting the field
                // for the next request.
                if (dst != null) { dst.Clear(); dst.Dispose(); dst = null; }
            }
        }
    }
}
