/*
 * Data access for IPO bids and the replies that move them through an exchange adapter, written as
 * hand-built SQL for SQL Server or MySQL, chosen by MDBOps.oDBType. Lookups read broker, dealer,
 * client, DP and issue master rows and return them as "~"-joined strings or single values, and
 * numbering helpers seed nest order numbers and allocate per-broker application numbers.
 * SendIPOOrderToAdptr sets a bid to a pending status and queues a request built from a "~"-joined
 * bid row. ProcessIPOOrderUpdates takes each adapter reply, finds the bid again and routes the
 * report type to an UpdateIPO handler. Status changes on IPOOrderMrv bump SeqNo and copy the live
 * row into IPOOrderHist, which RevertIPOPreviousOpen later reads to restore an earlier open state.
 */
using System;
using System.Data;
using OmneWrapDotNet;
using System.Collections.Generic;

namespace nexus_eipo
{
    /// <summary>
    /// Holds no state of its own except the status-list fields at the end; every method takes its
    /// keys as arguments and reads the database type on each call. The SQL Server statements add
    /// (nolock) hints to reads; otherwise the two dialect strings differ only in function names and
    /// identifier quoting. Most methods wrap failures as "[MethodName]: message", so a nested
    /// failure reads as a chain such as "[UpdateIPOAdptrError]: [RevertIPOPreviousOpen]: Could not
    /// get last open SeqNo: No data.".
    /// </summary>
    internal static class CIPO
    {

        /// <summary>
        /// Prepares a value for use inside a single-quoted SQL literal. Concatenating with "" turns
        /// null into an empty string, MySQL then gets each backslash doubled, and both databases
        /// get each single quote doubled. For example a'b becomes a''b on either database, and on
        /// MySQL a\b becomes a\\b. Only quoted string values pass through here; numeric keys are
        /// appended with ToString() and the status-list fields are pasted in as they are.
        /// </summary>
        private static string EscSql(string sValue)
        {
            string sRet = sValue + "";
            // MySQL treats a backslash inside a string literal as an escape character by default,
            // while SQL Server does not, so only the MySQL branch doubles it.
            if (MDBOps.oDBType == MultiDBAptr.MDBType.MySQL)
                sRet = sRet.Replace("\\", "\\\\");
            return sRet.Replace("'", "''");
        }

        /// <summary>
        /// Seeds CGeneral.lGlobNestOrderNumber with the highest nest order number already stored
        /// for today in either IPOOrderMrv or IPOOFSOrderMrv, so numbering continues from there.
        /// Today is encoded as a six-digit yymmdd prefix, and both tables are searched with LIKE on
        /// that prefix. When neither table has a number for today, the seed is the prefix followed
        /// by 900000000, a fifteen-digit value. Failures in either query or in parsing propagate to
        /// the caller, and in that case neither CGeneral field is assigned.
        /// </summary>
        internal static void InitGlobalNestOrderNumber()
        {
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                // Characters 2 and 3 of the four-digit year give the two-digit year; month and day
                // are left-padded, so month 4 becomes "04" and the prefix always has six
                // characters.
                string sOADYY = DateTime.Today.Year.ToString().Trim().Substring(2, 2);
                string sOADMM = DateTime.Today.Month.ToString().Trim().PadLeft(2, '0');
                string sOADDD = DateTime.Today.Day.ToString().Trim().PadLeft(2, '0');
                string sOADYYMMDD = sOADYY + sOADMM + sOADDD;

                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        // LIKE on the prefix limits the max to today's numbers; isnull or ifnull
                        // turns the NULL max of no matching rows into 0, so the value always
                        // parses.
                        sSql = "select isnull(max(NestOrderNumber),0) MaxIPONON from IPOOrderMrv (nolock) where NestOrderNumber like '" + sOADYYMMDD + "%' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select ifnull(max(NestOrderNumber),0) MaxIPONON from IPOOrderMrv where NestOrderNumber like '" + sOADYYMMDD + "%' ";
                        break;
                }

                // ExecSelect returns a DataSet whose first table holds the result; the readers in
                // this class index Tables[0] directly.
                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);
                long lMaxIPONON;
                // An aggregate query returns one row even when nothing matches, so in practice the
                // 0 from isnull covers the empty case rather than this branch.
                if (dsRs.Tables[0].Rows.Count > 0)
                    lMaxIPONON = long.Parse(dsRs.Tables[0].Rows[0]["MaxIPONON"].ToString());
                else
                    lMaxIPONON = 0;

                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        // Offer-for-sale orders in IPOOFSOrderMrv draw from the same numbering, so
                        // their maximum for today is taken as well.
                        sSql = "select isnull(max(NestOrderNumber),0) MaxOFSNON from IPOOFSOrderMrv (nolock) where NestOrderNumber like '" + sOADYYMMDD + "%' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select ifnull(max(NestOrderNumber),0) MaxOFSNON from IPOOFSOrderMrv where NestOrderNumber like '" + sOADYYMMDD + "%' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                long lMaxOFSNON;
                if (dsRs.Tables[0].Rows.Count > 0)
                    lMaxOFSNON = long.Parse(dsRs.Tables[0].Rows[0]["MaxOFSNON"].ToString());
                else
                    lMaxOFSNON = 0;

                long lMaxNON;
                // The larger of the two maxima wins, so the seed is never below a number already
                // stored in either table.
                if (lMaxIPONON > lMaxOFSNON)
                    lMaxNON = lMaxIPONON;
                else
                    lMaxNON = lMaxOFSNON;

                // Zero means no order today in either table; the seed then becomes the six-digit
                // prefix with 900000000 appended, which fits easily in a long.
                if (lMaxNON == 0)
                    CGeneral.lGlobNestOrderNumber = long.Parse(sOADYYMMDD + "900000000");
                else
                    CGeneral.lGlobNestOrderNumber = lMaxNON;

