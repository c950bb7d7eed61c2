/*
 * Returns IPO order rows for printing, filtered by optional application dates, client, exchange
 * user, issue, alpha application number and segment. Each order in IPOOrderMrv is joined to its
 * issue in IPOIssues and its client in ClientAddMrv. Each row is sent as its own reply, ending
 * with a "Record n of m" note. In offline mode, only orders in the statuses listed by
 * CIPO.sIPOOfflineFileGenStats are selected. Each one is marked "in transit" through
 * CIPO.UpdateIPOAdHocStatus just before its reply is sent. No rows, or any error, produces a
 * FAILURE reply, though rows already sent stay sent.
 */
using System;
using System.Data;
using OmneWrapDotNet;
using MultiDBAptr;

namespace nexus_eipo
{
	public class pg_get_ipo_print_data: IWrpStdPage
	{
		/// <summary>
		/// Both fields belong to the instance and are reused by each Notify call. sQry is
		/// reassigned for each supported database type, and the finally block disposes dst and
		/// resets it to null.
		/// </summary>
		DataSet dst=null;
		string sQry="";
		
		/// <summary>
		/// Doubles single quotes, and on MySQL also backslashes, before a value is placed inside a
		/// quoted literal.
		/// </summary>
		private static string SqlStr(string sVal)
		{
			string sRet=(sVal??"").Replace("'", "''");
			if(MDBOps.oDBType==MDBType.MySQL)
				sRet=sRet.Replace("\\", "\\\\");
			return sRet;
		}
		
