/*
 * Returns pending IPO orders for one exchange user and segment, optionally limited to an
 * application-date window, with each order's issue details attached. Notify validates and
 * normalizes the request fields, then picks SQL fragments for the active database dialect. It
 * assembles a where clause from those fragments and runs the select through MDBOps. Each result
 * row goes out as a separate response that carries order and issue columns under numeric tags,
 * plus a SUCCESS entry and a record count. Any exception, including an empty result, produces one
 * FAILURE response instead, and the dataset is released in finally on either path.
 */
using System;
using System.Globalization;
using System.Linq;
using OmneWrapDotNet;
using System.Data;


    namespace nexus_eipo
    {
        public class pg_get_ipo_pending_order_book : IWrpStdPage
        {
            /// <summary>
            /// Holds the query result for one Notify call only; the finally block clears, disposes
            /// and nulls it.
            /// </summary>
            private DataSet dst;
            /// <summary>
            /// Rebuilt from scratch on every call before it is executed.
            /// </summary>
            private string sQry = "";

            public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
            {
                string sAppName = "[" + GetType().Name + ".Notify]: ";
                try
                {
                    CGeneral.LogReqReceived(oReadMsg, sAppName);

                    // Both date bounds come from tag 49148: index 0 is the lower bound and index 1
                    // the upper. Either one may be absent.
                    string sFromAppDate = (oReadMsg.MsgGetDataString(49148, 0) ?? "").Trim();
                    string sToAppDate = (oReadMsg.MsgGetDataString(49148, 1) ?? "").Trim();
                    string sExchUser = (oReadMsg.MsgGetDataString(64013, 0) ?? "").Trim();
                    string sExchSeg = (oReadMsg.MsgGetDataString(63001, 0) ?? "").Trim();

                    DateTime dt;
                    // An empty bound skips validation here and is left out of the where clause
                    // below.
                    if (sFromAppDate != "")
                    {
                        if (!CGeneral.TryParseDateBrit(sFromAppDate, out dt))
                            throw (new Exception("Invalid input [" + 49148 + " 1 sFromAppDate(dd/mm/yyyy)] "));
                        // Reformatting to dd/MM/yyyy with the invariant culture gives the
                        // day-first text that the SQL conversions expect: style 103 on SQL Server
                        // and '%d/%m/%Y' on MySQL.
                        sFromAppDate = dt.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                    }
                    DateTime dt2;
                    if (sToAppDate != "")
                    {
                        if (!CGeneral.TryParseDateBrit(sToAppDate, out dt2))
                            throw (new Exception("Invalid input [" + 49148 + " 1 sToAppDate(dd/mm/yyyy)] "));
                        sToAppDate = dt2.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                    }
                    // The exchange user is mandatory, so the request fails here before any query
                    // is built.
                    if (sExchUser == "")
                        throw (new Exception("Expected [" + 64013 + " 1 sExchUser] "));
                    // The comparison is case-sensitive, so any value other than exactly bse_ipo,
                    // including an empty one, is queried as nse_ipo.
                    if (sExchSeg != "bse_ipo")
                        sExchSeg = "nse_ipo";

                    // Each fragment is filled per dialect so that the query text below is
                    // assembled only once. Returned dates are month-first (style 101 or
                    // '%m/%d/%Y'), and DtTime also carries hh:mm:ss (style 108 or %T).
                    string sDtTime = "", sAppDate = "", sIssueOpen = "", sIssueClose = "", sFinalModifDate = "", sAppDateF = "", sAppDateT = "", sNoLock = "";
                    switch (MDBOps.oDBType)
                    {
                        case MultiDBAptr.MDBType.MSSQL:
                            {
                                sDtTime = "convert(varchar,O.DtTime,101)+' '+convert(varchar,O.DtTime,108) DtTime";
                                sAppDate = "convert(varchar,O.AppDate,101) AppDate";
                                sIssueOpen = "convert(varchar,I.IssueOpen,101) IssueOpen";
                                sIssueClose = "convert(varchar,I.IssueClose,101) IssueClose";
                                sFinalModifDate = "convert(varchar,I.FinalModifDate,101) FinalModifDate";
                                // The lower bound is inclusive, starting at midnight of the from
                                // day.
                                sAppDateF = "O.AppDate>=convert(datetime,'" + sFromAppDate + "',103)";
                                // The upper bound is exclusive, at midnight of the day after the
                                // to day. Orders stamped at any time on the to day are therefore
                                // included, and equal from and to values select exactly that one
                                // day.
                                sAppDateT = "O.AppDate<dateadd(d,1,convert(datetime,'" + sToAppDate + "',103))";
                                // On SQL Server both tables are read with the nolock hint, which
                                // avoids taking shared locks.
                                sNoLock = " (nolock)";
                                break;
                            }
                        case MultiDBAptr.MDBType.MySQL:
                            {
                                sDtTime = "date_format(O.DtTime,'%m/%d/%Y %T') DtTime";
                                sAppDate = "date_format(O.AppDate,'%m/%d/%Y') AppDate";
                                sIssueOpen = "date_format(I.IssueOpen,'%m/%d/%Y') IssueOpen";
                                sIssueClose = "date_format(I.IssueClose,'%m/%d/%Y') IssueClose";
                                sFinalModifDate = "date_format(I.FinalModifDate,'%m/%d/%Y') FinalModifDate";
                                // These are the MySQL equivalents: str_to_date parses the
                                // day-first text, and date_add moves the exclusive upper bound one
                                // day later.
                                sAppDateF = "O.AppDate>=str_to_date('" + sFromAppDate + "','%d/%m/%Y')";
                                sAppDateT = "O.AppDate<date_add(str_to_date('" + sToAppDate + "','%d/%m/%Y'),interval 1 day)";
                                sNoLock = "";
                                break;
                            }
                    }

                    sQry = "select " + sDtTime + ",O.AlphaAppNo," + sAppDate + ",O.BidNo,O.SeqNo,O.UserId,O.IPOAccountId,O.ClientName,O.Category,O.LocationId,O.RouteToRMS,O.ExchUser,O.DPType,O.DPId,O.DPName,O.BeneficiaryId,O.BankAccountNo,O.BankName,O.BankBranch,O.BankAddress";
                    sQry += ",O.IssueId,O.Symbol,O.SymbolName,O.Series,O.TransactionType,O.QuanToFill,O.PriceToFill,O.Amount,O.OrderType,O.CutOff,O.MarginRate,O.MinQty,O.MultQty,O.LowBand,O.HighBand,O.RefundType,O.CustomerFirm,O.OrderDuration,O.Broker,O.ExchSeg";
                    sQry += ",O.RMSValidated,O.ReportLevel,O.ReportType,O.ReportDate,O.ReportTime,O.ExchOrderNo,O.ExchangeTime,O.ExchOrderUpdateTime,O.Status,O.Text";
                    // Derived column: a CutOff of 'Y' maps to MKT, and every other value,
                    // including null, maps to L.
                    sQry += ",case when O.CutOff='Y' then 'MKT' else 'L' end PriceType";
                    sQry += ",O.ExchBrokerId,O.ExchBranchId,O.ChequeNo,O.PANNo1,O.NestOrderNumber,O.IPORMSAmt,O.OrderSource,O.OrderGenerationType";
                    sQry += "," + sIssueOpen + "," + sIssueClose + "," + sFinalModifDate + ",I.IssueType,I.BidLot,I.RetailLimit,I.NonInstLimit,I.MinBidAmt";
                    // The join matches on both IssueId and ExchSeg, so each order is paired only
                    // with the issue row of its own segment. Orders without a matching issue row
                    // are dropped.
                    sQry += " from IPOOrderMrv O" + sNoLock + " inner join IPOIssues I" + sNoLock + " on O.IssueId=I.IssueId and O.ExchSeg=I.ExchSeg ";
                    sQry += "where ";

                    // Each filter that is present is appended with a trailing and; a date filter
                    // is skipped when its input was empty.
                    if (sFromAppDate != "")
                        sQry += sAppDateF + " and ";
                    if (sToAppDate != "")
                        sQry += sAppDateT + " and ";
                    // By this point sExchUser is non-empty and sExchSeg has been normalized to one
                    // of two values, so both of these filters are always added.
                    if (sExchUser != "")
                        sQry += "O.ExchUser='" + EscapeSql(sExchUser) + "' and ";
                    if (sExchSeg != "")
                        sQry += "O.ExchSeg='" + EscapeSql(sExchSeg) + "' and ";
                    // Only orders in one of these four statuses are returned.
                    sQry += "O.Status in ('open pending','modify pending','cancel pending','freeze') and ";
                    // The status clause always ends in " and ", so this branch always runs.
                    // Removing four characters drops "and " and leaves the statement ending in
                    // "'freeze') ".
                    if (sQry.EndsWith(" and "))
                        sQry = sQry.Substring(0, sQry.Length - 4);

                    dst = MDBOps.ExecSelect(CommandType.Text, sQry, null);

                    // An empty result is treated as a failure, so the caller receives FAILURE: No
                    // data found. rather than zero records.
                    int iCount = dst.Tables[0].Rows.Count;
                    if (iCount <= 0)
                        throw (new Exception("No data found."));

                    for (int i = 0; i < iCount; i++)
                    {
                        DataRow dr = dst.Tables[0].Rows[i];

                        WrpMsg oResponseMsg = new WrpMsg();
                        // Every value is read by column name and sent as trimmed text; a database
                        // null becomes an empty string through DBNull.ToString.
                        oResponseMsg.MsgAddDataString(10615, dr["DtTime"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(64820, dr["AlphaAppNo"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(30029, dr["AppDate"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(50110, dr["BidNo"].ToString().Trim());
                        // SeqNo is sent under two tags, 64821 and 10311; DPId below is likewise
                        // sent under both 64921 and 64966.
                        oResponseMsg.MsgAddDataString(64821, dr["SeqNo"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(10311, dr["SeqNo"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(31003, dr["UserId"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(54001, dr["IPOAccountId"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(54002, dr["ClientName"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(13034, dr["Category"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(64027, dr["LocationId"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(64025, dr["RouteToRMS"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(64013, dr["ExchUser"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(64968, dr["DPType"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(64921, dr["DPId"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(64966, dr["DPId"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(64922, dr["DPName"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(64825, dr["BeneficiaryId"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(64953, dr["BankAccountNo"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(64911, dr["BankName"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(64969, dr["BankBranch"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(64954, dr["BankAddress"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(63032, dr["IssueId"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(10100, dr["Symbol"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(3, dr["SymbolName"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(10610, dr["Series"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(12003, dr["TransactionType"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(12004, dr["QuanToFill"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(10306, dr["PriceToFill"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(10852, dr["Amount"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(63058, dr["OrderType"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(63059, dr["CutOff"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(54103, dr["MarginRate"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(30035, dr["MinQty"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(10027, dr["MultQty"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(63022, dr["LowBand"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(63023, dr["HighBand"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(30023, dr["RefundType"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(54056, dr["CustomerFirm"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(12005, dr["OrderDuration"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(64056, dr["Broker"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(63001, dr["ExchSeg"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(64026, dr["RMSValidated"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(20002, dr["ReportLevel"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(20001, dr["ReportType"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(10310, dr["ReportDate"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(10309, dr["ReportTime"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(49238, dr["ExchOrderNo"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(54025, dr["ExchangeTime"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(64750, dr["ExchOrderUpdateTime"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(10303, dr["Status"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(20008, dr["Text"].ToString().Trim());
                        // PriceType is the MKT/L column derived in the select.
                        oResponseMsg.MsgAddDataString(12008, dr["PriceType"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(64051, dr["ExchBrokerId"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(63152, dr["ExchBranchId"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(64930, dr["ChequeNo"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(64916, dr["PANNo1"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(64001, dr["NestOrderNumber"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(66, dr["IPORMSAmt"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(64756, dr["OrderSource"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(54205, dr["OrderGenerationType"].ToString().Trim());

                        // From here on the values come from the joined IPOIssues row, not from the
                        // order.
                        oResponseMsg.MsgAddDataString(40001, dr["IssueOpen"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(40002, dr["IssueClose"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(107, dr["FinalModifDate"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(63017, dr["IssueType"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(55, dr["BidLot"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(54009, dr["RetailLimit"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(64211, dr["NonInstLimit"].ToString().Trim());
                        oResponseMsg.MsgAddDataString(30024, dr["MinBidAmt"].ToString().Trim());

                        // The status is two entries under the same tag: SUCCESS, then a running
                        // count such as Record 2 of 5.
                        oResponseMsg.MsgAddDataString(49166, "SUCCESS");
                        oResponseMsg.MsgAddDataString(49166, "Record " + (i + 1).ToString() + " of " + iCount.ToString() + ".");
                        CGeneral.SendAndLogResponse(oResponseMsg, oResponseMessage, sAppName);
                    }

                }
                catch (Exception Ex)
                {
                    // Failures from validation, from the query or from building a row all arrive
                    // here as one message: FAILURE: followed by the exception text. If the failure
                    // happens partway through the loop, this message follows the rows already
                    // sent.
                    WrpMsg oResponseMsg = new WrpMsg();
                    oResponseMsg.MsgAddDataString(49166, "FAILURE: " + Ex.Message);
                    CGeneral.SendAndLogResponse(oResponseMsg, oResponseMessage, sAppName);
                }
                finally
                {
                    // dst is still null when validation or ExecSelect throws first, which is why
                    // it is checked here.
                    if (dst != null)
                    {
                        dst.Clear();
                        dst.Dispose();
                        dst = null;
                    }
                }
            }

            /// <summary>
            /// Doubles single quotes, so AB'C becomes AB''C inside the quoted literal; on MySQL it
            /// also doubles backslashes, which MySQL would otherwise read as escape characters.
            /// </summary>
            private static string EscapeSql(string sValue)
            {
                string sEscaped = sValue.Replace("'", "''");
                if (MDBOps.oDBType == MultiDBAptr.MDBType.MySQL)
                    sEscaped = sEscaped.Replace("\\", "\\\\");
                return sEscaped;
            }
        }
    }
