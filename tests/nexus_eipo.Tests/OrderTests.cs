/*
 * Drives the running program's IPO bid flow end to end over its sockets and database.
 * SeedOrderData resets the tables and recreates issue ACME. A Peer on port 7101 plays the exchange
 * adapter that receives forwarded requests. Broadcast reports or update requests sent back on that
 * port move the bid's status in IPOOrderMrv. Client requests go through ProgramFixture.Request on
 * its default port, and status changes are read with WaitFor because the program handles reports
 * asynchronously. PlaceOpenBid chains these steps into an open bid that later tests modify, cancel
 * or report on, so it must run after SeedOrderData.
 */
using System;
using Xunit;

namespace nexus_eipo.Tests
{
    [Collection("program")]
    public class OrderTests
    {
        /// <summary>
        /// Base bid request for account ACC1 and issue ACME, bid 1, with 54260 as the quantity
        /// (150) and 10852 as the price (100). Tests derive variants with string Replace, so each
        /// replaced fragment such as "50110=1" or "54260=150" must stay unique in this text.
        /// </summary>
        internal const string ORDER = "|63001=nse_ipo|31003=U1|64953=ACCT99|64911=HDFC|64969=Fort|64954=Fort Road|54001=ACC1|64966=IN30001" +
                                      "|63032=ACME|12003=IN30001CL1|54260=150|10852=100|63058=Retail|50110=1";
        /// <summary>
        /// Key the adapter repeats in reports and update requests to name bid 1 of AppNo 1000 by
        /// beneficiary IN30001, symbol ACME and exchange order id EXO1. Callers append a 20001
        /// report type.
        /// </summary>
        internal const string REPORT_KEY = "|63001=nse_ipo|10200=NSEIPO|64820=1000|50110=1|49238=EXO1|64825=IN30001|3=ACME|10610=";
        internal const string BID_STATUS = "select Status from IPOOrderMrv where AppNo=1000 and BidNo=1";

        private readonly ProgramFixture oFixture;

        public OrderTests(ProgramFixture oFixture)
        {
            this.oFixture = oFixture;
        }

        /// <summary>A dealer, client, DP record, issue ACME (retail limit 200000) and broker AppNo range 1000-1999; no bids.</summary>
        internal static void SeedOrderData()
        {
            // Each call clears the same tables, so every test starts from these seeded rows
            // whatever ran before. IPOIssues is cleared too, so the request below recreates ACME.
            foreach (string sTable in new[] { "DealerAddMrv", "DealerExchMrv", "ClientAddMrv", "DPMasterMrv", "BrokerAppNoRanges", "IPOOrderMrv", "IPOOrderHist", "IPOIssues" })
            {
                ProgramFixture.Sql("delete from " + sTable);
            }
            ProgramFixture.Sql("insert into DealerAddMrv values ('U1','BRK1','SB1','BR1','full')");
            ProgramFixture.Sql("insert into DealerExchMrv values ('U1','nse_ipo','LOC1','RMS','EXU1','Y')");
            ProgramFixture.Sql("insert into ClientAddMrv values ('ACC1','IND','12 Main Road','Mumbai','OLD1','400001','EXA1','Client One','nse_ipo,bse_ipo','Activated','client@example.com','9800000000')");
            ProgramFixture.Sql("insert into DPMasterMrv values ('IN30001','BRK1','NSDL','Some DP','ACC1','','','Client One','','','ABCDE1234F','','')");
            // Gives broker BRK1 application numbers 1000 to 1999 for ACME on nse_ipo, which is why
            // the first bid gets AppNo 1000.
            ProgramFixture.Sql("insert into BrokerAppNoRanges values ('BRK1','ACME','nse_ipo',1000,1999)");
            // Passes today's date twice in dd/MM/yyyy form, the same form the print data request
            // later uses for its date.
            string sToday = DateTime.Today.ToString("dd/MM/yyyy");
            ProgramFixture.Request("RQ|add_company_issues" + IssueTests.IssueFields("ACME", "10", sToday, sToday));
        }

