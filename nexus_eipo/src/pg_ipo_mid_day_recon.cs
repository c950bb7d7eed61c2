/*
 * Returns the ExchUsecs values stored in IPOMidDayRecon for the exchange user in tag 64013. Each
 * matching row is sent as a separate reply with SUCCESS and a "Record n of m" note. No matching
 * rows produces the FAILURE reply "No data found."
 */
using System;
using System.Data;
using OmneWrapDotNet;
using MultiDBAptr;

namespace nexus_eipo
{
	public class pg_ipo_mid_day_recon: IWrpStdPage
	{
		/// <summary>
		/// These instance fields are reused by each call. The finally block disposes the DataSet
		/// and resets it to null, so the next call starts with a fresh one.
		/// </summary>
		DataSet dst=null;
		string sQry="";
		
		/// <summary>
		/// Doubles single quotes, and on MySQL also backslashes, so the user id cannot end the
		/// quoted literal early.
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
				
				string sExchUserId=(oReadMsg.MsgGetDataString(64013, 0)??"").Trim();
				switch(MDBOps.oDBType)
				{
					case MDBType.MSSQL:
						sQry="select ExchUsecs from IPOMidDayRecon (nolock) where ExchUserId ='" + SqlStr(sExchUserId) + "' ";
						break;
					case MDBType.MySQL:
						sQry="select ExchUsecs from IPOMidDayRecon where ExchUserId ='" + SqlStr(sExchUserId) + "' ";
						break;
					default:
						break;
				}
				
				dst=MDBOps.ExecSelect(CommandType.Text, sQry, null);
				int iRows=dst.Tables[0].Rows.Count;
				if(iRows<=0)
					throw new Exception("No data found.");
				
				for(int index=0; index<iRows; index++)
				{
					DataRow oThisRow=dst.Tables[0].Rows[index];
					
					WrpMsg oRespMsg=new WrpMsg();
					// The stored value is trimmed before sending, so padding from fixed-width
					// columns is not passed on.
					oRespMsg.MsgAddDataString((int)54026, oThisRow["ExchUsecs"].ToString().Trim());
					oRespMsg.MsgAddDataString((int)49166, "SUCCESS");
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
