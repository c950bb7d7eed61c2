/*
 * Tests the bid book, pending book, bid history, order log, account and issue lists, ASBA file,
 * applied info, ASBA status and allotment requests of the program. Each request line goes through
 * ProgramFixture, and the RP lines that come back are compared exactly, trailing spaces included.
 * Every test first places bids 1 and 2 of application 1000 through PlaceTwoBids, with a Peer on
 * port 7101 answering for the adapter, so every expectation rests on that state. Some tests also
 * write the database directly with ProgramFixture.Sql, or open a Peer on port 7102 to read
 * broadcasts.
 */
using System;
using System.Linq;
using Xunit;

namespace nexus_eipo.Tests
{
    /// <summary>
    /// Classes in the same xUnit collection run one after another, not in parallel, so these tests
    /// and those in IssueTests do not interleave their requests and database writes.
    /// </summary>
    [Collection("program")]
    public class BookAllotmentTests
    {
        /// <summary>
        /// Static, so it is taken once per test run; the dd/MM/yyyy form is the one the program's
        /// dd/mm/yyyy inputs expect and its 30029 and 10615 output fields carry.
        /// </summary>
        private static readonly string sToday = DateTime.Today.ToString("dd/MM/yyyy");

        private readonly ProgramFixture oFixture;

        public BookAllotmentTests(ProgramFixture oFixture)
        {
            this.oFixture = oFixture;
        }

        /// <summary>Bids 1 and 2 of application 1000 placed and accepted by the adapter (open pending).</summary>
        private static void PlaceTwoBids()
        {
            OrderTests.SeedOrderData();
            using (var oAdapter = new ProgramFixture.Peer(7101))
            {
                // Replace swaps the bid number field 50110 of OrderTests.ORDER, so the two passes
                // place bids 1 and 2 of the same application.
                foreach (string sBid in new[] { "50110=1", "50110=2" })
                {
                    // Only the first RP line is checked for SUCCESS; the adapter then reads the
                    // one line the program sends it and answers END, which under the wrapper's
                    // line protocol closes a request with no RP lines.
                    Assert.Contains("49166=SUCCESS", ProgramFixture.Request("RQ|set_ipo_order" + OrderTests.ORDER.Replace("50110=1", sBid))[0]);
                    oAdapter.ReadLine();
                    oAdapter.Send("END");
                }
            }
            // The test goes on only once WaitFor sees both rows at 'open pending', the state the
            // pending-book and applied-info checks below expect.
            ProgramFixture.WaitFor("select count(*) from IPOOrderMrv where Status='open pending'", "2");
        }

        [Fact]
        public void Books_ListTheBidsThePendingOnesAndABidsHistoryAndLog()
        {
            PlaceTwoBids();

            // The two 49148 fields are the From and To application dates, both today here; 54001
            // and 63032 narrow the book to account ACC1 and issue ACME.
            string[] saBook = ProgramFixture.Request("RQ|get_ipo_order_book|49148=" + sToday + "|49148=" + sToday + "|54001=ACC1|63032=ACME");
            Assert.Equal(2, saBook.Length);
            // Each row carries application 64820, date 30029 and bid 50110, and the rows may come
            // in either order.
            Assert.StartsWith("RP|10615=", saBook[0]);
            Assert.Contains(saBook, sRow => sRow.Contains("|64820=1000|30029=" + sToday + "|50110=1|"));
            Assert.Contains(saBook, sRow => sRow.Contains("|64820=1000|30029=" + sToday + "|50110=2|"));
            // An account with no bids gives the single FAILURE line, not an empty answer.
            Assert.Equal(new[] { "RP|49166=FAILURE: No data found." }, ProgramFixture.Request("RQ|get_ipo_order_book|54001=ACC9"));
            // Month 13 fails parsing, and the error names the first 49148 field by its label
            // sFromAppDate; the trailing space is part of the expected text.
            Assert.Equal(new[] { "RP|49166=FAILURE: Invalid input [49148 1 sFromAppDate(dd/mm/yyyy)] " }, ProgramFixture.Request("RQ|get_ipo_order_book|49148=31/13/2026"));

            Assert.Equal(2, ProgramFixture.Request("RQ|get_ipo_pending_order_book|64013=EXU1|49148=" + sToday).Length);
            // The status report is sent on port 7101, the adapter's port; afterwards only bid 2 is
            // pending, so this report moved bid 1 out of the pending book.
            ProgramFixture.Request("RQ|ipo_update_order" + OrderTests.REPORT_KEY + "|20001=status", 7101);
            string[] saPending = ProgramFixture.Request("RQ|get_ipo_pending_order_book|64013=EXU1");
            Assert.Single(saPending);
            Assert.Contains("|50110=2|", saPending[0]);
            // The pending book needs the exchange user 64013, unlike the date, which the call
            // above leaves out.
            Assert.Equal(new[] { "RP|49166=FAILURE: Expected [64013 1 sExchUser] " }, ProgramFixture.Request("RQ|get_ipo_pending_order_book"));

            // Bid 1 went through put order req received, open pending and open.
            string[] saHist = ProgramFixture.Request("RQ|get_ipo_order_hist|64820=1000|50110=1|54001=ACC1|63032=ACME");
            // History rows come with 64821 in rising order: the first row has 1 and the third has
            // 3.
            Assert.Equal(3, saHist.Length);
            Assert.Contains("|64821=1|", saHist[0]);
            Assert.Contains("|64821=3|", saHist[2]);
            // Bid 3 was never placed, so its history is empty.
            Assert.Equal(new[] { "RP|49166=FAILURE: No data found." }, ProgramFixture.Request("RQ|get_ipo_order_hist|64820=1000|50110=3|54001=ACC1|63032=ACME"));

            // Five log rows are expected for user U1 today; a day with no activity gives No data
            // found, and a bad To date is named sToAppDate, the second 49148 field.
            Assert.Equal(5, ProgramFixture.Request("RQ|get_ipo_order_log|49148=" + sToday + "|49148=" + sToday + "|31003=U1").Length);
            Assert.Equal(new[] { "RP|49166=FAILURE: No data found." }, ProgramFixture.Request("RQ|get_ipo_order_log|49148=01/01/2020|49148=01/01/2020|31003=U1"));
            Assert.Equal(new[] { "RP|49166=FAILURE: Invalid input [49148 1 sToAppDate(dd/mm/yyyy)] " }, ProgramFixture.Request("RQ|get_ipo_order_log|49148=" + sToday + "|49148=x|31003=U1"));
        }