        /// <summary>Places bid 1 with an adapter connected that accepts it, then reports it open.</summary>
        internal static void PlaceOpenBid()
        {
            // The adapter connection is held only for this bid; disposing it closes the link the
            // program forwards to.
            using (var oAdapter = new ProgramFixture.Peer(7101))
            {
                // The program answers SUCCESS to the client before the adapter has replied.
                Assert.Contains("49166=SUCCESS", ProgramFixture.Request("RQ|set_ipo_order" + ORDER)[0]);
                // The forwarded service name ends with EXU1, the exchange user from the seeded
                // DealerExchMrv row.
                Assert.StartsWith("RQ|nse_ipo_put_order_EXU1|", oAdapter.ReadLine());
                oAdapter.Send("RP|49166=SUCCESS");
                oAdapter.Send("END");
                // A broadcast status report with the same key moves the accepted bid from open
                // pending to open.
                oAdapter.Send("BC" + REPORT_KEY + "|20001=status");
                Assert.Equal("open", ProgramFixture.WaitFor(BID_STATUS, "open"));
            }
        }

        [Fact]
        public void SetIpoOrder_StoresTheBidWithANewAppNoAndSendsItToTheAdapter()
        {
            SeedOrderData();
            using (var oAdapter = new ProgramFixture.Peer(7101))
            {
                string[] saAnswer = ProgramFixture.Request("RQ|set_ipo_order" + ORDER);
                Assert.Single(saAnswer);
                // AppNo 1000 is the first number of the seeded range. The 64001 part of the answer
                // varies, so only the start and end of the line are checked.
                Assert.StartsWith("RP|63001=nse_ipo|64820=1000|50110=1|64001=", saAnswer[0]);
                Assert.EndsWith("|10311=1|10303=put order req received.|49166=SUCCESS", saAnswer[0]);

                string sAdapterRq = oAdapter.ReadLine();
                Assert.StartsWith("RQ|nse_ipo_put_order_EXU1|3=ACME|", sAdapterRq);
                Assert.Contains("|64820=1000|", sAdapterRq);
                // The quantity 150 is passed on unchanged, and it is also spelled out in words.
                Assert.Contains("|12004=150|10306=10000|", sAdapterRq);
                Assert.Contains("|21=one hundred and fifty|", sAdapterRq);
                oAdapter.Send("RP|49166=SUCCESS");
                oAdapter.Send("END");
                // The adapter's SUCCESS reply only makes the bid open pending; it stays that way
                // until a report arrives.
                Assert.Equal("open pending", ProgramFixture.WaitFor(BID_STATUS, "open pending"));

                // The second bid of the same application keeps its AppNo.
                Assert.StartsWith("RP|63001=nse_ipo|64820=1000|50110=2|", ProgramFixture.Request("RQ|set_ipo_order" + ORDER.Replace("50110=1", "50110=2"))[0]);
                Assert.StartsWith("RQ|nse_ipo_put_order_EXU1|", oAdapter.ReadLine());
                oAdapter.Send("END");
            }
            // Both bids share AppNo 1000 as separate rows.
            Assert.Equal("2", ProgramFixture.Scalar("select count(*) from IPOOrderMrv where AppNo=1000"));
            // A bid the adapter accepted carries no error text.
            Assert.Equal("", ProgramFixture.Scalar("select Text from IPOOrderMrv where AppNo=1000 and BidNo=1"));

            // A quantity of 2001 at price 100 comes to 200100, which is above the issue's retail
            // limit of 200000, so the bid is refused.
            Assert.Equal(new[] { "RP|49166=FAILURE: Value of OrderType Retail should not exceed Retail Limit for Issue 200000" },
                ProgramFixture.Request("RQ|set_ipo_order" + ORDER.Replace("54260=150", "54260=2001")));
            // ACC2 exists and is activated but has no bids, so its bid 3 is refused because bid 1
            // is missing for that account.
            ProgramFixture.Sql("insert into ClientAddMrv (mnmAccountId,mnmAccountStatus) values ('ACC2','Activated')");
            Assert.Equal(new[] { "RP|49166=FAILURE: BidNo: 3 cannot be placed because Bid 1 was not found for Issue: ACME, Account: ACC2." },
                ProgramFixture.Request("RQ|set_ipo_order" + ORDER.Replace("54001=ACC1", "54001=ACC2").Replace("50110=1", "50110=3")));
        }

