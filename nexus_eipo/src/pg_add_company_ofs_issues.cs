/*
 * Registers a new offer-for-sale issue for one of two exchange segments. Notify reads and
 * validates the request fields, builds the issue id from the symbol and group, and refuses an id
 * that COFS reports as already present for that segment. It then inserts one IPOOFSIssues row,
 * using SQL text written for the configured database type. Only after the insert returns does it
 * send two broadcasts, first to the EngREQ engine and then to the EngTPLANT engine, and reply to
 * the caller. Any exception thrown along the way ends in a single reply carrying "FAILURE: " and
 * the exception message.
 */
using System;
using System.Data;

using MultiDBAptr;
using OmneWrapDotNet;

namespace nexus_eipo
{
    /// <summary>
    /// Declares no fields, so each Notify call works only on its own request message and on the
    /// shared MDBOps, COFS and engine objects.
    /// </summary>
    public class pg_add_company_ofs_issues : IWrpStdPage
    {
        /// <summary>
        /// Escapes a value for use inside a single-quoted SQL literal by doubling each quote; null
        /// becomes an empty string. On MySQL it also doubles each backslash, because MySQL string
        /// literals treat backslash as an escape character by default. Example: O'Neil\A becomes
        /// O''Neil\\A on MySQL and O''Neil\A on SQL Server.
        /// </summary>
        private static string SqlStr(string sVal)
        {
            string sOut = (sVal ?? "").Replace("'", "''");
            // Quotes are doubled first; doubling backslashes afterward adds no quote characters,
            // so the second step cannot undo the first.
            if (MDBOps.oDBType == MDBType.MySQL) sOut = sOut.Replace("\\", "\\\\");
            return sOut;
        }

        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            // Every log line for this request carries this prefix, e.g.
            // "[pg_add_company_ofs_issues.Notify]: ".
            string sLogPrefix = "[" + GetType().Name + ".Notify]: ";