        [Fact]
        public void Lists_NameTheAccountsIssuesAndBseScrips()
        {
            PlaceTwoBids();
            // A raw row for application 5 on bse_ipo, with account ACC5 and issue BSEISS, dated
            // now so it falls in today's range.
            ProgramFixture.Sql("insert into IPOOrderMrv (AppNo,BidNo,IPOAccountId,IssueId,ExchSeg,AppDate) values (5,1,'ACC5','BSEISS','bse_ipo',now())");

            // All accounts come back in one RP line, each as its own 54001 field, closed by
            // SUCCESS and Record 1 of 1.
            string sAccounts = ProgramFixture.Request("RQ|get_ipo_account_ids").Single();
            Assert.Contains("|54001=ACC1|", sAccounts);
            Assert.Contains("|54001=ACC5|", sAccounts);
            Assert.EndsWith("|49166=SUCCESS|49166=Record 1 of 1.", sAccounts);
            string sIssues = ProgramFixture.Request("RQ|get_ipo_issue_ids").Single();
            Assert.Contains("|63032=ACME|", sIssues);
            Assert.Contains("|63032=BSEISS|", sIssues);
            // Only BSEISS is listed, so the ACME bids placed above do not count as bse_ipo scrips;
            // without the From date the request fails.
            Assert.Equal(new[] { "RP|10100=BSEISS|49166=SUCCESS|49166=Record 1 of 1." }, ProgramFixture.Request("RQ|get_ipo_order_bse_scrips|49148=" + sToday));
            Assert.Equal(new[] { "RP|49166=FAILURE: Expected [49148 1 sFromAppDate(dd/mm/yyyy)] " }, ProgramFixture.Request("RQ|get_ipo_order_bse_scrips"));
        }

        [Fact]
        public void AsbaFileAndAppliedInfo_AnswerOneRowPerApplication()
        {
            PlaceTwoBids();
            // Both dates are today, and 63001 picks the nse_ipo segment of ACME.
            string sRange = "|49148=" + sToday + "|49148=" + sToday + "|63032=ACME|63001=nse_ipo";

            // The two bids of application 1000 still give one row, as the test name says.
            Assert.Equal(new[] { "RP|63032=ACME|64953=ACCT99|64820=1000|10615=" + sToday + "|54001=ACC1|64825=IN30001|54002=Client One|13034=IND|64967=NSDL" +
                                 "|64921=IN30001|64916=ABCDE1234F|12004=150|10306=100|65011=150|65012=100|65014=|65015=|49166=SUCCESS|49166=Record 1 of 1." },
                ProgramFixture.Request("RQ|get_ipo_asbafile_data" + sRange));
            Assert.Equal(new[] { "RP|64820=1000|10615=" + sToday + "|63032=ACME|54001=ACC1|54002=Client One|64953=ACCT99|64967=NSDL|64966=IN30001|64916=ABCDE1234F" +
                                 "|12004=150|10306=100|10303=open pending|65011=150|65012=100|65013=open pending|65014=|65015=|65016=|49166=SUCCESS|49166=Record 1 of 1." },
                ProgramFixture.Request("RQ|get_ipo_applied_info" + sRange));

            // A range in 2020 holds none of today's bids.
            Assert.Equal(new[] { "RP|49166=FAILURE: No data found." }, ProgramFixture.Request("RQ|get_ipo_applied_info|49148=01/01/2020|49148=02/01/2020|63032=ACME|63001=nse_ipo"));
            Assert.Equal(new[] { "RP|49166=FAILURE: Expected [63001 1 sExchSeg] " }, ProgramFixture.Request("RQ|get_ipo_asbafile_data|49148=" + sToday + "|49148=" + sToday + "|63032=ACME"));
        }