        [Fact]
        public void ModifyAndCancel_MarkTheBidPendingAndReachTheAdapter()
        {
            SeedOrderData();
            PlaceOpenBid();
            using (var oAdapter = new ProgramFixture.Peer(7101))
            {
                // Raising the quantity to 300 marks the bid modify pending as soon as the request
                // is forwarded.
                Assert.EndsWith("|10303=modify order req received.|49166=SUCCESS", ProgramFixture.Request("RQ|modify_ipo_order" + ORDER.Replace("54260=150", "54260=300"))[0]);
                Assert.StartsWith("RQ|nse_ipo_modify_order_EXU1|", oAdapter.ReadLine());
                Assert.Equal("modify pending", ProgramFixture.Scalar(BID_STATUS));
                oAdapter.Send("END");

                // A modify report puts the bid back to open, and the new quantity becomes
                // QuanToFill.
                oAdapter.Send("BC" + REPORT_KEY + "|20001=modify");
                Assert.Equal("open", ProgramFixture.WaitFor(BID_STATUS, "open"));
                Assert.Equal("300", ProgramFixture.Scalar("select QuanToFill from IPOOrderMrv where AppNo=1000"));

                // A modification the table can't hold leaves the bid as it was.
                Assert.Contains("FAILURE: ", ProgramFixture.Request("RQ|modify_ipo_order" + ORDER.Replace("64954=Fort Road", "64954=" + new string('A', 300)))[0]);
                Assert.Equal("open", ProgramFixture.Scalar(BID_STATUS));
                Assert.Equal("300", ProgramFixture.Scalar("select QuanToFill from IPOOrderMrv where AppNo=1000"));

                // Cancel needs only the AppNo, bid number, account and issue.
                Assert.EndsWith("|10303=cancel order req received.|49166=SUCCESS", ProgramFixture.Request("RQ|cancel_ipo_order|64820=1000|50110=1|54001=ACC1|63032=ACME")[0]);
                string sCancelRq = oAdapter.ReadLine();
                Assert.StartsWith("RQ|nse_ipo_cancel_order_EXU1|", sCancelRq);
                // EXO1 came from the earlier report key, so the stored bid carries the exchange
                // order id into the cancel request.
                Assert.Contains("|49238=EXO1|", sCancelRq);
                Assert.Equal("cancel pending", ProgramFixture.Scalar(BID_STATUS));
                oAdapter.Send("END");
            }
            // A bid that is already cancel pending cannot be cancelled again.
            Assert.Equal(new[] { "RP|49166=FAILURE: Bid is not in cancellable status." }, ProgramFixture.Request("RQ|cancel_ipo_order|64820=1000|50110=1|54001=ACC1|63032=ACME"));
            // AppNo 1001 was never issued, so no bid matches.
            Assert.Equal(new[] { "RP|49166=FAILURE: Bid info not found in IPOOrderMrv." }, ProgramFixture.Request("RQ|cancel_ipo_order|64820=1001|50110=1|54001=ACC1|63032=ACME"));
        }

        [Fact]
        public void OrderWords_SayZerosAfterThePointAndRoundToPaise()
        {
            // Zeros after the decimal point are spoken, so 1.05 does not read as one point five.
            Assert.Equal("one point zero five", CGeneral.ToWords(1.05));
            // 1234.567 is rounded to 57 paise.
            Assert.Equal("Rupees one thousand two hundred and thirty-four and paise fifty-seven only", CGeneral.ToCurrency(1234.567));
        }

