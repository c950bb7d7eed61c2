/*
 * Checks whether an issue id already exists for an exchange segment in the IPOOFSIssues table. It
 * builds a query for the configured database type, escaping both values with SqlStr. It returns
 * true when at least one row matches.
 */
using System;
using System.Data;
using OmneWrapDotNet;
using MultiDBAptr;

namespace nexus_eipo
{
	static class COFS
	{
		/// <summary>
		/// Makes a value safe to place inside a quoted SQL literal: null becomes empty and each
		/// single quote is doubled, so O'Neil becomes O''Neil. On MySQL, backslashes are doubled as
		/// well, because MySQL treats them as escape characters inside strings.
		/// </summary>
		private static string SqlStr(string sVal)
		{
			string sRet=(sVal??"").Replace("'", "''");
			if(MDBOps.oDBType==MDBType.MySQL)
				sRet=sRet.Replace("\\", "\\\\");
			return sRet;
		}
		
		internal static bool IsDupOFSIssueId(string sIssueId, string sExchSeg)
		{
			bool bRetVal;
			string sQry="";
			DataSet dst=null;
			
			try
			{
				switch(MDBOps.oDBType)
				{
					case MDBType.MSSQL:
						sQry="select IssueId from IPOOFSIssues (nolock) where ExchSeg='" + SqlStr(sExchSeg) + "' and IssueId='" + SqlStr(sIssueId) + "' ";
						break;
					case MDBType.MySQL:
						sQry="select IssueId from IPOOFSIssues where ExchSeg='" + SqlStr(sExchSeg) + "' and IssueId='" + SqlStr(sIssueId) + "' ";
						break;
					default:
						break;
				}
				dst=MDBOps.ExecSelect(CommandType.Text, sQry, null);
				if(dst.Tables[0].Rows.Count>0)
					bRetVal=true;
				else
					bRetVal=false;
				
				return bRetVal;
			}
			catch(Exception ex)
			{
				// Only the message is kept, prefixed with the method name, so callers see where
				// the failure happened but not the original stack trace.
				throw new Exception("[IsDupOFSIssueId]: " + ex.Message);
			}
			finally
			{
				if(dst!=null)
				{
					dst.Clear();
					dst.Dispose();
				}
			}
		}
	}
}