            try
            {
                // The request is logged before any field is checked, so requests that are later
                // rejected still appear in the log.
                CGeneral.LogReqReceived(oReadMsg, sLogPrefix);

                // // Inputs // //

                string sExchSeg = (oReadMsg.MsgGetDataString(63001, 0) ?? "").Trim();
                // Only an exact, case-sensitive "bse_ipo" (after trimming) selects BSE; empty
                // text, "BSE_IPO" or any other value becomes "nse_ipo". Because the segment can
                // hold only these two values, it is put into SQL below without SqlStr.
                if (sExchSeg != "bse_ipo") sExchSeg = "nse_ipo";

                string sExchSymbol = "";
                string sGroup = "";
                string sSymbolToken = "";
                string sIssueId = "";
                // The segment was normalized above, so exactly one of these two identical branches
                // runs. Each branch builds the issue id as the trimmed symbol, a hyphen and the
                // trimmed group; for example, symbol "ABC" and group "RE" give "ABC-RE".
                switch (sExchSeg)
                {
                    case "nse_ipo":
                        sExchSymbol = (oReadMsg.MsgGetDataString(3, 0) ?? "").Trim();
                        // A symbol that is empty or only whitespace is rejected, since the issue
                        // id is built from it.
                        if (sExchSymbol.Length <= 0) throw new Exception("Expected [" + 3.ToString() + " 1 ExchSymbol].");
                        sIssueId = sExchSymbol;

                        sGroup = (oReadMsg.MsgGetDataString(10610, 0) ?? "").Trim();
                        if (sGroup.Length <= 0) throw new Exception("Expected [" + 10610.ToString() + " 1 sGroup].");

                        // The group must be non-empty as well, so an id never ends in a bare
                        // hyphen.
                        sIssueId = sIssueId + "-" + sGroup;
                        break;
                    case "bse_ipo":
                        sExchSymbol = (oReadMsg.MsgGetDataString(3, 0) ?? "").Trim();
                        if (sExchSymbol.Length <= 0) throw new Exception("Expected [" + 3.ToString() + " 1 ExchSymbol].");
                        sIssueId = sExchSymbol;

                        sGroup = (oReadMsg.MsgGetDataString(10610, 0) ?? "").Trim();
                        if (sGroup.Length <= 0) throw new Exception("Expected [" + 10610.ToString() + " 1 sGroup].");

                        sIssueId = sIssueId + "-" + sGroup;
                        break;
                }

                // The check receives both the id and the segment. It runs before the remaining
                // fields are parsed, so a duplicate id is reported ahead of any field error.
                if (COFS.IsDupOFSIssueId(sIssueId, sExchSeg)) throw new Exception("Duplicate IssueId (" + sExchSeg + ", " + sIssueId + ")");

                // Issue type and instrument type are optional and may be stored as empty strings.
                string sIssueType = (oReadMsg.MsgGetDataString(63017, 0) ?? "").Trim();
                string sInsType = (oReadMsg.MsgGetDataString(10116, 0) ?? "").Trim();

                double dFaceVal;
                // Face value is required. An empty or non-numeric value fails Double.TryParse,
                // which parses using the current culture, and the request is rejected.
                if (!Double.TryParse((oReadMsg.MsgGetDataString(13041, 0) ?? "").Trim(), out dFaceVal)) throw new Exception("Invalid input [" + 13041.ToString() + " 1 FaceValue].");


                double dLoBand;
                double dHiBand;
                // Field 43433 carries two values, read by index: the low band at 0 and the high
                // band at 1. Both must parse as numbers, so senders must add them in that order.
                if (!Double.TryParse((oReadMsg.MsgGetDataString(43433, 0) ?? "").Trim(), out dLoBand) || !Double.TryParse((oReadMsg.MsgGetDataString(43433, 1) ?? "").Trim(), out dHiBand)) throw new Exception("Invalid input [" + 43433.ToString() + " 1 LBand " + 43433.ToString() + " 1 HBand].");

                DateTime dtIOpen;
                DateTime dtICol;
                DateTime dtLMod;
                // Field 107 carries three dates at indexes 0, 1 and 2 (open, close and final
                // modification), checked in the dd/mm/yyyy form the error text names. The query
                // below rebuilds each date from the raw trimmed string, not from these DateTime
                // values, so the database's own dd/mm/yyyy conversion must accept whatever this
                // check accepts.
                if (!CGeneral.TryParseDateBrit((oReadMsg.MsgGetDataString(107, 0) ?? "").Trim(), out dtIOpen) || !CGeneral.TryParseDateBrit((oReadMsg.MsgGetDataString(107, 1) ?? "").Trim(), out dtICol) || !CGeneral.TryParseDateBrit((oReadMsg.MsgGetDataString(107, 2) ?? "").Trim(), out dtLMod)) throw new Exception("Invalid input [" + 107.ToString() + " 1 OpenDate(dd/mm/yyyy) " + 107.ToString() + " 1 CloseDate(dd/mm/yyyy) " + 107.ToString() + " 1 FinalModDate(dd/mm/yyyy)].");

                int iBidLot;
                double dIssSize;
                // Field 55 carries the bid lot at index 0, which must parse as an Int32 (so "1.5"
                // fails), and the issue size at index 1, which is parsed as a double.
                if (!Int32.TryParse((oReadMsg.MsgGetDataString(55, 0) ?? "").Trim(), out iBidLot) || !Double.TryParse((oReadMsg.MsgGetDataString(55, 1) ?? "").Trim(), out dIssSize)) throw new Exception("Invalid input [" + 55.ToString() + " 1 BidLot " + 55.ToString() + " 1 IssueSize].");

                double dMinBidAmt;
                if (!Double.TryParse((oReadMsg.MsgGetDataString(30024, 0) ?? "").Trim(), out dMinBidAmt)) throw new Exception("Invalid input [" + 30024.ToString() + " 1 MinBidAmt].");

                int iMultQty;
                // The multiple quantity must be a whole number; "10.0" fails Int32.TryParse.
                if (!Int32.TryParse((oReadMsg.MsgGetDataString(10027, 0) ?? "").Trim(), out iMultQty)) throw new Exception("Invalid input [" + 10027.ToString() + " 1 MultQty].");

                // These three text fields are optional and are passed on unchanged apart from
                // trimming.
                string sIsEnam = (oReadMsg.MsgGetDataString(10303, 0) ?? "").Trim();
                string sNotes = (oReadMsg.MsgGetDataString(13004, 0) ?? "").Trim();
                string sRHPURL = (oReadMsg.MsgGetDataString(10046, 0) ?? "").Trim();


                // extra

                Int64 iAppNoStart = 0;
                // Application number ranges are never read from the request; every new row and
                // both broadcasts get 0 for the start and the end.
                Int64 iAppNoEnd = 0;
                // Close time and the cheque fields are optional free text and are stored exactly
                // as given.
                string sCloseTime = (oReadMsg.MsgGetDataString(67, 0) ?? "").Trim();
                string sChqOrDD = (oReadMsg.MsgGetDataString(64836, 0) ?? "").Trim();
                string sChqBranch = (oReadMsg.MsgGetDataString(64929, 0) ?? "").Trim();
                string sChqPayableTo = (oReadMsg.MsgGetDataString(64928, 0) ?? "").Trim();

                string sRetailLimit = (oReadMsg.MsgGetDataString(54009, 0) ?? "").Trim();
                // The retail limit and the non-institutional limit must be non-empty, but neither
                // is parsed. Any text is accepted and written as a quoted string literal.
                if (sRetailLimit.Length <= 0) throw new Exception("Expected [" + 54009.ToString() + " 1 RetailLimit].");

                string sNonInstLimit = (oReadMsg.MsgGetDataString(64211, 0) ?? "").Trim();
                if (sNonInstLimit.Length <= 0) throw new Exception("Expected [" + 64211.ToString() + " 1 NonInstLimit].");

                string sIPOPartialPriceStr = (oReadMsg.MsgGetDataString(66, 0) ?? "").Trim();
                // An empty partial price defaults to "0" before parsing, so leaving it out stores
                // 0. Non-numeric text still fails.
                if (sIPOPartialPriceStr == "") sIPOPartialPriceStr = "0";

                double dIPOPartialPrice;
                if (!Double.TryParse(sIPOPartialPriceStr, out dIPOPartialPrice)) throw new Exception("Invalid input [" + 66.ToString() + " 1 IPOPartialPrice].");

                string sIPODiscountPercStr = (oReadMsg.MsgGetDataString(12019, 0) ?? "").Trim();
                // The discount percentage follows the same rule: an empty value becomes 0, and
                // non-numeric text is rejected.
                if (sIPODiscountPercStr == "") sIPODiscountPercStr = "0";

                double dIPODiscountPerc;
                if (!Double.TryParse(sIPODiscountPercStr, out dIPODiscountPerc)) throw new Exception("Invalid input [" + 12019.ToString() + " 1 IPODiscountPerc].");

                string sDiscVP = (oReadMsg.MsgGetDataString(12020, 0) ?? "").Trim().ToUpper();
                // The discount kind is upper-cased and then forced to "V" or "P". For example, "v"
                // gives "V", while empty text, "p" or any other value gives "P".
                if (sDiscVP != "V") sDiscVP = "P";

                // Like the application numbers, cheque number ranges are fixed at 0 rather than
                // read from the request.
                Int64 iChqNoStart = 0;
                Int64 iChqNoEnd = 0;
                string sTickSize = (oReadMsg.MsgGetDataString(63005, 0) ?? "").Trim();
                // Tick size is required but, like the limits, is kept and stored as text.
                if (sTickSize.Length <= 0) throw new Exception("Expected [" + 63005.ToString() + " 1 TickSize].");

                string sCutoffAllowed = (oReadMsg.MsgGetDataString(63059, 0) ?? "").Trim().ToUpper();
                // "y" or "Y" gives "Y"; empty text or any other value gives "N".
                if (sCutoffAllowed != "Y") sCutoffAllowed = "N";

                // ISIN is optional and may be stored as an empty string.
                string sISIN = (oReadMsg.MsgGetDataString(61002, 0) ?? "").Trim();

                // // Inputs end // //


                string sQry = "";
                string sIOpen = "";
                string sICol = "";
                string sLMod = "";
                // The two branches differ only in how the date strings are converted and how the
                // Group column is quoted; GROUP is a reserved SQL word. For any other database
                // type, sQry stays empty.
                switch (MDBOps.oDBType)

                {
                    case MDBType.MSSQL:
                        // Style 103 makes SQL Server read the string as dd/mm/yyyy, so the first
                        // two digits are taken as the day.
                        sIOpen = "convert(datetime,'" + SqlStr((oReadMsg.MsgGetDataString(107, 0) ?? "").Trim()) + "',103)";
                        sICol = "convert(datetime,'" + SqlStr((oReadMsg.MsgGetDataString(107, 1) ?? "").Trim()) + "',103)";
                        sLMod = "convert(datetime,'" + SqlStr((oReadMsg.MsgGetDataString(107, 2) ?? "").Trim()) + "',103)";

                        // The column list and the values list must stay aligned, 37 entries each.
                        // Symbol and SymbolName both receive the exchange symbol, and Token
                        // receives sSymbolToken, which is still empty at this point.
                        sQry = "insert into IPOOFSIssues (IssueId,IssueType,InstrumentType,FaceValue,LowBand,HighBand,IssueOpen,IssueClose,FinalModifDate,BidLot,MinBidAmt,MultQty,IssueSize,IsENAMCert,RHProspectusURL,Notes,Symbol,SymbolName,[Group],AppNoStart,AppNoEnd,CloseTime,ChequeOrDD,ChequeBranch,ChequePayableTo,RetailLimit,NonInstLimit,IPOPartialPrice,IPODiscountPerc,ChqNoStart,ChqNoEnd,TickSize,DiscVP,Token,ExchSeg,CutoffAllowed,ISIN) ";
                        // Text values pass through SqlStr. DiscVP, ExchSeg and CutoffAllowed are
                        // concatenated directly because earlier steps limit each to a fixed set of
                        // values. Numbers are written unquoted from ToString().
                        sQry = sQry + "values ('" + SqlStr(sIssueId) + "','" + SqlStr(sIssueType) + "','" + SqlStr(sInsType) + "'," + dFaceVal.ToString() + "," + dLoBand.ToString() + "," + dHiBand.ToString() + "," + sIOpen + "," + sICol + "," + sLMod + "," + iBidLot.ToString() + "," + dMinBidAmt.ToString() + "," + iMultQty.ToString() + "," + dIssSize.ToString() + ",'" + SqlStr(sIsEnam) + "','" + SqlStr(sRHPURL) + "','" + SqlStr(sNotes) + "','" + SqlStr(sExchSymbol) + "','" + SqlStr(sExchSymbol) + "','" + SqlStr(sGroup) + "'," + iAppNoStart.ToString() + "," + iAppNoEnd.ToString() + ",'" + SqlStr(sCloseTime) + "','" + SqlStr(sChqOrDD) + "','" + SqlStr(sChqBranch) + "','" + SqlStr(sChqPayableTo) + "','" + SqlStr(sRetailLimit) + "','" + SqlStr(sNonInstLimit) + "'," + dIPOPartialPrice.ToString() + "," + dIPODiscountPerc.ToString() + "," + iChqNoStart.ToString() + "," + iChqNoEnd.ToString() + ",'" + SqlStr(sTickSize) + "','" + sDiscVP + "','" + sSymbolToken + "','" + sExchSeg + "','" + sCutoffAllowed + "','" + SqlStr(sISIN) + "') ";
                        break;
                    case MDBType.MySQL:
                        // The format '%d/%m/%Y' makes MySQL read the same dd/mm/yyyy form that
                        // style 103 reads on SQL Server.
                        sIOpen = "str_to_date('" + SqlStr((oReadMsg.MsgGetDataString(107, 0) ?? "").Trim()) + "','%d/%m/%Y')";
                        sICol = "str_to_date('" + SqlStr((oReadMsg.MsgGetDataString(107, 1) ?? "").Trim()) + "','%d/%m/%Y')";
                        sLMod = "str_to_date('" + SqlStr((oReadMsg.MsgGetDataString(107, 2) ?? "").Trim()) + "','%d/%m/%Y')";

                        // Uses the same column and value order as the SQL Server insert; only the
                        // backquoted `Group` differs.
                        sQry = "insert into IPOOFSIssues (IssueId,IssueType,InstrumentType,FaceValue,LowBand,HighBand,IssueOpen,IssueClose,FinalModifDate,BidLot,MinBidAmt,MultQty,IssueSize,IsENAMCert,RHProspectusURL,Notes,Symbol,SymbolName,`Group`,AppNoStart,AppNoEnd,CloseTime,ChequeOrDD,ChequeBranch,ChequePayableTo,RetailLimit,NonInstLimit,IPOPartialPrice,IPODiscountPerc,ChqNoStart,ChqNoEnd,TickSize,DiscVP,Token,ExchSeg,CutoffAllowed,ISIN) ";
                        sQry = sQry + "values ('" + SqlStr(sIssueId) + "','" + SqlStr(sIssueType) + "','" + SqlStr(sInsType) + "'," + dFaceVal.ToString() + "," + dLoBand.ToString() + "," + dHiBand.ToString() + "," + sIOpen + "," + sICol + "," + sLMod + "," + iBidLot.ToString() + "," + dMinBidAmt.ToString() + "," + iMultQty.ToString() + "," + dIssSize.ToString() + ",'" + SqlStr(sIsEnam) + "','" + SqlStr(sRHPURL) + "','" + SqlStr(sNotes) + "','" + SqlStr(sExchSymbol) + "','" + SqlStr(sExchSymbol) + "','" + SqlStr(sGroup) + "'," + iAppNoStart.ToString() + "," + iAppNoEnd.ToString() + ",'" + SqlStr(sCloseTime) + "','" + SqlStr(sChqOrDD) + "','" + SqlStr(sChqBranch) + "','" + SqlStr(sChqPayableTo) + "','" + SqlStr(sRetailLimit) + "','" + SqlStr(sNonInstLimit) + "'," + dIPOPartialPrice.ToString() + "," + dIPODiscountPerc.ToString() + "," + iChqNoStart.ToString() + "," + iChqNoEnd.ToString() + ",'" + SqlStr(sTickSize) + "','" + sDiscVP + "','" + sSymbolToken + "','" + sExchSeg + "','" + sCutoffAllowed + "','" + SqlStr(sISIN) + "') ";
                        break;
                }

                // The insert runs before any broadcast. If it throws, nothing is broadcast and the
                // caller receives a FAILURE reply.
                MDBOps.ExecNonSelect(CommandType.Text, sQry, null);

                //// send broadcast request to engine
                WrpMsg oWrpMsg = new WrpMsg();
                // This message to the request engine starts with the "scrip update" marker and
                // then repeats the stored values. Repeated tags (43433 twice, 107 three times, 55
                // twice) are read back by index, so their add order must match the order this page
                // reads them. The issue id is sent under both 63100 and 10100.
                oWrpMsg.MsgAddDataString(54211, "scrip update");
                oWrpMsg.MsgAddDataString(63100, sIssueId);
                oWrpMsg.MsgAddDataString(63017, sIssueType);
                oWrpMsg.MsgAddDataString(10116, sInsType);
                // Numbers are re-rendered from the parsed values, so "100.50" in the request goes
                // out as "100.5".
                oWrpMsg.MsgAddDataString(13041, dFaceVal.ToString());
                oWrpMsg.MsgAddDataString(43433, dLoBand.ToString());
                oWrpMsg.MsgAddDataString(43433, dHiBand.ToString());
                // Dates are forwarded as the raw trimmed request strings, not as the parsed
                // DateTime values.
                oWrpMsg.MsgAddDataString(107, (oReadMsg.MsgGetDataString(107, 0) ?? "").Trim());
                oWrpMsg.MsgAddDataString(107, (oReadMsg.MsgGetDataString(107, 1) ?? "").Trim());
                oWrpMsg.MsgAddDataString(107, (oReadMsg.MsgGetDataString(107, 2) ?? "").Trim());
                oWrpMsg.MsgAddDataString(55, iBidLot.ToString());
                oWrpMsg.MsgAddDataString(55, dIssSize.ToString());
                oWrpMsg.MsgAddDataString(30024, dMinBidAmt.ToString());
                oWrpMsg.MsgAddDataString(10027, iMultQty.ToString());
                oWrpMsg.MsgAddDataString(10303, sIsEnam);
                oWrpMsg.MsgAddDataString(13004, sNotes);
                oWrpMsg.MsgAddDataString(10046, sRHPURL);
                oWrpMsg.MsgAddDataString(10100, sIssueId);
                oWrpMsg.MsgAddDataString(3, sExchSymbol);
                oWrpMsg.MsgAddDataString(10610, sGroup);
                // The application numbers always go out as "0", matching what was inserted.
                oWrpMsg.MsgAddDataString(40001, iAppNoStart.ToString());
                oWrpMsg.MsgAddDataString(40002, iAppNoEnd.ToString());
                oWrpMsg.MsgAddDataString(67, sCloseTime);
                oWrpMsg.MsgAddDataString(64836, sChqOrDD);
                oWrpMsg.MsgAddDataString(64929, sChqBranch);
                oWrpMsg.MsgAddDataString(64928, sChqPayableTo);
                oWrpMsg.MsgAddDataString(54009, sRetailLimit);
                oWrpMsg.MsgAddDataString(64211, sNonInstLimit);
                oWrpMsg.MsgAddDataString(63005, sTickSize);
                oWrpMsg.MsgAddDataString(63059, sCutoffAllowed);
                oWrpMsg.MsgAddDataString(63001, sExchSeg);
                oWrpMsg.MsgAddDataString(61002, sISIN);

                // If this send throws, the catch replies FAILURE even though the row is already
                // inserted.
                CGeneral.SendAndLogBcast(oWrpMsg, EngREQ.oEngine, EngREQ.sDevice, sLogPrefix);

                // The second message, to the EngTPLANT engine, is a subset that uses some
                // different tags. It has no "scrip update" marker and sends only the high band,
                // under 64014 instead of 43433. It sends the retail limit under 41459 instead of
                // 54009, and omits the ENAM flag, the notes and the prospectus URL.
                WrpMsg oTPlantMsg = new WrpMsg();
                oTPlantMsg.MsgAddDataString(63100, sIssueId);
                oTPlantMsg.MsgAddDataString(63017, sIssueType);
                oTPlantMsg.MsgAddDataString(10116, sInsType);
                oTPlantMsg.MsgAddDataString(13041, dFaceVal.ToString());
                oTPlantMsg.MsgAddDataString(64014, dHiBand.ToString());
                oTPlantMsg.MsgAddDataString(41459, sRetailLimit);
                oTPlantMsg.MsgAddDataString(107, (oReadMsg.MsgGetDataString(107, 0) ?? "").Trim());
                oTPlantMsg.MsgAddDataString(107, (oReadMsg.MsgGetDataString(107, 1) ?? "").Trim());
                oTPlantMsg.MsgAddDataString(107, (oReadMsg.MsgGetDataString(107, 2) ?? "").Trim());
                oTPlantMsg.MsgAddDataString(55, iBidLot.ToString());
                oTPlantMsg.MsgAddDataString(55, dIssSize.ToString());
                oTPlantMsg.MsgAddDataString(30024, dMinBidAmt.ToString());
                oTPlantMsg.MsgAddDataString(10027, iMultQty.ToString());
                oTPlantMsg.MsgAddDataString(10100, sIssueId);
                oTPlantMsg.MsgAddDataString(3, sExchSymbol);
                oTPlantMsg.MsgAddDataString(10610, sGroup);
                oTPlantMsg.MsgAddDataString(40001, iAppNoStart.ToString());
                oTPlantMsg.MsgAddDataString(40002, iAppNoEnd.ToString());
                oTPlantMsg.MsgAddDataString(67, sCloseTime);
                oTPlantMsg.MsgAddDataString(64836, sChqOrDD);
                oTPlantMsg.MsgAddDataString(64929, sChqBranch);
                oTPlantMsg.MsgAddDataString(64928, sChqPayableTo);
                oTPlantMsg.MsgAddDataString(64211, sNonInstLimit);
                oTPlantMsg.MsgAddDataString(63005, sTickSize);
                oTPlantMsg.MsgAddDataString(63059, sCutoffAllowed);
                oTPlantMsg.MsgAddDataString(63001, sExchSeg);
                oTPlantMsg.MsgAddDataString(61002, sISIN);

                // This is sent after the first broadcast. If it throws, the row is stored and the
                // first broadcast already sent, yet the caller sees FAILURE.
                CGeneral.SendAndLogBcast(oTPlantMsg, EngTPLANT.oEngine, EngTPLANT.sDevice, sLogPrefix);


                // The success reply echoes the built issue id, e.g. "ABC-RE", so the caller learns
                // the id formed from its symbol and group.
                WrpMsg oReplyMsg = new WrpMsg();
                oReplyMsg.MsgAddDataString(63032, sIssueId);
                oReplyMsg.MsgAddDataString(49166, "SUCCESS");
                CGeneral.SendAndLogResponse(oReplyMsg, oResponseMessage, sLogPrefix);
                return;

            }
            catch (Exception ex)
            {
                // The failure reply carries only the status field with the exception text and no
                // issue id, e.g. "FAILURE: Expected [54009 1 RetailLimit]."
                WrpMsg oReplyMsg = new WrpMsg();
                oReplyMsg.MsgAddDataString(49166, "FAILURE: " + ex.Message);
                CGeneral.SendAndLogResponse(oReplyMsg, oResponseMessage, sLogPrefix);
                return;
            }
        }
    }
}