        [Fact]
        public void AsbaStatusAndAllotments_AreStoredBroadcastReportedAndCleared()
        {
            PlaceTwoBids();
            // Emptying IPOAllotments keeps allotments from earlier runs out of the report below.
            ProgramFixture.Sql("delete from IPOAllotments");
            // The Peer on 7102 is opened before the status update, so it can read the broadcast
            // that the update sends.
            using (var oClient = new ProgramFixture.Peer(7102))
            {
                Assert.Equal(new[] { "RP|63001=nse_ipo|63032=ACME|64820=1000|65001=NOT_OK|65003=15000|65002=Insufficient funds|10303=update_ipo_asba_status req received.|49166=SUCCESS" },
                    ProgramFixture.Request("RQ|update_ipo_asba_status|63001=nse_ipo|63032=ACME|64820=1000|65001=NOT_OK|65002=Insufficient funds|65003=15000"));
                // The broadcast adds account ACC1 and its name Client One, taken from application
                // 1000, to the fields of the request.
                Assert.Equal("BC|54211=ipo_asba_status|63001=nse_ipo|63032=ACME|64820=1000|65001=NOT_OK|65003=15000|65002=Insufficient funds|54001=ACC1|54002=Client One", oClient.ReadLine());
            }
            // Both bids of application 1000 take the status, reason and amount, so the count is 2.
            Assert.Equal("2", ProgramFixture.Scalar("select count(*) from IPOOrderMrv where ASBAStatus='NOT_OK' and ASBARejReason='Insufficient funds' and ASBAAmt=15000"));
            // Only OK and NOT_OK are accepted for 65001.
            Assert.Equal(new[] { "RP|49166=FAILURE: Invalid input [65001 1 sASBAStatus(OK/NOT_OK)]." }, ProgramFixture.Request("RQ|update_ipo_asba_status|63001=nse_ipo|63032=ACME|64820=1000|65001=MAYBE"));

            Assert.Equal(new[] { "RP|63001=nse_ipo|63032=ACME|64820=1000|65004=100|65005=98|10303=update_ipo_allotment req received.|49166=SUCCESS" },
                ProgramFixture.Request("RQ|update_ipo_allotment|63001=nse_ipo|63032=ACME|64820=1000|65004=100|65005=98"));
            string[] saReport = ProgramFixture.Request("RQ|get_ipo_allotment_report|63001=nse_ipo|63032=ACME|49148=" + sToday + "|54001=ACC1");
            Assert.StartsWith("RP|49148=" + sToday + "|63001=nse_ipo|63032=ACME|54001=ACC1|64056=BRK1|64820=1000|65004=100|65005=98|54002=Client One|49166=SUCCESS|", saReport[0]);
            // The allotment figures 100 and 98 also show up in ACC1's order book row.
            Assert.Contains("|65004=100|65005=98|", ProgramFixture.Request("RQ|get_ipo_order_book|54001=ACC1")[0]);
            // Application 1999 has no bids, and the error names it together with its issue and
            // segment.
            Assert.Equal(new[] { "RP|49166=FAILURE: Bid not found (AppNo: 1999, IssueId: ACME, ExchSeg: nse_ipo)" },
                ProgramFixture.Request("RQ|update_ipo_allotment|63001=nse_ipo|63032=ACME|64820=1999|65004=100|65005=98"));

            Assert.Equal(new[] { "RP|63001=nse_ipo|63032=ACME|10303=clear_ipo_allotment req received.|49166=SUCCESS" }, ProgramFixture.Request("RQ|clear_ipo_allotment|63001=nse_ipo|63032=ACME"));
            // After clear_ipo_allotment, the same report finds no rows.
            Assert.Equal(new[] { "RP|49166=FAILURE: No data found." }, ProgramFixture.Request("RQ|get_ipo_allotment_report|63001=nse_ipo|63032=ACME"));
        }
    }
}