                // Assigned only after the counter has been set, so an exception in either query
                // leaves this field untouched.
                CGeneral.oLckIncGlobNestOrderNumber = new object();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Clear and Dispose release the result set whether the method returned or threw;
                // the same cleanup ends every reader in this class.
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }

        }

        /// <summary>
        /// Returns the BGC code mapped to a broker in BGCCodeMapping. A broker with no mapping
        /// yields an empty string rather than an error, and if the broker is mapped more than once
        /// only the first row's code is returned.
        /// </summary>
        internal static string GetBGCCode(string sBroker)
        {
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "select BGCCode from BGCCodeMapping (nolock) where Broker='" + EscSql(sBroker) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select BGCCode from BGCCodeMapping where Broker='" + EscSql(sBroker) + "' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                string sBGCCode;
                if (dsRs.Tables[0].Rows.Count > 0)
                    sBGCCode = dsRs.Tables[0].Rows[0]["BGCCode"].ToString();
                else
                    sBGCCode = "";

                return sBGCCode;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }
        }

        /// <summary>
        /// True when IPOIssues already holds this IssueId for the given segment; the same IssueId
        /// under another segment does not count. Errors come back prefixed "[IsDupIssueId]", not
        /// with the method's own name.
        /// </summary>
        internal static bool IsDupIPOIssueId(string sIssueId, string sExchSeg)
        {
            bool bRet;
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "select IssueId from IPOIssues (nolock) where ExchSeg='" + EscSql(sExchSeg) + "' and IssueId='" + EscSql(sIssueId) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select IssueId from IPOIssues where ExchSeg='" + EscSql(sExchSeg) + "' and IssueId='" + EscSql(sIssueId) + "' ";
                        break;
                }

                // Any returned row counts as a duplicate; the selected column itself is never
                // read.
                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                if (dsRs.Tables[0].Rows.Count > 0)
                    bRet = true;
                else
                    bRet = false;

                return bRet;
            }
            catch (Exception e)
            {
                throw new Exception("[IsDupIssueId]: " + e.Message);
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }
        }

        /// <summary>
        /// True when the broker already has an application-number range for this issue and segment.
        /// GenNewBrokerAppNo relies on such a row existing and reads only the first one it finds.
        /// </summary>
        internal static bool IsDupBrokerAppNoRange(string sBroker, string sIssueId, string sExchSeg)
        {
            bool bRet;
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "select 1 from BrokerAppNoRanges (nolock) where Broker='" + EscSql(sBroker) + "' and IssueId='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select 1 from BrokerAppNoRanges where Broker='" + EscSql(sBroker) + "' and IssueId='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                if (dsRs.Tables[0].Rows.Count > 0)
                    bRet = true;
                else
                    bRet = false;

                return bRet;
            }
            catch (Exception e)
            {
                throw new Exception("[IsDupBrokerAppNoRange]: " + e.Message);
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }
        }

        /// <summary>
        /// Looks for another broker's range on the same issue and segment that shares at least one
        /// number with lAppNoStart to lAppNoEnd, and returns it as "Broker: start-end"; an empty
        /// string means no overlap. Both ends are inclusive, so a new range 100-199 against a
        /// stored 199-300 counts as overlapping, while 100-198 does not. Rows of the same broker
        /// are excluded, so a clash between two ranges of one broker is not reported.
        /// </summary>
        internal static string GetBrokerAppNoRangeOverlap(string sBroker, string sIssueId, string sExchSeg, long lAppNoStart, long lAppNoEnd)
        {
            string sRet = "";
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        // Two inclusive ranges overlap when each starts no later than the other
                        // ends: for a new 100-199 and a stored 150-250, 100<=250 and 199>=150 both
                        // hold. str() right-justifies numbers with leading spaces, which ltrim and
                        // rtrim remove before concatenation.
                        sSql = "select ltrim(rtrim([Broker])) + ': ' + ltrim(rtrim(str(AppNoStart))) + '-' + ltrim(rtrim(str(AppNoEnd))) Overlap from BrokerAppNoRanges (nolock) where Broker<>'" + EscSql(sBroker) + "' and IssueId='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' and " + lAppNoStart.ToString() + "<=AppNoEnd and " + lAppNoEnd.ToString() + ">=AppNoStart ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        // MySQL builds the same text with concat and cast to char; `Broker` is
                        // quoted with backticks just as [Broker] is bracketed on SQL Server.
                        sSql = "select concat(ltrim(rtrim(`Broker`)),': ',ltrim(rtrim(cast(AppNoStart as char))),'-',ltrim(rtrim(cast(AppNoEnd as char)))) Overlap from BrokerAppNoRanges where Broker<>'" + EscSql(sBroker) + "' and IssueId='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' and " + lAppNoStart.ToString() + "<=AppNoEnd and " + lAppNoEnd.ToString() + ">=AppNoStart ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                // Only the first overlapping row is reported, so a range that overlaps several
                // brokers names just one of them.
                if (dsRs.Tables[0].Rows.Count > 0)
                {
                    sRet = dsRs.Tables[0].Rows[0]["Overlap"].ToString();
                }

                return sRet;
            }
            catch (Exception e)
            {
                throw new Exception("[GetBrokerAppNoRangeOverlap]: " + e.Message);
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns a dealer's broker, executing broker, branch, privileges and BGC code as five
        /// "~"-separated fields in that order. The left join keeps dealers that have no BGC
        /// mapping; their BGC cell is DBNull, which ToString turns into an empty last field, so the
        /// result then ends with "~". A missing dealer raises "[GetUserDetails]: User details not
        /// found in DealerAddMrv.".
        /// </summary>
        internal static string GetUserDetails(string sUserId)
        {
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "select D.mnmBroker,D.mnmUsersExecutingBroker,D.mnmBranchId,D.mnmUserPrivileges,B.BGCCode from DealerAddMrv D (nolock) left join BGCCodeMapping B (nolock) on D.mnmBroker=B.Broker where D.mnmUser='" + EscSql(sUserId) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select D.mnmBroker,D.mnmUsersExecutingBroker,D.mnmBranchId,D.mnmUserPrivileges,B.BGCCode from DealerAddMrv D left join BGCCodeMapping B on D.mnmBroker=B.Broker where D.mnmUser='" + EscSql(sUserId) + "' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                // A missing dealer is an error here, while a dealer without a BGC mapping is not;
                // with several rows for one dealer only the first is used.
                if (dsRs.Tables[0].Rows.Count <= 0)
                    throw new Exception("User details not found in DealerAddMrv.");

                DataRow oRow = dsRs.Tables[0].Rows[0];
                string sBroker = oRow["mnmBroker"].ToString();
                string sExchBroker = oRow["mnmUsersExecutingBroker"].ToString();
                string sExchBranch = oRow["mnmBranchId"].ToString();
                string sUserPrivileges = oRow["mnmUserPrivileges"].ToString();
                string sBGCCode = oRow["BGCCode"].ToString();
                return sBroker + "~" + sExchBroker + "~" + sExchBranch + "~" + sUserPrivileges + "~" + sBGCCode;

            }
            catch (Exception e)
            {
                throw new Exception("[GetUserDetails]: " + e.Message);
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns location id, route-to-RMS flag and exchange user as three "~"-separated fields
        /// for one dealer on one segment. Only rows with mnmEnabledFlag 'Y' count, so a disabled
        /// mapping is reported exactly like a missing one, through the "not enabled" exception
        /// naming the user and segment.
        /// </summary>
        internal static string GetUserExchDetails(string sUserId, string sExchSeg)
        {
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "select mnmLocationId,mnmRouteToRMS,mnmExchUser from DealerExchMrv (nolock) where mnmUser='" + EscSql(sUserId) + "' and mnmExchSeg='" + EscSql(sExchSeg) + "' and mnmEnabledFlag='Y' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select mnmLocationId,mnmRouteToRMS,mnmExchUser from DealerExchMrv where mnmUser='" + EscSql(sUserId) + "' and mnmExchSeg='" + EscSql(sExchSeg) + "' and mnmEnabledFlag='Y' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                if (dsRs.Tables[0].Rows.Count <= 0)
                    throw new Exception("User (" + sUserId + ") not enabled for Segment (" + sExchSeg + ") in DealerExchMrv.");

                DataRow oRow = dsRs.Tables[0].Rows[0];
                string sLocId = oRow["mnmLocationId"].ToString();
                string sRouteRMS = oRow["mnmRouteToRMS"].ToString();
                string sExchUser = oRow["mnmExchUser"].ToString();
                return sLocId + "~" + sRouteRMS + "~" + sExchUser;
            }
            catch (Exception e)
            {
                throw new Exception("[GetUserExchDetails]: " + e.Message);
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns nine "~"-separated fields for an account: a short category code, address, city,
        /// code, NSE IPO code, exchange account id, name, a Y/N flag for the requested segment, and
        /// the trimmed account status. A missing account fails the whole call; no partial string is
        /// returned.
        /// </summary>
        internal static string GetClientDetails(string sClientId, string sExchSeg)
        {
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        // The segment flag is a plain substring test on mnmExchEnabled (charindex
                        // here, instr on MySQL), so it is 'Y' whenever the segment text appears
                        // anywhere in that column, whatever separators the column uses.
                        sSql = "select mnmAccountType,mnmAddress,mnmAddressCity,mnmCode,mnmNSEIPOPCode,mnmExchAccountId,mnmAccountName,case when charindex('" + EscSql(sExchSeg) + "',mnmExchEnabled)>0 then 'Y' else 'N' end ExchEnabled,mnmAccountStatus from ClientAddMrv (nolock) where mnmAccountId='" + EscSql(sClientId) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select mnmAccountType,mnmAddress,mnmAddressCity,mnmCode,mnmNSEIPOPCode,mnmExchAccountId,mnmAccountName,case when instr(mnmExchEnabled,'" + EscSql(sExchSeg) + "')>0 then 'Y' else 'N' end ExchEnabled,mnmAccountStatus from ClientAddMrv where mnmAccountId='" + EscSql(sClientId) + "' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                if (dsRs.Tables[0].Rows.Count <= 0)
                    throw new Exception("Account Details not found in ClientAddMrv.");

                DataRow oRow = dsRs.Tables[0].Rows[0];
                string sAccType = "";
                string sAccountType = oRow["mnmAccountType"].ToString();
                // Exact, case-sensitive match on the stored type: "Institutionals" and "Foreign
                // Institutionals" map to FII, the two NRI spellings to NRI, "Non-Institutional"
                // and "Foreign Nationals" to IND, and anything else, including an empty value, to
                // OTH.
                switch (sAccountType)
                {
                    case "Institutionals":
                    case "Foreign Institutionals":
                        sAccType = "FII";
                        break;
                    case "Non Resident Indians":
                    case "NRI":
                        sAccType = "NRI";
                        break;
                    case "Non-Institutional":
                    case "Foreign Nationals":
                        sAccType = "IND";
                        break;
                    default:
                        sAccType = "OTH";
                        break;
                }

                // Only the status field is trimmed; the other fields keep any padding stored in
                // the table. The variable sAccountType is reused to hold the whole result string.
                sAccountType = sAccType + "~" + oRow["mnmAddress"].ToString() + "~" + oRow["mnmAddressCity"].ToString() + "~" + oRow["mnmCode"].ToString() + "~" + oRow["mnmNSEIPOPCode"].ToString() + "~" + oRow["mnmExchAccountId"].ToString() + "~" + oRow["mnmAccountName"].ToString() + "~" + oRow["ExchEnabled"].ToString() + "~" + oRow["mnmAccountStatus"].ToString().Trim();
                return sAccountType;
            }
            catch (Exception e)
            {
                throw new Exception("[GetClientDetails]: " + e.Message);
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns eleven "~"-separated fields for a DP account under a broker: depository, DP
        /// name, then three account ids, three names and three PAN numbers, each group in holder
        /// order 1 to 3. Empty or NULL holder slots become empty fields, so every later field keeps
        /// its position. A missing DP account raises an exception.
        /// </summary>
        internal static string GetDPMasterInfo(string sDPId, string sBroker)
        {
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "select mnmDepository,mnmDPName,mnmAccountId1,mnmAccountId2,mnmAccountId3,mnmAccountName1,mnmAccountName2,mnmAccountName3,mnmPANNo1,mnmPANNo2,mnmPANNo3 from DPMasterMrv (nolock) where mnmDPAccountNumber='" + EscSql(sDPId) + "' and mnmBroker='" + EscSql(sBroker) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select mnmDepository,mnmDPName,mnmAccountId1,mnmAccountId2,mnmAccountId3,mnmAccountName1,mnmAccountName2,mnmAccountName3,mnmPANNo1,mnmPANNo2,mnmPANNo3 from DPMasterMrv where mnmDPAccountNumber='" + EscSql(sDPId) + "' and mnmBroker='" + EscSql(sBroker) + "' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                if (dsRs.Tables[0].Rows.Count <= 0)
                    throw new Exception("DP Details not found in DPMasterMrv.");

                DataRow oRow = dsRs.Tables[0].Rows[0];
                return oRow["mnmDepository"].ToString() + "~" + oRow["mnmDPName"].ToString() + "~" + oRow["mnmAccountId1"].ToString() + "~" + oRow["mnmAccountId2"].ToString() + "~" + oRow["mnmAccountId3"].ToString() + "~" + oRow["mnmAccountName1"].ToString() + "~" + oRow["mnmAccountName2"].ToString() + "~" + oRow["mnmAccountName3"].ToString() + "~" + oRow["mnmPANNo1"].ToString() + "~" + oRow["mnmPANNo2"].ToString() + "~" + oRow["mnmPANNo3"].ToString();

            }
            catch (Exception e)
            {
                throw new Exception("[GetDPMasterInfo]: " + e.Message);
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns nine "~"-separated issue fields in select order: symbol, name, group,
        /// cheque-or-DD, cheque branch, payee, token, retail limit and non-institutional limit. A
        /// missing issue raises an exception, unlike IsDupIPOIssueId, which simply returns false.
        /// </summary>
        internal static string GetIssueDetails(string sIssueId, string sExchSeg)
        {
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        // GROUP is a reserved word, hence [Group] on SQL Server and `Group` on
                        // MySQL; the DataRow is still indexed by the plain name "Group".
                        sSql = "select Symbol,SymbolName,[Group],ChequeOrDD,ChequeBranch,ChequePayableTo,Token,RetailLimit,NonInstLimit from IPOIssues (nolock) where ExchSeg='" + EscSql(sExchSeg) + "' and IssueId='" + EscSql(sIssueId) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select Symbol,SymbolName,`Group`,ChequeOrDD,ChequeBranch,ChequePayableTo,Token,RetailLimit,NonInstLimit from IPOIssues where ExchSeg='" + EscSql(sExchSeg) + "' and IssueId='" + EscSql(sIssueId) + "' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                if (dsRs.Tables[0].Rows.Count <= 0)
                    throw new Exception("Issue Details not found in IPOIssues.");

                DataRow oRow = dsRs.Tables[0].Rows[0];
                return oRow["Symbol"].ToString() + "~" + oRow["SymbolName"].ToString() + "~" + oRow["Group"].ToString() + "~" + oRow["ChequeOrDD"].ToString() + "~" + oRow["ChequeBranch"].ToString() + "~" + oRow["ChequePayableTo"].ToString() + "~" + oRow["Token"].ToString() + "~" + oRow["RetailLimit"].ToString() + "~" + oRow["NonInstLimit"].ToString();
            }
            catch (Exception e)
            {
                throw new Exception("[GetIssueDetails]: " + e.Message);
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the IssueType of an issue on a segment, or throws when the issue is absent.
        /// SendIPOOrderToAdptr calls it while building every adapter request, after the bid has
        /// already been set to a pending status, so a missing issue fails the send with that status
        /// in place.
        /// </summary>
        internal static string GetIPOIssueType(string sIssueId, string sExchSeg)
        {
            string sIssueType;
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "select IssueType from IPOIssues (nolock) where ExchSeg='" + EscSql(sExchSeg) + "' and IssueId='" + EscSql(sIssueId) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select IssueType from IPOIssues where ExchSeg='" + EscSql(sExchSeg) + "' and IssueId='" + EscSql(sIssueId) + "' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                if (dsRs.Tables[0].Rows.Count <= 0)
                    throw new Exception("Issue not found in IPOIssues.");

                // IssueType is returned as stored, without trimming.
                sIssueType = dsRs.Tables[0].Rows[0]["IssueType"].ToString();
                return sIssueType;
            }
            catch (Exception e)
            {
                throw new Exception("[GetIPOIssueType]: " + e.Message);
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }
        }

        /// <summary>
        /// True when IPOOrderMrv already has this BidNo for the IPO account, issue and segment
        /// under any application number; AppNo is not part of the test.
        /// </summary>
        internal static bool IsDupIPOBid(string sIPOAccountId, string sIssueId, int iBidNo, string sExchSeg)
        {
            bool bRet;
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "select 1 from IPOOrderMrv (nolock) where BidNo=" + iBidNo.ToString() + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueId='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select 1 from IPOOrderMrv where BidNo=" + iBidNo.ToString() + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueId='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                if (dsRs.Tables[0].Rows.Count > 0)
                    bRet = true;
                else
                    bRet = false;

                return bRet;
            }
            catch (Exception e)
            {
                throw new Exception("[IsDupIPOBid]: " + e.Message);
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the next application number inside the broker's allotted range for an issue and
        /// segment. It reads the range, takes the highest AppNo already used by that broker's
        /// orders, lifts it to start-1 when it lies below the range, and adds one. For a range
        /// 5000-5999, no orders give max 0, lifted to 4999, so 5000 is returned; a max of 5123
        /// gives 5124; a max of 5999 or more raises the exhausted error. Nothing is written here;
        /// the next call reads the maximum afresh.
        /// </summary>
        internal static long GenNewBrokerAppNo(string sBroker, string sIssueId, string sExchSeg)
        {
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "select AppNoStart,AppNoEnd from BrokerAppNoRanges (nolock) where Broker='" + EscSql(sBroker) + "' and IssueId='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select AppNoStart,AppNoEnd from BrokerAppNoRanges where Broker='" + EscSql(sBroker) + "' and IssueId='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                // Without a range row there is nothing to allocate from, so the call fails; if
                // several rows exist only the first range is used.
                if (dsRs.Tables[0].Rows.Count <= 0)
                    throw new Exception("AppNo Range not found for the Broker-Issue combination in BrokerAppNoRanges.");

                DataRow oRow = dsRs.Tables[0].Rows[0];
                // Parsed from the cell text; a NULL start or end gives an empty string, which
                // fails here and is reported under the method's prefix.
                long lAppNoStart = long.Parse(oRow["AppNoStart"].ToString());
                long lAppNoEnd = long.Parse(oRow["AppNoEnd"].ToString());

                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        // Rows whose ClientId equals PANNo1 are left out of the max, so their
                        // AppNo values never advance this broker's counter; rows where either
                        // column is NULL are also left out, since <> with NULL is not true.
                        sSql = "select case when max(AppNo) is null then 0 else max(AppNo) end MaxAppNo from IPOOrderMrv (nolock) where Broker='" + EscSql(sBroker) + "' and ExchSeg='" + EscSql(sExchSeg) + "' and IssueId='" + EscSql(sIssueId) + "' and ClientId<>PANNo1 ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select case when max(AppNo) is null then 0 else max(AppNo) end MaxAppNo from IPOOrderMrv where Broker='" + EscSql(sBroker) + "' and ExchSeg='" + EscSql(sExchSeg) + "' and IssueId='" + EscSql(sIssueId) + "' and ClientId<>PANNo1 ";
                        break;
                }


                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                // The CASE returns 0 when nothing matches, and an aggregate always yields one row,
                // so the empty case reaches the range logic below as 0.
                if (dsRs.Tables[0].Rows.Count <= 0)
                    throw new Exception("Could not fetch Max AppNo for the Broker-Issue combination from IPOOrderMrv.");

                long lMaxAppNo = long.Parse(dsRs.Tables[0].Rows[0]["MaxAppNo"].ToString());
                // Covers both an empty history (max 0) and numbers used below the range, so
                // numbering starts at AppNoStart.
                if (lMaxAppNo < lAppNoStart)
                    lMaxAppNo = lAppNoStart - 1;

                long lNewAppNo;
                // Strict less-than: the last number issued is AppNoEnd itself, reached when the
                // max is AppNoEnd-1. A range whose start exceeds its end is reported as exhausted
                // immediately.
                if (lMaxAppNo < lAppNoEnd)
                    lNewAppNo = lMaxAppNo + 1;
                else
                    throw new Exception("The AppNo range for the Broker-Issue combination has exhausted.");

                return lNewAppNo;
            }
            catch (Exception e)
            {
                throw new Exception("[GenNewBrokerAppNo]: " + e.Message);
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the highest AppNo stored for this bid key and broker, or 0 when the bid does not
        /// exist. The max aggregate always yields one row, so a missing bid shows up as 0 rather
        /// than as the exception below.
        /// </summary>
        internal static long GetBidBrokerAppNo(string sBroker, string sIPOAccountId, string sIssueId, int iBidNo, string sExchSeg)
        {
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "select case when max(AppNo) is null then 0 else max(AppNo) end MaxBidAppNo from IPOOrderMrv (nolock) where BidNo=" + iBidNo.ToString() + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueId='" + EscSql(sIssueId) + "' and Broker='" + EscSql(sBroker) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select case when max(AppNo) is null then 0 else max(AppNo) end MaxBidAppNo from IPOOrderMrv where BidNo=" + iBidNo.ToString() + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueId='" + EscSql(sIssueId) + "' and Broker='" + EscSql(sBroker) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                if (dsRs.Tables[0].Rows.Count <= 0)
                    throw new Exception("Could not fetch existing AppNo for the order from IPOOrderMrv.");

                return long.Parse(dsRs.Tables[0].Rows[0]["MaxBidAppNo"].ToString());
            }
            catch (Exception e)
            {
                throw new Exception("[GetBidBrokerAppNo]: " + e.Message);
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the AlphaAppNo text of the first row for this bid key and broker; unlike
        /// GetBidBrokerAppNo, a missing bid raises an exception instead of returning a default.
        /// </summary>
        internal static string GetBidBrokerAlphaAppNo(string sBroker, string sIPOAccountId, string sIssueId, int iBidNo, string sExchSeg)
        {
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "select AlphaAppNo from IPOOrderMrv (nolock) where BidNo=" + iBidNo.ToString() + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueId='" + EscSql(sIssueId) + "' and Broker='" + EscSql(sBroker) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select AlphaAppNo from IPOOrderMrv where BidNo=" + iBidNo.ToString() + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueId='" + EscSql(sIssueId) + "' and Broker='" + EscSql(sBroker) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                if (dsRs.Tables[0].Rows.Count <= 0)
                    throw new Exception("Could not fetch existing AlphaAppNo for the order from IPOOrderMrv.");

                return dsRs.Tables[0].Rows[0]["AlphaAppNo"].ToString();
            }
            catch (Exception e)
            {
                throw new Exception("[GetBidBrokerAlphaAppNo]: " + e.Message);
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }
        }

        /// <summary>
        /// True only when the row with exactly this AppNo, BidNo, account, issue and segment exists
        /// and its Status is in sIPOReplaceableStats. That list holds the rejections, 'adapter
        /// failure', 'failure', 'reject', 'cancelled' and 'lapsed'; any other status, such as
        /// 'open' or 'open pending', gives false, and so does a missing row.
        /// </summary>
        internal static bool IsBidReplaceable(string sIPOAccountId, string sIssueId, int iBidNo, long lAppNo, string sExchSeg)
        {
            bool bRet = false;
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        // The status list is pasted in as SQL text, so sIPOReplaceableStats must
                        // remain a comma-separated list of single-quoted values.
                        sSql = "select case when Status in (" + sIPOReplaceableStats + ") then 'Y' else 'N' end Replaceable from IPOOrderMrv (nolock) where AppNo=" + lAppNo.ToString() + " and BidNo=" + iBidNo.ToString() + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueId='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select case when Status in (" + sIPOReplaceableStats + ") then 'Y' else 'N' end Replaceable from IPOOrderMrv where AppNo=" + lAppNo.ToString() + " and BidNo=" + iBidNo.ToString() + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueId='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                // Any value other than 'Y', including no row at all, leaves bRet at its initial
                // false.
                if (dsRs.Tables[0].Rows.Count > 0)
                    if (dsRs.Tables[0].Rows[0]["Replaceable"].ToString() == "Y")
                        bRet = true;

                return bRet;
            }
            catch (Exception e)
            {
                throw new Exception("[IsBidReplaceable]: " + e.Message);
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }

        }

        /// <summary>
        /// Highest NestOrderNumber across all rows of this bid key, whatever their AppNo; 0 when
        /// the bid has no rows, since the CASE replaces the NULL max.
        /// </summary>
        internal static long GetBidNestOrderNo(string sIPOAccountId, string sIssueId, int iBidNo, string sExchSeg)
        {
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "select case when max(NestOrderNumber) is null then 0 else max(NestOrderNumber) end MaxBidNestOrdNo from IPOOrderMrv (nolock) where BidNo=" + iBidNo.ToString() + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueId='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select case when max(NestOrderNumber) is null then 0 else max(NestOrderNumber) end MaxBidNestOrdNo from IPOOrderMrv where BidNo=" + iBidNo.ToString() + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueId='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                if (dsRs.Tables[0].Rows.Count <= 0)
                    throw new Exception("Could not fetch existing NestOrderNo for the order from IPOOrderMrv.");

                return long.Parse(dsRs.Tables[0].Rows[0]["MaxBidNestOrdNo"].ToString());
            }
            catch (Exception e)
            {
                throw new Exception("[GetBidNestOrderNo]: " + e.Message);
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns SeqNo for the row with this exact key. With no matching row the Rows[0] access
        /// throws, and the caller sees "[GetIPOBidSeqNo]: " followed by the indexing error's
        /// message; with several rows the first one's SeqNo is returned.
        /// </summary>
        internal static long GetIPOBidSeqNo(string sIPOAccountId, string sIssueId, long lAppNo, int iBidNo, string sExchSeg)
        {
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "select SeqNo from IPOOrderMrv (nolock) where AppNo=" + lAppNo.ToString() + " and BidNo=" + iBidNo.ToString() + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueId='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select SeqNo from IPOOrderMrv where AppNo=" + lAppNo.ToString() + " and BidNo=" + iBidNo.ToString() + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueId='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                int iRows = dsRs.Tables[0].Rows.Count;

                // Parsed as long from the cell text, so a NULL SeqNo also fails with a parse error
                // under the same prefix.
                return long.Parse(dsRs.Tables[0].Rows[0]["SeqNo"].ToString());
            }
            catch (Exception e)
            {
                throw new Exception("[GetIPOBidSeqNo]: " + e.Message);
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }

        }

        /// <summary>
        /// Removes the live row for the exact bid key; rows already copied to IPOOrderHist remain.
        /// Both dialects run the same statement, since a delete carries no lock hint. There is no
        /// try/catch, so database errors reach the caller without a method prefix, and the number
        /// of rows removed is not checked.
        /// </summary>
        internal static void DeleteIPOExistingBid(long lAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sExchSeg)
        {
            string sSql = "";

            switch (MDBOps.oDBType)
            {
                case MultiDBAptr.MDBType.MSSQL:
                    sSql = "delete from IPOOrderMrv where AppNo=" + lAppNo.ToString() + " and BidNo=" + iBidNo.ToString() + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueId='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                    break;
                case MultiDBAptr.MDBType.MySQL:
                    sSql = "delete from IPOOrderMrv where AppNo=" + lAppNo.ToString() + " and BidNo=" + iBidNo.ToString() + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueId='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                    break;
            }

            MDBOps.ExecNonSelect(CommandType.Text, sSql);

        }

        /// <summary>
        /// Copies the live row or rows of a bid key into IPOOrderHist with select *, which requires
        /// IPOOrderHist to have the same columns in the same order as IPOOrderMrv. Callers run it
        /// right after their update so the copy carries the new Status and SeqNo; it adds nothing
        /// if the key has no live row.
        /// </summary>
        internal static void InsertIPOOrderHist(long lAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sExchSeg)
        {
            string sSql = "";

            switch (MDBOps.oDBType)
            {
                case MultiDBAptr.MDBType.MSSQL:
                    sSql = "insert into IPOOrderHist select * from IPOOrderMrv (nolock) where AppNo=" + lAppNo.ToString() + " and BidNo=" + iBidNo.ToString() + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                    break;
                case MultiDBAptr.MDBType.MySQL:
                    sSql = "insert into IPOOrderHist select * from IPOOrderMrv where AppNo=" + lAppNo.ToString() + " and BidNo=" + iBidNo.ToString() + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                    break;
            }

            MDBOps.ExecNonSelect(CommandType.Text, sSql);

        }

        /// <summary>
        /// Sets a bid's Status to any given text, stamps DtTime with the database clock and adds
        /// one to SeqNo, then copies the row to history. For instance, a row at SeqNo 3 in 'open
        /// pending' moved to 'open' becomes SeqNo 4 and gains a history row with SeqNo 4 and status
        /// 'open'.
        /// </summary>
        internal static void UpdateIPOAdHocStatus(long lAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sExchSeg, string sNewStatus)
        {
            string sSql = "";

            switch (MDBOps.oDBType)
            {
                case MultiDBAptr.MDBType.MSSQL:
                    sSql = "update IPOOrderMrv set DtTime=getdate(),SeqNo=SeqNo+1,Status='" + EscSql(sNewStatus) + "' where AppNo=" + lAppNo.ToString() + " and BidNo=" + iBidNo.ToString() + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                    break;
                case MultiDBAptr.MDBType.MySQL:
                    sSql = "update IPOOrderMrv set DtTime=now(),SeqNo=SeqNo+1,Status='" + EscSql(sNewStatus) + "' where AppNo=" + lAppNo.ToString() + " and BidNo=" + iBidNo.ToString() + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                    break;
            }

            MDBOps.ExecNonSelect(CommandType.Text, sSql);

            // The copy must follow the update; reversing them would record the old status under
            // the old SeqNo.
            InsertIPOOrderHist(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg);
        }

        /// <summary>
        /// Unlike InsertIPOOrderHist, the key has no BidNo or IPOAccountId, so every live row
        /// sharing this AppNo, issue and segment is copied to history.
        /// </summary>
        internal static void InsertIPOASBAStatusHist(string sExchSeg, string sIssueId, long lAppNo)
        {
            string sSql = "";

            switch (MDBOps.oDBType)
            {
                case MultiDBAptr.MDBType.MSSQL:
                    sSql = "insert into IPOOrderHist select * from IPOOrderMrv (nolock) where AppNo=" + lAppNo.ToString() + " and IssueId='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                    break;
                case MultiDBAptr.MDBType.MySQL:
                    sSql = "insert into IPOOrderHist select * from IPOOrderMrv where AppNo=" + lAppNo.ToString() + " and IssueId='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                    break;
            }

            MDBOps.ExecNonSelect(CommandType.Text, sSql);

        }

        /// <summary>
        /// Writes ASBA status, rejection reason and amount onto every bid row of one application
        /// (AppNo, issue, segment), bumping each row's SeqNo, then copies those rows to history.
        /// dASBAAmt enters the SQL through double.ToString(), which uses the current culture's
        /// number format.
        /// </summary>
        internal static void UpdateIPOASBAStatus(string sExchSeg, string sIssueId, long lAppNo, string sASBAStatus, string sASBARejReason, double dASBAAmt)
        {
            string sSql = "";

            switch (MDBOps.oDBType)
            {
                case MultiDBAptr.MDBType.MSSQL:
                    sSql = "update IPOOrderMrv set DtTime=getdate(),SeqNo=SeqNo+1,ASBAStatus='" + EscSql(sASBAStatus) + "', ASBARejReason='" + EscSql(sASBARejReason) + "', ASBAAmt=" + dASBAAmt.ToString() + " where AppNo=" + lAppNo.ToString() + " and IssueId='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                    break;
                case MultiDBAptr.MDBType.MySQL:
                    sSql = "update IPOOrderMrv set DtTime=now(),SeqNo=SeqNo+1,ASBAStatus='" + EscSql(sASBAStatus) + "', ASBARejReason='" + EscSql(sASBARejReason) + "', ASBAAmt=" + dASBAAmt.ToString() + " where AppNo=" + lAppNo.ToString() + " and IssueId='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                    break;
            }

            MDBOps.ExecNonSelect(CommandType.Text, sSql);

            InsertIPOASBAStatusHist(sExchSeg, sIssueId, lAppNo);
        }

        /// <summary>
        /// Queues one SET, MODIFY or CANCEL request for a bid. It first moves the bid to 'open
        /// pending', 'modify pending' or 'cancel pending' with a history row, then builds the
        /// request from sDataString, a "~"-joined bid row, plus the address, city and pin code
        /// passed separately. The request goes to EngADPTR.oEngine with an AdapterRequestCB holding
        /// the bid key and action, and is logged afterwards. Any failure is rethrown with the
        /// "[SendIPOOrderToAdptr]" prefix; a failure after the status update leaves the pending
        /// status in place.
        /// </summary>
        internal static void SendIPOOrderToAdptr(string sAction, long lAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sExchSeg, string sDataString, string sAddress, string sCity, string sPinCode, string sPreviousStatus, string sLogMethodName)
        {
            try
            {
                //sAction = SET/MODIFY/CANCEL
                string sReqType = CGeneral.GetCol(sDataString, "~", 8);
                string sNewStatus = "";
                string sAdptrReqName = "";
                string sMAID = "";
                // The action decides the pending status and the request family; the segment then
                // picks the nse_ipo or bse_ipo request name and the column used for sMAID.
                switch (sAction)
                {
                    case "SET":
                        sNewStatus = "open pending";
                        // sMAID comes from column 18 for nse_ipo and column 73 for bse_ipo; in the
                        // GetIPODataString layout, counted from 1, these are Symbol and
                        // BSEScripCode. Any other segment leaves both the request name and sMAID
                        // empty.
                        if (sExchSeg == "nse_ipo")
                        {
                            sAdptrReqName = "nse_ipo_put_order_" + sReqType;
                            sMAID = CGeneral.GetCol(sDataString, "~", 18);
                        }
                        if (sExchSeg == "bse_ipo")
                        {
                            sAdptrReqName = "bse_ipo_put_order_" + sReqType;
                            sMAID = CGeneral.GetCol(sDataString, "~", 73);
                        }
                        break;
                    case "MODIFY":
                        sNewStatus = "modify pending";
                        if (sExchSeg == "nse_ipo")
                        {
                            sAdptrReqName = "nse_ipo_modify_order_" + sReqType;
                            sMAID = CGeneral.GetCol(sDataString, "~", 18);
                        }
                        if (sExchSeg == "bse_ipo")
                        {
                            sAdptrReqName = "bse_ipo_modify_order_" + sReqType;
                            sMAID = CGeneral.GetCol(sDataString, "~", 73);
                        }
                        break;
                    case "CANCEL":
                        sNewStatus = "cancel pending";
                        if (sExchSeg == "nse_ipo")
                        {
                            sAdptrReqName = "nse_ipo_cancel_order_" + sReqType;
                            sMAID = CGeneral.GetCol(sDataString, "~", 18);
                        }
                        if (sExchSeg == "bse_ipo")
                        {
                            sAdptrReqName = "bse_ipo_cancel_order_" + sReqType;
                            sMAID = CGeneral.GetCol(sDataString, "~", 73);
                        }
                        break;
                    default:
                        // Thrown before any database write, so an invalid action leaves the bid
                        // unchanged.
                        throw new Exception("Invalid Action (" + sAction + ")");
                }

                // The pending status and its history row are written before the request is queued,
                // so a reply processed after AddRq finds the bid already in the pending status.
                UpdateIPOAdHocStatus(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, sNewStatus);

                // oRefCookie stays null; the bid key and action travel in oRqCB instead.
                object oRefCookie = null;

                // Filled with the bid key and the action so that they accompany the request
                // through AddRq.
                AdapterRequestCB oRqCB = new AdapterRequestCB();
                oRqCB.lAppNo = lAppNo;
                oRqCB.iBidNo = iBidNo;
                oRqCB.sIPOAccountId = sIPOAccountId;
                oRqCB.sIssueId = sIssueId;
                oRqCB.sExchSeg = sExchSeg;
                oRqCB.sAction = sAction;

                // The request is created by name; with an unrecognised segment that name is the
                // empty string.
                WrpRequest oReq = new WrpRequest(sAdptrReqName);
                WrpMsg oReqMsg = oReq.GetRqMsg();

                // Tags 3, 10610, 64820, 64825, 50110 and 49238 are the ones ProcessIPOOrderUpdates
                // reads back as SymbolName, Series, AlphaAppNo, BeneficiaryId, BidNo and
                // ExchOrderNo to find the bid, so their source columns 19, 20, 67, 12, 42 and 33
                // must stay aligned with the data string layout.
                oReqMsg.MsgAddDataString(3, CGeneral.GetCol(sDataString, "~", 19));
                oReqMsg.MsgAddDataString(10610, CGeneral.GetCol(sDataString, "~", 20));
                oReqMsg.MsgAddDataString(64820, CGeneral.GetCol(sDataString, "~", 67));
                // Column 67 is sent under both 64820 and 64821.
                oReqMsg.MsgAddDataString(64821, CGeneral.GetCol(sDataString, "~", 67));
                oReqMsg.MsgAddDataString(64825, CGeneral.GetCol(sDataString, "~", 12));
                oReqMsg.MsgAddDataString(12003, CGeneral.GetCol(sDataString, "~", 21));
                oReqMsg.MsgAddDataString(12004, CGeneral.GetCol(sDataString, "~", 22));
                // Column 23 is multiplied by 100 before sending, so 125.5 goes out as "12550";
                // column 24 is scaled the same way under tag 54043. Each must parse as a double or
                // the send fails after the status update.
                oReqMsg.MsgAddDataString(10306, (double.Parse(CGeneral.GetCol(sDataString, "~", 23)) * 100).ToString());
                oReqMsg.MsgAddDataString(12008, CGeneral.GetCol(sDataString, "~", 38));
                oReqMsg.MsgAddDataString(54103, CGeneral.GetCol(sDataString, "~", 27));
                oReqMsg.MsgAddDataString(13034, CGeneral.GetCol(sDataString, "~", 5));
                oReqMsg.MsgAddDataString(64921, CGeneral.GetCol(sDataString, "~", 10));
                oReqMsg.MsgAddDataString(64922, CGeneral.GetCol(sDataString, "~", 11));
                oReqMsg.MsgAddDataString(54002, CGeneral.GetCol(sDataString, "~", 4));
                oReqMsg.MsgAddDataString(64027, CGeneral.GetCol(sDataString, "~", 6));
                oReqMsg.MsgAddDataString(54056, CGeneral.GetCol(sDataString, "~", 37));
                oReqMsg.MsgAddDataString(50110, CGeneral.GetCol(sDataString, "~", 42));
                // The issue type is looked up live, using columns 17 and 39 as issue id and
                // segment; these match IssueID and ExchSeg in the GetIPODataString layout.
                oReqMsg.MsgAddDataString(63017, GetIPOIssueType(CGeneral.GetCol(sDataString, "~", 17), CGeneral.GetCol(sDataString, "~", 39)));
                oReqMsg.MsgAddDataString(54001, CGeneral.GetCol(sDataString, "~", 3));
                oReqMsg.MsgAddDataString(64916, CGeneral.GetCol(sDataString, "~", 46));
                oReqMsg.MsgAddDataString(10615, CGeneral.GetCol(sDataString, "~", 41));
                // sMAID was chosen per segment in the switch above and is empty for any other
                // segment.
                oReqMsg.MsgAddDataString(10100, sMAID);
                oReqMsg.MsgAddDataString(63058, CGeneral.GetCol(sDataString, "~", 25));
                oReqMsg.MsgAddDataString(64967, CGeneral.GetCol(sDataString, "~", 9));
                oReqMsg.MsgAddDataString(64839, CGeneral.GetCol(sDataString, "~", 47));
                // Tags 21, 22 and 23 carry text forms produced by CGeneral: column 22 in words,
                // columns 23 and 24 in currency format; each column must parse as a double.
                oReqMsg.MsgAddDataString(21, CGeneral.ToWords(double.Parse(CGeneral.GetCol(sDataString, "~", 22))));
                oReqMsg.MsgAddDataString(22, CGeneral.ToCurrency(double.Parse(CGeneral.GetCol(sDataString, "~", 23))));
                oReqMsg.MsgAddDataString(54043, (double.Parse(CGeneral.GetCol(sDataString, "~", 24)) * 100).ToString());
                oReqMsg.MsgAddDataString(23, CGeneral.ToCurrency(double.Parse(CGeneral.GetCol(sDataString, "~", 24))));
                oReqMsg.MsgAddDataString(64864, CGeneral.GetCol(sDataString, "~", 50));
                oReqMsg.MsgAddDataString(64865, CGeneral.GetCol(sDataString, "~", 51));
                oReqMsg.MsgAddDataString(64867, CGeneral.GetCol(sDataString, "~", 52));
                oReqMsg.MsgAddDataString(64868, CGeneral.GetCol(sDataString, "~", 53));
                oReqMsg.MsgAddDataString(64765, CGeneral.GetCol(sDataString, "~", 54));
                // Address, city and pin code come from the caller's arguments, not from the data
                // string.
                oReqMsg.MsgAddDataString(10046, sAddress);
                oReqMsg.MsgAddDataString(44513, sCity);
                oReqMsg.MsgAddDataString(49023, sPinCode);
                oReqMsg.MsgAddDataString(10102, CGeneral.GetCol(sDataString, "~", 55));
                oReqMsg.MsgAddDataString(64932, CGeneral.GetCol(sDataString, "~", 56));
                oReqMsg.MsgAddDataString(64933, CGeneral.GetCol(sDataString, "~", 57));
                oReqMsg.MsgAddDataString(64836, CGeneral.GetCol(sDataString, "~", 58));
                oReqMsg.MsgAddDataString(64930, CGeneral.GetCol(sDataString, "~", 59));
                oReqMsg.MsgAddDataString(64929, CGeneral.GetCol(sDataString, "~", 60));
                oReqMsg.MsgAddDataString(64928, CGeneral.GetCol(sDataString, "~", 61));
                oReqMsg.MsgAddDataString(64953, CGeneral.GetCol(sDataString, "~", 13));
                oReqMsg.MsgAddDataString(64911, CGeneral.GetCol(sDataString, "~", 14));
                oReqMsg.MsgAddDataString(64969, CGeneral.GetCol(sDataString, "~", 15));
                oReqMsg.MsgAddDataString(64954, CGeneral.GetCol(sDataString, "~", 16));
                // Only MODIFY and CANCEL add columns 33 to 36 and the previous status; a SET
                // request omits these tags entirely.
                if ((sAction == "MODIFY") || (sAction == "CANCEL"))
                {
                    oReqMsg.MsgAddDataString(49238, CGeneral.GetCol(sDataString, "~", 33));
                    oReqMsg.MsgAddDataString(64750, CGeneral.GetCol(sDataString, "~", 34));
                    oReqMsg.MsgAddDataString(10327, CGeneral.GetCol(sDataString, "~", 35));
                    oReqMsg.MsgAddDataString(10326, CGeneral.GetCol(sDataString, "~", 36));
                    // sPreviousStatus comes from the caller, not from the data string.
                    oReqMsg.MsgAddDataString(10303, sPreviousStatus);
                }

                // Logging happens only after AddRq returns, so a request whose AddRq call throws
                // is not logged as sent.
                EngADPTR.oEngine.AddRq(oReqMsg, oRqCB, oRefCookie);

                CGeneral.LogReqSent(oReqMsg, sLogMethodName);

            }
            catch (Exception e)
            {
                throw new Exception("[SendIPOOrderToAdptr]: " + e.Message);
            }
        }

        /// <summary>
        /// Returns one live bid row as a "~"-joined string of 75 columns, or an empty string when
        /// the key matches nothing. The sibling GetIPODataStringAdptr keeps the same 75 positions,
        /// and ProcessIPOOrderUpdates reads AppNo, IPOAccountId, IssueID and ExchUser at 40, 66, 17
        /// and 8 from it, so a column added or moved in either select list shifts every later
        /// position and both must change together.
        /// </summary>
        internal static string GetIPODataString(string sAlphaAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sExchSeg)
        {
            string sMsg = "";
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                string sAppDate = "";
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        // Style 103 and '%d/%m/%Y' both render AppDate as day/month/four-digit
                        // year, so the two dialects give the same text.
                        sAppDate = "convert(varchar,AppDate,103) AppDate";
                        // CutOff appears twice: position 26 is the raw column and position 38 the
                        // derived 'MKT' or 'L'. The five empty literals before BSEScripCode keep
                        // it at position 73.
                        sSql = "select UserId,Broker,ClientID,ClientName,Category,LocationId,RouteToRMS,ExchUser,DPType,DPID,DPName,BeneficiaryId,BankAccountNo,BankName,BankBranch,BankAddress,IssueID,Symbol,SymbolName,Series,TransactionType,QuanToFill,PriceToFill,Amount,OrderType,CutOff,MarginRate,MinQty,MultQty,LowBand,HighBand,RefundType,ExchOrderNo,ExchOrderUpdateTime,ReportDate,ReportTime,CustomerFirm,case when CutOff='Y' then 'MKT' else 'L' end CutOff,ExchSeg,AppNo," + sAppDate + ",BidNo,SeqNo,Status,case when RMSAmount is null then 0 else RMSAmount end RMSAmount,PANNo1,RTGSCode,ClientId2,ClientId3,ClientName2,ClientName3,PANNo2,PANNo3,SubBroker,Age1,Age2,Age3,ChequeOrDD,ChequeNo,ChequeBranch,ChequePayableTo,NestOrderNumber,PrevAdptrStat,IPORMSPrice,IPORMSAmt,IPOAccountId,AlphaAppNo,'','','','','',BSEScripCode,OrderGenerationType,OrderDuration from IPOOrderMrv (nolock) where AlphaAppNo='" + EscSql(sAlphaAppNo) + "' and BidNo=" + iBidNo.ToString() + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sAppDate = "date_format(AppDate,'%d/%m/%Y') AppDate";
                        sSql = "select UserId,Broker,ClientID,ClientName,Category,LocationId,RouteToRMS,ExchUser,DPType,DPID,DPName,BeneficiaryId,BankAccountNo,BankName,BankBranch,BankAddress,IssueID,Symbol,SymbolName,Series,TransactionType,QuanToFill,PriceToFill,Amount,OrderType,CutOff,MarginRate,MinQty,MultQty,LowBand,HighBand,RefundType,ExchOrderNo,ExchOrderUpdateTime,ReportDate,ReportTime,CustomerFirm,case when CutOff='Y' then 'MKT' else 'L' end CutOff,ExchSeg,AppNo," + sAppDate + ",BidNo,SeqNo,Status,case when RMSAmount is null then 0 else RMSAmount end RMSAmount,PANNo1,RTGSCode,ClientId2,ClientId3,ClientName2,ClientName3,PANNo2,PANNo3,SubBroker,Age1,Age2,Age3,ChequeOrDD,ChequeNo,ChequeBranch,ChequePayableTo,NestOrderNumber,PrevAdptrStat,IPORMSPrice,IPORMSAmt,IPOAccountId,AlphaAppNo,'','','','','',BSEScripCode,OrderGenerationType,OrderDuration from IPOOrderMrv where AlphaAppNo='" + EscSql(sAlphaAppNo) + "' and BidNo=" + iBidNo.ToString() + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                int iRows = dsRs.Tables[0].Rows.Count;
                int iColumns = dsRs.Tables[0].Columns.Count;

                // Cells are read by index, so the duplicate CutOff name does not matter, and NULL
                // cells become empty fields: three cells a, NULL and c give "a~~c", with no
                // trailing separator. If several rows match, only the first is used.
                if (iRows > 0)
                {
                    DataRow oRow = dsRs.Tables[0].Rows[0];
                    // iLessOneCol is the index of the last column; the loop appends a separator
                    // after every earlier cell, and the last cell is appended without one.
                    int iLessOneCol = iColumns - 1;
                    for (int iCol = 0; iCol < iLessOneCol; iCol++)
                    {
                        sMsg = sMsg + oRow[iCol].ToString() + "~";
                    }
                    sMsg = sMsg + oRow[iLessOneCol].ToString();
                }
                else
                    sMsg = "";
                return sMsg;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }
        }

        /// <summary>
        /// Same 75-column layout as GetIPODataString, but keyed on values an adapter reply carries
        /// (AlphaAppNo, BidNo, BeneficiaryId, SymbolName, Series, segment) instead of IPO account
        /// and issue. Positions 35 and 36 are empty literals in place of ReportDate and ReportTime,
        /// and AppDate is returned unformatted, so its text follows the DataSet's own
        /// date-to-string conversion.
        /// </summary>
        internal static string GetIPODataStringAdptr(string sAlphaAppNo, int iBidNo, string sBeneficiaryId, string sSymbolName, string sSeries, string sExchSeg)
        {
            string sMsg = "";
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        // If the reply key matches several rows, only the first is serialised
                        // below.
                        sSql = "select UserId,Broker,ClientID,ClientName,Category,LocationId,RouteToRMS,ExchUser,DPType,DPID,DPName,BeneficiaryId,BankAccountNo,BankName,BankBranch,BankAddress,IssueID,Symbol,SymbolName,Series,TransactionType,QuanToFill,PriceToFill,Amount,OrderType,CutOff,MarginRate,MinQty,MultQty,LowBand,HighBand,RefundType,ExchOrderNo,ExchOrderUpdateTime,'','',CustomerFirm,case when CutOff='Y' then 'MKT' else 'L' end CutOff,ExchSeg,AppNo,AppDate,BidNo,SeqNo,Status,case when RMSAmount is null then 0 else RMSAmount end RMSAmount,PANNo1,RTGSCode,ClientId2,ClientId3,ClientName2,ClientName3,PANNo2,PANNo3,SubBroker,Age1,Age2,Age3,ChequeOrDD,ChequeNo,ChequeBranch,ChequePayableTo,NestOrderNumber,PrevAdptrStat,IPORMSPrice,IPORMSAmt,IPOAccountId,AlphaAppNo,'','','','','',BSEScripCode,OrderGenerationType,OrderDuration from IPOOrderMrv (nolock) where AlphaAppNo='" + EscSql(sAlphaAppNo) + "' and BidNo=" + iBidNo.ToString() + " and BeneficiaryId='" + EscSql(sBeneficiaryId) + "' and SymbolName='" + EscSql(sSymbolName) + "' and Series='" + EscSql(sSeries) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select UserId,Broker,ClientID,ClientName,Category,LocationId,RouteToRMS,ExchUser,DPType,DPID,DPName,BeneficiaryId,BankAccountNo,BankName,BankBranch,BankAddress,IssueID,Symbol,SymbolName,Series,TransactionType,QuanToFill,PriceToFill,Amount,OrderType,CutOff,MarginRate,MinQty,MultQty,LowBand,HighBand,RefundType,ExchOrderNo,ExchOrderUpdateTime,'','',CustomerFirm,case when CutOff='Y' then 'MKT' else 'L' end CutOff,ExchSeg,AppNo,AppDate,BidNo,SeqNo,Status,case when RMSAmount is null then 0 else RMSAmount end RMSAmount,PANNo1,RTGSCode,ClientId2,ClientId3,ClientName2,ClientName3,PANNo2,PANNo3,SubBroker,Age1,Age2,Age3,ChequeOrDD,ChequeNo,ChequeBranch,ChequePayableTo,NestOrderNumber,PrevAdptrStat,IPORMSPrice,IPORMSAmt,IPOAccountId,AlphaAppNo,'','','','','',BSEScripCode,OrderGenerationType,OrderDuration from IPOOrderMrv where AlphaAppNo='" + EscSql(sAlphaAppNo) + "' and BidNo=" + iBidNo.ToString() + " and BeneficiaryId='" + EscSql(sBeneficiaryId) + "' and SymbolName='" + EscSql(sSymbolName) + "' and Series='" + EscSql(sSeries) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                int iRows = dsRs.Tables[0].Rows.Count;
                int iColumns = dsRs.Tables[0].Columns.Count;

                if (iRows > 0)
                {
                    DataRow oRow = dsRs.Tables[0].Rows[0];
                    int iLessOneCol = iColumns - 1;
                    for (int iCol = 0; iCol < iLessOneCol; iCol++)
                    {
                        sMsg = sMsg + oRow[iCol].ToString() + "~";
                    }
                    sMsg = sMsg + oRow[iLessOneCol].ToString();
                }
                else
                    sMsg = "";
                return sMsg;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }
        }

        /// <summary>
        /// Triggers after-market orders in one pass: each row with OrderGenerationType 'amo' and a
        /// status in sIPOAMOTriggerableStats moves to 'amo triggered' with OrderGenerationType and
        /// PrevAdptrStat cleared, and then the rows now in 'amo triggered' are copied to history.
        /// The triggered rows can then be fetched with GetIPOAMOTriggKeys. Each step has its own
        /// message, so the error shows whether the live update or the history copy failed.
        /// </summary>
        internal static void UpdateIPOAMOTriggStatus()
        {
            try
            {
                string sSql = "";

                try
                {
                    switch (MDBOps.oDBType)
                    {
                        case MultiDBAptr.MDBType.MSSQL:
                            // Clearing OrderGenerationType means a later run no longer selects
                            // these rows, so each order is triggered only once.
                            sSql = "update IPOOrderMrv set DtTime=getdate(),SeqNo=SeqNo+1,OrderGenerationType='',PrevAdptrStat='',Status='" + sAmoTriggeredStat + "' where Status in (" + sIPOAMOTriggerableStats + ") and OrderGenerationType='amo' ";
                            break;
                        case MultiDBAptr.MDBType.MySQL:
                            sSql = "update IPOOrderMrv set DtTime=now(),SeqNo=SeqNo+1,OrderGenerationType='',PrevAdptrStat='',Status='" + sAmoTriggeredStat + "' where Status in (" + sIPOAMOTriggerableStats + ") and OrderGenerationType='amo' ";
                            break;
                    }

                    MDBOps.ExecNonSelect(CommandType.Text, sSql);
                }
                catch (Exception e)
                {
                    throw new Exception("Counld not update IPOOrderMrv: " + e.Message);
                }

                try
                {
                    switch (MDBOps.oDBType)
                    {
                        case MultiDBAptr.MDBType.MSSQL:
                            // The history copy selects by status alone, so rows still in 'amo
                            // triggered' from an earlier run are copied again alongside the ones
                            // just changed.
                            sSql = "insert into IPOOrderHist select * from IPOOrderMrv (nolock) where Status='" + sAmoTriggeredStat + "' ";
                            break;
                        case MultiDBAptr.MDBType.MySQL:
                            sSql = "insert into IPOOrderHist select * from IPOOrderMrv where Status='" + sAmoTriggeredStat + "' ";
                            break;
                    }

                    MDBOps.ExecNonSelect(CommandType.Text, sSql);
                }
                catch (Exception e)
                {
                    throw new Exception("Counld not update IPOOrderHist: " + e.Message);
                }

            }
            catch (Exception e)
            {
                throw new Exception("[UpdateIPOAMOTriggStatus]: " + e.Message);
            }
        }

        /// <summary>
        /// Returns the keys (AlphaAppNo, BidNo, IPOAccountId, IssueId, ExchSeg) of all rows
        /// currently in 'amo triggered'; an empty table means there are none.
        /// </summary>
        internal static DataTable GetIPOAMOTriggKeys()
        {
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "select AlphaAppNo,BidNo,IPOAccountId,IssueId,ExchSeg from IPOOrderMrv (nolock) where Status='" + sAmoTriggeredStat + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select AlphaAppNo,BidNo,IPOAccountId,IssueId,ExchSeg from IPOOrderMrv where Status='" + sAmoTriggeredStat + "' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                // Copy() detaches the table from dsRs, which the finally block clears and disposes
                // before the caller receives the result.
                return dsRs.Tables[0].Copy();
            }
            catch (Exception e)
            {
                throw new Exception("[GetIPOAMOTriggKeys]: " + e.Message);
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }
        }

        /// <summary>
        /// Restores a bid's live row to its latest historical state whose Status is in
        /// sPrevOpenList, a quoted SQL list such as "'open'". It finds the highest such SeqNo in
        /// IPOOrderHist, reads that history row, writes its quantity, price, status and exchange
        /// fields back onto IPOOrderMrv with a fresh SeqNo, and copies to history again. For
        /// example, live SeqNo 7 in 'modify failure' with the last 'open' history at SeqNo 4
        /// becomes SeqNo 8 holding the SeqNo 4 values, plus history row 8.
        /// </summary>
        internal static void RevertIPOPreviousOpen(long lAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sPrevOpenList, string sExchSeg)
        {
            string sSql = "";

            DataSet dsRsDataSet = null;
            long lLastOpenSeqNo;
            DataSet dsRs = null;
            DataRow oRow = null;
            string sSql1 = "";

            try
            {
                try
                {
                    switch (MDBOps.oDBType)
                    {
                        case MultiDBAptr.MDBType.MSSQL:
                            // lAppNo and iBidNo are concatenated as numbers, and sPrevOpenList is
                            // inserted as SQL text inside IN (...).
                            sSql = "select case when max(SeqNo) is null then 0 else max(SeqNo) end LastOpenSeqNo from IPOOrderHist (nolock) where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' and Status in (" + sPrevOpenList + ") ";
                            break;
                        case MultiDBAptr.MDBType.MySQL:
                            sSql = "select case when max(SeqNo) is null then 0 else max(SeqNo) end LastOpenSeqNo from IPOOrderHist where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' and Status in (" + sPrevOpenList + ") ";
                            break;
                    }

                    dsRsDataSet = MDBOps.ExecSelect(CommandType.Text, sSql);

                    if (dsRsDataSet.Tables[0].Rows.Count > 0)
                        lLastOpenSeqNo = long.Parse(dsRsDataSet.Tables[0].Rows[0]["LastOpenSeqNo"].ToString());
                    else
                        lLastOpenSeqNo = 0;

                    // max() always returns a row, so 0 here is the no-match case; it becomes an
                    // error rather than a revert to nothing.
                    if (lLastOpenSeqNo <= 0)
                        throw new Exception("No data.");
                }
                catch (Exception e)
                {
                    throw new Exception("Could not get last open SeqNo: " + e.Message);
                }

                try
                {
                    switch (MDBOps.oDBType)
                    {
                        case MultiDBAptr.MDBType.MSSQL:
                            sSql1 = "select QuanToFill,PriceToFill,Amount,ReportType,Status,RMSAmount,Text,ExchOrderNo,ReportLevel,ReportDate,ReportTime,ReportSize,ExchangeTime,ExchOrderUpdateTime,ExchUsecs,LineInfo,ExchAccountId,ExchBrokerId,ExchBranchId,IPORMSPrice,IPORMSAmt,CutOff from IPOOrderHist (nolock) where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and SeqNo=" + lLastOpenSeqNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                            break;
                        case MultiDBAptr.MDBType.MySQL:
                            sSql1 = "select QuanToFill,PriceToFill,Amount,ReportType,Status,RMSAmount,Text,ExchOrderNo,ReportLevel,ReportDate,ReportTime,ReportSize,ExchangeTime,ExchOrderUpdateTime,ExchUsecs,LineInfo,ExchAccountId,ExchBrokerId,ExchBranchId,IPORMSPrice,IPORMSAmt,CutOff from IPOOrderHist where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and SeqNo=" + lLastOpenSeqNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                            break;
                    }

                    dsRs = MDBOps.ExecSelect(CommandType.Text, sSql1);

                    // The history row with that SeqNo must exist; otherwise the message becomes
                    // "Could not get data for the last open SeqNo: No data.".
                    if (dsRs.Tables[0].Rows.Count > 0)
                        oRow = dsRs.Tables[0].Rows[0];
                    else
                        throw new Exception("No data.");
                }
                catch (Exception e)
                {
                    throw new Exception("Could not get data for the last open SeqNo: " + e.Message);
                }

                try
                {
                    switch (MDBOps.oDBType)
                    {
                        case MultiDBAptr.MDBType.MSSQL:
                            // RMSAmount, Text and ReportSize are read from history but not written
                            // back, so the live row keeps its current values for those. Numeric
                            // columns go in unquoted, text columns through EscSql.
                            sSql = "update IPOOrderMrv set DtTime=getdate(), SeqNo=SeqNo+1, QuanToFill=" + oRow["QuanToFill"].ToString() + ",PriceToFill=" + oRow["PriceToFill"].ToString() + ",Amount=" + oRow["Amount"].ToString() + ",ReportType='" + EscSql(oRow["ReportType"].ToString()) + "',Status='" + EscSql(oRow["Status"].ToString()) + "',ExchOrderNo='" + EscSql(oRow["ExchOrderNo"].ToString()) + "',ReportLevel='" + EscSql(oRow["ReportLevel"].ToString()) + "',ReportDate='" + EscSql(oRow["ReportDate"].ToString()) + "',ReportTime='" + EscSql(oRow["ReportTime"].ToString()) + "',ExchangeTime='" + EscSql(oRow["ExchangeTime"].ToString()) + "',ExchOrderUpdateTime='" + EscSql(oRow["ExchOrderUpdateTime"].ToString()) + "',ExchUsecs='" + EscSql(oRow["ExchUsecs"].ToString()) + "',LineInfo='" + EscSql(oRow["LineInfo"].ToString()) + "',ExchAccountId='" + EscSql(oRow["ExchAccountId"].ToString()) + "',ExchBrokerId='" + EscSql(oRow["ExchBrokerId"].ToString()) + "',ExchBranchId='" + EscSql(oRow["ExchBranchId"].ToString()) + "',IPORMSPrice=" + oRow["IPORMSPrice"].ToString() + ",IPORMSAmt=" + oRow["IPORMSAmt"].ToString() + ",CutOff='" + EscSql(oRow["CutOff"].ToString()) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                            break;
                        case MultiDBAptr.MDBType.MySQL:
                            sSql = "update IPOOrderMrv set DtTime=now(), SeqNo=SeqNo+1, QuanToFill=" + oRow["QuanToFill"].ToString() + ",PriceToFill=" + oRow["PriceToFill"].ToString() + ",Amount=" + oRow["Amount"].ToString() + ",ReportType='" + EscSql(oRow["ReportType"].ToString()) + "',Status='" + EscSql(oRow["Status"].ToString()) + "',ExchOrderNo='" + EscSql(oRow["ExchOrderNo"].ToString()) + "',ReportLevel='" + EscSql(oRow["ReportLevel"].ToString()) + "',ReportDate='" + EscSql(oRow["ReportDate"].ToString()) + "',ReportTime='" + EscSql(oRow["ReportTime"].ToString()) + "',ExchangeTime='" + EscSql(oRow["ExchangeTime"].ToString()) + "',ExchOrderUpdateTime='" + EscSql(oRow["ExchOrderUpdateTime"].ToString()) + "',ExchUsecs='" + EscSql(oRow["ExchUsecs"].ToString()) + "',LineInfo='" + EscSql(oRow["LineInfo"].ToString()) + "',ExchAccountId='" + EscSql(oRow["ExchAccountId"].ToString()) + "',ExchBrokerId='" + EscSql(oRow["ExchBrokerId"].ToString()) + "',ExchBranchId='" + EscSql(oRow["ExchBranchId"].ToString()) + "',IPORMSPrice=" + oRow["IPORMSPrice"].ToString() + ",IPORMSAmt=" + oRow["IPORMSAmt"].ToString() + ",CutOff='" + EscSql(oRow["CutOff"].ToString()) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                            break;
                    }

                    MDBOps.ExecNonSelect(CommandType.Text, sSql);

                    // The restored state gets its own history row, so the trail shows the failure
                    // followed by the reverted status.
                    InsertIPOOrderHist(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg);

                }
                catch (Exception e)
                {
                    throw new Exception("Could not update the record to previous open state: " + e.Message);
                }
            }
            catch (Exception e)
            {
                throw new Exception("[RevertIPOPreviousOpen]: " + e.Message);
            }
            finally
            {
                // Both result sets are released here, whichever step failed.
                if (dsRsDataSet != null)
                {
                    dsRsDataSet.Clear();
                    dsRsDataSet.Dispose();
                }

                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }

        }

        /// <summary>
        /// Keeps one row per NSE exchange user with the last AppNo, BidNo and exchange time seen,
        /// for segment nse_ipo and for nse_cm (the end-of-reconciliation time). Other segments do
        /// nothing. Select then insert is not atomic, so two updates for a new user at once can
        /// both insert.
        /// </summary>
        internal static void UpdateIPOMidDayRecon(string sExchUserId, long lAppNo, int iBidNo, string sExchSeg, string sExchUsecs)
        {
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                if (sExchSeg == "nse_ipo" || sExchSeg == "nse_cm")
                {
                    switch (MDBOps.oDBType)
                    {
                        case MultiDBAptr.MDBType.MSSQL:
                            sSql = "select 1 from IPOMidDayRecon (nolock) where ExchUserId='" + EscSql(sExchUserId) + "' ";
                            break;
                        case MultiDBAptr.MDBType.MySQL:
                            sSql = "select 1 from IPOMidDayRecon where ExchUserId='" + EscSql(sExchUserId) + "' ";
                            break;
                    }

                    // Presence test only; the selected 1 is not read.
                    dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                    // An existing row is overwritten whatever ExchUsecs it holds, so it keeps the
                    // values of the most recent call, not the greatest ones.
                    if (dsRs.Tables[0].Rows.Count > 0)
                    {
                        switch (MDBOps.oDBType)
                        {
                            case MultiDBAptr.MDBType.MSSQL:
                                sSql = "update IPOMidDayRecon set AppNo=" + lAppNo.ToString() + ",BidNo=" + iBidNo.ToString() + ",ExchUsecs='" + EscSql(sExchUsecs) + "',DtTime=getdate() where ExchUserId='" + EscSql(sExchUserId) + "' ";
                                break;
                            case MultiDBAptr.MDBType.MySQL:
                                sSql = "update IPOMidDayRecon set AppNo=" + lAppNo.ToString() + ",BidNo=" + iBidNo.ToString() + ",ExchUsecs='" + EscSql(sExchUsecs) + "',DtTime=now() where ExchUserId='" + EscSql(sExchUserId) + "' ";
                                break;
                        }

                        MDBOps.ExecNonSelect(CommandType.Text, sSql);
                    }
                    else
                    {
                        switch (MDBOps.oDBType)
                        {
                            case MultiDBAptr.MDBType.MSSQL:
                                // DtTime comes from the database clock, through getdate() or
                                // now(), on both the insert and the update path.
                                sSql = "insert into IPOMidDayRecon (AppNo,BidNo,ExchUserId,ExchUsecs,DtTime) values (" + lAppNo.ToString() + "," + iBidNo.ToString() + ",'" + EscSql(sExchUserId) + "','" + EscSql(sExchUsecs) + "', getdate()) ";
                                break;
                            case MultiDBAptr.MDBType.MySQL:
                                sSql = "insert into IPOMidDayRecon (AppNo,BidNo,ExchUserId,ExchUsecs,DtTime) values (" + lAppNo.ToString() + "," + iBidNo.ToString() + ",'" + EscSql(sExchUserId) + "','" + EscSql(sExchUsecs) + "', now()) ";
                                break;
                        }

                        MDBOps.ExecNonSelect(CommandType.Text, sSql);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("[UpdateIPOMidDayRecon]: " + e.Message);
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }

        }

        /// <summary>
        /// Used by ProcessIPOOrderUpdates when a reply has no BidNo: returns the BidNo text of the
        /// first row with this exchange order number on the segment, and throws "No data." when
        /// there is none.
        /// </summary>
        internal static string GetIPOBidNoFromExchOrdNo(string sExchOrderNo, string sExchSeg)
        {
            string sRet;
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "select BidNo from IPOOrderMrv (nolock) where ExchOrderNo='" + EscSql(sExchOrderNo) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select BidNo from IPOOrderMrv where ExchOrderNo='" + EscSql(sExchOrderNo) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                if (dsRs.Tables[0].Rows.Count > 0)
                    sRet = dsRs.Tables[0].Rows[0]["BidNo"].ToString();
                else
                    throw new Exception("No data.");

                return sRet;
            }
            catch (Exception e)
            {
                throw new Exception("[GetIPOBidNoFromExchOrdNo]: " + e.Message);
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }
        }

        /// <summary>
        /// Same lookup returning BeneficiaryId, used when a reply has no beneficiary id; throws "No
        /// data." when the order number is unknown.
        /// </summary>
        internal static string GetIPOBenIdFromExchOrdNo(string sExchOrderNo, string sExchSeg)
        {
            string sRet;
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "select BeneficiaryId from IPOOrderMrv (nolock) where ExchOrderNo='" + EscSql(sExchOrderNo) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select BeneficiaryId from IPOOrderMrv where ExchOrderNo='" + EscSql(sExchOrderNo) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                if (dsRs.Tables[0].Rows.Count > 0)
                    sRet = dsRs.Tables[0].Rows[0]["BeneficiaryId"].ToString();
                else
                    throw new Exception("No data.");

                return sRet;
            }
            catch (Exception e)
            {
                throw new Exception("[GetIPOBenIdFromExchOrdNo]: " + e.Message);
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns AppNo as a long for the first row with this exchange order number. A non-numeric
        /// value gives "[GetIPOAppNoFromExchOrdNo]: Invalid AppNo in IPOOrderMrv: ..." while a
        /// missing order gives "[GetIPOAppNoFromExchOrdNo]: No data.".
        /// </summary>
        internal static long GetIPOAppNoFromExchOrdNo(string sExchOrderNo, string sExchSeg)
        {
            long lRet;
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "select AppNo from IPOOrderMrv (nolock) where ExchOrderNo='" + EscSql(sExchOrderNo) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select AppNo from IPOOrderMrv where ExchOrderNo='" + EscSql(sExchOrderNo) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                if (dsRs.Tables[0].Rows.Count > 0)
                {
                    try
                    {
                        lRet = long.Parse(dsRs.Tables[0].Rows[0]["AppNo"].ToString());
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Invalid AppNo in IPOOrderMrv: " + e.Message);
                    }
                }
                else
                    throw new Exception("No data.");

                return lRet;
            }
            catch (Exception e)
            {
                throw new Exception("[GetIPOAppNoFromExchOrdNo]: " + e.Message);
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }
        }

        /// <summary>
        /// Current Status text of the exact bid row, or an exception when the row is missing.
        /// UpdateIPOLapse calls it before its own update so it sees the status about to be
        /// replaced.
        /// </summary>
        internal static string GetIPOBidStatus(long lAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sExchSeg)
        {
            string sRet;
            string sSql = "";
            DataSet dsRs = null;

            try
            {
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "select Status from IPOOrderMrv (nolock) where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "select Status from IPOOrderMrv where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }

                dsRs = MDBOps.ExecSelect(CommandType.Text, sSql);

                if (dsRs.Tables[0].Rows.Count > 0)
                    sRet = dsRs.Tables[0].Rows[0]["Status"].ToString();
                else
                    throw new Exception("No data.");

                return sRet;
            }
            catch (Exception e)
            {
                throw new Exception("[GetIPOBidStatus]: " + e.Message);
            }
            finally
            {
                if (dsRs != null)
                {
                    dsRs.Clear();
                    dsRs.Dispose();
                }
            }
        }

        /// <summary>
        /// Records that the adapter refused a request: Status becomes 'adapter failure' with Text
        /// "Adapter error: " plus sText, then history is written, and for MODIFY or CANCEL the row
        /// is reverted to the latest status in sIPOPreviousOpenStats. For SET no revert happens;
        /// 'adapter failure' is in sIPOReplaceableStats, so IsBidReplaceable then reports the bid
        /// as replaceable.
        /// </summary>
        internal static void UpdateIPOAdptrError(long lAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sExchSeg, string sText, string sAction)
        {
            try
            {
                string sSql = "";
                string sNewStatus = "adapter failure";
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        // sText is escaped inside the literal after the fixed prefix, so Text
                        // reads "Adapter error: " followed by the adapter's message.
                        sSql = "update IPOOrderMrv set DtTime=getdate(),SeqNo=SeqNo+1,Status='" + sNewStatus + "',Text='Adapter error: " + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "update IPOOrderMrv set DtTime=now(),SeqNo=SeqNo+1,Status='" + sNewStatus + "',Text='Adapter error: " + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }
                MDBOps.ExecNonSelect(CommandType.Text, sSql);

                InsertIPOOrderHist(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg);

                // The failure row is already in history before the revert, and the revert's lookup
                // skips it because 'adapter failure' is not in sIPOPreviousOpenStats.
                if ((sAction == "MODIFY") || (sAction == "CANCEL"))
                    RevertIPOPreviousOpen(lAppNo, iBidNo, sIPOAccountId, sIssueId, sIPOPreviousOpenStats, sExchSeg);

            }
            catch (Exception e)
            {
                throw new Exception("[UpdateIPOAdptrError]: " + e.Message);
            }
        }

        /// <summary>
        /// Handles a FAILURE report: Status becomes 'failure' with the report's level, line, type,
        /// broker, branch and text, followed by a history row. Unlike the modify and cancel failure
        /// handlers, no revert follows, and 'failure' is in sIPOReplaceableStats.
        /// </summary>
        internal static void UpdateIPOFailure(WrpMsg oReadMsg, long lAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sExchSeg,
                                              string sReportLevel, string sLineInfo, string sText, string sReportType,
                                              string sExchBrokerId, string sExchBranchId)
        {
            try
            {
                string sSql = "";

                string sReportDate = (oReadMsg.MsgGetDataString(10327, 0) + "").Trim();
                string sNewStatus = "failure";
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "update IPOOrderMrv set DtTime=getdate(),SeqNo=SeqNo+1,ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "update IPOOrderMrv set DtTime=now(),SeqNo=SeqNo+1,ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }
                MDBOps.ExecNonSelect(CommandType.Text, sSql);

                InsertIPOOrderHist(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg);
            }
            catch (Exception e)
            {
                throw new Exception("[UpdateIPOFailure]: " + e.Message);
            }
        }

        /// <summary>
        /// Same write as UpdateIPOFailure with Status 'modify failure', then a revert to the latest
        /// history row in sIPOPreviousOpenStats, which includes the three offline waiting states as
        /// well as 'open'. If no such row exists the revert throws after the failure row is already
        /// stored.
        /// </summary>
        internal static void UpdateIPOModifyFailure(WrpMsg oReadMsg, long lAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sExchSeg,
                                              string sReportLevel, string sLineInfo, string sText, string sReportType,
                                              string sExchBrokerId, string sExchBranchId)
        {
            try
            {
                string sSql = "";

                string sReportDate = (oReadMsg.MsgGetDataString(10327, 0) + "").Trim();
                string sNewStatus = "modify failure";
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "update IPOOrderMrv set DtTime=getdate(),SeqNo=SeqNo+1,ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "update IPOOrderMrv set DtTime=now(),SeqNo=SeqNo+1,ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }
                MDBOps.ExecNonSelect(CommandType.Text, sSql);

                InsertIPOOrderHist(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg);

                RevertIPOPreviousOpen(lAppNo, iBidNo, sIPOAccountId, sIssueId, sIPOPreviousOpenStats, sExchSeg);

            }
            catch (Exception e)
            {
                throw new Exception("[UpdateIPOModifyFailure]: " + e.Message);
            }
        }

        /// <summary>
        /// 'cancel failure' counterpart of UpdateIPOModifyFailure, with the same history write and
        /// the same revert through sIPOPreviousOpenStats.
        /// </summary>
        internal static void UpdateIPOCancelFailure(WrpMsg oReadMsg, long lAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sExchSeg,
                                              string sReportLevel, string sLineInfo, string sText, string sReportType,
                                              string sExchBrokerId, string sExchBranchId)
        {
            try
            {
                string sSql = "";

                string sReportDate = (oReadMsg.MsgGetDataString(10327, 0) + "").Trim();
                string sNewStatus = "cancel failure";
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "update IPOOrderMrv set DtTime=getdate(),SeqNo=SeqNo+1,ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "update IPOOrderMrv set DtTime=now(),SeqNo=SeqNo+1,ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }
                MDBOps.ExecNonSelect(CommandType.Text, sSql);

                InsertIPOOrderHist(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg);

                RevertIPOPreviousOpen(lAppNo, iBidNo, sIPOAccountId, sIssueId, sIPOPreviousOpenStats, sExchSeg);

            }
            catch (Exception e)
            {
                throw new Exception("[UpdateIPOCancelFailure]: " + e.Message);
            }
        }

        /// <summary>
        /// Sets 'offline waiting' and stores the exchange order number, times, microseconds, broker
        /// and branch from the reply, the report date and time from tags 10327 and 10326, and
        /// ReportSize 0, then writes history. IPOMidDayRecon is not updated for this report type.
        /// </summary>
        internal static void UpdateIPOOfflineWaiting(WrpMsg oReadMsg, long lAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sExchSeg,
                                              string sExchOrderNo, string sReportLevel, string sLineInfo, string sExchangeTime,
                                              string sExchOrderUpdateTime, string sExchUsecs, string sText, string sReportType,
                                              string sExchUserId, string sExchBrokerId, string sExchBranchId)
        {
            try
            {
                string sSql = "";

                string sReportDate = (oReadMsg.MsgGetDataString(10327, 0) + "").Trim();
                string sReportTime = (oReadMsg.MsgGetDataString(10326, 0) + "").Trim();
                // double.Parse("0") is simply 0; concatenated into the SQL it renders as "0".
                double iReportSize = double.Parse("0");
                string sNewStatus = "offline waiting";
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "update IPOOrderMrv set DtTime=getdate(),SeqNo=SeqNo+1,ExchOrderNo='" + EscSql(sExchOrderNo) + "',ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ReportDate='" + EscSql(sReportDate) + "',ReportTime='" + EscSql(sReportTime) + "',ReportSize=" + iReportSize + ",ExchangeTime='" + EscSql(sExchangeTime) + "',ExchOrderUpdateTime='" + EscSql(sExchOrderUpdateTime) + "',ExchUsecs='" + EscSql(sExchUsecs) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "update IPOOrderMrv set DtTime=now(),SeqNo=SeqNo+1,ExchOrderNo='" + EscSql(sExchOrderNo) + "',ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ReportDate='" + EscSql(sReportDate) + "',ReportTime='" + EscSql(sReportTime) + "',ReportSize=" + iReportSize + ",ExchangeTime='" + EscSql(sExchangeTime) + "',ExchOrderUpdateTime='" + EscSql(sExchOrderUpdateTime) + "',ExchUsecs='" + EscSql(sExchUsecs) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }
                MDBOps.ExecNonSelect(CommandType.Text, sSql);

                InsertIPOOrderHist(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg);
            }
            catch (Exception e)
            {
                throw new Exception("[UpdateIPOOfflineWaiting]: " + e.Message);
            }
        }

        /// <summary>
        /// Same writes as UpdateIPOOfflineWaiting with Status 'offline modify waiting'; that status
        /// is in sIPOPreviousOpenStats, so a later modify or cancel failure can revert to it.
        /// </summary>
        internal static void UpdateIPOOfflineModifyWaiting(WrpMsg oReadMsg, long lAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sExchSeg,
                                              string sExchOrderNo, string sReportLevel, string sLineInfo, string sExchangeTime,
                                              string sExchOrderUpdateTime, string sExchUsecs, string sText, string sReportType,
                                              string sExchUserId, string sExchBrokerId, string sExchBranchId)
        {
            try
            {
                string sSql = "";

                string sReportDate = (oReadMsg.MsgGetDataString(10327, 0) + "").Trim();
                string sReportTime = (oReadMsg.MsgGetDataString(10326, 0) + "").Trim();
                double iReportSize = double.Parse("0");
                string sNewStatus = "offline modify waiting";
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "update IPOOrderMrv set DtTime=getdate(),SeqNo=SeqNo+1,ExchOrderNo='" + EscSql(sExchOrderNo) + "',ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ReportDate='" + EscSql(sReportDate) + "',ReportTime='" + EscSql(sReportTime) + "',ReportSize=" + iReportSize + ",ExchangeTime='" + EscSql(sExchangeTime) + "',ExchOrderUpdateTime='" + EscSql(sExchOrderUpdateTime) + "',ExchUsecs='" + EscSql(sExchUsecs) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "update IPOOrderMrv set DtTime=now(),SeqNo=SeqNo+1,ExchOrderNo='" + EscSql(sExchOrderNo) + "',ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ReportDate='" + EscSql(sReportDate) + "',ReportTime='" + EscSql(sReportTime) + "',ReportSize=" + iReportSize + ",ExchangeTime='" + EscSql(sExchangeTime) + "',ExchOrderUpdateTime='" + EscSql(sExchOrderUpdateTime) + "',ExchUsecs='" + EscSql(sExchUsecs) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }
                MDBOps.ExecNonSelect(CommandType.Text, sSql);

                InsertIPOOrderHist(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg);
            }
            catch (Exception e)
            {
                throw new Exception("[UpdateIPOOfflineModifyWaiting]: " + e.Message);
            }
        }

        /// <summary>
        /// Same writes as UpdateIPOOfflineWaiting with Status 'offline cancel waiting', which is
        /// also in sIPOPreviousOpenStats and so is a revert target.
        /// </summary>
        internal static void UpdateIPOOfflineCancelWaiting(WrpMsg oReadMsg, long lAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sExchSeg,
                                              string sExchOrderNo, string sReportLevel, string sLineInfo, string sExchangeTime,
                                              string sExchOrderUpdateTime, string sExchUsecs, string sText, string sReportType,
                                              string sExchUserId, string sExchBrokerId, string sExchBranchId)
        {
            try
            {
                string sSql = "";

                string sReportDate = (oReadMsg.MsgGetDataString(10327, 0) + "").Trim();
                string sReportTime = (oReadMsg.MsgGetDataString(10326, 0) + "").Trim();
                double iReportSize = double.Parse("0");
                string sNewStatus = "offline cancel waiting";
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "update IPOOrderMrv set DtTime=getdate(),SeqNo=SeqNo+1,ExchOrderNo='" + EscSql(sExchOrderNo) + "',ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ReportDate='" + EscSql(sReportDate) + "',ReportTime='" + EscSql(sReportTime) + "',ReportSize=" + iReportSize + ",ExchangeTime='" + EscSql(sExchangeTime) + "',ExchOrderUpdateTime='" + EscSql(sExchOrderUpdateTime) + "',ExchUsecs='" + EscSql(sExchUsecs) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "update IPOOrderMrv set DtTime=now(),SeqNo=SeqNo+1,ExchOrderNo='" + EscSql(sExchOrderNo) + "',ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ReportDate='" + EscSql(sReportDate) + "',ReportTime='" + EscSql(sReportTime) + "',ReportSize=" + iReportSize + ",ExchangeTime='" + EscSql(sExchangeTime) + "',ExchOrderUpdateTime='" + EscSql(sExchOrderUpdateTime) + "',ExchUsecs='" + EscSql(sExchUsecs) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }
                MDBOps.ExecNonSelect(CommandType.Text, sSql);

                InsertIPOOrderHist(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg);
            }
            catch (Exception e)
            {
                throw new Exception("[UpdateIPOOfflineCancelWaiting]: " + e.Message);
            }
        }

        /// <summary>
        /// Sets 'reject' with the reply's exchange fields, taking report date and time from tags
        /// 10320 and 10319 rather than 10327 and 10326, then writes history and updates
        /// IPOMidDayRecon for the exchange user. No revert follows; 'reject' is in
        /// sIPOReplaceableStats.
        /// </summary>
        internal static void UpdateIPOReject(WrpMsg oReadMsg, long lAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sExchSeg,
                                              string sExchOrderNo, string sReportLevel, string sLineInfo, string sExchangeTime,
                                              string sExchOrderUpdateTime, string sExchUsecs, string sText, string sReportType,
                                              string sExchUserId, string sExchBrokerId, string sExchBranchId)
        {

            try
            {
                string sSql = "";

                string sReportDate = (oReadMsg.MsgGetDataString(10320, 0) + "").Trim();
                string sReportTime = (oReadMsg.MsgGetDataString(10319, 0) + "").Trim();
                double iReportSize = double.Parse("0");
                string sNewStatus = "reject";
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "update IPOOrderMrv set DtTime=getdate(),SeqNo=SeqNo+1,ExchOrderNo='" + EscSql(sExchOrderNo) + "',ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ReportDate='" + EscSql(sReportDate) + "',ReportTime='" + EscSql(sReportTime) + "',ReportSize=" + iReportSize + ",ExchangeTime='" + EscSql(sExchangeTime) + "',ExchOrderUpdateTime='" + EscSql(sExchOrderUpdateTime) + "',ExchUsecs='" + EscSql(sExchUsecs) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "update IPOOrderMrv set DtTime=now(),SeqNo=SeqNo+1,ExchOrderNo='" + EscSql(sExchOrderNo) + "',ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ReportDate='" + EscSql(sReportDate) + "',ReportTime='" + EscSql(sReportTime) + "',ReportSize=" + iReportSize + ",ExchangeTime='" + EscSql(sExchangeTime) + "',ExchOrderUpdateTime='" + EscSql(sExchOrderUpdateTime) + "',ExchUsecs='" + EscSql(sExchUsecs) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }
                MDBOps.ExecNonSelect(CommandType.Text, sSql);

                InsertIPOOrderHist(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg);

                UpdateIPOMidDayRecon(sExchUserId, lAppNo, iBidNo, sExchSeg, sExchUsecs);
            }
            catch (Exception e)
            {
                throw new Exception("[UpdateIPOReject]: " + e.Message);
            }

        }

        /// <summary>
        /// Marks a refused modify as 'not modified', with report date and time from tags 49256 and
        /// 49255, writes history and IPOMidDayRecon, then reverts to the latest 'open' history row
        /// only. Offline waiting states are not candidates here, unlike the modify and cancel
        /// failure handlers.
        /// </summary>
        internal static void UpdateIPONotModified(WrpMsg oReadMsg, long lAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sExchSeg,
                                              string sExchOrderNo, string sReportLevel, string sLineInfo, string sExchangeTime,
                                              string sExchOrderUpdateTime, string sExchUsecs, string sText, string sReportType,
                                              string sExchUserId, string sExchBrokerId, string sExchBranchId)
        {

            try
            {
                string sSql = "";

                string sReportDate = (oReadMsg.MsgGetDataString(49256, 0) + "").Trim();
                string sReportTime = (oReadMsg.MsgGetDataString(49255, 0) + "").Trim();
                double iReportSize = double.Parse("0");
                string sNewStatus = "not modified";
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "update IPOOrderMrv set DtTime=getdate(),SeqNo=SeqNo+1,ExchOrderNo='" + EscSql(sExchOrderNo) + "',ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ReportDate='" + EscSql(sReportDate) + "',ReportTime='" + EscSql(sReportTime) + "',ReportSize=" + iReportSize + ",ExchangeTime='" + EscSql(sExchangeTime) + "',ExchOrderUpdateTime='" + EscSql(sExchOrderUpdateTime) + "',ExchUsecs='" + EscSql(sExchUsecs) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "update IPOOrderMrv set DtTime=now(),SeqNo=SeqNo+1,ExchOrderNo='" + EscSql(sExchOrderNo) + "',ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ReportDate='" + EscSql(sReportDate) + "',ReportTime='" + EscSql(sReportTime) + "',ReportSize=" + iReportSize + ",ExchangeTime='" + EscSql(sExchangeTime) + "',ExchOrderUpdateTime='" + EscSql(sExchOrderUpdateTime) + "',ExchUsecs='" + EscSql(sExchUsecs) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }
                MDBOps.ExecNonSelect(CommandType.Text, sSql);

                InsertIPOOrderHist(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg);

                UpdateIPOMidDayRecon(sExchUserId, lAppNo, iBidNo, sExchSeg, sExchUsecs);

                RevertIPOPreviousOpen(lAppNo, iBidNo, sIPOAccountId, sIssueId, "'open'", sExchSeg);

            }
            catch (Exception e)
            {
                throw new Exception("[UpdateIPONotModified]: " + e.Message);
            }

        }

        /// <summary>
        /// Marks a refused cancel as 'not cancelled', with report date and time from tags 10337 and
        /// 10336, writes history and IPOMidDayRecon, then reverts to the latest 'open' history row
        /// only.
        /// </summary>
        internal static void UpdateIPONotCancelled(WrpMsg oReadMsg, long lAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sExchSeg,
                                              string sExchOrderNo, string sReportLevel, string sLineInfo, string sExchangeTime,
                                              string sExchOrderUpdateTime, string sExchUsecs, string sText, string sReportType,
                                              string sExchUserId, string sExchBrokerId, string sExchBranchId)
        {

            try
            {
                string sSql = "";

                string sReportDate = (oReadMsg.MsgGetDataString(10337, 0) + "").Trim();
                string sReportTime = (oReadMsg.MsgGetDataString(10336, 0) + "").Trim();
                double iReportSize = double.Parse("0");
                string sNewStatus = "not cancelled";
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "update IPOOrderMrv set DtTime=getdate(),SeqNo=SeqNo+1,ExchOrderNo='" + EscSql(sExchOrderNo) + "',ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ReportDate='" + EscSql(sReportDate) + "',ReportTime='" + EscSql(sReportTime) + "',ReportSize=" + iReportSize + ",ExchangeTime='" + EscSql(sExchangeTime) + "',ExchOrderUpdateTime='" + EscSql(sExchOrderUpdateTime) + "',ExchUsecs='" + EscSql(sExchUsecs) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "update IPOOrderMrv set DtTime=now(),SeqNo=SeqNo+1,ExchOrderNo='" + EscSql(sExchOrderNo) + "',ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ReportDate='" + EscSql(sReportDate) + "',ReportTime='" + EscSql(sReportTime) + "',ReportSize=" + iReportSize + ",ExchangeTime='" + EscSql(sExchangeTime) + "',ExchOrderUpdateTime='" + EscSql(sExchOrderUpdateTime) + "',ExchUsecs='" + EscSql(sExchUsecs) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }
                MDBOps.ExecNonSelect(CommandType.Text, sSql);

                InsertIPOOrderHist(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg);

                UpdateIPOMidDayRecon(sExchUserId, lAppNo, iBidNo, sExchSeg, sExchUsecs);

                RevertIPOPreviousOpen(lAppNo, iBidNo, sIPOAccountId, sIssueId, "'open'", sExchSeg);

            }
            catch (Exception e)
            {
                throw new Exception("[UpdateIPONotCancelled]: " + e.Message);
            }

        }

        /// <summary>
        /// Sets 'freeze' and writes the exchange fields, history and IPOMidDayRecon. Unlike the
        /// other exchange handlers it writes no ReportDate, ReportTime or ReportSize, so those keep
        /// their earlier values.
        /// </summary>
        internal static void UpdateIPOFreeze(WrpMsg oReadMsg, long lAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sExchSeg,
                                              string sExchOrderNo, string sReportLevel, string sLineInfo, string sExchangeTime,
                                              string sExchOrderUpdateTime, string sExchUsecs, string sText, string sReportType,
                                              string sExchUserId, string sExchBrokerId, string sExchBranchId)
        {

            try
            {
                string sSql = "";

                string sReportDate = (oReadMsg.MsgGetDataString(10327, 0) + "").Trim();
                string sNewStatus = "freeze";
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "update IPOOrderMrv set DtTime=getdate(),SeqNo=SeqNo+1,ExchOrderNo='" + EscSql(sExchOrderNo) + "',ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ExchangeTime='" + EscSql(sExchangeTime) + "',ExchOrderUpdateTime='" + EscSql(sExchOrderUpdateTime) + "',ExchUsecs='" + EscSql(sExchUsecs) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "update IPOOrderMrv set DtTime=now(),SeqNo=SeqNo+1,ExchOrderNo='" + EscSql(sExchOrderNo) + "',ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ExchangeTime='" + EscSql(sExchangeTime) + "',ExchOrderUpdateTime='" + EscSql(sExchOrderUpdateTime) + "',ExchUsecs='" + EscSql(sExchUsecs) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }
                MDBOps.ExecNonSelect(CommandType.Text, sSql);

                InsertIPOOrderHist(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg);

                UpdateIPOMidDayRecon(sExchUserId, lAppNo, iBidNo, sExchSeg, sExchUsecs);

            }
            catch (Exception e)
            {
                throw new Exception("[UpdateIPOFreeze]: " + e.Message);
            }
        }

        /// <summary>
        /// Takes the new Status from message tag 10303 rather than a fixed text; when
        /// ProcessIPOOrderUpdates remaps a reject whose tag 10303 is 'lapsed', the stored status is
        /// 'lapsed'. The current status is read first so that, if the lapse arrived while a modify
        /// or cancel was pending, the row is reverted to its last 'open' state, which then replaces
        /// the lapsed status.
        /// </summary>
        internal static void UpdateIPOLapse(WrpMsg oReadMsg, long lAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sExchSeg,
                                              string sReportLevel, string sLineInfo, string sReportType, string sText)
        {
            try
            {
                string sSql = "";

                // Must precede the update below, which overwrites Status.
                string sOldStatus = GetIPOBidStatus(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg);

                // The tag value is stored verbatim after trimming; an empty value stores an empty
                // Status.
                string sNewStatus = (oReadMsg.MsgGetDataString(10303, 0) + "").Trim();
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "update IPOOrderMrv set DtTime=getdate(),SeqNo=SeqNo+1,ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',Status='" + EscSql(sNewStatus) + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "update IPOOrderMrv set DtTime=now(),SeqNo=SeqNo+1,ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',Status='" + EscSql(sNewStatus) + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }
                MDBOps.ExecNonSelect(CommandType.Text, sSql);

                InsertIPOOrderHist(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg);

                // Only the two pending statuses trigger a revert, and it considers 'open' history
                // rows only.
                if ((sOldStatus == "modify pending") || (sOldStatus == "cancel pending"))
                    RevertIPOPreviousOpen(lAppNo, iBidNo, sIPOAccountId, sIssueId, "'open'", sExchSeg);

            }
            catch (Exception e)
            {
                throw new Exception("[UpdateIPOLapse]: " + e.Message);
            }
        }

        /// <summary>
        /// Handles a STATUS report by setting 'open' together with the exchange order number,
        /// report date and time from tags 10327 and 10326, exchange times and ids, then writes
        /// history and IPOMidDayRecon. 'open' is the status RevertIPOPreviousOpen searches for, so
        /// this row becomes what later failures fall back to.
        /// </summary>
        internal static void UpdateIPOStatus(WrpMsg oReadMsg, long lAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sExchSeg,
                                              string sExchOrderNo, string sReportLevel, string sLineInfo, string sExchangeTime,
                                              string sExchOrderUpdateTime, string sExchUsecs, string sText, string sReportType,
                                              string sExchUserId, string sExchBrokerId, string sExchBranchId)
        {
            try
            {
                string sSql = "";

                string sReportDate = (oReadMsg.MsgGetDataString(10327, 0) + "").Trim();
                string sReportTime = (oReadMsg.MsgGetDataString(10326, 0) + "").Trim();
                double iReportSize = double.Parse("0");
                string sNewStatus = "open";
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "update IPOOrderMrv set DtTime=getdate(),SeqNo=SeqNo+1,ExchOrderNo='" + EscSql(sExchOrderNo) + "',ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ReportDate='" + EscSql(sReportDate) + "',ReportTime='" + EscSql(sReportTime) + "',ReportSize=" + iReportSize + ",ExchangeTime='" + EscSql(sExchangeTime) + "',ExchOrderUpdateTime='" + EscSql(sExchOrderUpdateTime) + "',ExchUsecs='" + EscSql(sExchUsecs) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "update IPOOrderMrv set DtTime=now(),SeqNo=SeqNo+1,ExchOrderNo='" + EscSql(sExchOrderNo) + "',ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ReportDate='" + EscSql(sReportDate) + "',ReportTime='" + EscSql(sReportTime) + "',ReportSize=" + iReportSize + ",ExchangeTime='" + EscSql(sExchangeTime) + "',ExchOrderUpdateTime='" + EscSql(sExchOrderUpdateTime) + "',ExchUsecs='" + EscSql(sExchUsecs) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }
                MDBOps.ExecNonSelect(CommandType.Text, sSql);

                InsertIPOOrderHist(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg);

                UpdateIPOMidDayRecon(sExchUserId, lAppNo, iBidNo, sExchSeg, sExchUsecs);
            }
            catch (Exception e)
            {
                throw new Exception("[UpdateIPOStatus]: " + e.Message);
            }
        }

        /// <summary>
        /// Records 'modified' with report date and time from tags 49269 and 49268, history and
        /// IPOMidDayRecon, then sets Status to 'open' through UpdateIPOAdHocStatus, which writes a
        /// second history row. A row at SeqNo 5 thus ends at SeqNo 7 in 'open', with history rows 6
        /// 'modified' and 7 'open'.
        /// </summary>
        internal static void UpdateIPOModify(WrpMsg oReadMsg, long lAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sExchSeg,
                                              string sExchOrderNo, string sReportLevel, string sLineInfo, string sExchangeTime,
                                              string sExchOrderUpdateTime, string sExchUsecs, string sText, string sReportType,
                                              string sExchUserId, string sExchBrokerId, string sExchBranchId)
        {

            try
            {
                string sSql = "";

                string sReportDate = (oReadMsg.MsgGetDataString(49269, 0) + "").Trim();
                string sReportTime = (oReadMsg.MsgGetDataString(49268, 0) + "").Trim();
                double iReportSize = double.Parse("0");
                string sNewStatus = "modified";
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "update IPOOrderMrv set DtTime=getdate(),SeqNo=SeqNo+1,ExchOrderNo='" + EscSql(sExchOrderNo) + "',ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ReportDate='" + EscSql(sReportDate) + "',ReportTime='" + EscSql(sReportTime) + "',ReportSize=" + iReportSize + ",ExchangeTime='" + EscSql(sExchangeTime) + "',ExchOrderUpdateTime='" + EscSql(sExchOrderUpdateTime) + "',ExchUsecs='" + EscSql(sExchUsecs) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "update IPOOrderMrv set DtTime=now(),SeqNo=SeqNo+1,ExchOrderNo='" + EscSql(sExchOrderNo) + "',ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ReportDate='" + EscSql(sReportDate) + "',ReportTime='" + EscSql(sReportTime) + "',ReportSize=" + iReportSize + ",ExchangeTime='" + EscSql(sExchangeTime) + "',ExchOrderUpdateTime='" + EscSql(sExchOrderUpdateTime) + "',ExchUsecs='" + EscSql(sExchUsecs) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }
                MDBOps.ExecNonSelect(CommandType.Text, sSql);

                InsertIPOOrderHist(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg);

                UpdateIPOMidDayRecon(sExchUserId, lAppNo, iBidNo, sExchSeg, sExchUsecs);

                // Runs after the IPOMidDayRecon update, so the live row ends in 'open' while the
                // first history row still shows 'modified'.
                UpdateIPOAdHocStatus(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, "open");

            }
            catch (Exception e)
            {
                throw new Exception("[UpdateIPOModify]: " + e.Message);
            }

        }

        /// <summary>
        /// Sets 'cancelled' with report date and time from tags 10320 and 10319, then writes
        /// history and IPOMidDayRecon; 'cancelled' is in sIPOReplaceableStats, so the bid can be
        /// replaced afterwards.
        /// </summary>
        internal static void UpdateIPOCancel(WrpMsg oReadMsg, long lAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sExchSeg,
                                              string sExchOrderNo, string sReportLevel, string sLineInfo, string sExchangeTime,
                                              string sExchOrderUpdateTime, string sExchUsecs, string sText, string sReportType,
                                              string sExchUserId, string sExchBrokerId, string sExchBranchId)
        {
            try
            {
                string sSql = "";

                string sReportDate = (oReadMsg.MsgGetDataString(10320, 0) + "").Trim();
                string sReportTime = (oReadMsg.MsgGetDataString(10319, 0) + "").Trim();
                double iReportSize = double.Parse("0");
                string sNewStatus = "cancelled";
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "update IPOOrderMrv set DtTime=getdate(),SeqNo=SeqNo+1,ExchOrderNo='" + EscSql(sExchOrderNo) + "',ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ReportDate='" + EscSql(sReportDate) + "',ReportTime='" + EscSql(sReportTime) + "',ReportSize=" + iReportSize + ",ExchangeTime='" + EscSql(sExchangeTime) + "',ExchOrderUpdateTime='" + EscSql(sExchOrderUpdateTime) + "',ExchUsecs='" + EscSql(sExchUsecs) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "update IPOOrderMrv set DtTime=now(),SeqNo=SeqNo+1,ExchOrderNo='" + EscSql(sExchOrderNo) + "',ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ReportDate='" + EscSql(sReportDate) + "',ReportTime='" + EscSql(sReportTime) + "',ReportSize=" + iReportSize + ",ExchangeTime='" + EscSql(sExchangeTime) + "',ExchOrderUpdateTime='" + EscSql(sExchOrderUpdateTime) + "',ExchUsecs='" + EscSql(sExchUsecs) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }
                MDBOps.ExecNonSelect(CommandType.Text, sSql);

                InsertIPOOrderHist(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg);

                UpdateIPOMidDayRecon(sExchUserId, lAppNo, iBidNo, sExchSeg, sExchUsecs);

            }
            catch (Exception e)
            {
                throw new Exception("[UpdateIPOCancel]: " + e.Message);
            }
        }

        /// <summary>
        /// Writes the same fields, tags and 'cancelled' status as UpdateIPOCancel, so the stored
        /// row and history look the same whichever of the two records a cancellation.
        /// </summary>
        internal static void UpdateIPOExchCancel(WrpMsg oReadMsg, long lAppNo, int iBidNo, string sIPOAccountId, string sIssueId, string sExchSeg,
                                              string sExchOrderNo, string sReportLevel, string sLineInfo, string sExchangeTime,
                                              string sExchOrderUpdateTime, string sExchUsecs, string sText, string sReportType,
                                              string sExchUserId, string sExchBrokerId, string sExchBranchId)
        {
            try
            {
                string sSql = "";

                string sReportDate = (oReadMsg.MsgGetDataString(10320, 0) + "").Trim();
                string sReportTime = (oReadMsg.MsgGetDataString(10319, 0) + "").Trim();
                double iReportSize = double.Parse("0");
                string sNewStatus = "cancelled";
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        sSql = "update IPOOrderMrv set DtTime=getdate(),SeqNo=SeqNo+1,ExchOrderNo='" + EscSql(sExchOrderNo) + "',ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ReportDate='" + EscSql(sReportDate) + "',ReportTime='" + EscSql(sReportTime) + "',ReportSize=" + iReportSize + ",ExchangeTime='" + EscSql(sExchangeTime) + "',ExchOrderUpdateTime='" + EscSql(sExchOrderUpdateTime) + "',ExchUsecs='" + EscSql(sExchUsecs) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sSql = "update IPOOrderMrv set DtTime=now(),SeqNo=SeqNo+1,ExchOrderNo='" + EscSql(sExchOrderNo) + "',ReportLevel='" + EscSql(sReportLevel) + "',LineInfo='" + EscSql(sLineInfo) + "',ReportType='" + EscSql(sReportType) + "',ReportDate='" + EscSql(sReportDate) + "',ReportTime='" + EscSql(sReportTime) + "',ReportSize=" + iReportSize + ",ExchangeTime='" + EscSql(sExchangeTime) + "',ExchOrderUpdateTime='" + EscSql(sExchOrderUpdateTime) + "',ExchUsecs='" + EscSql(sExchUsecs) + "',ExchBrokerId='" + EscSql(sExchBrokerId) + "',ExchBranchId='" + EscSql(sExchBranchId) + "',Status='" + sNewStatus + "',Text='" + EscSql(sText) + "' where AppNo=" + lAppNo + " and BidNo=" + iBidNo + " and IPOAccountId='" + EscSql(sIPOAccountId) + "' and IssueID='" + EscSql(sIssueId) + "' and ExchSeg='" + EscSql(sExchSeg) + "' ";
                        break;
                }
                MDBOps.ExecNonSelect(CommandType.Text, sSql);

                InsertIPOOrderHist(lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg);

                UpdateIPOMidDayRecon(sExchUserId, lAppNo, iBidNo, sExchSeg, sExchUsecs);

            }
            catch (Exception e)
            {
                throw new Exception("[UpdateIPOExchCancel]: " + e.Message);
            }
        }

        /// <summary>
        /// Applies one adapter reply to a bid. It reads the reply's key and report fields, fills in
        /// a missing BidNo or BeneficiaryId by looking up the exchange order number, and loads the
        /// bid through GetIPODataStringAdptr to recover AppNo, IPOAccountId, IssueId and the
        /// exchange user. It then calls the UpdateIPO handler for the report type. Exceptions are
        /// not wrapped here, so they arrive carrying the inner method's prefix, or plain messages
        /// such as "Invalid BidNo".
        /// </summary>
        internal static void ProcessIPOOrderUpdates(WrpMsg oReadMsg)
        {
            // Each field is read at index 0 and appended to "" before Trim, so a null return
            // becomes an empty string instead of failing on Trim.
            string sExchSeg = (oReadMsg.MsgGetDataString(63001, 0) + "").Trim();
            string sLineInfo = (oReadMsg.MsgGetDataString(10200, 0) + "").Trim();
            string sAlphaAppNo = (oReadMsg.MsgGetDataString(64820, 0) + "").Trim();
            string sBidNoStr = (oReadMsg.MsgGetDataString(50110, 0) + "").Trim();
            string sExchOrderNo = (oReadMsg.MsgGetDataString(49238, 0) + "").Trim();
            string sBeneficiaryId = (oReadMsg.MsgGetDataString(64825, 0) + "").Trim();
            string sSymbolName = (oReadMsg.MsgGetDataString(3, 0) + "").Trim();
            string sSeries = (oReadMsg.MsgGetDataString(10610, 0) + "").Trim();
            string sReportLevel = (oReadMsg.MsgGetDataString(20002, 0) + "").Trim();

            string sExchangeTime = (oReadMsg.MsgGetDataString(54025, 0) + "").Trim();
            string sExchOrderUpdateTime = (oReadMsg.MsgGetDataString(64750, 0) + "").Trim();
            string sExchUsecs = (oReadMsg.MsgGetDataString(54026, 0) + "").Trim();
            string sExchBrokerId = (oReadMsg.MsgGetDataString(64051, 0) + "").Trim();
            string sExchBranchId = (oReadMsg.MsgGetDataString(63152, 0) + "").Trim();
            string sReportType = (oReadMsg.MsgGetDataString(20001, 0) + "").Trim();
            // Tag 10303 holds the previous status, which decides the lapse remap below.
            string sPrevStatus = (oReadMsg.MsgGetDataString(10303, 0) + "").Trim();
            string sText = (oReadMsg.MsgGetDataString(20008, 0) + "").Trim();


            // A reject whose previous status is 'lapsed' is handled as a lapse; the report type is
            // then stored as 'lapse', and UpdateIPOLapse stores 'lapsed' as the Status.
            if ((sReportType == "reject") && (sPrevStatus == "lapsed"))
                sReportType = "lapse";

            // Replies without a BidNo are matched through ExchOrderNo; the first row found
            // supplies the BidNo, and an unknown order number throws.
            if (string.IsNullOrEmpty(sBidNoStr))
                sBidNoStr = GetIPOBidNoFromExchOrdNo(sExchOrderNo, sExchSeg);

            int iBidNo;
            // A BidNo that is not an integer stops processing with "Invalid BidNo" before any
            // database write.
            if (!int.TryParse(sBidNoStr, out iBidNo))
                throw new Exception("Invalid BidNo");

            if(string.IsNullOrEmpty(sBeneficiaryId))
                sBeneficiaryId = GetIPOBenIdFromExchOrdNo(sExchOrderNo, sExchSeg);

            // The lookup needs AlphaAppNo, BidNo, BeneficiaryId, SymbolName, Series and segment
            // all to match the stored row; any difference produces the "Bid does not exist" error
            // below.
            string sIPODataString = GetIPODataStringAdptr(sAlphaAppNo, iBidNo, sBeneficiaryId, sSymbolName, sSeries, sExchSeg);

            // An empty string from the lookup means no row matched; the exception lists the key
            // values that were used.
            if (string.IsNullOrEmpty(sIPODataString))
                throw new Exception("Bid does not exist with key data (AppNo = " + sAlphaAppNo + ", BidNo = " + iBidNo.ToString() +
                                    ", BeneficiaryId = " + sBeneficiaryId + ", SymbolName = " + sSymbolName + ", ExchSeg = " + sExchSeg + ")");

            // Positions 40, 66, 17 and 8 line up with AppNo, IPOAccountId, IssueID and ExchUser in
            // the GetIPODataStringAdptr select list counted from 1; reordering that list changes
            // what these read.
            long lAppNo = long.Parse(CGeneral.GetCol(sIPODataString, "~", 40));
            string sIPOAccountId = CGeneral.GetCol(sIPODataString, "~", 66);
            string sIssueId = CGeneral.GetCol(sIPODataString, "~", 17);
            string sExchUserId = CGeneral.GetCol(sIPODataString, "~", 8);

            // Matching is on the upper-cased report type, so 'status' and 'STATUS' both reach
            // UpdateIPOStatus, while the handlers receive and store the type as received.
            switch (sReportType.ToUpper())
            {
                case "FAILURE":
                    UpdateIPOFailure(oReadMsg, lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, sReportLevel, sLineInfo, sText, sReportType, sExchBrokerId, sExchBranchId);
                    break;
                case "MODIFY FAILURE":
                    UpdateIPOModifyFailure(oReadMsg, lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, sReportLevel, sLineInfo, sText, sReportType, sExchBrokerId, sExchBranchId);
                    break;
                case "CANCEL FAILURE":
                    UpdateIPOCancelFailure(oReadMsg, lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, sReportLevel, sLineInfo, sText, sReportType, sExchBrokerId, sExchBranchId);
                    break;
                case "OFFLINE WAITING":
                    UpdateIPOOfflineWaiting(oReadMsg, lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, sExchOrderNo, sReportLevel, sLineInfo, sExchangeTime, sExchOrderUpdateTime, sExchUsecs, sText, sReportType, sExchUserId, sExchBrokerId, sExchBranchId);
                    break;
                case "OFFLINE MODIFY WAITING":
                    UpdateIPOOfflineModifyWaiting(oReadMsg, lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, sExchOrderNo, sReportLevel, sLineInfo, sExchangeTime, sExchOrderUpdateTime, sExchUsecs, sText, sReportType, sExchUserId, sExchBrokerId, sExchBranchId);
                    break;
                case "OFFLINE CANCEL WAITING":
                    UpdateIPOOfflineCancelWaiting(oReadMsg, lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, sExchOrderNo, sReportLevel, sLineInfo, sExchangeTime, sExchOrderUpdateTime, sExchUsecs, sText, sReportType, sExchUserId, sExchBrokerId, sExchBranchId);
                    break;
                case "REJECT":
                    UpdateIPOReject(oReadMsg, lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, sExchOrderNo, sReportLevel, sLineInfo, sExchangeTime, sExchOrderUpdateTime, sExchUsecs, sText, sReportType, sExchUserId, sExchBrokerId, sExchBranchId);
                    break;
                case "NOT MODIFIED":
                    UpdateIPONotModified(oReadMsg, lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, sExchOrderNo, sReportLevel, sLineInfo, sExchangeTime, sExchOrderUpdateTime, sExchUsecs, sText, sReportType, sExchUserId, sExchBrokerId, sExchBranchId);
                    break;
                case "NOT CANCELLED":
                    UpdateIPONotCancelled(oReadMsg, lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, sExchOrderNo, sReportLevel, sLineInfo, sExchangeTime, sExchOrderUpdateTime, sExchUsecs, sText, sReportType, sExchUserId, sExchBrokerId, sExchBranchId);
                    break;
                case "FREEZE":
                    UpdateIPOFreeze(oReadMsg, lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, sExchOrderNo, sReportLevel, sLineInfo, sExchangeTime, sExchOrderUpdateTime, sExchUsecs, sText, sReportType, sExchUserId, sExchBrokerId, sExchBranchId);
                    break;
                case "LAPSE":
                    UpdateIPOLapse(oReadMsg, lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, sReportLevel, sLineInfo, sReportType, sText);
                    break;
                case "STATUS":
                    UpdateIPOStatus(oReadMsg, lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, sExchOrderNo, sReportLevel, sLineInfo, sExchangeTime, sExchOrderUpdateTime, sExchUsecs, sText, sReportType, sExchUserId, sExchBrokerId, sExchBranchId);
                    break;
                case "MODIFY":
                    UpdateIPOModify(oReadMsg, lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, sExchOrderNo, sReportLevel, sLineInfo, sExchangeTime, sExchOrderUpdateTime, sExchUsecs, sText, sReportType, sExchUserId, sExchBrokerId, sExchBranchId);
                    break;
                case "CANCEL":
                    UpdateIPOCancel(oReadMsg, lAppNo, iBidNo, sIPOAccountId, sIssueId, sExchSeg, sExchOrderNo, sReportLevel, sLineInfo, sExchangeTime, sExchOrderUpdateTime, sExchUsecs, sText, sReportType, sExchUserId, sExchBrokerId, sExchBranchId);
                    break;
                // Report types not listed above change nothing and raise no error.
                default:
                    break;
            }
        }

        /// <summary>
        /// Statuses RevertIPOPreviousOpen may restore after an adapter error or a modify or cancel
        /// failure. Each value is single-quoted and comma-separated because the string is pasted
        /// into an SQL IN (...) clause without escaping, so no value may contain a single quote.
        /// </summary>
        internal static string sIPOPreviousOpenStats = "'offline waiting','offline modify waiting','offline cancel waiting','open'";
        /// <summary>
        /// Statuses for which IsBidReplaceable returns true, in the same IN-clause format.
        /// </summary>
        internal static string sIPOReplaceableStats = "'auth rejected','pay gate rejected','validation rejected','adapter failure','failure','reject','cancelled','lapsed'";
        /// <summary>
        /// Statuses an 'amo' order must be in for UpdateIPOAMOTriggStatus to trigger it, in the
        /// same IN-clause format.
        /// </summary>
        internal static string sIPOAMOTriggerableStats = "'put order req received','auth accepted','pay gate approved','modify order req received','modify auth accepted','modify pay gate approved'";
        /// <summary>
        /// The three offline waiting statuses in IN-clause format; they are also the first three
        /// entries of sIPOPreviousOpenStats.
        /// </summary>
        internal static string sIPOOfflineFileGenStats = "'offline waiting','offline modify waiting','offline cancel waiting'";
        /// <summary>
        /// Unquoted list for membership tests in C# rather than SQL; it holds two offline waiting
        /// states and 'open', but not 'offline cancel waiting'.
        /// </summary>
        internal static List<string> sltIPOMCStats = new List<string>() { "offline waiting", "offline modify waiting", "open" };
        /// <summary>
        /// Unquoted C# list; besides every status in sIPOAMOTriggerableStats it also holds 'modify
        /// auth rejected', 'modify pay gate rejected' and 'cancel auth rejected'.
        /// </summary>
        internal static List<string> sltIPOAMOMCStats = new List<string>() { "put order req received", "auth accepted", "pay gate approved", "modify order req received", "modify auth accepted", "modify auth rejected", "modify pay gate approved", "modify pay gate rejected", "cancel auth rejected" };
        /// <summary>
        /// Status set by UpdateIPOAMOTriggStatus and selected by GetIPOAMOTriggKeys; it is
        /// concatenated into quoted SQL literals without EscSql.
        /// </summary>
        internal static string sAmoTriggeredStat = "amo triggered";

    }
}
