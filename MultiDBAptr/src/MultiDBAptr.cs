/*
 * Wraps SQL Server, MySQL and Oracle behind one class. MDB keeps the connection settings and opens
 * a provider connection chosen by its MDBType. ExecSelect and ExecNonSelect open that connection
 * when needed, build a provider command through the matching Create*Cmd method, and turn each
 * MDBParam into a provider parameter in array order. After the command runs, output values are
 * copied back into the same MDBParam objects by position. One connection is held in oCnn and
 * reused across calls until Disconnect or the next Connect replaces it. Failures are rethrown as
 * plain Exceptions whose messages gain a bracketed method tag at each level.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OracleClient;
using MySql.Data.MySqlClient;

namespace MultiDBAptr
{
    /// <summary>
    /// Holds one connection and its settings; every switch below reads oDBType to pick the SQL
    /// Server, MySQL or Oracle path.
    /// </summary>
    public class MDB
    {
        internal MDBType oDBType;
        internal string sDBServer;
        internal string sDBDatabase;
        internal string sDBUserId;
        internal string sDBPwd;
        /// <summary>
        /// Seconds handed to CommandTimeout by the SQL Server and MySQL command builders.
        /// </summary>
        internal int iDBQryTimeOutSecs;
        /// <summary>
        /// Held as the base DbConnection; the Create*Cmd methods cast it back to the provider type,
        /// so it must match oDBType, which holds when Connect built it.
        /// </summary>
        internal DbConnection oCnn;
        /// <summary>
        /// Follows Connect and Disconnect only, not the live State of oCnn.
        /// </summary>
        internal bool bConnected;

        /// <summary>
        /// Builds an unexecuted SqlCommand on oCnn, which the caller runs and disposes. Parameters
        /// are added in array order, and CopyOutParamVals depends on that order to match them back
        /// by index.
        /// </summary>
        internal SqlCommand CreateMSSQLCmd(CommandType oCmdType, string sCommand, MDBParam[] oaParam)
        {
            try
            {
                // Create the command. The command is closed after use with a "using".
                SqlCommand oCmd = new SqlCommand();
                oCmd.Connection = (SqlConnection)oCnn;
                oCmd.CommandType = oCmdType;
                oCmd.CommandTimeout = iDBQryTimeOutSecs;
                oCmd.CommandText = sCommand;

                // Add parameters, if any.
                if (oaParam != null)
                {
                    int iParamCnt = oaParam.Length;
                    try
                    {
                        for (int iParamNdx = 0; iParamNdx < iParamCnt; iParamNdx++)
                        {
                            oCmd.Parameters.Add(oaParam[iParamNdx].GetMSSQL());
                        }
                    }
                    catch (Exception x)
                    {
                        // A failing element, such as a null entry in the array, surfaces as
                        // "[CreateMSSQLCmd]: Could not add parameters: ..." once the outer catch
                        // wraps it.
                        throw new Exception("Could not add parameters: " + x.Message);
                    }
                }

                // Return the command.
                return oCmd;
            }
            catch (Exception x)
            {
                throw new Exception("[CreateMSSQLCmd]: " + x.Message);
            }
        }

        /// <summary>
        /// Same steps as CreateMSSQLCmd for MySQL; names pass through GetMySQL without an "@"
        /// prefix.
        /// </summary>
        internal MySqlCommand CreateMySQLCmd(CommandType oCmdType, string sCommand, MDBParam[] oaParam)
        {
            try
            {
                // Create the command. The command is closed after use with a "using".
                MySqlCommand oCmd = new MySqlCommand();
                // The cast throws if oCnn is not a MySqlConnection, for example when oDBType is
                // not MySQL; the outer catch wraps that error.
                oCmd.Connection = (MySqlConnection)oCnn;
                oCmd.CommandType = oCmdType;
                oCmd.CommandTimeout = iDBQryTimeOutSecs;
                oCmd.CommandText = sCommand;

                // Add parameters, if any.
                if (oaParam != null)
                {
                    int iParamCnt = oaParam.Length;
                    try
                    {
                        for (int iParamNdx = 0; iParamNdx < iParamCnt; iParamNdx++)
                        {
                            oCmd.Parameters.Add(oaParam[iParamNdx].GetMySQL());
                        }
                    }
                    catch (Exception x)
                    {
                        throw new Exception("Could not add parameters: " + x.Message);
                    }
                }

                // Return the command.
                return oCmd;
            }
            catch (Exception x)
            {
                throw new Exception("[CreateMySQLCmd]: " + x.Message);
            }
        }

        /// <summary>
        /// Same steps for Oracle, except that iDBQryTimeOutSecs is not applied, so CommandTimeout
        /// stays at the provider default.
        /// </summary>
        internal OracleCommand CreateOracleCmd(CommandType oCmdType, string sCommand, MDBParam[] oaParam)
        {
            try
            {
                // Create the command. The command is closed after use with a "using".

                OracleCommand oCmd = new OracleCommand();
                oCmd.Connection = (OracleConnection)oCnn;
                oCmd.CommandType = oCmdType;
                oCmd.CommandText = sCommand;

                // Add parameters, if any.
                if (oaParam != null)
                {
                    int iParamCnt = oaParam.Length;
                    try
                    {
                        for (int iParamNdx = 0; iParamNdx < iParamCnt; iParamNdx++)
                        {
                            oCmd.Parameters.Add(oaParam[iParamNdx].GetOracle());
                        }
                    }
                    catch (Exception x)
                    {
                        throw new Exception("Could not add parameters: " + x.Message);
                    }
                }

                // Return the command.
                return oCmd;
            }
            catch (Exception x)
            {
                throw new Exception("[CreateOracleCmd]: " + x.Message);
            }
        }

        /// <summary>
        /// Copies values from the executed command back into the caller's MDBParam objects,
        /// matching by position: element i of oaParam pairs with Parameters[i] because the
        /// Create*Cmd methods added them in that order. A null array does nothing. If oaParam holds
        /// more elements than the command, the indexer throws and the message is wrapped.
        /// </summary>
        internal void CopyOutParamVals(DbCommand oCmd, MDBParam[] oaParam)
        {
            if (oaParam != null)
            {
                int iParamCnt = oaParam.Length;
                try
                {
                    DbParameter oCmdParam;

                    for (int iParamNdx = 0; iParamNdx < iParamCnt; iParamNdx++)
                    {
                        oCmdParam = oCmd.Parameters[iParamNdx];
                        if (oCmdParam.Direction != ParameterDirection.Input)
                        {
                            // InputOutput, Output and ReturnValue parameters are copied back; Input
                            // parameters keep the value the caller set.
                            oaParam[iParamNdx].oValue = oCmdParam.Value;
                        }
                    }
                }
                catch (Exception x)
                {
                    throw new Exception("Could not copy output parameter values: " + x.Message);
                }
            }
        }


        /// <summary>
        /// Only stores the settings; no connection is opened until Connect or the first Exec call.
        /// </summary>
        public MDB(MDBType oDBType, string sDBServer, string sDBDatabase, string sDBUserId, string sDBPwd, int iDBQryTimeOutSecs)
        {
            this.oDBType = oDBType;
            this.sDBServer = sDBServer;
            this.sDBDatabase = sDBDatabase;
            this.sDBUserId = sDBUserId;
            this.sDBPwd = sDBPwd;
            this.iDBQryTimeOutSecs = iDBQryTimeOutSecs;
        }

        /// <summary>
        /// Builds a new provider connection every time it is called. An earlier oCnn, such as a
        /// broken one, is disposed first.
        /// </summary>
        public void Connect()
        {
            try
            {
                // Releases any earlier connection, so a reconnect from ExecSelect or ExecNonSelect
                // does not leave the previous one behind.
                if (oCnn != null)
                {
                    oCnn.Dispose();
                    oCnn = null;
                }

                // Make the connection object and set the connection string
                String sCnnString = "";
                // An oDBType outside the three cases leaves oCnn null, and
                // the ConnectionString assignment below then fails.
                switch (oDBType)
                {
                    case MDBType.MSSQL:
                        // For server "db1" and database "Sales" this yields "Data
                        // Source=db1;Initial Catalog=Sales;User Id=...;Password=...;Min Pool
                        // Size=3;". The values are concatenated as given, and Min Pool Size=3 asks
                        // the provider pool to keep at least three connections.
                        sCnnString = "Data Source=" + this.sDBServer + ";" +
                        "Initial Catalog=" + this.sDBDatabase + ";" +
                        "User Id=" + this.sDBUserId + ";" +
                        "Password=" + this.sDBPwd + ";" +
                        "Min Pool Size=3;";

                        oCnn = new SqlConnection();
                        break;

                    case MDBType.MySQL:
                        sCnnString = "Server=" + this.sDBServer + ";" +
                        "Database=" + this.sDBDatabase + ";" +
                        "Uid=" + this.sDBUserId + ";" +
                        "Pwd=" + this.sDBPwd + ";" +
                        "Min Pool Size=3;";

                        oCnn = new MySqlConnection();
                        break;

                    // The Oracle string has no database part: Data Source takes sDBServer, and
                    // sDBDatabase is not used.
                    case MDBType.ORACLE:
                        sCnnString = "Data Source=" + this.sDBServer + ";" +
                        "User Id=" + this.sDBUserId + ";" +
                        "Password=" + this.sDBPwd + ";" +
                        "Min Pool Size=3;";

                        oCnn = new OracleConnection();
                        break;
                }

                // Open the connection.
                this.oCnn.ConnectionString = sCnnString;
                // If Open throws, oCnn still holds the new unopened connection and bConnected
                // keeps its old value. Because that connection's State is not Open, the next Exec
                // call runs Connect again.
                this.oCnn.Open();

                bConnected = true;
            }
            catch (Exception x)
            {
                throw new Exception("[Connect]: " + x.Message);
            }
        }

        /// <summary>
        /// Closes and releases oCnn and sets it to null. With no connection it only clears
        /// bConnected. A later Exec call reconnects on its own.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (oCnn != null)
                {
                    if (oCnn.State == ConnectionState.Open)
                    {
                        oCnn.Close();
                    }
                    oCnn.Dispose();
                    oCnn = null;
                }

                bConnected = false;
            }
            catch (Exception x)
            {
                throw new Exception("[Disconnect]: " + x.Message);
            }
        }

        /// <summary>
        /// Runs a query and returns every result set in one DataSet, in tables the adapter names by
        /// default (Table, Table1, ...). Output parameter values are copied back into oaParam after
        /// Fill has read all the results.
        /// </summary>
        public DataSet ExecSelect(CommandType oCmdType, string sCommand, MDBParam[] oaParam)
        {
            try
            {
                // If the connection is closed...
                if ((oCnn == null) || (oCnn.State != ConnectionState.Open))
                {
                    // ...connect to database.
                    Connect();
                }

                // Create a dataset.
                DataSet ds = new DataSet();

                // Execute command according to server DB type.
                switch (this.oDBType)
                {
                    case MDBType.MSSQL:
                        using (SqlCommand cmd = this.CreateMSSQLCmd(oCmdType, sCommand, oaParam))
                        {
                            using (SqlDataAdapter a = new SqlDataAdapter(cmd))
                            {
                                // Fill leaves an already open connection open, so oCnn stays
                                // usable for the next call.
                                a.Fill(ds);
                            }
                            // Called after Fill has consumed the result rows, because providers
                            // such as SQL Server set output values only once the results are read.
                            this.CopyOutParamVals(cmd, oaParam);
                        }
                        break;

                    case MDBType.MySQL:
                        using (MySqlCommand cmd = this.CreateMySQLCmd(oCmdType, sCommand, oaParam))
                        {
                            using (MySqlDataAdapter a = new MySqlDataAdapter(cmd))
                            {
                                a.Fill(ds);
                            }
                            this.CopyOutParamVals(cmd, oaParam);
                        }
                        break;

                    case MDBType.ORACLE:
                        using (OracleCommand cmd = this.CreateOracleCmd(oCmdType, sCommand, oaParam))
                        {
                            using (OracleDataAdapter a = new OracleDataAdapter(cmd))
                            {
                                a.Fill(ds);
                            }
                            this.CopyOutParamVals(cmd, oaParam);
                        }
                        break;
                }

                // Return result dataset.
                return ds;
            }
            catch (Exception x)
            {
                // Messages nest; a failed open, for example, reads "[ExecSelect]: [Connect]: ...".
                // Only the message text is carried forward, not the inner exception.
                throw new Exception("[ExecSelect]: " + x.Message);
            }
        }

        /// <summary>
        /// Runs a command without reading rows and returns ExecuteNonQuery's count. SQL Server
        /// reports -1 for statements other than INSERT, UPDATE and DELETE, and the count stays 0 if
        /// no case runs.
        /// </summary>
        public int ExecNonSelect(CommandType oCmdType, string sCommand, MDBParam[] oaParam)
        {
            try
            {
                // If the connection is closed...
                if ((oCnn == null) || (oCnn.State != ConnectionState.Open))
                {
                    // ...connect to database.
                    Connect();
                }

                // Execute command according to server DB type.
                int iRowsAffected = 0;
                switch (this.oDBType)
                {
                    case MDBType.MSSQL:
                        using (SqlCommand cmd = this.CreateMSSQLCmd(oCmdType, sCommand, oaParam))
                        {
                            iRowsAffected = cmd.ExecuteNonQuery();
                            // Runs after execution, so InputOutput, Output and ReturnValue
                            // parameters carry their results back to the caller.
                            this.CopyOutParamVals(cmd, oaParam);
                        }
                        break;

                    case MDBType.MySQL:
                        using (MySqlCommand cmd = this.CreateMySQLCmd(oCmdType, sCommand, oaParam))
                        {
                            iRowsAffected = cmd.ExecuteNonQuery();
                            this.CopyOutParamVals(cmd, oaParam);
                        }
                        break;

                    case MDBType.ORACLE:
                        using (OracleCommand cmd = this.CreateOracleCmd(oCmdType, sCommand, oaParam))
                        {
                            iRowsAffected = cmd.ExecuteNonQuery();
                            this.CopyOutParamVals(cmd, oaParam);
                        }
                        break;
                }

                // Return number of records affected by the operation.
                return iRowsAffected;
            }
            catch (Exception x)
            {
                throw new Exception("[ExecNonSelect]: " + x.Message);
            }
        }
    }

    /// <summary>
    /// Selects the provider used by Connect, by the command builders and by both Exec methods.
    /// </summary>
    public enum MDBType { MSSQL, MySQL, ORACLE };

    /// <summary>
    /// Provider-neutral parameter description. GetMSSQL, GetMySQL and GetOracle turn it into a
    /// provider parameter, and oValue receives output values after execution.
    /// </summary>
    public class MDBParam
    {
        internal string sName;
        internal MDBParamType oType;
        internal ParameterDirection oDirection;
        internal int iSize;
        /// <summary>
        /// Input value before execution; CopyOutParamVals overwrites it for every non-Input
        /// direction.
        /// </summary>
        internal object oValue;

        internal SqlParameter GetMSSQL()
        {
            SqlParameter oParam;
            if (oType == MDBParamType.None)
            {
                oParam = new SqlParameter("@" + sName, oValue);
                oParam.Direction = oDirection;
            }
            else
            {
                oParam = new SqlParameter();
                oParam.ParameterName = "@" + sName;
                switch (oType)
                {
                    case MDBParamType.DateTime:
                        oParam.SqlDbType = SqlDbType.DateTime;
                        break;

                    case MDBParamType.Decimal:
                        oParam.SqlDbType = SqlDbType.Decimal;
                        break;

                    case MDBParamType.Int32:
                        oParam.SqlDbType = SqlDbType.Int;
                        break;

                    case MDBParamType.Int64:
                        oParam.SqlDbType = SqlDbType.BigInt;
                        break;

                    case MDBParamType.VarChar:
                        oParam.SqlDbType = SqlDbType.VarChar;
                        break;
                }
                oParam.Direction = oDirection;
                // For a variable-length output such as VarChar, SqlClient needs a nonzero Size to
                // return text, so iSize must be set for those.
                oParam.Size = iSize;
                oParam.Value = oValue;
            }

            return oParam;
        }

        /// <summary>
        /// Same mapping for MySQL, but the name is passed unchanged, unlike in GetMSSQL.
        /// </summary>
        internal MySqlParameter GetMySQL()
        {
            MySqlParameter oParam;
            if (oType == MDBParamType.None)
            {
                oParam = new MySqlParameter(sName, oValue);
                oParam.Direction = oDirection;
            }
            else
            {
                oParam = new MySqlParameter();
                oParam.ParameterName = sName;
                switch (oType)
                {
                    case MDBParamType.DateTime:
                        oParam.MySqlDbType = MySqlDbType.DateTime;
                        break;

                    case MDBParamType.Decimal:
                        oParam.MySqlDbType = MySqlDbType.Decimal;
                        break;

                    case MDBParamType.Int32:
                        oParam.MySqlDbType = MySqlDbType.Int32;
                        break;

                    case MDBParamType.Int64:
                        oParam.MySqlDbType = MySqlDbType.Int64;
                        break;

                    case MDBParamType.VarChar:
                        oParam.MySqlDbType = MySqlDbType.VarChar;
                        break;
                }
                oParam.Direction = oDirection;
                oParam.Size = iSize;
                oParam.Value = oValue;
            }

            return oParam;
        }

        /// <summary>
        /// Oracle mapping; the name is passed unchanged, as in GetMySQL.
        /// </summary>
        internal OracleParameter GetOracle()
        {
            OracleParameter oParam;
            if (oType == MDBParamType.None)
            {
                oParam = new OracleParameter(sName, oValue);
                oParam.Direction = oDirection;
            }
            else
            {
                oParam = new OracleParameter();
                oParam.ParameterName = sName;
                switch (oType)
                {
                    case MDBParamType.DateTime:
                        oParam.OracleType = OracleType.DateTime;
                        break;

                    case MDBParamType.Decimal:
                        // Number keeps a decimal's precision, like the Decimal mapping for SQL
                        // Server and MySQL.
                        oParam.OracleType = OracleType.Number;
                        break;

                    case MDBParamType.Int32:
                        oParam.OracleType = OracleType.Int32;
                        break;

                    case MDBParamType.Int64:
                        // Int64 also maps to Number, since OracleType has no 64-bit integer
                        // member; Number covers the full long range.
                        oParam.OracleType = OracleType.Number;
                        break;

                    case MDBParamType.VarChar:
                        oParam.OracleType = OracleType.VarChar;
                        break;
                }
                oParam.Direction = oDirection;
                oParam.Size = iSize;
                oParam.Value = oValue;
            }

            return oParam;
        }

        /// <summary>
        /// Stores the values as given; iSize and the explicit type are used only when oType is not
        /// None.
        /// </summary>
        public MDBParam(string sName, MDBParamType oType, ParameterDirection oDirection, int iSize, object oValue)
        {
            this.sName = sName;
            this.oType = oType;
            this.oDirection = oDirection;
            this.iSize = iSize;
            this.oValue = oValue;
        }

        public ParameterDirection GetParamDirection()
        {
            return oDirection;
        }

        /// <summary>
        /// Reads an output value after an Exec call has copied it back into this object.
        /// </summary>
        public object GetParamValue()
        {
            return oValue;
        }

        /// <summary>
        /// Lets one parameter object be reused with a new input value for the next call.
        /// </summary>
        public void SetParamValue(object oPValue)
        {
            oValue = oPValue;
        }
    }

    /// <summary>
    /// None leaves the type choice to the provider, based on the value.
    /// </summary>
    public enum MDBParamType { None, DateTime, Decimal, Int32, Int64, VarChar };
}