        [Fact]
        public void AdapterErrors_AreRecordedOnTheBid()
        {
            SeedOrderData();
            using (var oAdapter = new ProgramFixture.Peer(7101))
            {
                ProgramFixture.Request("RQ|set_ipo_order" + ORDER);
                oAdapter.ReadLine();
                // An ER line in place of RP is the adapter's error; it sets the bid's status and
                // text.
                oAdapter.Send("ER|Exchange closed");
                oAdapter.Send("END");
                Assert.Equal("adapter failure", ProgramFixture.WaitFor(BID_STATUS, "adapter failure"));
                Assert.Equal("Adapter error: Exchange closed", ProgramFixture.Scalar("select Text from IPOOrderMrv where AppNo=1000"));
            }

            // Gives the program time to see the adapter connection close, so the next bid finds no
            // adapter on 7101.
            System.Threading.Thread.Sleep(300);
            Assert.Contains("49166=SUCCESS", ProgramFixture.Request("RQ|set_ipo_order" + ORDER)[0]);
            // With no adapter the client still gets SUCCESS, and the routing failure is recorded
            // as the bid's text.
            Assert.Equal("Adapter error: No server serves request nse_ipo_put_order_EXU1",
                ProgramFixture.WaitFor("select Text from IPOOrderMrv where AppNo=1000", "Adapter error: No server serves request nse_ipo_put_order_EXU1"));
        }

        /// <summary>
        /// Each report type sets the listed status. "not cancelled" and an unknown type leave the
        /// bid open, and a reject whose 10303 text says lapsed becomes lapsed rather than reject.
        /// </summary>
        [Theory]
        [InlineData("|20001=cancel", "cancelled")]
        [InlineData("|20001=reject|20008=Invalid PAN", "reject")]
        [InlineData("|20001=reject|10303=lapsed", "lapsed")]
        [InlineData("|20001=failure", "failure")]
        [InlineData("|20001=offline waiting", "offline waiting")]
        [InlineData("|20001=not cancelled", "open")]
        [InlineData("|20001=something new", "open")]
        public void AdapterReports_MoveTheBidStatus(string sReport, string sStatus)
        {
            SeedOrderData();
            PlaceOpenBid();
            using (var oAdapter = new ProgramFixture.Peer(7101))
            {
                oAdapter.Send("BC" + REPORT_KEY + sReport);
                Assert.Equal(sStatus, ProgramFixture.WaitFor(BID_STATUS, sStatus));
            }
        }

        [Fact]
        public void UpdateAndLapseRequests_MoveTheBidStatusOrSayWhyNot()
        {
            SeedOrderData();
            PlaceOpenBid();
            // Update and lapse requests arrive on the adapter port 7101 and are answered directly,
            // so the status can be read at once without WaitFor.
            Assert.Equal(new[] { "RP|49166=SUCCESS" }, ProgramFixture.Request("RQ|ipo_update_order" + REPORT_KEY + "|20001=freeze", 7101));
            Assert.Equal("freeze", ProgramFixture.Scalar(BID_STATUS));
            Assert.Equal(new[] { "RP|49166=SUCCESS" }, ProgramFixture.Request("RQ|ipo_lapse_order" + REPORT_KEY + "|20001=reject|10303=lapsed", 7101));
            Assert.Equal("lapsed", ProgramFixture.Scalar(BID_STATUS));
            // A key whose beneficiary matches no bid is refused, and the message lists the key
            // values.
            Assert.Equal(new[] { "RP|49166=FAILURE: Bid does not exist with key data (AppNo = 1000, BidNo = 1, BeneficiaryId = OTHER, SymbolName = ACME, ExchSeg = nse_ipo)" },
                ProgramFixture.Request("RQ|ipo_update_order" + REPORT_KEY.Replace("64825=IN30001", "64825=OTHER") + "|20001=status", 7101));
        }
    }
}
