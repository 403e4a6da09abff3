/*
 * Opens postings from the newyork mnh computers feed and checks the posting page: its fields, the
 * reply and share tasks, walking with previous and next through the result list, and the trial
 * limit. BrowseComputers runs the for-sale form with an empty keyword and the computers category
 * and waits for the results list. Open picks a row and waits for the posting's image list, after
 * which page fields and app-bar buttons can be read. On reports whether a named app-bar button is
 * enabled.
 */
using System.Linq;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using PhoneStandIn;
using Xunit;

namespace Craigslist.Tests
{
    public class PostingTests
    {
        /// <summary>
        /// Posting links follow this pattern with the listing id filled in.
        /// </summary>
        const string Link = "http://newyork.craigslist.org/mnh/sys/{0}.html";

        /// <summary>Browses newyork/mnh/sys (25 listings, newest first) from the for-sale page.</summary>
        static void BrowseComputers()
        {
            Handset.Tap("for sale");
            Phone.Page<ForSaleSearch2>();
            Handset.Type("TxtBoxSearch", "");
            Handset.Tap("BtnCategory");
            Handset.Tap("computers");
            Phone.Page<ForSaleSearch2>();
            Handset.Tap("Search");
            Phone.Page<SearchResultsPage>();
            Phone.Wait(() => Phone.Find<ListBox>("LBoxItems").ItemsSource != null);
        }

        /// <summary>Opens a result and waits until the posting page has loaded (thumbnails set).</summary>
        static void Open(int row)
        {
            Handset.Pick("LBoxItems", row);
            Phone.Page<ItemDetailsPage>();
            Phone.Wait(() => Phone.Find<ListBox>("LBoxImages").ItemsSource != null);
        }

        /// <summary>
        /// Single fails the test if the bar has no button with that text, or more than one.
        /// </summary>
        static bool On(string button) => Handset.Page.ApplicationBar.Buttons.OfType<ApplicationBarIconButton>().Single(b => b.Text == button).IsEnabled;

        static string Title() => Phone.Find<TextBlock>("TxtItemTitle").Text;

        [Fact]
        public void Posting_ShowsTheListingRepliesWalksAndShares()
        {
            Phone.Start();
            BrowseComputers();
            Open(0);

            string link = string.Format(Link, 4801000125);
            Assert.Equal("Refurbished 15in laptop, 8GB RAM - $220", Title());
            // The posted time is shown in the machine's local zone, so the expected text is worked
            // out the same way instead of being fixed.
            Assert.Equal(System.DateTimeOffset.Parse("2026-12-03T18:40:00-05:00").ToLocalTime().ToString("MMMM dd yyyy, hh:mm tt"), Phone.Find<TextBlock>("TxtDatePosted").Text);
            // The body goes to the WebBrowser as HTML, with its br tag kept.
            Assert.Equal("Clean install, new battery.<br>Charger included. Pick up in Midtown.", Phone.Find<WebBrowser>("WebBrowser").Html);
            Assert.Equal(new[] { "http://images.craigslist.org/a1b2c3.jpg", "http://images.craigslist.org/a1b2c4.jpg" },
                Phone.Find<ListBox>("LBoxImages").ItemsSource.Cast<System.Uri>().Select(u => u.ToString()));
            Assert.True(On("reply"));
            // Row 0 is the first result, so previous starts disabled.
            Assert.False(On("previous"));
            Assert.True(On("next"));

            // Here reply composes an email to the listing's reply address, with the title as
            // subject and the link at the end of the body.
            Handset.AppBar("reply");
            var mail = Assert.IsType<EmailComposeTask>(Handset.Tasks.Last());
            Assert.Equal(("sys-4801000125@reply.craigslist.org", "Refurbished 15in laptop, 8GB RAM - $220", "Hi, \n Is this still available?  \n" + link),
                (mail.To, mail.Subject, mail.Body));

            Handset.Menu("share by email");
            var share = Assert.IsType<EmailComposeTask>(Handset.Tasks.Last());
            Assert.Equal(("Check this out...", "Hi, \n I think you might be interested in this.\n \n" + link), (share.Subject, share.Body));
            Handset.Menu("share by sms");
            Assert.Equal("Check this out: " + link, Assert.IsType<SmsComposeTask>(Handset.Tasks.Last()).Body);
            Handset.Menu("open in browser");
            Assert.Equal(link, Assert.IsType<WebBrowserTask>(Handset.Tasks.Last()).URL);

            // next moves to row 1 on the same page and turns previous on, and previous then
            // returns to row 0.
            Handset.AppBar("next");
            Assert.Equal("24\" LCD monitor - $150", Title());
            Assert.True(On("previous"));
            Handset.AppBar("previous");
            Assert.Equal("Refurbished 15in laptop, 8GB RAM - $220", Title());
            Assert.False(On("previous"));
        }

        [Fact]
        public void Reply_FollowsThePostingsLayout()
        {
            Phone.Start();
            BrowseComputers();

            // For row 1, reply opens the posting link in the browser instead of composing an
            // email.
            Open(1);
            Assert.True(On("reply"));
            Handset.AppBar("reply");
            Assert.Equal(string.Format(Link, 4801000124), Assert.IsType<WebBrowserTask>(Handset.Tasks.Last()).URL);

            Handset.Back();
            // Settle lets the results page finish returning before the next pick.
            Handset.Settle();
            Open(4);
            Assert.Equal("Wireless mouse - $15", Title());
            // Row 4's posting offers no reply at all, so the button is disabled.
            Assert.False(On("reply"));
        }

        [Fact]
        public void Trial_StopsPostingsPastTheTwentyFirst()
        {
            try
            {
                Phone.Start();
                BrowseComputers();
                // In trial mode, picking row 21 is refused. The app stays on the results page,
                // shows the Limited Trial message and opens the marketplace detail task.
                Handset.Pick("LBoxItems", 21);
                Assert.IsType<SearchResultsPage>(Handset.Page);
                Assert.Equal("Limited Trial: " + Settings.trialMessage, Assert.Single(Handset.Messages));
                Assert.IsType<MarketplaceDetailTask>(Assert.Single(Handset.Tasks));

                Open(20);
                // From row 20, the first next shows a posting with no new message. The second next
                // leaves the title unchanged and adds a second message and a second marketplace
                // task.
                Handset.AppBar("next");
                Assert.Equal("8-port network switch - $25", Title());
                Assert.Single(Handset.Messages);
                Handset.AppBar("next");
                Assert.Equal("8-port network switch - $25", Title());
                Assert.Equal(2, Handset.Messages.Count);
                Assert.Equal(2, Handset.Tasks.OfType<MarketplaceDetailTask>().Count());

                Phone.Start();
                // Phone.Start sets Trial to true, so Trial is switched off after it and the app is
                // started again as the full version.
                Handset.Trial = false;
                Handset.Start(() => new App());
                BrowseComputers();
                // Row 24 is the last of the 25 listings, so next is off and no trial message
                // appears.
                Open(24);
                Assert.Equal("Free laptop bag", Title());
                Assert.Empty(Handset.Messages);
                Assert.False(On("next"));
                Assert.True(On("previous"));
            }
            finally
            {
                // Puts trial mode back even if an assertion failed while it was off.
                Handset.Trial = true;
            }
        }
    }
}