		public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
		{
			string sMsgSource="[" + this.GetType().Name + ".Notify]: ";
			try
			{
				CGeneral.LogReqReceived(oReadMsg, sMsgSource);
				
				string sAppDateStart=(oReadMsg.MsgGetDataString((int)49148, 0)??"").Trim();
				string sAppDateEnd=(oReadMsg.MsgGetDataString((int)49148, 1)??"").Trim();
				string sExchUser=(oReadMsg.MsgGetDataString((int)64013, 0)??"").Trim();
				string sAlphaAppNo=(oReadMsg.MsgGetDataString((int)64820, 0)??"").Trim();
				string sClientId=(oReadMsg.MsgGetDataString((int)54001, 0)??"").Trim();
				string sIssueId=(oReadMsg.MsgGetDataString((int)63032, 0)??"").Trim();
				string sExchSeg=(oReadMsg.MsgGetDataString((int)63001, 0)??"").Trim();
				if(sExchSeg!="bse_ipo")
					sExchSeg="nse_ipo";
				// Tag 13004 selects the response mode. Only "offline" is kept, and every other
				// value becomes "normal".
				string sRespMode=(oReadMsg.MsgGetDataString((int)13004, 0)??"").Trim();
				if(sRespMode!="offline")
					sRespMode="normal";
				
				string sDateExprStart="", sDateExprEnd="", sDateExprNextStart="";
				switch(MDBOps.oDBType)
				{
					case MDBType.MSSQL:
						sDateExprStart="convert(datetime,'" + SqlStr(sAppDateStart) + "',103)";
						// The end bound is exclusive and set one day after the given end date.
						// This way, orders at any time on the end date itself are included.
						sDateExprEnd="dateadd(d,1,convert(datetime,'" + SqlStr(sAppDateEnd) + "',103))";
						// When only a start date is given, this bound limits the results to that
						// single day.
						sDateExprNextStart="dateadd(d,1," + sDateExprStart + ")";
						// A CutOff of 'Y' is returned as price type MKT, and anything else as L.
						// The reply loop reads columns by position, from 0 SymbolName to 52
						// BankAccountNo, with 48 being AlphaAppNo. Adding, removing or reordering
						// a column here shifts every tag filled below.
						sQry="select O.SymbolName,O.Series,O.AppNo,O.BeneficiaryId,O.TransactionType,O.QuanToFill,O.PriceToFill,"
							+ "case when O.CutOff='Y' then 'MKT' else 'L' end PriceType,O.MarginRate,O.Category,O.DPId,O.DPName,O.ClientName,"
							+ "O.LocationId,O.CustomerFirm,O.BidNo,I.IssueType,O.ClientID,O.PANNo1,O.AppDate,O.Symbol,O.OrderType,O.DPType,"
							+ "O.RTGSCode,O.Amount,O.ClientName2,O.ClientName3,O.PANNo2,O.PANNo3,O.SubBroker,"
							+ "C.mnmAddress,C.mnmAddressCity,C.mnmCode,O.Age1,O.Age2,O.Age3,O.ChequeOrDD,"
							+ "O.ChequeNo,O.ChequeBranch,O.ChequePayableTo,O.ExchUser,O.NestOrderNumber,"
							+ "C.mnmEmailAddr,C.mnmCellAddr,O.Status,O.IssueId,O.ExchOrderNo,O.IPOAccountId,O.AlphaAppNo,"
							+ "O.BankName,O.BankBranch,O.BankAddress,O.BankAccountNo from IPOOrderMrv O (nolock) "
							+ "inner join IPOIssues I (nolock) on O.IssueID=I.IssueId and O.ExchSeg=I.ExchSeg "
							+ "inner join ClientAddMrv C (nolock) on O.ClientID=C.mnmAccountId ";
						break;
					case MDBType.MySQL:
						sDateExprStart="str_to_date('" + SqlStr(sAppDateStart) + "','%d/%m/%Y')";
						sDateExprEnd="date_add(str_to_date('" + SqlStr(sAppDateEnd) + "','%d/%m/%Y'),interval 1 day)";
						sDateExprNextStart="date_add(" + sDateExprStart + ",interval 1 day)";
						sQry="select O.SymbolName,O.Series,O.AppNo,O.BeneficiaryId,O.TransactionType,O.QuanToFill,O.PriceToFill,"
							+ "case when O.CutOff='Y' then 'MKT' else 'L' end PriceType,O.MarginRate,O.Category,O.DPId,O.DPName,O.ClientName,"
							+ "O.LocationId,O.CustomerFirm,O.BidNo,I.IssueType,O.ClientID,O.PANNo1,O.AppDate,O.Symbol,O.OrderType,O.DPType,"
							+ "O.RTGSCode,O.Amount,O.ClientName2,O.ClientName3,O.PANNo2,O.PANNo3,O.SubBroker,"
							+ "C.mnmAddress,C.mnmAddressCity,C.mnmCode,O.Age1,O.Age2,O.Age3,O.ChequeOrDD,"
							+ "O.ChequeNo,O.ChequeBranch,O.ChequePayableTo,O.ExchUser,O.NestOrderNumber,"
							+ "C.mnmEmailAddr,C.mnmCellAddr,O.Status,O.IssueId,O.ExchOrderNo,O.IPOAccountId,O.AlphaAppNo,"
							+ "O.BankName,O.BankBranch,O.BankAddress,O.BankAccountNo from IPOOrderMrv O "
							+ "inner join IPOIssues I on O.IssueID=I.IssueId and O.ExchSeg=I.ExchSeg "
							+ "inner join ClientAddMrv C on O.ClientID=C.mnmAccountId ";
						break;
					default:
						break;
				}
				// After normalization, sExchSeg is never empty, so this condition is always true
				// and a where clause is always added.
				if(sAppDateStart!=""||sAppDateEnd!=""||sClientId!=""||sExchUser!=""||sIssueId!=""||sAlphaAppNo!="" || sRespMode!="normal" || sExchSeg!="")
				{
					sQry+="where ";
					if(sAppDateStart!="")
						sQry+="O.AppDate>=" + sDateExprStart + " and ";
					if(sAppDateEnd!="")
						sQry+="O.AppDate<" + sDateExprEnd + " and ";
					else if(sAppDateStart!="")
						sQry+="O.AppDate<" + sDateExprNextStart + " and ";
					if(sClientId!="")
						sQry+="O.ClientID='" + SqlStr(sClientId) + "' and ";
					if(sExchUser!="")
						sQry+="O.ExchUser='" + SqlStr(sExchUser) + "' and ";
					if(sIssueId!="")
						sQry+="O.IssueID='" + SqlStr(sIssueId) + "' and ";
					if(sAlphaAppNo!="")
						sQry+="O.AlphaAppNo='" + SqlStr(sAlphaAppNo) + "' and ";
					// The status list is inserted as written, so CIPO.sIPOOfflineFileGenStats must
					// already be a valid SQL list of values.
					if(sRespMode=="offline")
						sQry+="O.Status In (" + CIPO.sIPOOfflineFileGenStats + ") and ";
					// The segment filter is always added last. It is not escaped because its value
					// can only be "bse_ipo" or "nse_ipo".
					sQry+="O.ExchSeg='" + sExchSeg + "' and ";
					// Removing four characters drops "and " but keeps the space before it. For
					// example, "O.ExchSeg='nse_ipo' and " becomes "O.ExchSeg='nse_ipo' ", so
					// "order by" still follows a space.
					if(sQry.EndsWith(" and "))
						sQry=sQry.Substring(0, sQry.Length-4);
				}
				sQry+="order by O.DtTime ";
				dst=MDBOps.ExecSelect(CommandType.Text, sQry, null);
				
				int iRows=dst.Tables[0].Rows.Count;
				// An empty result is reported as the FAILURE reply "No data."
				if(iRows<=0)
					throw new Exception("No data.");
				
				for(int index=0; index<iRows; index++)
				{
					DataRow oThisRow=dst.Tables[0].Rows[index];
					
					// Unboxing needs the exact stored type, so AppNo must come back as a long and
					// BidNo as an int, or an InvalidCastException stops the loop. The status is
					// updated before this row's reply is sent.
					if(sRespMode=="offline")
						CIPO.UpdateIPOAdHocStatus((long)oThisRow["AppNo"], (int)oThisRow["BidNo"], oThisRow["IPOAccountId"].ToString(), oThisRow["IssueId"].ToString(), sExchSeg, "in transit");
					
					WrpMsg oRespMsg=new WrpMsg();
					oRespMsg.MsgAddDataString((int)3, oThisRow[0].ToString());
					oRespMsg.MsgAddDataString((int)10610, oThisRow[1].ToString());
					// AlphaAppNo, column 48, is sent under both 64820 and 64821. Columns 2, AppNo,
					// and 47, IPOAccountId, are not sent.
					oRespMsg.MsgAddDataString((int)64820, oThisRow[48].ToString());
					oRespMsg.MsgAddDataString((int)64821, oThisRow[48].ToString());
					oRespMsg.MsgAddDataString((int)64825, oThisRow[3].ToString());
					oRespMsg.MsgAddDataString((int)12003, oThisRow[4].ToString());
					oRespMsg.MsgAddDataString((int)12004, oThisRow[5].ToString());
					oRespMsg.MsgAddDataString((int)10306, oThisRow[6].ToString());
					oRespMsg.MsgAddDataString((int)12008, oThisRow[7].ToString());
					oRespMsg.MsgAddDataString((int)54103, oThisRow[8].ToString());
					oRespMsg.MsgAddDataString((int)13034, oThisRow[9].ToString());
					oRespMsg.MsgAddDataString((int)64921, oThisRow[10].ToString());
					oRespMsg.MsgAddDataString((int)64922, oThisRow[11].ToString());
					oRespMsg.MsgAddDataString((int)54002, oThisRow[12].ToString());
					oRespMsg.MsgAddDataString((int)64027, oThisRow[13].ToString());
					oRespMsg.MsgAddDataString((int)54056, oThisRow[14].ToString());
					oRespMsg.MsgAddDataString((int)50110, oThisRow[15].ToString());
					oRespMsg.MsgAddDataString((int)63017, oThisRow[16].ToString());
					oRespMsg.MsgAddDataString((int)54001, oThisRow[17].ToString());
					oRespMsg.MsgAddDataString((int)64916, oThisRow[18].ToString());
					oRespMsg.MsgAddDataString((int)10615, oThisRow[19].ToString());
					oRespMsg.MsgAddDataString((int)10100, oThisRow[20].ToString());
					oRespMsg.MsgAddDataString((int)63058, oThisRow[21].ToString());
					oRespMsg.MsgAddDataString((int)64967, oThisRow[22].ToString());
					oRespMsg.MsgAddDataString((int)64839, oThisRow[23].ToString());
					// Quantity and amount are also sent in words, and price as currency text. A
					// null column turns into an empty string, which makes double.Parse throw. That
					// ends the loop with a FAILURE reply after any earlier rows have already gone
					// out.
					oRespMsg.MsgAddDataString(21, CGeneral.ToWords(double.Parse(oThisRow[5].ToString())));
					oRespMsg.MsgAddDataString(22, CGeneral.ToCurrency(double.Parse(oThisRow[6].ToString())));
					oRespMsg.MsgAddDataString((int)54043, oThisRow[24].ToString());
					oRespMsg.MsgAddDataString(23, CGeneral.ToWords(double.Parse(oThisRow[24].ToString())));
					oRespMsg.MsgAddDataString((int)64864, oThisRow[25].ToString());
					oRespMsg.MsgAddDataString((int)64865, oThisRow[26].ToString());
					oRespMsg.MsgAddDataString((int)64867, oThisRow[27].ToString());
					oRespMsg.MsgAddDataString((int)64868, oThisRow[28].ToString());
					oRespMsg.MsgAddDataString((int)64765, oThisRow[29].ToString());
					oRespMsg.MsgAddDataString((int)10046, oThisRow[30].ToString());
					oRespMsg.MsgAddDataString((int)44513, oThisRow[31].ToString());
					oRespMsg.MsgAddDataString((int)49023, oThisRow[32].ToString());
					oRespMsg.MsgAddDataString((int)10102, oThisRow[33].ToString());
					oRespMsg.MsgAddDataString((int)64932, oThisRow[34].ToString());
					oRespMsg.MsgAddDataString((int)64933, oThisRow[35].ToString());
					oRespMsg.MsgAddDataString((int)64836, oThisRow[36].ToString());
					oRespMsg.MsgAddDataString((int)64930, oThisRow[37].ToString());
					oRespMsg.MsgAddDataString((int)64929, oThisRow[38].ToString());
					oRespMsg.MsgAddDataString((int)64928, oThisRow[39].ToString());
					oRespMsg.MsgAddDataString((int)64013, oThisRow[40].ToString());
					oRespMsg.MsgAddDataString((int)64001, oThisRow[41].ToString());
					oRespMsg.MsgAddDataString((int)50109, oThisRow[42].ToString());
					oRespMsg.MsgAddDataString((int)50111, oThisRow[43].ToString());
					oRespMsg.MsgAddDataString((int)10303, oThisRow[44].ToString());
					oRespMsg.MsgAddDataString((int)63032, oThisRow[45].ToString());
					oRespMsg.MsgAddDataString((int)49238, oThisRow[46].ToString());
					oRespMsg.MsgAddDataString((int)64911, oThisRow[49].ToString());
					oRespMsg.MsgAddDataString((int)64969, oThisRow[50].ToString());
					oRespMsg.MsgAddDataString((int)64954, oThisRow[51].ToString());
					oRespMsg.MsgAddDataString((int)64953, oThisRow[52].ToString());
					// The reply echoes the response mode so the receiver can tell offline rows
					// from normal ones.
					oRespMsg.MsgAddDataString((int)13004, sRespMode);
					oRespMsg.MsgAddDataString((int)49166, "SUCCESS");
					// A second value under 49166, after SUCCESS, gives progress. For example, with
					// 3 rows the last reply says "Record 3 of 3."
					oRespMsg.MsgAddDataString((int)49166, "Record " + (index+1).ToString() + " of " + iRows.ToString() + ".");
					CGeneral.SendAndLogResponse(oRespMsg, oResponseMessage, sMsgSource);
				}
				
				return;
			}
			catch(Exception ex)
			{
				WrpMsg oRespMsg=new WrpMsg();
				oRespMsg.MsgAddDataString((int)49166, "FAILURE: " + ex.Message);
				CGeneral.SendAndLogResponse(oRespMsg, oResponseMessage, sMsgSource);
				return;
			}
			finally
			{
				// This runs after both the success and failure returns, so the DataSet is released
				// on every path.
				if(dst!=null)
				{
					dst.Clear();
					dst.Dispose();
					dst=null;
				}
			}
		}
	}
}
