/*
 * Rewrites an existing offer-for-sale issue. Notify reads and validates the same fields as the add
 * page and rebuilds the issue id from symbol and group. It rejects the request unless
 * COFS.IsDupOFSIssueId reports that id as present for the segment. It then runs one IPOOFSIssues
 * update keyed by segment and issue id, sends the same two engine broadcasts an add sends, and
 * replies with the id. Any exception becomes a single "FAILURE: " reply.
 */
using System;
using System.Data;
using System.Globalization;

using MultiDBAptr;
using OmneWrapDotNet;

namespace nexus_eipo
{
    /// <summary>
    /// Declares no fields, so each Notify call works only on its own request message and on shared
    /// static objects.
    /// </summary>
    public class pg_edit_company_ofs_issues : IWrpStdPage
    {
        /// <summary>
        /// Escapes a value for a single-quoted SQL literal: quotes are doubled, backslashes are
        /// also doubled on MySQL, and null becomes "". Example: "A'B" becomes "A''B".
        /// </summary>
        private static string SqlStr(string sVal)
        {
            string sOut = (sVal ?? "").Replace("'", "''");
            if (MDBOps.oDBType == MDBType.MySQL) sOut = sOut.Replace("\\", "\\\\");
            return sOut;
        }

        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            // Every log line for this request carries this prefix, e.g.
            // "[pg_edit_company_ofs_issues.Notify]: ".
            string sLogPrefix = "[" + GetType().Name + ".Notify]: ";

