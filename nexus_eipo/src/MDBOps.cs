/*
 * Runs SQL text and stored procedures against one database. Its type, server, credentials and
 * timeout are held in static fields, which must be filled before the first call. OpenCnn and
 * CloseCnn pair around every query, and the per-thread transaction connection set by BeginTran is
 * what lets several calls share one connection. CheckDBVer reads the version table, stores the
 * version in sCurrDBVer and compares it with the required version through IsCompatible. Proc
 * collects parameters for a stored procedure and runs it through the same helpers.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using MultiDBAptr;

namespace nexus_eipo
{
    /// <summary>
    /// Static database helpers; each call opens a new connection and closes it before returning or
    /// rethrowing, except between BeginTran and EndTran, where a thread's calls share one.
    /// </summary>
    internal static class MDBOps
    {
        #region "DB Properties"
        /// <summary>
        /// Selects the SQL dialect in every query builder; the switches here have cases for MSSQL
        /// and MySQL only.
        /// </summary>
        internal static MDBType oDBType;
        internal static string sDBServer;
        internal static string sDBDatabase;
        internal static string sDBUserId;
        internal static string sDBPwd;
        internal static int iDBQryTimeOutSecs;
        /// <summary>
        /// Set by CheckDBVer and read by IsCompatible, so it is only meaningful after a version
        /// check.
        /// </summary>
        internal static string sCurrDBVer;
        /// <summary>
        /// There is one copy of this field per thread, null by default, so a transaction begun on
        /// one thread never reaches another thread's queries.
        /// </summary>
        [ThreadStatic]
        private static MDB oTranMDB;
        #endregion

        #region "DB version check"
        /// <summary>
        /// Compares dotted versions part by part from the left: the first differing part decides,
        /// and all parts equal counts as compatible. Required 2.3.1 against available 2.4.0 gives
        /// true at the second part. Versions with different part counts, such as 2.3 and 2.3.1, are
        /// always incompatible.
        /// </summary>
        private static bool IsCompatible()
        {
            bool bIsComp = false;
            string[] sArrRq = CGeneral.sRequiredDBVersion.Split(new Char[] { '.' });
            string[] sArrAv = sCurrDBVer.Split(new Char[] { '.' });
            int cArrRq = sArrRq.Length;
            int cArrAv = sArrAv.Length;

            if (cArrRq == cArrAv)
            {
                for (int x = 0; x < cArrRq; x++)
                {
                    // A non-numeric part throws here, and CheckDBVer turns that into an "E"
                    // result.
                    int iMinMatch = int.Parse(sArrRq[x]);
                    int iCandidate = int.Parse(sArrAv[x]);

                    if (iMinMatch == iCandidate)
                    {
                        bIsComp = true;
                        continue;
                    }
                    else if (iMinMatch < iCandidate)
                    {
                        bIsComp = true;
                        break;
                    }
                    else if (iMinMatch > iCandidate)
                    {
                        bIsComp = false;
                        break;
                    }
                }
            }
            return bIsComp;
        }
        #endregion

        #region "CRUD"
        /// <summary>
        /// Returns this thread's transaction connection when it has one; otherwise it returns a
        /// newly connected MDB, which the caller must pass to CloseCnn.
        /// </summary>
        internal static MDB OpenCnn()
        {
            try
            {
                if (oTranMDB != null)
                    return oTranMDB;
                MDB oMDB = new MDB(oDBType, sDBServer, sDBDatabase, sDBUserId, sDBPwd, iDBQryTimeOutSecs);
                oMDB.Connect();
                return oMDB;
            }
            catch (Exception Ex)
            {
                // Wrapping stacks prefixes. A failed connect seen through ExecSelect reads
                // "[MDBOps.ExecSelect]: [MDBOps.OpenCnn]: Database communication failed: ..."
                // followed by the driver text.
                throw new Exception("[MDBOps.OpenCnn]: Database communication failed: " + Ex.Message);
            }
        }
        internal static void CloseCnn(MDB oMDB)
        {
            try
            {
                // The transaction connection stays open for later calls until EndTran. Disconnect
                // errors are swallowed, so a caller closing inside a catch keeps its original
                // exception.
                if (oMDB != null && oMDB != oTranMDB)
                {
                    try { oMDB.Disconnect(); }
                    catch { }
                    oMDB = null;
                }
            }
            catch { }
        }
        internal static string[] CheckDBVer(string sVersTab)
        {
            MDB oMDB = null;
            try
            {
                oMDB = OpenCnn();

                string sQry = "";
                switch (MDBOps.oDBType)
                {
                    case MultiDBAptr.MDBType.MSSQL:
                        // The MSSQL form adds a nolock table hint, which MySQL syntax does not
                        // have.
                        sQry = "select * from " + sVersTab + " (nolock) ";
                        break;
                    case MultiDBAptr.MDBType.MySQL:
                        sQry = "select * from " + sVersTab + " ";
                        break;
                }

                DataSet oDS = oMDB.ExecSelect(CommandType.Text, sQry, null);
                // The connection is released before the rows are inspected, since the returned
                // DataSet stays readable in memory after closing.
                CloseCnn(oMDB);

                if (oDS.Tables[0].Rows.Count > 0)
                {
                    // A first cell of "Error" marks a row whose second column holds error text.
                    // That text is thrown so the catch returns it as an E result.
                    if (oDS.Tables[0].Rows[0][0].ToString() != "Error")
                    {
                        // Must be set before IsCompatible runs, because IsCompatible reads this
                        // field instead of taking a parameter.
                        MDBOps.sCurrDBVer = oDS.Tables[0].Rows[0]["VersionNo"].ToString();
                        if (IsCompatible() == true)
                        {
                            return new string[] { "C", "DB Compatible. (Required: " + CGeneral.sRequiredDBVersion + "; Available: " + 
                                MDBOps.sCurrDBVer + ")" };
                        }
                        else
                        {
                            return new string[] { "I", "DB Incompatible! Please ask Operations for upgrade! (Required: " + 
                                CGeneral.sRequiredDBVersion + "; Available: " + MDBOps.sCurrDBVer + ")" };
                        }
                    }
                    else
                    {
                        throw new Exception(oDS.Tables[0].Rows[0][1].ToString());
                    }
                }
                else
                {
                    throw new Exception("No data in version info table! Please get in touch with Operations!");
                }
            }
            catch (Exception Ex)
            {
                CloseCnn(oMDB);
                return new string[] { "E", "DB Exception: " + Ex.Message };
            }
        }
        /// <summary>
        /// Opens, runs and closes around one command. On failure it closes first and rethrows with
        /// its name as a prefix, as a plain Exception that keeps only the message.
        /// </summary>
        internal static DataSet ExecSelect(CommandType oCmdType, String sCommand, MDBParam[] oaParam = null)
        {
            MultiDBAptr.MDB oMDB = null;
            try
            {
                oMDB = OpenCnn();
                //..do
                DataSet dsResult = oMDB.ExecSelect(oCmdType, sCommand, oaParam);
                //..finally
                CloseCnn(oMDB);
                return dsResult;
            }
            catch (Exception Ex)
            {
                CloseCnn(oMDB);
                throw new Exception("[MDBOps.ExecSelect]: " + Ex.Message);
            }
        }
        /// <summary>
        /// Follows the same pattern as ExecSelect and returns the affected-row count reported by
        /// MDB.
        /// </summary>
        internal static int ExecNonSelect(CommandType oCmdType, String sCommand, MDBParam[] oaParam = null)
        {
            MultiDBAptr.MDB oMDB = null;
            try
            {
                oMDB = OpenCnn();
                //..do
                int iRowsAffected = oMDB.ExecNonSelect(oCmdType, sCommand, oaParam);
                //..finally
                CloseCnn(oMDB);
                return iRowsAffected;
            }
            catch (Exception Ex)
            {
                CloseCnn(oMDB);
                throw new Exception("[MDBOps.ExecNonSelect]: " + Ex.Message);
            }
        }
        /// <summary>
        /// Starts a transaction on one connection, which this thread's calls use until EndTran.
        /// </summary>
        internal static void BeginTran()
        {
            MDB oMDB = OpenCnn();
            // The transaction is started with plain SQL on the connection, using each dialect's
            // own keyword.
            try { oMDB.ExecNonSelect(CommandType.Text, oDBType == MDBType.MSSQL ? "begin transaction" : "start transaction", null); }
            catch { CloseCnn(oMDB); throw; }
            // The connection is recorded only after the start statement succeeds, so a failed
            // start leaves no transaction recorded for the thread.
            oTranMDB = oMDB;
        }
        /// <summary>
        /// Commits or rolls back this thread's transaction, if one is open, and closes its connection.
        /// </summary>
        internal static void EndTran(bool bCommit)
        {
            // The field is cleared before closing because CloseCnn skips whatever connection is
            // still recorded there. The finally closes the connection even when commit or rollback
            // throws; with no open transaction, the call does nothing.
            MDB oMDB = oTranMDB;
            oTranMDB = null;
            if (oMDB != null)
            {
                try { oMDB.ExecNonSelect(CommandType.Text, bCommit ? "commit" : "rollback", null); }
                finally { CloseCnn(oMDB); }
            }
        }
        /// <summary>
        /// Builds a stored procedure call. Parameters keep the order of the AddParam calls, and
        /// each Exec passes a fresh array of the current list, so the same Proc can be run again.
        /// </summary>
        internal class Proc
        {
            internal string sProcName;
            internal List<MDBParam> oLstMDBParam;

            internal Proc(string sName)
            {
                sProcName = sName;
                oLstMDBParam = new List<MDBParam>();
            }
            internal void AddParam(string sName, MDBParamType oType, ParameterDirection oDirection, int iSize, object oValue)
            {
                oLstMDBParam.Add(new MDBParam(sName, oType, oDirection, iSize, oValue));
            }
            internal void ExecNonSelect()
            {
                MDBOps.ExecNonSelect(System.Data.CommandType.StoredProcedure, sProcName, oLstMDBParam.ToArray());
            }
            internal System.Data.DataSet ExecSelect()
            {
                return MDBOps.ExecSelect(System.Data.CommandType.StoredProcedure, sProcName, oLstMDBParam.ToArray());
            }
            /// <summary>
            /// The index follows the order in which the parameters were added.
            /// </summary>
            internal object GetParamValue(int iIndex)
            {
                return oLstMDBParam[iIndex].GetParamValue();
            }
        }
        #endregion
    }
}
