/*
 * Finds IPO orders whose status ends in "pay gate pending", with optional filters, and returns
 * each one together with details of its issue. Notify reads up to ten optional request fields.
 * Text filters are escaped with SqlSafe, dates are only format-checked, and the customer/firm flag
 * is forced to "F" or "C". It then builds a select that joins IPOOrderMrv to IPOIssues in the
 * dialect given by MDBOps.oDBType, adding one "condition and " fragment per supplied filter and
 * trimming the last "and" afterwards. Who the orders belong to is chosen from the user id: a
 * WALKIN: prefix, a firm request, or the accounts assigned to that user. Rows are sent one message
 * each with a "Record i of n." counter, and any exception becomes one FAILURE reply. The result
 * DataSet is a field released in finally.
 */
using MultiDBAptr;
using OmneWrapDotNet;
using System;
using System.Data;
using System.Linq;

namespace nexus_eipo
{
    /// <summary>
    /// Request handler whose only entry point is Notify; every reply is written through the
    /// WrpResponseMessage argument.
    /// </summary>
    public class pg_get_ipo_pay_gate_pend_orders : IWrpStdPage
    {
        /// <summary>
        /// Query text for the current request. Each dialect case starts it with "=" and then
        /// appends the join, the conditions and the ordering in that order.
        /// </summary>
        string sQry = "";
        /// <summary>
        /// Holds the query result until the finally block clears, disposes and nulls it. Being a
        /// field, it is shared by calls on the same instance.
        /// </summary>
        DataSet dst;

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' literal. On MySQL it first
        /// doubles backslashes, since MySQL treats backslash as an escape character. For example,
        /// a\'b becomes a\\''b on MySQL and a\''b on MSSQL.
        /// </summary>
        private static string SqlSafe(string sValue)
        {
            string sEsc = sValue;
            if (MDBOps.oDBType == MDBType.MySQL)
                sEsc = sEsc.Replace("\\", "\\\\");
            return sEsc.Replace("'", "''");
        }