            try
            {
                // The request is logged before validation, so rejected edits are logged too.
                CGeneral.LogReqReceived(oReadMsg, sLogPrefix);

                // // Inputs // //

                string sExchSeg = (oReadMsg.MsgGetDataString(63001, 0) ?? "").Trim();
                // Only an exact, case-sensitive "bse_ipo" keeps BSE; any other text, including
                // empty, becomes "nse_ipo". This leaves just two possible values for the where
                // clause.
                if (sExchSeg != "bse_ipo") sExchSeg = "nse_ipo";

                string sExchSymbol = "";
                string sSymbolName = "";
                string sSymbolToken = "";
                string sGroup = "";
                string sIssueId = "";
                // The issue id is never taken directly from the request; each branch rebuilds it
                // as symbol, hyphen and group. For example, "XYZ" and "NIB" give "XYZ-NIB", and
                // that id selects the row to change.
                switch (sExchSeg)
                {
                    case "nse_ipo":
                        sExchSymbol = (oReadMsg.MsgGetDataString(3, 0) ?? "").Trim();
                        // Here the symbol also becomes sSymbolName, the value written to the
                        // SymbolName column.
                        if (sExchSymbol.Length <= 0) throw new Exception("Expected [" + 3.ToString() + " 1 SymbolName].");
                        sSymbolName = sExchSymbol;
                        sIssueId = sSymbolName;

                        sGroup = (oReadMsg.MsgGetDataString(10610, 0) ?? "").Trim();
                        if (sGroup.Length <= 0) throw new Exception("Expected [" + 10610.ToString() + " 1 sGroup].");

                        sIssueId = sIssueId + "-" + sGroup;
                        break;
                    case "bse_ipo":
                        sExchSymbol = (oReadMsg.MsgGetDataString(3, 0) ?? "").Trim();
                        if (sExchSymbol.Length <= 0) throw new Exception("Expected [" + 3.ToString() + " 1 SymbolName].");
                        sSymbolName = sExchSymbol;
                        sIssueId = sSymbolName;

                        sGroup = (oReadMsg.MsgGetDataString(10610, 0) ?? "").Trim();
                        if (sGroup.Length <= 0) throw new Exception("Expected [" + 10610.ToString() + " 1 sGroup].");

                        sIssueId = sIssueId + "-" + sGroup;
                        break;
                }

                // Uses the duplicate check the other way round: true means the row exists, and
                // false rejects the request with "IssueId not found". The check runs before the
                // other fields are parsed.
                if (!COFS.IsDupOFSIssueId(sIssueId, sExchSeg)) throw new Exception("IssueId not found (" + sExchSeg + ", " + sIssueId + ")");

                // Issue type and instrument type are optional, as on the add page.
                string sIssueType = (oReadMsg.MsgGetDataString(63017, 0) ?? "").Trim();
                string sInsType = (oReadMsg.MsgGetDataString(10116, 0) ?? "").Trim();

                double dFaceVal;
                // Face value is required; empty or non-numeric text fails the current-culture
                // parse.
                if (!Double.TryParse((oReadMsg.MsgGetDataString(13041, 0) ?? "").Trim(), out dFaceVal)) throw new Exception("Invalid input [" + 13041.ToString() + " 1 FaceValue].");


                double dLoBand;
                double dHiBand;
                // Field 43433 must carry the low band at index 0 and the high band at index 1, and
                // both must parse.
                if (!Double.TryParse((oReadMsg.MsgGetDataString(43433, 0) ?? "").Trim(), out dLoBand) || !Double.TryParse((oReadMsg.MsgGetDataString(43433, 1) ?? "").Trim(), out dHiBand)) throw new Exception("Invalid input [" + 43433.ToString() + " 1 LBand " + 43433.ToString() + " 1 HBand].");

                DateTime dtIOpen;
                DateTime dtICol;
                DateTime dtLMod;
                // Three dates at indexes 0 to 2 are checked as dd/mm/yyyy. The update then
                // converts the raw strings inside the database, so both checks must accept the
                // same form.
                if (!CGeneral.TryParseDateBrit((oReadMsg.MsgGetDataString(107, 0) ?? "").Trim(), out dtIOpen) || !CGeneral.TryParseDateBrit((oReadMsg.MsgGetDataString(107, 1) ?? "").Trim(), out dtICol) || !CGeneral.TryParseDateBrit((oReadMsg.MsgGetDataString(107, 2) ?? "").Trim(), out dtLMod)) throw new Exception("Invalid input [" + 107.ToString() + " 1 OpenDate(dd/mm/yyyy) " + 107.ToString() + " 1 CloseDate(dd/mm/yyyy) " + 107.ToString() + " 1 FinalModDate(dd/mm/yyyy)].");

                int iBidLot;
                double dIssSize;
                // Field 55 must carry the bid lot at index 0, which must fit an Int32, and the
                // issue size at index 1, parsed as a double.
                if (!Int32.TryParse((oReadMsg.MsgGetDataString(55, 0) ?? "").Trim(), out iBidLot) || !Double.TryParse((oReadMsg.MsgGetDataString(55, 1) ?? "").Trim(), out dIssSize)) throw new Exception("Invalid input [" + 55.ToString() + " 1 BidLot " + 55.ToString() + " 1 IssueSize].");


                double dMinBidAmt;
                // The minimum bid amount must parse as a double.
                if (!Double.TryParse((oReadMsg.MsgGetDataString(30024, 0) ?? "").Trim(), out dMinBidAmt)) throw new Exception("Invalid input [" + 30024.ToString() + " 1 MinBidAmt].");


                int iMultQty;
                // The multiple quantity must be a whole number; "5.0" fails.
                if (!Int32.TryParse((oReadMsg.MsgGetDataString(10027, 0) ?? "").Trim(), out iMultQty)) throw new Exception("Invalid input [" + 10027.ToString() + " 1 MultQty].");


                // Optional text that is only trimmed.
                string sIsEnam = (oReadMsg.MsgGetDataString(10303, 0) ?? "").Trim();
                string sNotes = (oReadMsg.MsgGetDataString(13004, 0) ?? "").Trim();
                string sRHPURL = (oReadMsg.MsgGetDataString(10046, 0) ?? "").Trim();

                // extra

                Int64 iAppNoStart = 0;
                // Application number ranges are not read from the request, so every edit writes 0
                // to AppNoStart and AppNoEnd whatever was stored before.
                Int64 iAppNoEnd = 0;
                // Close time and the cheque details are optional free text.
                string sCloseTime = (oReadMsg.MsgGetDataString(67, 0) ?? "").Trim();
                string sChqOrDD = (oReadMsg.MsgGetDataString(64836, 0) ?? "").Trim();
                string sChqBranch = (oReadMsg.MsgGetDataString(64929, 0) ?? "").Trim();
                string sChqPayableTo = (oReadMsg.MsgGetDataString(64928, 0) ?? "").Trim();
                
                string sRetailLimit = (oReadMsg.MsgGetDataString(54009, 0) ?? "").Trim();
                // Both limits must be non-empty. They are not parsed and are written as quoted
                // text.
                if (sRetailLimit.Length <= 0) throw new Exception("Expected [" + 54009.ToString() + " 1 RetailLimit].");

                string sNonInstLimit = (oReadMsg.MsgGetDataString(64211, 0) ?? "").Trim();
                if (sNonInstLimit.Length <= 0) throw new Exception("Expected [" + 64211.ToString() + " 1 NonInstLimit].");

                string sIPOPartialPriceStr = (oReadMsg.MsgGetDataString(66, 0) ?? "").Trim();
                // An empty partial price becomes "0", so the stored value is set to 0.
                if (sIPOPartialPriceStr == "") sIPOPartialPriceStr = "0";

                double dIPOPartialPrice;
                if (!Double.TryParse(sIPOPartialPriceStr, out dIPOPartialPrice)) throw new Exception("Invalid input [" + 66.ToString() + " 1 IPOPartialPrice].");

                string sIPODiscountPercStr = (oReadMsg.MsgGetDataString(12019, 0) ?? "").Trim();
                // The same rule applies to the discount percentage: empty becomes 0, and
                // non-numeric text is rejected.
                if (sIPODiscountPercStr == "") sIPODiscountPercStr = "0";

                double dIPODiscountPerc;
                if (!Double.TryParse(sIPODiscountPercStr, out dIPODiscountPerc)) throw new Exception("Invalid input [" + 12019.ToString() + " 1 IPODiscountPerc].");

                string sDiscVP = (oReadMsg.MsgGetDataString(12020, 0) ?? "").Trim().ToUpper();
                // Upper-cased and then forced to "V" or "P"; "v" gives "V", and anything else
                // gives "P".
                if (sDiscVP != "V") sDiscVP = "P";

                // Cheque number ranges are likewise written as 0 on every edit.
                Int64 iChqNoStart = 0;
                Int64 iChqNoEnd = 0;
                string sTickSize = (oReadMsg.MsgGetDataString(63005, 0) ?? "").Trim();
                // Tick size must be present and is kept as text.
                if (sTickSize.Length <= 0) throw new Exception("Expected [" + 63005.ToString() + " 1 TickSize].");

                string sCutoffAllowed = (oReadMsg.MsgGetDataString(63059, 0) ?? "").Trim().ToUpper();
                // Upper-cased; only "Y" survives, and every other value becomes "N".
                if (sCutoffAllowed != "Y") sCutoffAllowed = "N";

                // ISIN is optional.
                string sISIN = (oReadMsg.MsgGetDataString(61002, 0) ?? "").Trim();

                // // Inputs end // //


                sGroup = sGroup.Trim();

                string sQry = "";
                string sIOpen = "";
                string sICol = "";
                string sLMod = "";
                // Builds the update for the configured database type; any other type leaves sQry
                // empty. The branches differ only in date conversion.
                switch (MDBOps.oDBType)

                {
                    // IssueId and ExchSeg appear only in the where clause, so an edit never moves
                    // a row to another id or segment. Changing the symbol or group simply targets
                    // a different id, which must already exist.
                    case MDBType.MSSQL:
                        // Style 103 makes SQL Server read the string as dd/mm/yyyy.
                        sIOpen = "convert(datetime,'" + SqlStr((oReadMsg.MsgGetDataString(107, 0) ?? "").Trim()) + "',103)";
                        sICol = "convert(datetime,'" + SqlStr((oReadMsg.MsgGetDataString(107, 1) ?? "").Trim()) + "',103)";
                        sLMod = "convert(datetime,'" + SqlStr((oReadMsg.MsgGetDataString(107, 2) ?? "").Trim()) + "',103)";

                        // Every column is overwritten, so a field left out of the request is
                        // blanked or zeroed rather than kept. Symbol and Group are not in the set
                        // list. Decimal numbers are written with a '.' whatever the culture.
                        sQry = "update IPOOFSIssues set IssueType='" + SqlStr(sIssueType) + "',InstrumentType='" + SqlStr(sInsType) + "',FaceValue=" + dFaceVal.ToString(CultureInfo.InvariantCulture) + ",LowBand=" + dLoBand.ToString(CultureInfo.InvariantCulture) + ",HighBand=" + dHiBand.ToString(CultureInfo.InvariantCulture) + ",IssueOpen=" + sIOpen + ",IssueClose=" + sICol + ",FinalModifDate=" + sLMod + ",BidLot=" + iBidLot.ToString() + ",MinBidAmt=" + dMinBidAmt.ToString(CultureInfo.InvariantCulture) + ",MultQty=" + iMultQty.ToString() + ",IssueSize=" + dIssSize.ToString(CultureInfo.InvariantCulture) + ",IsENAMCert='" + SqlStr(sIsEnam) + "',RHProspectusURL='" + SqlStr(sRHPURL) + "',Notes='" + SqlStr(sNotes) + "',SymbolName='" + SqlStr(sSymbolName) + "',CloseTime='" + SqlStr(sCloseTime) + "',AppNoStart=" + iAppNoStart.ToString() + ",AppNoEnd=" + iAppNoEnd.ToString() + ",ChequeOrDD='" + SqlStr(sChqOrDD) + "',ChequeBranch='" + SqlStr(sChqBranch) + "',ChequePayableTo='" + SqlStr(sChqPayableTo) + "',RetailLimit='" + SqlStr(sRetailLimit) + "',NonInstLimit='" + SqlStr(sNonInstLimit) + "',IPOPartialPrice=" + dIPOPartialPrice.ToString(CultureInfo.InvariantCulture) + ",IPODiscountPerc=" + dIPODiscountPerc.ToString(CultureInfo.InvariantCulture) + ",ChqNoStart=" + iChqNoStart.ToString() + ",ChqNoEnd=" + iChqNoEnd.ToString() + ",TickSize='" + SqlStr(sTickSize) + "',DiscVP='" + sDiscVP + "',Token='" + sSymbolToken + "',CutoffAllowed='" + sCutoffAllowed + "',ISIN='" + SqlStr(sISIN) + "' where ExchSeg='" + sExchSeg + "' and IssueId='" + SqlStr(sIssueId) + "' ";
                        break;
                    case MDBType.MySQL:
                        // The format '%d/%m/%Y' gives MySQL the same day-first reading as style
                        // 103.
                        sIOpen = "str_to_date('" + SqlStr((oReadMsg.MsgGetDataString(107, 0) ?? "").Trim()) + "','%d/%m/%Y')";
                        sICol = "str_to_date('" + SqlStr((oReadMsg.MsgGetDataString(107, 1) ?? "").Trim()) + "','%d/%m/%Y')";
                        sLMod = "str_to_date('" + SqlStr((oReadMsg.MsgGetDataString(107, 2) ?? "").Trim()) + "','%d/%m/%Y')";

                        // Uses the same set list and where clause as the SQL Server statement.
                        // Token is set from sSymbolToken, which is empty.
                        sQry = "update IPOOFSIssues set IssueType='" + SqlStr(sIssueType) + "',InstrumentType='" + SqlStr(sInsType) + "',FaceValue=" + dFaceVal.ToString(CultureInfo.InvariantCulture) + ",LowBand=" + dLoBand.ToString(CultureInfo.InvariantCulture) + ",HighBand=" + dHiBand.ToString(CultureInfo.InvariantCulture) + ",IssueOpen=" + sIOpen + ",IssueClose=" + sICol + ",FinalModifDate=" + sLMod + ",BidLot=" + iBidLot.ToString() + ",MinBidAmt=" + dMinBidAmt.ToString(CultureInfo.InvariantCulture) + ",MultQty=" + iMultQty.ToString() + ",IssueSize=" + dIssSize.ToString(CultureInfo.InvariantCulture) + ",IsENAMCert='" + SqlStr(sIsEnam) + "',RHProspectusURL='" + SqlStr(sRHPURL) + "',Notes='" + SqlStr(sNotes) + "',SymbolName='" + SqlStr(sSymbolName) + "',CloseTime='" + SqlStr(sCloseTime) + "',AppNoStart=" + iAppNoStart.ToString() + ",AppNoEnd=" + iAppNoEnd.ToString() + ",ChequeOrDD='" + SqlStr(sChqOrDD) + "',ChequeBranch='" + SqlStr(sChqBranch) + "',ChequePayableTo='" + SqlStr(sChqPayableTo) + "',RetailLimit='" + SqlStr(sRetailLimit) + "',NonInstLimit='" + SqlStr(sNonInstLimit) + "',IPOPartialPrice=" + dIPOPartialPrice.ToString(CultureInfo.InvariantCulture) + ",IPODiscountPerc=" + dIPODiscountPerc.ToString(CultureInfo.InvariantCulture) + ",ChqNoStart=" + iChqNoStart.ToString() + ",ChqNoEnd=" + iChqNoEnd.ToString() + ",TickSize='" + SqlStr(sTickSize) + "',DiscVP='" + sDiscVP + "',Token='" + sSymbolToken + "',CutoffAllowed='" + sCutoffAllowed + "',ISIN='" + SqlStr(sISIN) + "' where ExchSeg='" + sExchSeg + "' and IssueId='" + SqlStr(sIssueId) + "' ";
                        break;
                }

                // The update runs before either broadcast, so a database error stops the page
                // before any engine receives the change.
                MDBOps.ExecNonSelect(CommandType.Text, sQry, null);

                ////send broadcast request to engine
                WrpMsg oWrpMsg = new WrpMsg();
                // This message has the same tags and order as the add page's, including the "scrip
                // update" marker, so the engine receives an edit in the same shape as a new issue.
                // Repeated tags are read back by index, so their add order matters.
                oWrpMsg.MsgAddDataString(54211, "scrip update");
                oWrpMsg.MsgAddDataString(63100, sIssueId);
                oWrpMsg.MsgAddDataString(63017, sIssueType);
                oWrpMsg.MsgAddDataString(10116, sInsType);
                // Numbers go out re-rendered from the parsed values ("100.50" becomes "100.5"),
                // while the three dates are forwarded as raw trimmed strings.
                oWrpMsg.MsgAddDataString(13041, dFaceVal.ToString());
                oWrpMsg.MsgAddDataString(43433, dLoBand.ToString());
                oWrpMsg.MsgAddDataString(43433, dHiBand.ToString());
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
                // The group sent here is the same trimmed value used to build the issue id.
                oWrpMsg.MsgAddDataString(10610, sGroup);
                // The application numbers go out as "0", matching the values just written.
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

                // If this send throws, the row is already updated but the caller receives FAILURE.
                CGeneral.SendAndLogBcast(oWrpMsg, EngREQ.oEngine, EngREQ.sDevice, sLogPrefix);

                // The EngTPLANT message is the same subset the add page sends. It has no marker,
                // carries only the high band under 64014 and the retail limit under 41459, and
                // omits the ENAM flag, the notes and the URL.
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

                // If this second send throws, the update and the first broadcast stand, yet the
                // reply reports FAILURE.
                CGeneral.SendAndLogBcast(oTPlantMsg, EngTPLANT.oEngine, EngTPLANT.sDevice, sLogPrefix);


                WrpMsg oReplyMsg = new WrpMsg();
                // The success reply echoes the rebuilt id, e.g. "XYZ-NIB".
                oReplyMsg.MsgAddDataString(63032, sIssueId);
                oReplyMsg.MsgAddDataString(49166, "SUCCESS");
                CGeneral.SendAndLogResponse(oReplyMsg, oResponseMessage, sLogPrefix);
                return;

            }
            catch (Exception ex)
            {
                WrpMsg oReplyMsg = new WrpMsg();
                // The failure reply holds only the status field, e.g. "FAILURE: IssueId not found
                // (nse_ipo, XYZ-NIB)".
                oReplyMsg.MsgAddDataString(49166, "FAILURE: " + ex.Message);
                CGeneral.SendAndLogResponse(oReplyMsg, oResponseMessage, sLogPrefix);
                return;
            }
        }
    }
}
