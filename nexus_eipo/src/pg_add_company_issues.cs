/*
 * Handles a request to add a new IPO issue. It reads tagged fields from the incoming message,
 * checks that the required ones are present, and parses the numeric and date fields. It rejects an
 * issue id that already exists, then inserts one IPOIssues row using SQL for the configured
 * database type. Every check throws, and the single catch turns the exception into a FAILURE
 * reply. Nothing is written unless all checks pass, and the insert is the only database write. On
 * success, the reply carries the issue id and SUCCESS.
 */
using System;
using System.Data;
using OmneWrapDotNet;
using MultiDBAptr;

namespace nexus_eipo
{
	public class pg_add_company_issues: IWrpStdPage
	{
		/// <summary>
		/// Doubles single quotes, and on MySQL also backslashes, so free-text fields cannot end a
		/// quoted literal early; null becomes empty.
		/// </summary>
		private static string SqlStr(string sVal)
		{
			string sRet=(sVal??"").Replace("'", "''");
			if(MDBOps.oDBType==MDBType.MySQL)
				sRet=sRet.Replace("\\", "\\\\");
			return sRet;
		}
		
		/// <summary>
		/// Reads each field by tag and index: MsgGetDataString(tag, n) returns the nth value of
		/// that tag, and a null result is treated as an empty string before trimming.
		/// </summary>
		public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
		{
			string sMsgSource="[" + this.GetType().Name + ".Notify]: ";
			try
			{
				CGeneral.LogReqReceived(oReadMsg, sMsgSource);
				
				string sExchSeg="", sIssueType="", sInstrumentType="", sIsENAMCert="", sRHProspectusURL="", sNotes="",
					sSymbol="", sIssueId="", sSymbolName="", sToken="", sCloseTime="", sChequeOrDD="",
					sChequeBranch="", sChequePayableTo="", sRetailLimit="", sNonInstLimit="",
					sIPOPartialPrice="", sIPODiscPriceType="", sTickSize="", sDiscVP="", sTP="";
				
				// Any segment other than exactly "bse_ipo", including an empty value or "BSE_IPO",
				// is treated as "nse_ipo". This means the switch below always matches one of its
				// two cases.
				sExchSeg=(oReadMsg.MsgGetDataString(63001, 0)??"").Trim();
				if(sExchSeg!="bse_ipo")
					sExchSeg="nse_ipo";
				
				switch(sExchSeg)
				{
					case "nse_ipo":
						sSymbol=(oReadMsg.MsgGetDataString(3, 0)??"").Trim();
						if(string.IsNullOrEmpty(sSymbol))
							throw new Exception("Expected [" + ((int)3).ToString() + " 1 ExchSymbol].");
						// In both segments the issue id and the TP reference take the trimmed
						// symbol, and the symbol name stays empty.
						sIssueId=sSymbol;
						sSymbolName="";
						sTP=sSymbol;
						break;
					case "bse_ipo":
						sSymbol=(oReadMsg.MsgGetDataString(3, 0)??"").Trim();
						if(string.IsNullOrEmpty(sSymbol))
							throw new Exception("Expected [" + ((int)3).ToString() + " 1 ExchSymbol].");
						sIssueId=sSymbol;
						sSymbolName="";
						sTP=sSymbol;
						break;
				}
				
				// The duplicate check runs before the remaining fields are parsed, so a duplicate
				// is reported even when later fields are also invalid.
				if(CIPO.IsDupIPOIssueId(sIssueId, sExchSeg))
					throw new Exception("Duplicate IssueId (" + sExchSeg + ", " + sIssueId + ")");
				
				sIssueType=(oReadMsg.MsgGetDataString(63017, 0)??"").Trim();
				sInstrumentType=(oReadMsg.MsgGetDataString(10116, 0)??"").Trim();
				
				double dFaceValue=0;
				// double.TryParse uses the current culture, so the decimal separator the request
				// expects depends on the server's culture.
				if(!double.TryParse((oReadMsg.MsgGetDataString(13041, 0)??"").Trim(), out dFaceValue))
					throw new Exception("Invalid input [" + ((int)13041).ToString() + " 1 FaceValue].");
				
				double dLowBand=0, dHighBand=0;
				string sLowBand=(oReadMsg.MsgGetDataString(43433, 0)??"").Trim();
				// Tag 43433 carries both price bands: index 0 is the low band and index 1 the high
				// band. Both must parse, or the request fails with one combined message.
				string sHighBand=(oReadMsg.MsgGetDataString(43433, 1)??"").Trim();
				if(!double.TryParse(sLowBand, out dLowBand)||!double.TryParse(sHighBand, out dHighBand))
					throw new Exception("Invalid input [" + ((int)43433).ToString() + " 1 LBand " +  ((int)43433).ToString() + " 1 HBand].");
				
				DateTime dSRTOpen, dSRTClose, dSRTFinalModifDate;
				string sIssueOpen=(oReadMsg.MsgGetDataString(107, 0)??"").Trim();
				string sIssueClose=(oReadMsg.MsgGetDataString(107, 1)??"").Trim();
				string sFinalModifDate=(oReadMsg.MsgGetDataString(107, 2)??"").Trim();
				// All three dates come from tag 107, at indexes 0, 1 and 2. The parsed DateTime
				// values only validate the input. The insert embeds the original strings and lets
				// the database convert them as dd/mm/yyyy.
				if(!CGeneral.TryParseDateBrit(sIssueOpen, out dSRTOpen)||
				   !CGeneral.TryParseDateBrit(sIssueClose, out dSRTClose)||
				   !CGeneral.TryParseDateBrit(sFinalModifDate, out dSRTFinalModifDate))
					throw new Exception("Invalid input [" + ((int)107).ToString() + " 1 OpenDate(dd/mm/yyyy) " +  ((int)107).ToString() + " 1 CloseDate(dd/mm/yyyy) " +  ((int)107).ToString() + " 1 FinalModDate(dd/mm/yyyy)].");
				
				int iBidLot=0;
				double dIssueSize=0;
				string sBidLot=(oReadMsg.MsgGetDataString(55, 0)??"").Trim();
				string sIssueSize=(oReadMsg.MsgGetDataString(55, 1)??"").Trim();
				// The bid lot must be a whole number, while the issue size may have a fraction.
				// For example, "10.5" fails as a bid lot but passes as an issue size.
				if(!int.TryParse(sBidLot, out iBidLot)||!double.TryParse(sIssueSize, out dIssueSize))
					throw new Exception("Invalid input [" + ((int)55).ToString() + " 1 BidLot " +  ((int)55).ToString() + " 1 IssueSize].");
				
				double dMinBidAmt=0;
				if(!double.TryParse((oReadMsg.MsgGetDataString(30024, 0)??"").Trim(), out dMinBidAmt))
					throw new Exception("Invalid input [" + ((int)30024).ToString() + " 1 MinBidAmt].");
				
				int iMultQty=0;
				if(!int.TryParse((oReadMsg.MsgGetDataString(10027, 0)??"").Trim(), out iMultQty))
					throw new Exception("Invalid input [" + ((int)10027).ToString() + " 1 MultQty].");
				
				sIsENAMCert=(oReadMsg.MsgGetDataString(10303, 0)??"").Trim();
				// Tag 13004 is the notes and 10046 the prospectus URL, as in the edit and get handlers,
				// so the insert writes sNotes into RHProspectusURL and sRHProspectusURL into Notes.
				sRHProspectusURL=(oReadMsg.MsgGetDataString(13004, 0)??"").Trim();
				sNotes=(oReadMsg.MsgGetDataString(10046, 0)??"").Trim();
				
				// Application number start and end are never read from the request, so the insert
				// always stores 0 for both.
				long lAppNoStart=0, lAppNoEnd=0;
				
				sCloseTime=(oReadMsg.MsgGetDataString(67, 0)??"").Trim();
				sChequeOrDD=(oReadMsg.MsgGetDataString(64836, 0)??"").Trim();
				sChequeBranch=(oReadMsg.MsgGetDataString(64929, 0)??"").Trim();
				sChequePayableTo=(oReadMsg.MsgGetDataString(64928, 0)??"").Trim();
				
				// The retail and non-institutional limits only need to be non-empty. They are
				// stored as text without any numeric check.
				sRetailLimit=(oReadMsg.MsgGetDataString(54009, 0)??"").Trim();
				if(string.IsNullOrEmpty(sRetailLimit))
					throw new Exception("Expected [" + ((int)54009).ToString() + " 1 RetailLimit].");
				sNonInstLimit=(oReadMsg.MsgGetDataString(64211, 0)??"").Trim();
				if(string.IsNullOrEmpty(sNonInstLimit))
					throw new Exception("Expected [" + ((int)64211).ToString() + " 1 NonInstLimit].");
				
				sIPOPartialPrice=(oReadMsg.MsgGetDataString(66, 0)??"").Trim();
				// A missing partial price defaults to "0", so an empty tag stores 0 while "12.5"
				// stores 12.5. Any other non-numeric text fails the request.
				if(sIPOPartialPrice=="")
					sIPOPartialPrice="0";
				double dIPOPartialPrice=0;
				if(!double.TryParse(sIPOPartialPrice, out dIPOPartialPrice))
					throw new Exception("Invalid input [" + ((int)66).ToString() + " 1 IPOPartialPrice].");
				
				// The same string variable is reused to read the discount percentage from tag
				// 12019, with the same empty-to-zero default.
				sIPOPartialPrice=(oReadMsg.MsgGetDataString(12019, 0)??"").Trim();
				if(sIPOPartialPrice=="")
					sIPOPartialPrice="0";
				double dIPODiscountPerc=0;
				if(!double.TryParse(sIPOPartialPrice, out dIPODiscountPerc))
					throw new Exception("Invalid input [" + ((int)12019).ToString() + " 1 IPODiscountPerc].");
				
				// The value is upper-cased first, so "v" becomes "V". Anything else, including an
				// empty value, becomes "P". Because only these two values are possible, it is
				// inserted without SqlStr.
				sIPODiscPriceType=(oReadMsg.MsgGetDataString(12020, 0)??"").Trim().ToUpper();
				if(sIPODiscPriceType!="V")
					sIPODiscPriceType="P";
				
				// Cheque number start and end, like the application numbers, are always inserted
				// as 0.
				long lChqNoStart=0, lChqNoEnd=0;
				
				sTickSize=(oReadMsg.MsgGetDataString(63005, 0)??"").Trim();
				if(string.IsNullOrEmpty(sTickSize))
					throw new Exception("Expected [" + ((int)63005).ToString() + " 1 TickSize].");
				// Tag 63030 is optional. An empty value is stored as an empty string.
				sDiscVP=(oReadMsg.MsgGetDataString(63030, 0)??"").Trim();
				
				string sQry="";
				string sOpenExpr="", sCloseExpr="", sModifExpr="";
				
				switch(MDBOps.oDBType)
				{
					case MDBType.MSSQL:
						// In SQL Server's convert, style 103 means dd/mm/yyyy, which matches the
						// format already checked by TryParseDateBrit.
						sOpenExpr="convert(datetime,'" + SqlStr(sIssueOpen) + "',103)";
						sCloseExpr="convert(datetime,'" + SqlStr(sIssueClose) + "',103)";
						sModifExpr="convert(datetime,'" + SqlStr(sFinalModifDate) + "',103)";
						// Group is a reserved word, so it is bracketed for SQL Server and
						// backquoted for MySQL. Values bind by position: IssueId takes sTP, Symbol
						// takes sIssueId and SymbolName takes sSymbol, which here all hold the
						// same symbol. [Group] takes the empty symbol name, DiscVP the V/P price
						// type, Token the empty token and TPIssueRef the tag 63030 value.
						sQry="insert into IPOIssues (IssueId,IssueType,InstrumentType,FaceValue,LowBand,HighBand,IssueOpen,IssueClose,FinalModifDate,"
							+ "BidLot,MinBidAmt,MultQty,IssueSize,IsENAMCert,RHProspectusURL,Notes,Symbol,SymbolName,[Group],AppNoStart,AppNoEnd,CloseTime,"
							+ "ChequeOrDD,ChequeBranch,ChequePayableTo,RetailLimit,NonInstLimit,IPOPartialPrice,IPODiscountPerc,"
							+ "ChqNoStart,ChqNoEnd,TickSize,DiscVP,Token,ExchSeg,TPIssueRef) ";
						// Numbers are written with ToString(), so they follow the current culture.
						// sExchSeg is not escaped because it can only be "bse_ipo" or "nse_ipo".
						sQry+="values ('" + SqlStr(sTP) + "','" + SqlStr(sIssueType) + "','" + SqlStr(sInstrumentType) + "'," + dFaceValue.ToString() + "," + dLowBand.ToString() + "," + dHighBand.ToString() + "," + sOpenExpr + "," + sCloseExpr + "," + sModifExpr + "," + iBidLot.ToString() + "," + dMinBidAmt.ToString() + "," + iMultQty.ToString() + "," + dIssueSize.ToString() + ",'" + SqlStr(sIsENAMCert) + "','" + SqlStr(sNotes) + "','" + SqlStr(sRHProspectusURL) + "','" + SqlStr(sIssueId) + "','" + SqlStr(sSymbol) + "','" + SqlStr(sSymbolName) + "'," + lAppNoStart.ToString() + "," + lAppNoEnd.ToString() + ",'" + SqlStr(sCloseTime) + "','" + SqlStr(sChequeOrDD) + "','" + SqlStr(sChequeBranch) + "','" + SqlStr(sChequePayableTo) + "','" + SqlStr(sRetailLimit) + "','" + SqlStr(sNonInstLimit) + "'," + dIPOPartialPrice.ToString() + "," + dIPODiscountPerc.ToString() + "," + lChqNoStart.ToString() + "," + lChqNoEnd.ToString() + ",'" + SqlStr(sTickSize) + "','" + sIPODiscPriceType + "','" + SqlStr(sToken) + "','" + sExchSeg + "','" + SqlStr(sDiscVP) + "') ";
						break;
					case MDBType.MySQL:
						// str_to_date with %d/%m/%Y applies the same dd/mm/yyyy reading on MySQL.
						sOpenExpr="str_to_date('" + SqlStr(sIssueOpen) + "','%d/%m/%Y')";
						sCloseExpr="str_to_date('" + SqlStr(sIssueClose) + "','%d/%m/%Y')";
						sModifExpr="str_to_date('" + SqlStr(sFinalModifDate) + "','%d/%m/%Y')";
						sQry="insert into IPOIssues (IssueId,IssueType,InstrumentType,FaceValue,LowBand,HighBand,IssueOpen,IssueClose,FinalModifDate,"
							+ "BidLot,MinBidAmt,MultQty,IssueSize,IsENAMCert,RHProspectusURL,Notes,Symbol,SymbolName,`Group`,AppNoStart,AppNoEnd,CloseTime,"
							+ "ChequeOrDD,ChequeBranch,ChequePayableTo,RetailLimit,NonInstLimit,IPOPartialPrice,IPODiscountPerc,"
							+ "ChqNoStart,ChqNoEnd,TickSize,DiscVP,Token,ExchSeg,TPIssueRef) ";
						sQry+="values ('" + SqlStr(sTP) + "','" + SqlStr(sIssueType) + "','" + SqlStr(sInstrumentType) + "'," + dFaceValue.ToString() + "," + dLowBand.ToString() + "," + dHighBand.ToString() + "," + sOpenExpr + "," + sCloseExpr + "," + sModifExpr + "," + iBidLot.ToString() + "," + dMinBidAmt.ToString() + "," + iMultQty.ToString() + "," + dIssueSize.ToString() + ",'" + SqlStr(sIsENAMCert) + "','" + SqlStr(sNotes) + "','" + SqlStr(sRHProspectusURL) + "','" + SqlStr(sIssueId) + "','" + SqlStr(sSymbol) + "','" + SqlStr(sSymbolName) + "'," + lAppNoStart.ToString() + "," + lAppNoEnd.ToString() + ",'" + SqlStr(sCloseTime) + "','" + SqlStr(sChequeOrDD) + "','" + SqlStr(sChequeBranch) + "','" + SqlStr(sChequePayableTo) + "','" + SqlStr(sRetailLimit) + "','" + SqlStr(sNonInstLimit) + "'," + dIPOPartialPrice.ToString() + "," + dIPODiscountPerc.ToString() + "," + lChqNoStart.ToString() + "," + lChqNoEnd.ToString() + ",'" + SqlStr(sTickSize) + "','" + sIPODiscPriceType + "','" + SqlStr(sToken) + "','" + sExchSeg + "','" + SqlStr(sDiscVP) + "') ";
						break;
					default:
						break;
				}
				
				// Any database error raised here reaches the catch, and the caller receives it as
				// FAILURE with the error message.
				MDBOps.ExecNonSelect(CommandType.Text, sQry, null);
				
				WrpMsg oRespMsg=new WrpMsg();
				// The reply returns the issue id under 63032 so the caller can confirm which issue
				// was created, and the status under 49166.
				oRespMsg.MsgAddDataString(63032, sIssueId);
				oRespMsg.MsgAddDataString((int)49166, "SUCCESS");
				CGeneral.SendAndLogResponse(oRespMsg, oResponseMessage, sMsgSource);
			}
			catch(Exception ex)
			{
				// The failure reply carries only the status tag. The message text is whichever
				// validation or database exception stopped the request.
				WrpMsg oRespMsg=new WrpMsg();
				oRespMsg.MsgAddDataString((int)49166, "FAILURE: " + ex.Message);
				CGeneral.SendAndLogResponse(oRespMsg, oResponseMessage, sMsgSource);
			}
		}
	}
}