        /// <summary>
        /// Replies are one message per matching order, or a single "FAILURE: ..." message. If a
        /// failure happens during the row loop, the FAILURE message follows the rows already sent.
        /// </summary>
        public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, WrpResponseMessage oResponseMessage)
        {
            string sMethodName = "[" + this.GetType().Name + ".Notify]: ";
            try
            {
                CGeneral.LogReqReceived(oReadMsg, sMethodName);
                // Occurrences 0 and 1 of TAG_TYPE_TAG are the from-date and to-date. Unlike the
                // order-log handler, both are optional here, and a missing tag reads as "".
                string sFromAppDate = (oReadMsg.MsgGetDataString((int)eFixTags.TAG_TYPE_TAG, 0) ?? "").Trim();
                string sToAppDate = (oReadMsg.MsgGetDataString((int)eFixTags.TAG_TYPE_TAG, 1) ?? "").Trim();
                // Each text filter is trimmed and escaped, and a missing tag becomes "", which
                // means the filter is not applied.
                string sBroker = SqlSafe((oReadMsg.MsgGetDataString((int)eFixTags.TAG_COMB_NAME, 0) ?? "").Trim());
                string sClientId = SqlSafe((oReadMsg.MsgGetDataString((int)eFixTags.TAG_ACCOUNT, 0) ?? "").Trim());
                string sExchUser = SqlSafe((oReadMsg.MsgGetDataString((int)eFixTags.TAG_TRADE_USER_ID, 0) ?? "").Trim());
                string sIssueId = SqlSafe((oReadMsg.MsgGetDataString((int)eFixTags.TAG_ISSUE_ID, 0) ?? "").Trim());
                string sAlphaAppNo = SqlSafe((oReadMsg.MsgGetDataString((int)eFixTags.TAG_ESIGN_ENCRY_SEQ_NO, 0) ?? "").Trim());
                string sUser = SqlSafe((oReadMsg.MsgGetDataString((int)eFixTags.TAG_USERID, 0) ?? "").Trim());
                // The customer/firm flag is upper-cased but not escaped. Escaping is not needed
                // because the check below reduces it to "F" or "C" before it reaches the SQL.
                string sCustomerFirm = (oReadMsg.MsgGetDataString((int)eFixTags.TAG_SETTLMENTTYPE, 0) ?? "").Trim().ToUpper();
                string sExchSeg = SqlSafe((oReadMsg.MsgGetDataString((int)eFixTags.TAG_TEI_EXT, 0) ?? "").Trim());

                // A date is validated only when one is given, and the parsed value is discarded.
                // The raw dd/mm/yyyy text is embedded and parsed again by the database.
                if (sFromAppDate != "")
                {
                    DateTime dValue;
                    if (CGeneral.TryParseDateBrit(sFromAppDate, out dValue) == false)
                        throw new Exception("Invalid input [" + ((int)eFixTags.TAG_TYPE_TAG).ToString() + " 1 sFromAppDate(dd/mm/yyyy)] ");
                }

                if (sToAppDate != "")
                {
                    DateTime dValue;
                    if (CGeneral.TryParseDateBrit(sToAppDate, out dValue) == false)
                        throw new Exception("Invalid input [" + ((int)eFixTags.TAG_TYPE_TAG).ToString() + " 1 sToAppDate(dd/mm/yyyy)] ");
                }

                // Anything other than "F", including an empty or missing value, becomes "C". For
                // example, "f" becomes "F" after ToUpper and stays "F", while "X" becomes "C".
                if (sCustomerFirm != "F")
                    sCustomerFirm = "C";

                string sCol_DtTime = "";
                string sCol_AppDate = "";
                string sCol_IssueOpen = "";
                string sCol_IssueClose = "";
                string sCol_FinalModifDate = "";
                string sCond_AppFromDate = "";
                string sCond_AppToDate = "";

                // Both cases produce the same column names and the same conditions; only the date
                // formatting and the nolock hints differ.
                switch (MDBOps.oDBType)
                {
                    case MDBType.MSSQL:
                        sCol_DtTime = "convert(varchar,O.DtTime,103)+' '+convert(varchar,O.DtTime,108) DtTime";
                        sCol_AppDate = "convert(varchar,O.AppDate,103) AppDate";
                        // The issue dates are returned as dd/mm/yyyy text (style 103), without a
                        // time part.
                        sCol_IssueOpen = "convert(varchar,I.IssueOpen,103) IssueOpen";
                        sCol_IssueClose = "convert(varchar,I.IssueClose,103) IssueClose";
                        sCol_FinalModifDate = "convert(varchar,I.FinalModifDate,103) FinalModifDate";
                        sCond_AppFromDate = "O.AppDate>=convert(datetime,'" + sFromAppDate + "',103)";
                        // The to-date bound is exclusive at the next midnight, so orders placed at
                        // any time on the to-date itself are included.
                        sCond_AppToDate = "O.AppDate<dateadd(d,1,convert(datetime,'" + sToAppDate + "',103))";

                        sQry = "select " + sCol_DtTime + ",O.AlphaAppNo," + sCol_AppDate
                              + ",O.BidNo,O.SeqNo,O.UserId,O.IPOAccountId,O.ClientName,O.Category,O.LocationId,O.RouteToRMS,O.ExchUser,"
                              + "O.DPType,O.DPId,O.DPName,O.BeneficiaryId,O.BankAccountNo,O.BankName,O.BankBranch,O.BankAddress,"
                              + "O.IssueId,O.Symbol,O.SymbolName,O.Series,O.TransactionType,O.QuanToFill,O.PriceToFill,O.Amount,"
                              + "O.OrderType,O.CutOff,O.MarginRate,O.MinQty,O.MultQty,O.LowBand,O.HighBand,O.RefundType,"
                              + "O.CustomerFirm,O.OrderDuration,O.Broker,O.ExchSeg,O.RMSValidated,O.ReportLevel,O.ReportType,"
                              + "O.ReportDate,O.ReportTime,O.ExchOrderNo,O.ExchangeTime,O.ExchOrderUpdateTime,O.Status,O.Text,"
                              + "case when O.CutOff='Y' then 'MKT' else 'L' end PriceType,"
                              + "O.ExchBrokerId,O.ExchBranchId,O.ChequeNo,O.PANNo1,O.NestOrderNumber,O.IPORMSAmt,O.OrderSource,O.OrderGenerationType";

                        // Issue columns from IPOIssues are appended after the order columns. These
                        // are the extra fields the row loop sends beyond what the order-log reply
                        // carries.
                        sQry += "," + sCol_IssueOpen + "," + sCol_IssueClose + "," + sCol_FinalModifDate + ",I.IssueType,I.BidLot,I.RetailLimit,I.NonInstLimit,I.MinBidAmt";

                        // The inner join matches on both IssueId and ExchSeg. An order with no
                        // IPOIssues row for that pair is left out, and the nolock hints read
                        // without shared locks.
                        sQry += " from IPOOrderMrv O (nolock) inner join IPOIssues I (nolock) on O.IssueId=I.IssueId and O.ExchSeg=I.ExchSeg ";

                        // Each supplied filter appends "condition and " to the WHERE clause. This
                        // keeps the fragments independent, so any subset can be combined in any
                        // order.
                        if (sFromAppDate != "" || sToAppDate != "" || sBroker != "" || sClientId != "" || sExchUser != "" || sIssueId != "" || sAlphaAppNo != "" || sUser != "" || sCustomerFirm != "" || sExchSeg != "")
                        {
                            sQry += "where ";

                            // Either date may be given on its own. A from-date alone gives an
                            // open-ended range, and a to-date alone includes everything up to and
                            // including that day.
                            if (sFromAppDate != "")
                                sQry += sCond_AppFromDate + " and ";

                            if (sToAppDate != "")
                                sQry += sCond_AppToDate + " and ";

                            if (sBroker != "")
                                sQry += "O.Broker='" + sBroker + "' and ";

                            // The user id selects one of three ownership rules. With no user id,
                            // the only ownership limit is the customer/firm flag.
                            if (sUser != "")
                            {
                                // The WALKIN: prefix is matched case-insensitively. The UserId
                                // value is whatever GetCol returns for field 2 of the
                                // ':'-separated string, and the row must also have ClientId equal
                                // to PANNo1.
                                if (sUser.ToUpper().StartsWith("WALKIN:"))
                                {
                                    sQry += "UserId='" + CGeneral.GetCol(sUser, ":", 2) + "' and ";
                                    sQry += "ClientId=PANNo1 and ";
                                }
                                else if (sCustomerFirm == "F")
                                {
                                    // Firm requests ("F") match orders entered by this exact user
                                    // and marked firm.
                                    sQry += "UserId='" + sUser + "' and CustomerFirm='" + sCustomerFirm + "' and ";
                                }
                                else
                                {
                                    // Customer requests ("C") match every order on an account that
                                    // ClntAsgn assigns to this user, whoever entered the order.
                                    sQry += "IPOAccountId in (select distinct mnmAccountId from ClntAsgn where mnmUser='" + sUser + "') and ";
                                }
                            }
                            else
                            {
                                // With no user id, orders are narrowed only by the normalized
                                // flag, "F" or "C".
                                sQry += "CustomerFirm='" + sCustomerFirm + "' and ";
                            }

                            // The client filter compares IPOAccountId exactly, so it can further
                            // narrow the user's assigned accounts.
                            if (sClientId != "")
                                sQry += "O.IPOAccountId='" + sClientId + "' and ";

                            if (sExchUser != "")
                                sQry += "O.ExchUser='" + sExchUser + "' and ";

                            if (sIssueId != "")
                                sQry += "O.IssueId='" + sIssueId + "' and ";

                            if (sAlphaAppNo != "")
                                sQry += "O.AlphaAppNo='" + sAlphaAppNo + "' and ";

                            if (sExchSeg != "")
                                sQry += "O.ExchSeg='" + sExchSeg + "' and ";

                            // The status condition is always appended last in this branch. The
                            // LIKE pattern has no trailing wildcard, so only statuses ending in
                            // "pay gate pending" match.
                            sQry += "O.Status like '%pay gate pending' and ";

                            // The query always ends in " and " at this point. Cutting 4 characters
                            // removes "and " and leaves one space, e.g. "...pending' and " becomes
                            // "...pending' ", which then joins cleanly with "order by".
                            if (sQry.EndsWith(" and "))
                                sQry = sQry.Substring(0, sQry.Length - 4);
                        }
                        else
                        {
                            sQry += "O.Status like '%pay gate pending' ";
                        }

                        // Rows are ordered only by order time, and that order sets the "Record i
                        // of n" numbering.
                        sQry += "order by O.DtTime ";
                        break;

                    case MDBType.MySQL:
                        // %T is 24-hour hh:mm:ss, so DtTime has the same "dd/mm/yyyy hh:mm:ss"
                        // shape as the MSSQL branch.
                        sCol_DtTime = "date_format(O.DtTime,'%d/%m/%Y %T') DtTime";
                        sCol_AppDate = "date_format(O.AppDate,'%d/%m/%Y') AppDate";
                        sCol_IssueOpen = "date_format(I.IssueOpen,'%d/%m/%Y') IssueOpen";
                        sCol_IssueClose = "date_format(I.IssueClose,'%d/%m/%Y') IssueClose";
                        sCol_FinalModifDate = "date_format(I.FinalModifDate,'%d/%m/%Y') FinalModifDate";
                        sCond_AppFromDate = "O.AppDate>=str_to_date('" + sFromAppDate + "','%d/%m/%Y')";
                        // date_add with interval 1 day gives the same exclusive next-midnight
                        // upper bound as the MSSQL dateadd.
                        sCond_AppToDate = "O.AppDate<date_add(str_to_date('" + sToAppDate + "','%d/%m/%Y'),interval 1 day)";

                        sQry = "select " + sCol_DtTime + ",O.AlphaAppNo," + sCol_AppDate
                              + ",O.BidNo,O.SeqNo,O.UserId,O.IPOAccountId,O.ClientName,O.Category,O.LocationId,O.RouteToRMS,O.ExchUser,"
                              + "O.DPType,O.DPId,O.DPName,O.BeneficiaryId,O.BankAccountNo,O.BankName,O.BankBranch,O.BankAddress,"
                              + "O.IssueId,O.Symbol,O.SymbolName,O.Series,O.TransactionType,O.QuanToFill,O.PriceToFill,O.Amount,"
                              + "O.OrderType,O.CutOff,O.MarginRate,O.MinQty,O.MultQty,O.LowBand,O.HighBand,O.RefundType,"
                              + "O.CustomerFirm,O.OrderDuration,O.Broker,O.ExchSeg,O.RMSValidated,O.ReportLevel,O.ReportType,"
                              + "O.ReportDate,O.ReportTime,O.ExchOrderNo,O.ExchangeTime,O.ExchOrderUpdateTime,O.Status,O.Text,"
                              + "case when O.CutOff='Y' then 'MKT' else 'L' end PriceType,"
                              + "O.ExchBrokerId,O.ExchBranchId,O.ChequeNo,O.PANNo1,O.NestOrderNumber,O.IPORMSAmt,O.OrderSource,O.OrderGenerationType";

                        sQry += "," + sCol_IssueOpen + "," + sCol_IssueClose + "," + sCol_FinalModifDate + ",I.IssueType,I.BidLot,I.RetailLimit,I.NonInstLimit,I.MinBidAmt";

                        // The same IssueId plus ExchSeg inner join, without table hints, which
                        // MySQL does not accept in this form.
                        sQry += " from IPOOrderMrv O inner join IPOIssues I on O.IssueId=I.IssueId and O.ExchSeg=I.ExchSeg ";

                        // From here the WHERE clause is built exactly as in the MSSQL branch; a
                        // change to one branch needs the same change in the other.
                        if (sFromAppDate != "" || sToAppDate != "" || sBroker != "" || sClientId != "" || sExchUser != "" || sIssueId != "" || sAlphaAppNo != "" || sUser != "" || sCustomerFirm != "" || sExchSeg != "")
                        {
                            sQry += "where ";

                            if (sFromAppDate != "")
                                sQry += sCond_AppFromDate + " and ";

                            if (sToAppDate != "")
                                sQry += sCond_AppToDate + " and ";

                            if (sBroker != "")
                                sQry += "O.Broker='" + sBroker + "' and ";

                            if (sUser != "")
                            {
                                // The three ownership rules are the same as in the MSSQL branch:
                                // WALKIN: prefix, firm user, or accounts assigned through
                                // ClntAsgn.
                                if (sUser.ToUpper().StartsWith("WALKIN:"))
                                {
                                    sQry += "UserId='" + CGeneral.GetCol(sUser, ":", 2) + "' and ";
                                    sQry += "ClientId=PANNo1 and ";
                                }
                                else if (sCustomerFirm == "F")
                                {
                                    sQry += "UserId='" + sUser + "' and CustomerFirm='" + sCustomerFirm + "' and ";
                                }
                                else
                                {
                                    sQry += "IPOAccountId in (select distinct mnmAccountId from ClntAsgn where mnmUser='" + sUser + "') and ";
                                }
                            }
                            else
                            {
                                sQry += "CustomerFirm='" + sCustomerFirm + "' and ";
                            }

                            if (sClientId != "")
                                sQry += "O.IPOAccountId='" + sClientId + "' and ";

                            if (sExchUser != "")
                                sQry += "O.ExchUser='" + sExchUser + "' and ";

                            if (sIssueId != "")
                                sQry += "O.IssueId='" + sIssueId + "' and ";

                            if (sAlphaAppNo != "")
                                sQry += "O.AlphaAppNo='" + sAlphaAppNo + "' and ";

                            if (sExchSeg != "")
                                sQry += "O.ExchSeg='" + sExchSeg + "' and ";

                            sQry += "O.Status like '%pay gate pending' and ";

                            // The same trim as in the MSSQL branch: the last 4 characters "and "
                            // are dropped, leaving a space before "order by".
                            if (sQry.EndsWith(" and "))
                                sQry = sQry.Substring(0, sQry.Length - 4);
                        }
                        else
                        {
                            sQry += "O.Status like '%pay gate pending' ";
                        }

                        sQry += "order by O.DtTime ";
                        break;
                }

                // Only the first table of the result is read.
                dst = MDBOps.ExecSelect(CommandType.Text, sQry);

                int iRowCnt = dst.Tables[0].Rows.Count;
                // An empty result is turned into an exception, so the caller receives "FAILURE: No
                // data found." rather than an empty success.
                if (iRowCnt <= 0)
                {
                    throw new Exception("No data found.");
                }

                // Each message is sent as soon as it is built. Rows sent before an exception are
                // not withdrawn.
                for (int i = 0; i < iRowCnt; i++)
                {
                    DataRow oRow = dst.Tables[0].Rows[i];
                    WrpMsg oWriteMessage = new WrpMsg();

                    // Values go through ToString().Trim(), so NULL columns arrive as empty
                    // strings. The tag chosen for each column defines the reply layout, not the
                    // tag's name.
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ORDER_MAP_COMMENT, oRow["DtTime"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ESIGN_ENCRY_SEQ_NO, oRow["AlphaAppNo"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_EXCH_REPLY_CATEGORY, oRow["AppDate"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_IPO_BID_NO, oRow["BidNo"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ESIGN_SEQ_NO, oRow["SeqNo"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_CLIENT_ID, oRow["SeqNo"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_USERID, oRow["UserId"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ACCOUNT, oRow["IPOAccountId"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_EXCH_REPLY_GROUP, oRow["ClientName"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_NSETCMBAPSAUTOUPD, oRow["Category"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_DYNAMIC_ACCT_UPDATE_TIME, oRow["LocationId"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_USERID_FOR_EXCH, oRow["RouteToRMS"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_TRADE_USER_ID, oRow["ExchUser"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_SOURCE_ID, oRow["DPType"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_DPID, oRow["DPId"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_MBOSATCI, oRow["DPId"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_DEPOSITORY_NAME, oRow["DPName"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_BENEFICIARY_ID, oRow["BeneficiaryId"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_EXCH_OR_SORCE_NODE_SPO_END, oRow["BankAccountNo"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_BROKER_NAME, oRow["BankName"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_BRANCH_NAME, oRow["BankBranch"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_BRANCH_ADDRESS, oRow["BankAddress"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ISSUE_ID, oRow["IssueId"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_SYMBOL, oRow["Symbol"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_SECURITY_DESC, oRow["SymbolName"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_SERIES, oRow["Series"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_TRANSACTION_TYPE, oRow["TransactionType"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ORDER_QTY, oRow["QuanToFill"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ORDER_PRICE, oRow["PriceToFill"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_AMOUNT, oRow["Amount"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_IPO_ORDER_TYPE, oRow["OrderType"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_CUT_OFF_PRICE, oRow["CutOff"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_MARGIN_RATE, oRow["MarginRate"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_MIN_QTY, oRow["MinQty"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_FROM_QTY, oRow["MultQty"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_LOW_BAND_MIPS, oRow["LowBand"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_HIGH_BAND_MIPS, oRow["HighBand"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_SUCCESS_REPORT_FLAG, oRow["RefundType"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_SETTLMENTTYPE, oRow["CustomerFirm"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_TIME_IN_FORCE, oRow["OrderDuration"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_COMB_NAME, oRow["Broker"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_TEI_EXT, oRow["ExchSeg"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_RMS_VALIDATED, oRow["RMSValidated"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_REPORT_LEVEL, oRow["ReportLevel"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_REPORT_TYPE, oRow["ReportType"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_REPORT_DATE, oRow["ReportDate"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_REPORT_TIME, oRow["ReportTime"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ORDER_NO, oRow["ExchOrderNo"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_APPLICATION_DATE, oRow["ExchangeTime"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_VALIDITY_TIME, oRow["ExchOrderUpdateTime"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ORDER_STATUS, oRow["Status"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_TEXT, oRow["Text"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_SPRDORDVAL, oRow["PriceType"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_EXCH_BROKERID, oRow["ExchBrokerId"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_EXCHDOMAINCONTEXT, oRow["ExchBranchId"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_CHEQUE_NO, oRow["ChequeNo"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_PAN_NUMBER, oRow["PANNo1"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_NEST_ORD_NO, oRow["NestOrderNumber"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ORIG_ORD_STATUS, oRow["IPORMSAmt"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ORDER_SOURCE, oRow["OrderSource"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ORDER_GENERATION_TYPE, oRow["OrderGenerationType"].ToString().Trim());
                    // These tags carry the IPOIssues columns. They are read by the aliases given
                    // in the select, so renaming an alias there requires the same change here.
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_LAST_CONTROL_NUMBER, oRow["IssueOpen"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_ORIG_ORDER_NO, oRow["IssueClose"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_NO_OF_DECIMALS_IN_PRICE, oRow["FinalModifDate"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_EXCH_RMS_OBJ_TYPE, oRow["IssueType"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_PROGRAM, oRow["BidLot"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_RET_TKT_QTY_3, oRow["RetailLimit"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_SOURCE_ROOM, oRow["NonInstLimit"].ToString().Trim());
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_MIN_MARGIN_AMOUNT, oRow["MinBidAmt"].ToString().Trim());
                    // Two TAG_REPLY_TEXT values are added: "SUCCESS", then a counter such as
                    // "Record 2 of 5." for i = 1 with 5 rows.
                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_REPLY_TEXT, "SUCCESS");

                    oWriteMessage.MsgAddDataString((int)eFixTags.TAG_REPLY_TEXT, "Record " + (i + 1).ToString() + " of " + iRowCnt.ToString() + ".");

                    CGeneral.SendAndLogResponse(oWriteMessage, oResponseMessage, sMethodName);
                }
            }
            catch (Exception oExp)
            {
                // A failure reply holds only the message text, prefixed with "FAILURE: ".
                WrpMsg oWriteMessage = new WrpMsg();

                oWriteMessage.MsgAddDataString((int)eFixTags.TAG_REPLY_TEXT, "FAILURE: " + oExp.Message);

                CGeneral.SendAndLogResponse(oWriteMessage, oResponseMessage, sMethodName);
            }
            finally
            {
                // The finally block releases dst on both paths. It is still null when the
                // exception came before ExecSelect.
                if (dst != null)
                {
                    dst.Clear();
                    dst.Dispose();
                    dst = null;
                }
            }
        }
    }
}
