/*
 * Handles a request to modify an existing IPO bid. It reads the request fields and checks the
 * user, the client, the DP account, the issue and the order-type limits. It then loads the saved
 * bid and checks that its status allows a change. Inside one transaction it deletes the saved row,
 * inserts a replacement with a sequence number one higher, and writes history. It replies with
 * success before any follow-up work, then parks the bid for gateway authorization, leaves it for
 * AMO, or forwards it to the adapter. A failure before the reply ends the transaction uncommitted
 * and returns the exception text.
 */
using System;
using System.Data;
using OmneWrapDotNet;

namespace nexus_eipo
{
	/// <summary>
	/// Page handler reached through IWrpStdPage. It declares no fields, so each Notify call works
	/// only on its own locals and on the static helpers it calls.
	/// </summary>
	public class pg_modify_ipo_order : OmneWrapDotNet.IWrpStdPage
	{
		/// <summary>
		/// Handles one modify request. It replies through oResponseMessage with either the success
		/// message or, if something throws before bOKResponded is set, a failure status.
		/// sAdminSocket and sSrvc are not read here.
		/// </summary>
		public void Notify(WrpMsg oReadMsg, string sAdminSocket, string sSrvc, 
			WrpResponseMessage oResponseMessage)
		{
			// Prefix added to every log entry and logged response from this handler, so its
			// entries can be told apart from those of other pages.
			string sMethodName = "[" + this.GetType().Name + ".Notify]: ";
			// Set only after the success reply is sent. The catch block checks it: before that
			// point an exception produces a failure reply, after it the exception is only logged,
			// so the client never gets a failure after a success.
			bool bOKResponded = false;
            try
            {
				// The incoming message is logged before any field is read, so even requests that
				// fail validation leave a trace.
				CGeneral.LogReqReceived(oReadMsg, sMethodName);
		
				// Read IPO exch
				string sExchSeg = ((oReadMsg.MsgGetDataString(ITags.iExchSeg, 0)) ?? "").Trim();
				// Any value other than exactly "bse_ipo" falls back to "nse_ipo", including an
				// empty or missing one. Every later lookup, check and SQL value therefore sees one
				// of these two segments.
				if (sExchSeg != "bse_ipo")
					sExchSeg = "nse_ipo";
				
				// Read and validate UserId
				string sUserId = ((oReadMsg.MsgGetDataString(ITags.iUserId, 0)) ?? "").Trim();
				// A blank or missing user id aborts at once, before any lookup runs.
				if (sUserId == "")
					throw new Exception("Expected [" + ITags.iUserId.ToString() + " 1 sUserId].");

				// User details come back as one COL_SEP-joined string. GetCol picks a column by
				// position: 1 is the broker, 2 the sub-broker and 4 the privileges.
				string sUserDets = CIPO.GetUserDetails(sUserId);

                string sBrokerId     = CGeneral.GetCol(sUserDets, CConstants.COL_SEP, 1);
                string sSubBrokerId  = CGeneral.GetCol(sUserDets, CConstants.COL_SEP, 2);
                string sUserPrivs    = CGeneral.GetCol(sUserDets, CConstants.COL_SEP, 4);

				// The comparison ignores case, so "VIEW" or "View" also blocks the modification.
				if (sUserPrivs.ToLower() == "view")
					throw new Exception("Order not allowed because UserPrivileges is view in DealerAddMrv.");

				// Segment-specific user settings supply the location and exchange user for the new
				// row.
				string sUserExchDets = CIPO.GetUserExchDetails(sUserId, sExchSeg );
				string sUpdExchUser = CGeneral.GetCol(sUserExchDets, CConstants.COL_SEP, 3);
				string sUpdTrdngLocationId = CGeneral.GetCol(sUserExchDets, CConstants.COL_SEP, 1);
				string sUpdRouteToRMS = CGeneral.GetCol(sUserExchDets, CConstants.COL_SEP, 2);
                sUpdRouteToRMS = "ASBA";

                // Stays "N" unless the saved bid's route is PAY_GATE. It later decides whether the
                // bid is parked for gateway authorization instead of being sent to the adapter.
                string sRefundType = "N";

                // Read and validate ASBA bank info
                string sASBABankAccountNo = ((oReadMsg.MsgGetDataString(ITags.iASBABankAccountNo, 0)) ?? "").Trim();
                // Account number, bank name and branch are mandatory; the bank address below may
                // be empty.
                if (sASBABankAccountNo == "")
                    throw new Exception("Expected [" + ITags.iASBABankAccountNo.ToString() + " 1 sASBABankAccountNo].");
                   
                string sASBABankName = ((oReadMsg.MsgGetDataString(ITags.iASBABankName, 0)) ?? "").Trim();
                if (sASBABankName == "")
                    throw new Exception("Expected [" + ITags.iASBABankName.ToString() + " 1 sASBABankName].");

                string sASBABankBranch = ((oReadMsg.MsgGetDataString(ITags.iASBABankBranch, 0)) ?? "").Trim();
                if (sASBABankBranch == "")
                    throw new Exception("Expected [" + ITags.iASBABankBranch.ToString() + " 1 sASBABankBranch].");

                string sASBABankAddress = ((oReadMsg.MsgGetDataString(ITags.iASBABankAddress, 0)) ?? "").Trim();
				
				
				// Read and validate AccountId
				string sAccountId = ((oReadMsg.MsgGetDataString(ITags.iAccountId, 0)) ?? "").Trim();
				// The account id keys the client lookup, the saved-bid lookups and the delete, so
				// a blank value aborts here.
				if (sAccountId == "")
					throw new Exception("Expected [" + ITags.iAccountId.ToString() + " 1 sAccountId].");
				
				// Client details are keyed by account and segment. Column 8 is the per-segment
				// enabled flag checked next. The account group from column 1 is replaced in both
				// segment branches below.
				string sClientDets = CIPO.GetClientDetails(sAccountId, sExchSeg);
                string sAccountGroup = CGeneral.GetCol(sClientDets, CConstants.COL_SEP, 1);
                string sCategory     = CGeneral.GetCol(sClientDets, CConstants.COL_SEP, 2);
                string sClientName   = CGeneral.GetCol(sClientDets, CConstants.COL_SEP, 3);
                string sDPId         = CGeneral.GetCol(sClientDets, CConstants.COL_SEP, 4);
                string sValidForSeg  = CGeneral.GetCol(sClientDets, CConstants.COL_SEP, 8);

                // This check runs only when the global bValidateAcctExchMap switch is on. When it
                // is off, any value in column 8 is accepted.
                if (CGeneral.bValidateAcctExchMap && sValidForSeg != "Y")
                    throw new Exception("Account (" + sAccountId + ") not enabled for Segment (" + sExchSeg + ") in ClientAddMrv.");

				// Read and validate DPAccountNumber
				string sDPAccountNumber = ((oReadMsg.MsgGetDataString(ITags.iDPAccountNumber, 0)) ?? "").Trim();
				// The DP account number is required, and the same value is also used as the
				// beneficiary id.
				if (sDPAccountNumber == "")
					throw new Exception("Expected [" + ITags.iDPAccountNumber.ToString() + " 1 sDPAccountNumber].");
				string sBeneficiaryId = sDPAccountNumber;

				// The DP master lookup uses the broker from the user details. Its eleven columns
				// supply the holder names, PAN and status values that go into the new row and the
				// adapter record.
				string sDPMasterInfo = CIPO.GetDPMasterInfo(sDPAccountNumber, sBrokerId);
				string sAcctGrp     = CGeneral.GetCol(sDPMasterInfo, CConstants.COL_SEP, 1);
				string sHolderName1 = CGeneral.GetCol(sDPMasterInfo, CConstants.COL_SEP, 2);
				string sHolderName2 = CGeneral.GetCol(sDPMasterInfo, CConstants.COL_SEP, 3);
				string sHolderName3 = CGeneral.GetCol(sDPMasterInfo, CConstants.COL_SEP, 4);
				string sHolderPAN   = CGeneral.GetCol(sDPMasterInfo, CConstants.COL_SEP, 5);
				string sAcctStat1   = CGeneral.GetCol(sDPMasterInfo, CConstants.COL_SEP, 6);
				string sAcctStat2   = CGeneral.GetCol(sDPMasterInfo, CConstants.COL_SEP, 7);
				string sAcctStat3   = CGeneral.GetCol(sDPMasterInfo, CConstants.COL_SEP, 8);
				string sHldrPanDetails1   = CGeneral.GetCol(sDPMasterInfo, CConstants.COL_SEP, 9);
				string sHldrPanDetails2   = CGeneral.GetCol(sDPMasterInfo, CConstants.COL_SEP, 10);
				string sHldrPanDetails3   = CGeneral.GetCol(sDPMasterInfo, CConstants.COL_SEP, 11);
				
				// Read IssueId and fill values from issue details
				string sIssueId = ((oReadMsg.MsgGetDataString(ITags.iIssueId, 0)) ?? "").Trim();
				// IssueId is not required to be non-empty here. The issue's retail and HNI limits
				// in columns 8 and 9 go through double.Parse, so an empty or non-numeric value
				// throws and ends in a failure reply.
				string sIssueDets = CIPO.GetIssueDetails(sIssueId, sExchSeg);
				string sSymbol     = CGeneral.GetCol(sIssueDets, CConstants.COL_SEP, 1);
				string sSymbolName = CGeneral.GetCol(sIssueDets, CConstants.COL_SEP, 2);
				string sSeries     = CGeneral.GetCol(sIssueDets, CConstants.COL_SEP, 3);
				string sReInvFlag  = CGeneral.GetCol(sIssueDets, CConstants.COL_SEP, 4);
				string sCutOffTime = CGeneral.GetCol(sIssueDets, CConstants.COL_SEP, 5);
				string sMarginType = CGeneral.GetCol(sIssueDets, CConstants.COL_SEP, 6);
				string sScripCode  = CGeneral.GetCol(sIssueDets, CConstants.COL_SEP, 7);
                // Read retail/hni limits from instruments table
                double dRetlLimit = double.Parse(CGeneral.GetCol(sIssueDets, CConstants.COL_SEP, 8));
				double dHNILimit  = double.Parse(CGeneral.GetCol(sIssueDets, CConstants.COL_SEP, 9));
				
				// Read quan, price, order-type
				string sTransType = ((oReadMsg.MsgGetDataString(ITags.iTransType, 0)) ?? "").Trim();
				double dQuanToFill;
				// Quantity and price only have to parse as numbers. Zero or negative values are
				// not rejected at this point.
				if (!double.TryParse(((oReadMsg.MsgGetDataString(ITags.iQuantity, 0)) ?? "").Trim(), out dQuanToFill))
					throw new Exception("Invalid input [" + ITags.iQuantity.ToString() + " 1 dQuanToFill].");

				double dPriceToFill;
				if (!double.TryParse(((oReadMsg.MsgGetDataString(ITags.iPrice, 0)) ?? "").Trim(), out dPriceToFill))
					throw new Exception("Invalid input [" + ITags.iPrice.ToString() + " 1 dPriceToFill].");

				// Gross amount before any discount; for example, 100 shares at 500 gives 50000.
				double dAmount = dQuanToFill * dPriceToFill;

				string sDiscPrice = ((oReadMsg.MsgGetDataString(ITags.iDiscountPrice, 0)) ?? "").Trim();
				double dDiscPrice = 0;
				// An empty discount price means the ordinary price is used, so dDiscAmount equals
				// dAmount. For example, 100 shares with a discount price of 495 give 49500. The
				// limit checks below use this discounted amount.
				if (sDiscPrice == "")
					dDiscPrice = dPriceToFill;
				else if (!double.TryParse(sDiscPrice, out dDiscPrice))
					throw new Exception("Invalid input [" + ITags.iDiscountPrice.ToString() + " 1 dDiscountPrice].");
				double dDiscAmount = dQuanToFill * dDiscPrice;

				string sOrderType = ((oReadMsg.MsgGetDataString(ITags.iOrderType, 0)) ?? "").Trim();
                // Exact, case-sensitive match, so only these two spellings are accepted. Every
                // later branch can therefore assume one of them.
                if (sOrderType != "Retail" && sOrderType != "Non-institutional")
                    throw new Exception("Expected [" + ITags.iOrderType.ToString() + " 1 sOrderType(Retail/Non-institutional)].");
                // For NSE the account group comes from the order type ("IND" or "OTH"). It does
                // not come from the client details or the request.
                if (sExchSeg == "nse_ipo")
                {
                    if (sOrderType == "Retail")
                    {
                        // A retail amount may equal the limit but not exceed it. With a limit of
                        // 200000, 100 × 2000 = 200000 passes and 100 × 2001 = 200100 fails.
                        if (dDiscAmount > dRetlLimit)
                        {
                            throw new Exception("Value of OrderType Retail should not exceed Retail Limit for Issue " + dRetlLimit.ToString());
                        }

                        sAccountGroup = "IND";
                    }
                    if (sOrderType == "Non-institutional")
                    {
                        // A non-institutional amount must be strictly above the HNI limit. With a
                        // limit of 200000, an amount of exactly 200000 is rejected.
                        if (dDiscAmount <= dHNILimit)
                        {
                            throw new Exception("Value of OrderType Non-institutional should exceed HNI Limit for Issue " + dHNILimit.ToString());
                        }

                        sAccountGroup = "OTH";
					}
				}
				if (sExchSeg == "bse_ipo")
				{
                    // For BSE the account group is taken from the request itself, and may be
                    // empty. The same two limit rules then apply without changing it.
                    sAccountGroup = (oReadMsg.MsgGetDataString(ITags.iAccountGroup, 0) ?? "").Trim();
                    if (sOrderType == "Retail")
                    {
                        if (dDiscAmount > dRetlLimit)
                        {
                            throw new Exception("Value of OrderType Retail should not exceed Retail Limit for Issue " + dRetlLimit.ToString());
                        }
                    }
                    if (sOrderType == "Non-institutional")
                    {
                        if (dDiscAmount <= dHNILimit)
                        {
                            throw new Exception("Value of OrderType Non-institutional should exceed HNI Limit for Issue " + dHNILimit.ToString());
                        }
                    }
				}
                // The value is upper-cased, so "y" also counts. Only "Y" selects "MKT"; anything
                // else, including empty, gives "L".
                string sAllOrNone = ((oReadMsg.MsgGetDataString(ITags.iAllOrNone, 0)) ?? "").Trim().ToUpper();
                string sOrderOptionType;
                if (sAllOrNone == "Y")
                    sOrderOptionType = "MKT";
                else
                    sOrderOptionType = "L";

                int iBidNo;
                // The bid number must parse as an integer. It selects which bid of the application
                // every lookup, the delete and the insert act on.
                if (!int.TryParse(((oReadMsg.MsgGetDataString(ITags.iBidNo, 0)) ?? "").Trim(), out iBidNo))
                    throw new Exception("Invalid input [" + ITags.iBidNo.ToString() + " 1 iBidNo].");
				string sRRNNo = ((oReadMsg.MsgGetDataString(ITags.iRRNNo, 0)) ?? "").Trim();
				string sOrderSource = "";
				double dTriggerPrice;
				// Optional numeric fields: a missing or unparsable value becomes 0 instead of
				// failing the request.
				if (!double.TryParse(((oReadMsg.MsgGetDataString(ITags.iTriggerPrice, 0)) ?? "").Trim(), out dTriggerPrice))
					dTriggerPrice = 0;
				double dMinFillAon;
				if (!double.TryParse(((oReadMsg.MsgGetDataString(ITags.iMinFillAon, 0)) ?? "").Trim(), out dMinFillAon))
					dMinFillAon = 0;
				double dDisclosedQty;
				if (!double.TryParse(((oReadMsg.MsgGetDataString(ITags.iDisclosedQty, 0)) ?? "").Trim(), out dDisclosedQty))
					dDisclosedQty = 0;
				double dIpoMinQty;
				if (!double.TryParse(((oReadMsg.MsgGetDataString(ITags.iIpoMinQty, 0)) ?? "").Trim(), out dIpoMinQty))
					dIpoMinQty = 0;
				double dIpoMultQty;
				// The multiple quantity is read from the second occurrence (index 1) of the same
				// tag whose first occurrence gave the minimum quantity.
				if (!double.TryParse(((oReadMsg.MsgGetDataString(ITags.iIpoMinQty, 1)) ?? "").Trim(), out dIpoMultQty))
					dIpoMultQty = 0;
				string sCustomerFirm = ((oReadMsg.MsgGetDataString(ITags.iCustomerFirm, 0)) ?? "").Trim();
				// Every modify uses these fixed values: settlor "C" and duration "GTC".
				string sSettlor = "C";
				string sOrderDuration = "GTC";

                // The app number, alpha app number and nest order number must already exist for
                // this bid. A zero, negative or empty result aborts before any database change is
                // made.
                long lAppNo = CIPO.GetBidBrokerAppNo(sBrokerId, sAccountId, sIssueId, iBidNo, sExchSeg);
                if (lAppNo <= 0)
                    throw new Exception("Error fetching existing AppNo for the order.");

                string sAlphaAppNo = CIPO.GetBidBrokerAlphaAppNo(sBrokerId, sAccountId, sIssueId, iBidNo, sExchSeg);
                if (sAlphaAppNo == "")
                    throw new Exception("Error fetching existing AppNo for the order.");

                long lNestOrderNo = CIPO.GetBidNestOrderNo(sAccountId, sIssueId, iBidNo, sExchSeg);
                if (lNestOrderNo <= 0)
                    throw new Exception("Error fetching existing NestOrderNo for the order.");

				string sAppDate = "";
                // These keep their defaults for a modify. Only the saved bank fields are filled
                // below, and only for bids whose source is not AMO.
                string sChequeNo = "0";
                string sRTGSCode = "0";
                double dMarginRate = 0;
                string sAge1 = "";
                string sAge2 = "";
                string sAge3 = "";
                long lBSEScripCode = 0;
                string sStatus = "";
                string sSavedBankAccountNo = "";
                string sSavedBankName = "";
                string sSavedBankBranch = "";
                string sSavedBankAddress = "";

				// Read existing values and validate
				string sIPOOrderMrvDets = CIPO.GetIPODataString(sAlphaAppNo, iBidNo, sAccountId, sIssueId, sExchSeg);
				// The saved bid row comes back as one COL_SEP string. An empty result means the
				// bid is not in IPOOrderMrv, and the request fails.
				if (sIPOOrderMrvDets == "")
                    throw new Exception("Bid info not found in IPOOrderMrv.");

				// The route for the new row is taken from the saved bid, so the modified order
				// keeps the original route. PAY_GATE also switches sRefundType to "Y".
				sUpdRouteToRMS      = CGeneral.GetCol(sIPOOrderMrvDets, CConstants.COL_SEP, 7);
                if (sUpdRouteToRMS == "PAY_GATE")
                    sRefundType = "Y";
                // Column 41 is the original application date. The SQL below parses it as
                // day/month/year text and writes it back unchanged.
                sAppDate            = CGeneral.GetCol(sIPOOrderMrvDets, CConstants.COL_SEP, 41);
                sOrderSource = CGeneral.GetCol(sIPOOrderMrvDets, CConstants.COL_SEP, 74);
                // Column 43 holds the saved sequence counter. long.Parse throws on an empty or
                // non-numeric value, which ends in a failure reply. The new row gets this value
                // plus one; a saved 3 gives SeqNo 4.
                lBSEScripCode = long.Parse(CGeneral.GetCol(sIPOOrderMrvDets, CConstants.COL_SEP, 43));
                sStatus = CGeneral.GetCol(sIPOOrderMrvDets, CConstants.COL_SEP, 44);
                // AMO bids and other bids are checked against different sets of modifiable
                // statuses. Only non-AMO bids copy the previously saved bank details into the
                // adapter record; AMO bids send those fields empty.
                if (sOrderSource == "amo")
                {
                    if (!CIPO.sltIPOAMOMCStats.Contains(sStatus))
                        throw new Exception("Bid is not in amo-modifiable status.");
                }
                else
                {
                    if (!CIPO.sltIPOMCStats.Contains(sStatus))
                        throw new Exception("Bid is not in modifiable status.");

                    sSavedBankAccountNo = CGeneral.GetCol(sIPOOrderMrvDets, CConstants.COL_SEP, 33);
                    sSavedBankName = CGeneral.GetCol(sIPOOrderMrvDets, CConstants.COL_SEP, 34);
                    sSavedBankBranch = CGeneral.GetCol(sIPOOrderMrvDets, CConstants.COL_SEP, 35);
                    sSavedBankAddress = CGeneral.GetCol(sIPOOrderMrvDets, CConstants.COL_SEP, 36);
                }
                


                // Fill Object
                sIPOOrderMrvDets =
                    sUserId		 + CConstants.COL_SEP +
                    sBrokerId   + CConstants.COL_SEP +
                    sHolderName2   + CConstants.COL_SEP +
                    sAcctStat1   + CConstants.COL_SEP +
                    sAccountGroup   + CConstants.COL_SEP +
                    sUpdTrdngLocationId   + CConstants.COL_SEP +
                    sUpdRouteToRMS   + CConstants.COL_SEP +
                    sUpdExchUser + CConstants.COL_SEP +
                    sAcctGrp + CConstants.COL_SEP +
                    sBeneficiaryId + CConstants.COL_SEP +
                    sHolderName1   + CConstants.COL_SEP +
                    sDPAccountNumber + CConstants.COL_SEP +
                    sASBABankAccountNo + CConstants.COL_SEP +
                    sASBABankName   + CConstants.COL_SEP + 
                    sASBABankBranch   + CConstants.COL_SEP + 
                    sASBABankAddress   + CConstants.COL_SEP +
                    sIssueId   + CConstants.COL_SEP +
                    sSymbol     + CConstants.COL_SEP +
                    sSymbolName   + CConstants.COL_SEP +
                    sSeries   + CConstants.COL_SEP +
                    sTransType     + CConstants.COL_SEP +
                    dQuanToFill.ToString()   + CConstants.COL_SEP +
                    dPriceToFill.ToString()   + CConstants.COL_SEP +
                    dAmount.ToString()   + CConstants.COL_SEP +
                    sOrderType + CConstants.COL_SEP +
                    sAllOrNone + CConstants.COL_SEP +
                    dTriggerPrice.ToString()   + CConstants.COL_SEP +
                    dMinFillAon.ToString()   + CConstants.COL_SEP +
                    dDisclosedQty.ToString()   + CConstants.COL_SEP +
                    dIpoMinQty.ToString()   + CConstants.COL_SEP +
                    dIpoMultQty.ToString()   + CConstants.COL_SEP +
                    sCustomerFirm   + CConstants.COL_SEP +
                    sSavedBankAccountNo + CConstants.COL_SEP +
                    sSavedBankName + CConstants.COL_SEP +
                    sSavedBankBranch + CConstants.COL_SEP +
                    sSavedBankAddress + CConstants.COL_SEP +
                    sSettlor + CConstants.COL_SEP +
                    sOrderOptionType   + CConstants.COL_SEP +
                    sExchSeg + CConstants.COL_SEP +
                    lAppNo.ToString() + CConstants.COL_SEP +
                    sAppDate + CConstants.COL_SEP +
                    iBidNo.ToString() + CConstants.COL_SEP +
                    (lBSEScripCode + 1).ToString() + CConstants.COL_SEP +
                    "MODIFY" + CConstants.COL_SEP +
                    dMarginRate.ToString()   + CConstants.COL_SEP +
                    sHldrPanDetails1 + CConstants.COL_SEP +
                    sRTGSCode + CConstants.COL_SEP +
                    sHolderName3   + CConstants.COL_SEP +
                    sHolderPAN   + CConstants.COL_SEP +
                    sAcctStat2   + CConstants.COL_SEP +
                    sAcctStat3   + CConstants.COL_SEP +
                    sHldrPanDetails2 + CConstants.COL_SEP +
                    sHldrPanDetails3 + CConstants.COL_SEP +
                    sSubBrokerId + CConstants.COL_SEP +
                    sAge1 + CConstants.COL_SEP +
                    sAge2 + CConstants.COL_SEP +
                    sAge3 + CConstants.COL_SEP +
                    sReInvFlag + CConstants.COL_SEP +
                    sChequeNo + CConstants.COL_SEP +
                    sCutOffTime + CConstants.COL_SEP +
                    sMarginType + CConstants.COL_SEP +
                    lNestOrderNo.ToString() + CConstants.COL_SEP +
                    sStatus + CConstants.COL_SEP + // Status from previous saved order.
                    dDiscPrice.ToString() + CConstants.COL_SEP +
                    dDiscAmount.ToString() + CConstants.COL_SEP +
                    sAccountId + CConstants.COL_SEP +
                    sAlphaAppNo + CConstants.COL_SEP +
                    "" + CConstants.COL_SEP +
                    "NO" + CConstants.COL_SEP +
                    "" + CConstants.COL_SEP +
                    "" + CConstants.COL_SEP +
                    "" + CConstants.COL_SEP +
                    sScripCode + CConstants.COL_SEP +
                    sOrderSource + CConstants.COL_SEP +
                    sOrderDuration;

				// Delete old order in IPOOrderMrv and insert new order in IPOOrderMrv, in one transaction
				long lSeqNo = lBSEScripCode;
				// The delete and the insert share one transaction, so the bid is not left deleted
				// without its replacement. Any exception before EndTran(true) reaches the catch,
				// which calls EndTran(false).
				MDBOps.BeginTran();
				// The existing row is removed first so the insert below replaces it. The delete is
				// keyed by app number, bid number, account, issue and segment.
				CIPO.DeleteIPOExistingBid(lAppNo, iBidNo, sAccountId, sIssueId, sExchSeg);

				string sSQL = "";

                string sSqlNow = "";
                string sSqlToDate = "";

				// The two statements differ only in the current-time function and in how the
				// application date text is converted.
				switch (MDBOps.oDBType)
				{
                    case MultiDBAptr.MDBType.MSSQL:
                        sSqlNow = "getdate()";
                        // Style 103 makes SQL Server read the saved date as dd/mm/yyyy.
                        sSqlToDate = "convert(datetime,'" + SqlEsc(sAppDate) + "',103)";
                        sSQL = "Insert Into IPOOrderMrv (DtTime,AppNo,AppDate,BidNo,SeqNo,UserId,ClientID,ClientName," +
                        "Category,LocationId,RouteToRMS,ExchUser,DPType,DPId,DPName,BeneficiaryId,BankAccountNo,BankName," +
                        "BankBranch,BankAddress,IssueId,Symbol,SymbolName,Series,TransactionType,QuanToFill,PriceToFill," +
                        "Amount,OrderType,CutOff,MarginRate,MinQty,MultQty,LowBand,HighBand,RefundType,CustomerFirm," +
                        "OrderDuration,Broker,ExchSeg,Status,RTGSCode,SubBroker,ClientId2,ClientId3,ClientName2,ClientName3,Age1," +
                        "Age2,Age3,PANNo1,PANNo2,PANNo3,ChequeOrDD,ChequeNo,ChequeBranch,ChequePayableTo,NestOrderNumber,IPORMSPrice,IPORMSAmt," +
                        "IPOAccountId,AlphaAppNo,OrderSource,BSEScripCode,OrderGenerationType,PrevAdptrStat) ";
                        // Numbers are inserted unquoted through ToString, and text goes through
                        // SqlEsc inside single quotes. The Status column receives the fixed text
                        // 'modify order req received'. The final value, the status of the saved
                        // bid, goes into PrevAdptrStat.
                        sSQL = sSQL +
                            "Values (" + sSqlNow + "," + lAppNo.ToString() + "," + sSqlToDate   + "," + iBidNo.ToString()  + "," + (lSeqNo + 1).ToString()  + ",'" +
                            SqlEsc(sUserId)   + "','" +
                            SqlEsc(sHolderName2)   + "','" +
                            SqlEsc(sAcctStat1)   + "','" +
                            SqlEsc(sAccountGroup)   + "','" +
                            SqlEsc(sUpdTrdngLocationId) + "','" +
                            SqlEsc(sUpdRouteToRMS)   + "','" +
                            SqlEsc(sUpdExchUser)   + "','" +
                            SqlEsc(sAcctGrp)   + "','" +
                            SqlEsc(sBeneficiaryId)   + "','" +
                            SqlEsc(sHolderName1)   + "','" +
                            SqlEsc(sDPAccountNumber)   + "','" +
                            SqlEsc(sASBABankAccountNo)  + "','" +
                            SqlEsc(sASBABankName) + "','" + 
                            SqlEsc(sASBABankBranch)   +  "','" +
                            SqlEsc(sASBABankAddress) + "','" + 
                            SqlEsc(sIssueId)   + "','" +
                            SqlEsc(sSymbol)   + "','" +
                            SqlEsc(sSymbolName) + "','" + 
                            SqlEsc(sSeries)   + "','" +
                            SqlEsc(sTransType)   + "'," +
                            dQuanToFill.ToString()   + "," +
                            dPriceToFill.ToString()   + "," +
                            dAmount.ToString()   + ",'" + 
                            SqlEsc(sOrderType)   + "','" +
                            SqlEsc(sAllOrNone)   + "'," +
                            dTriggerPrice.ToString() + "," + 
                            dMinFillAon.ToString()   + "," + 
                            dDisclosedQty.ToString()   + "," + 
                            dIpoMinQty.ToString()   + "," + 
                            dIpoMultQty.ToString()   + ",'" +
                            SqlEsc(sCustomerFirm)   + "','" + 
                            SqlEsc(sSettlor)   + "','" + 
                            SqlEsc(sOrderDuration)   + "','" + 
                            SqlEsc(sBrokerId)   + "','" +
                            SqlEsc(sExchSeg) + "','modify order req received','" +
                            SqlEsc(sRTGSCode)   + "','" +
                            SqlEsc(sSubBrokerId)   + "','" +
                            SqlEsc(sHolderName3)   + "','" +
                            SqlEsc(sHolderPAN)   + "','" +
                            SqlEsc(sAcctStat2)   + "','" +
                            SqlEsc(sAcctStat3)   + "','" +
                            SqlEsc(sAge1)   + "','" +
                            SqlEsc(sAge2)   + "','" +
                            SqlEsc(sAge3)   + "','" +
                            SqlEsc(sHldrPanDetails1)   + "','" +
                            SqlEsc(sHldrPanDetails2)   + "','" +
                            SqlEsc(sHldrPanDetails3)   + "','" +
                            SqlEsc(sReInvFlag) + "','" +
                            SqlEsc(sChequeNo) + "','" +
                            SqlEsc(sCutOffTime) + "','" + 
                            SqlEsc(sMarginType) + "'," + 
                            lNestOrderNo.ToString() + "," + dDiscPrice.ToString() + "," + dDiscAmount.ToString()  + ",'" +
                            SqlEsc(sAccountId) + "','" +
                            SqlEsc(sAlphaAppNo) + "','" +
                            SqlEsc(sRRNNo) + "','" +
                            SqlEsc(sScripCode) + "','" +
                            SqlEsc(sOrderSource) + "','" +
                            SqlEsc(sStatus) + "') "; // Status from previous saved order.
                        break;

                    case MultiDBAptr.MDBType.MySQL:
                        sSqlNow = "now()";
                        // The MySQL form uses now() and str_to_date with '%d/%m/%Y' in place of
                        // getdate() and convert style 103. The inserted values are otherwise the
                        // same.
                        sSqlToDate = "str_to_date('" + SqlEsc(sAppDate) + "','%d/%m/%Y')";
                        sSQL = "Insert Into IPOOrderMrv (DtTime,AppNo,AppDate,BidNo,SeqNo,UserId,ClientID,ClientName," +
                        "Category,LocationId,RouteToRMS,ExchUser,DPType,DPId,DPName,BeneficiaryId,BankAccountNo,BankName," +
                        "BankBranch,BankAddress,IssueId,Symbol,SymbolName,Series,TransactionType,QuanToFill,PriceToFill," +
                        "Amount,OrderType,CutOff,MarginRate,MinQty,MultQty,LowBand,HighBand,RefundType,CustomerFirm," +
                        "OrderDuration,Broker,ExchSeg,Status,RTGSCode,SubBroker,ClientId2,ClientId3,ClientName2,ClientName3,Age1," +
                        "Age2,Age3,PANNo1,PANNo2,PANNo3,ChequeOrDD,ChequeNo,ChequeBranch,ChequePayableTo,NestOrderNumber,IPORMSPrice,IPORMSAmt," +
                        "IPOAccountId,AlphaAppNo,OrderSource,BSEScripCode,OrderGenerationType,PrevAdptrStat) ";
                        sSQL = sSQL +
                            "Values (" + sSqlNow + "," + lAppNo.ToString() + "," + sSqlToDate   + "," + iBidNo.ToString()  + "," + (lSeqNo + 1).ToString()  + ",'" +
                            SqlEsc(sUserId)   + "','" +
                            SqlEsc(sHolderName2)   + "','" +
                            SqlEsc(sAcctStat1)   + "','" +
                            SqlEsc(sAccountGroup)   + "','" +
                            SqlEsc(sUpdTrdngLocationId) + "','" +
                            SqlEsc(sUpdRouteToRMS)   + "','" +
                            SqlEsc(sUpdExchUser)   + "','" +
                            SqlEsc(sAcctGrp)   + "','" +
                            SqlEsc(sBeneficiaryId)   + "','" +
                            SqlEsc(sHolderName1)   + "','" +
                            SqlEsc(sDPAccountNumber)   + "','" +
                            SqlEsc(sASBABankAccountNo)  + "','" +
                            SqlEsc(sASBABankName) + "','" + 
                            SqlEsc(sASBABankBranch)   +  "','" +
                            SqlEsc(sASBABankAddress) + "','" + 
                            SqlEsc(sIssueId)   + "','" +
                            SqlEsc(sSymbol)   + "','" +
                            SqlEsc(sSymbolName) + "','" + 
                            SqlEsc(sSeries)   + "','" +
                            SqlEsc(sTransType)   + "'," +
                            dQuanToFill.ToString()   + "," +
                            dPriceToFill.ToString()   + "," +
                            dAmount.ToString()   + ",'" + 
                            SqlEsc(sOrderType)   + "','" +
                            SqlEsc(sAllOrNone)   + "'," +
                            dTriggerPrice.ToString() + "," + 
                            dMinFillAon.ToString()   + "," + 
                            dDisclosedQty.ToString()   + "," + 
                            dIpoMinQty.ToString()   + "," + 
                            dIpoMultQty.ToString()   + ",'" +
                            SqlEsc(sCustomerFirm)   + "','" + 
                            SqlEsc(sSettlor)   + "','" + 
                            SqlEsc(sOrderDuration)   + "','" + 
                            SqlEsc(sBrokerId)   + "','" +
                            SqlEsc(sExchSeg) + "','modify order req received','" +
                            SqlEsc(sRTGSCode)   + "','" +
                            SqlEsc(sSubBrokerId)   + "','" +
                            SqlEsc(sHolderName3)   + "','" +
                            SqlEsc(sHolderPAN)   + "','" +
                            SqlEsc(sAcctStat2)   + "','" +
                            SqlEsc(sAcctStat3)   + "','" +
                            SqlEsc(sAge1)   + "','" +
                            SqlEsc(sAge2)   + "','" +
                            SqlEsc(sAge3)   + "','" +
                            SqlEsc(sHldrPanDetails1)   + "','" +
                            SqlEsc(sHldrPanDetails2)   + "','" +
                            SqlEsc(sHldrPanDetails3)   + "','" +
                            SqlEsc(sReInvFlag) + "','" +
                            SqlEsc(sChequeNo) + "','" +
                            SqlEsc(sCutOffTime) + "','" + 
                            SqlEsc(sMarginType) + "'," + 
                            lNestOrderNo.ToString() + "," + dDiscPrice.ToString() + "," + dDiscAmount.ToString()  + ",'" +
                            SqlEsc(sAccountId) + "','" +
                            SqlEsc(sAlphaAppNo) + "','" +
                            SqlEsc(sRRNNo) + "','" +
                            SqlEsc(sScripCode) + "','" +
                            SqlEsc(sOrderSource) + "','" +
                            SqlEsc(sStatus) + "') "; // Status from previous saved order.
                        break;
				}
                // A row count of zero or less counts as failure. The throw sends control to the
                // catch, which ends the transaction without committing, so the earlier delete is
                // not committed.
                int iRet = MDBOps.ExecNonSelect(CommandType.Text, sSQL, null);
                if (iRet <= 0)
                    throw new Exception("Modified bid could not be saved in IPOOrderMrv.");

				// History is written inside the same transaction, after the replacement row
				// exists.
				CIPO.InsertIPOOrderHist(lAppNo, iBidNo, sAccountId, sIssueId, sExchSeg);
				// The delete, insert and history are committed together here, before the client is
				// told of success.
				MDBOps.EndTran(true);

                // Send OKResp
                WrpMsg oReturnMsg = new WrpMsg();
				// The reply returns the identifiers the client needs to track the modified bid.
				// OrderRefNo is the new sequence number, lSeqNo + 1, matching the SeqNo just
				// inserted.
				oReturnMsg.MsgAddDataString(ITags.iExchSeg, sExchSeg);
                oReturnMsg.MsgAddDataString(ITags.iAlphaAppNo, sAlphaAppNo);
                oReturnMsg.MsgAddDataString(ITags.iBidNo, iBidNo.ToString());
                oReturnMsg.MsgAddDataString(ITags.iNestOrderNo, lNestOrderNo.ToString());
                oReturnMsg.MsgAddDataString(ITags.iOrderRefNo, (lSeqNo + 1).ToString());
                oReturnMsg.MsgAddDataString(ITags.iServerSentText, "modify order req received.");
				oReturnMsg.MsgAddDataString(ITags.iStatusInText, CConstants.STATUS_MESSAGE_SUCCESS);
				CGeneral.SendAndLogResponse(oReturnMsg, oResponseMessage, sMethodName);
				// From here on the client has already been told of success, so any later exception
				// is only logged.
				bOKResponded = true;

                // PAY_GATE bids are not sent to the adapter here. They get the ad-hoc status
                // "modify pay gate pending" and are logged as waiting for gateway authorization.
                if (sRefundType == "Y")
                {
                    CIPO.UpdateIPOAdHocStatus(lAppNo, iBidNo, sAccountId, sIssueId, sExchSeg, "modify pay gate pending");

                    CGeneral.LogToFile(sMethodName + "Bid Parked for PayGate authorization (AppNo: " + lAppNo.ToString() + ", BidNo: " + iBidNo.ToString() +
                        ", AccountId: " + sAccountId + ", IssueId: " + sIssueId + ", ExchSeg: " + sExchSeg + ", NestOrderNo: " + lNestOrderNo.ToString() + ")");
                }
                else
                {
                    // AMO bids stop here with the new row saved and a log entry, without being
                    // sent to the adapter.
                    if (sOrderSource == "amo")
                    {
                        CGeneral.LogToFile(sMethodName + "Bid Parked for AMO Trigger (AppNo: " + lAppNo.ToString() + ", BidNo: " + iBidNo.ToString() +
                             ", AccountId: " + sAccountId + ", IssueId: " + sIssueId + ", ExchSeg: " + sExchSeg + ", NestOrderNo: " + lNestOrderNo.ToString() + ")");

                        return;
                    }
                    // All other bids are forwarded at once. The call carries the COL_SEP record
                    // built above, whose status field is the saved status, plus the client
                    // category, name and DP id from the client details.
                    CIPO.SendIPOOrderToAdptr("MODIFY", lAppNo, iBidNo, sAccountId, sIssueId, sExchSeg, sIPOOrderMrvDets,
                         sCategory, sClientName, sDPId, sStatus, sMethodName);
                }
            }
            catch (Exception e)
            {
                // Every exception ends the transaction without committing, whether it came from
                // validation, the insert or the follow-up work.
                MDBOps.EndTran(false);
                if (bOKResponded)
                {
                    CGeneral.LogToFile(sMethodName + "[PostOKResp Exception]: " + e.Message);
                }
                else
                {
                    // The failure reply carries only a status text: the failure constant followed
                    // by the exception message, for example a missing-field or limit message
                    // raised above.
                    WrpMsg oReturnMsg = new WrpMsg();
                    oReturnMsg.MsgAddDataString(ITags.iStatusInText, CConstants.STATUS_MESSAGE_FAILURE + ": " + e.Message);
                    CGeneral.SendAndLogResponse(oReturnMsg, oResponseMessage, sMethodName);
                }
            }
        }

		/// <summary>
		/// Makes text fit inside a single-quoted SQL literal. Each quote is doubled, so it's
		/// becomes it''s. For MySQL, backslashes are doubled as well, because MySQL string literals
		/// treat backslash as an escape by default. Null becomes an empty string.
		/// </summary>
		private static string SqlEsc(string sValue)
		{
			if (sValue == null)
				return "";
			string sEsc = sValue.Replace("'", "''");
			if (MDBOps.oDBType == MultiDBAptr.MDBType.MySQL)
				sEsc = sEsc.Replace("\\", "\\\\");
			return sEsc;
		}
    }
}
