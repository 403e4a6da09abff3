/*
 * Checks browsing by category and the search history. Tests walk from the main page into the
 * for-sale categories and count requests per feed URL through Phone.Requests. They also run
 * searches from two search forms and read back the history page, the stored search_history.xml and
 * SearchHistoryItem parsing. The static Rows helper reads list rows from the text dump that
 * Handset.Describe returns, and the bookmark tests use it too. Tests that change
 * Settings.SearchHistoryLength set it back and save it in finally.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using PhoneStandIn;
using Xunit;

namespace Craigslist.Tests
{
    public class BrowseHistoryTests
    {
        /// <summary>
        /// Category feed requested when computers is opened by browsing rather than by searching.
        /// </summary>
        const string Computers = "http://newyork.craigslist.org/mnh/sys/index.rss";
        /// <summary>
        /// Search URL that the for-sale form sends for the query, price range and category entered
        /// in the history test.
        /// </summary>
        const string LaptopSearch = "http://newyork.craigslist.org/search/sys/mnh?query=laptop&srchType=A&minAsk=100&maxAsk=250&format=rss";

        /// <summary>The rows a list shows, as Handset.Describe prints them.</summary>
        internal static string[] Rows(string list)
        {
            // Splits the dump into lines and drops a trailing carriage return, so CRLF line ends
            // don't break the exact matches below.
            var lines = Handset.Describe().Split('\n').Select(l => l.TrimEnd('\r')).ToList();
            // If no header matches, at is -1 and the next line throws, failing the test.
            int at = lines.FindIndex(l => l.Trim() == "list #" + list + ":");
            // The header's indent marks where the list ends: only lines indented deeper than the
            // header can be rows.
            int indent = lines[at].Length - lines[at].TrimStart().Length;
            // Keeps following lines while they are deeper and start with "[". It then strips the
            // leading "[n] " index, a trailing " *" and any "  (hold: ...)" note. For example,
            // "[0] computers *" becomes "computers".
            return lines.Skip(at + 1)
                .TakeWhile(l => l.Length - l.TrimStart().Length > indent && l.TrimStart().StartsWith("["))
                .Select(l => Regex.Replace(l.Trim(), @"^\[\d+\] |( \*)?(  \(hold: [^)]*\))?$", "")).ToArray();
        }

        /// <summary>
        /// Counts only logged requests exactly equal to url, so other URLs in the log don't add to
        /// the count.
        /// </summary>
        static int Count(string url) => Phone.Requests(url).Count(r => r == url);

        static string[] StoredHistory()
        {
            // Returns the text of each top-level element of the stored history, in file order.
            using var stream = IsolatedStorageFile.GetUserStoreForApplication().OpenFile("search_history.xml", FileMode.Open, FileAccess.Read);
            return XDocument.Load(stream).Root.Elements().Select(e => e.Value).ToArray();
        }

        [Fact]
        public void Browse_ListsTheSectionsCategoriesAndOpensTheCategoryFeedAgainAfterBack()
        {
            Phone.Start();
            // Answering Cancel to the adult-content warning on row 3 keeps the app on the main
            // page.
            Handset.AnswerMessageBox = (c, t, b) => MessageBoxResult.Cancel;
            Handset.Pick("BrowseLBoxItems", 3);
            Assert.StartsWith("WARNING: This section may include adult content", Assert.Single(Handset.Messages));
            Assert.IsType<MainPage>(Handset.Page);

            Handset.Pick("BrowseLBoxItems", 4);
            Phone.Page<SubCategoryList>();
            Assert.Equal("for sale", Phone.Find<TextBlock>("PageTitle").Text);
            // The category list matches CategoriesForsale.Get() name for name, in the same order.
            Assert.Equal(CategoriesForsale.Get().Select(c => c.Name), Rows("LBoxCategories"));

            int before = Count(Computers);
            Handset.Tap("computers");
            Phone.Page<SearchResultsPage>();
            // Twenty-five items means the feed has loaded. By then exactly one more request for
            // the computers feed has been logged.
            Phone.Wait(() => Phone.Find<ListBox>("LBoxItems").ItemsSource?.Cast<object>().Count() == 25);
            Assert.Equal(before + 1, Count(Computers));
            var pivot = Phone.Find<Pivot>("resultsPivot");
            Assert.Equal("computers", pivot.Title);
            // Browsing shows a single pivot item, "results", under the category's name.
            Assert.Equal(new object[] { "results" }, pivot.Items.Cast<PivotItem>().Select(i => i.Header));

            // Going back and opening the category again sends a second request rather than reusing
            // the earlier answer.
            Handset.Back();
            Phone.Page<SubCategoryList>();
            Handset.Tap("computers");
            Phone.Page<SearchResultsPage>();
            Phone.Wait(() => Count(Computers) == before + 2);
        }

        [Fact]
        public void SearchHistory_ListsSearchesNewestFirstRerunsThemAndKeepsTheSavedLength()
        {
            int length = Settings.SearchHistoryLength;
            try
            {
                // The length is set to 10 before the app starts, so the history page shows
                // min(before + 2, 10) rows.
                Settings.SearchHistoryLength = 10;
                Settings.Save();
                Phone.Start();
                int before = SearchHistory.Items.Count;

                Handset.Pick("SearchLBoxItems", 0);
                Phone.Page<ForSaleSearch2>();
                Handset.Type("TxtBoxSearch", "laptop");
                Handset.Type("TxtBoxMin", "100");
                Handset.Type("TxtBoxMax", "250");
                Handset.Tap("BtnCategory");
                Handset.Tap("computers");
                // Counting this URL before and after the tap shows the search sends exactly one
                // request.
                int searches = Count(LaptopSearch);
                Handset.Tap("Search");
                Phone.Wait(() => Count(LaptopSearch) == searches + 1);
                // Two back steps return from the results and then from the form to the main page.
                Handset.Back();
                Handset.Back();

                Handset.Pick("SearchLBoxItems", 2);
                Phone.Page<HousingSearch>();
                Handset.Type("TxtBoxSearch", "sunny");
                Handset.Type("TxtBoxMin", "2000");
                // button1 runs the housing search, which opens OSearchResultsPage.
                Handset.Tap("button1");
                Phone.Page<OSearchResultsPage>();
                Handset.Back();
                Handset.Back();

                Handset.Pick("BrowseLBoxItems2", 2);
                Phone.Page<SearchHistoryPage>();
                // Each row reads location | category | quoted query followed by the prices
                // entered. The housing row is newest because it ran last.
                string housing = "new york city-manhattan | all housing | 'sunny', Min=2000";
                string forSale = "new york city-manhattan | computers | 'laptop', Min=100, Max=250";
                var rows = Rows("LBoxItems");
                Assert.Equal(Math.Min(before + 2, 10), rows.Length);
                Assert.Equal(new[] { housing, forSale }, rows.Take(2));

                // Rerunning row 1 requests the same search URL again and records it as a new
                // newest entry, so the for-sale row now appears twice.
                Handset.Pick("LBoxItems", 1);
                Phone.Page<SearchResultsPage>();
                Phone.Wait(() => Count(LaptopSearch) == searches + 2);
                Handset.Back();
                Phone.Page<SearchHistoryPage>();
                Assert.Equal(new[] { forSale, housing, forSale }, Rows("LBoxItems").Take(3));

                Assert.Equal("10", Phone.Find<TextBox>("TxtHistoryLength").Text);
                var save = Phone.Find<Button>("BtnSaveHistoryLength");
                // The save button shows only while the typed length differs from the saved one:
                // typing 2 shows it, and typing 10 hides it again.
                Handset.Type("TxtHistoryLength", "2");
                Assert.Equal(Visibility.Visible, save.Visibility);
                Handset.Type("TxtHistoryLength", "10");
                Assert.Equal(Visibility.Collapsed, save.Visibility);
                Handset.Type("TxtHistoryLength", "2");
                Handset.Tap(save);

                // Saving 2 trims the list to its two newest rows and rewrites the file to match
                // the in-memory items.
                Assert.Equal(2, Settings.SearchHistoryLength);
                Assert.Equal(new[] { forSale, housing }, Rows("LBoxItems"));
                Assert.Equal(SearchHistory.Items.Select(i => i.Uri.ToString()), StoredHistory());
            }
            finally
            {
                Settings.SearchHistoryLength = length;
                Settings.Save();
            }
        }

        [Fact]
        public void SearchHistoryItem_ReadsTheHousingTheForSaleAndTheFourFieldUris()
        {
            Phone.Start();
            // A housing uri carries its own bedroom and extra fields. The host and category code
            // are read back as display names, and Misc stays null.
            var housing = new SearchHistoryItem(new Uri("/OSearchResultsPage.xaml?location=newyork.craigslist.org&category=apa&subArea=mnh&query=sunny"
                + "&minPrice=2000&maxPrice=3500&bedrooms=2&addTwo=purrr&addThree=&hasPic=0&searchType=A&srchCat=hous", UriKind.Relative));
            Assert.Equal(("new york city-manhattan", "apts/housing for rent", "mnh", "sunny", "2000", "3500", (string)null),
                (housing.Location, housing.Category, housing.SubArea, housing.Query, housing.MinPrice, housing.MaxPrice, housing.Misc));

            // An empty minPrice is read as an empty string, not null.
            var forSale = new SearchHistoryItem(new Uri("/SearchResultsPage.xaml?location=newyork.craigslist.org&category=sys&subArea=mnh&query=laptop"
                + "&minPrice=&maxPrice=250&hasPic=1&searchType=T", UriKind.Relative));
            Assert.Equal(("computers", "laptop", "", "250", (string)null),
                (forSale.Category, forSale.Query, forSale.MinPrice, forSale.MaxPrice, forSale.Misc));

            // With no price fields in the uri, MinPrice and MaxPrice are null, and Misc holds the
            // remaining query text from hasPic on.
            var services = new SearchHistoryItem(new Uri("/OSearchResultsPage.xaml?location=newyork.craigslist.org&category=cps&subArea=mnh&query=repair"
                + "&hasPic=0&searchType=A&srchCat=serv", UriKind.Relative));
            Assert.Equal(("computer", "repair", (string)null, (string)null, "hasPic=0&searchType=A&srchCat=serv"),
                (services.Category, services.Query, services.MinPrice, services.MaxPrice, services.Misc));
        }

        [Fact]
        public void SearchHistory_SkipsOnlyARepeatOfTheNewestAndTrimsTheOldest()
        {
            Phone.Start();
            int length = Settings.SearchHistoryLength;
            Uri Search(string query) => new Uri("/SearchResultsPage.xaml?location=newyork.craigslist.org&category=sys&subArea=mnh&query="
                + query + "&minPrice=&maxPrice=&hasPic=0&searchType=A", UriKind.Relative);
            Uri a = Search("rule-a"), b = Search("rule-b");
            try
            {
                Settings.SearchHistoryLength = 10;
                Settings.Save();
                // a is added first, so the upper-cased add below repeats the newest entry and is
                // skipped whatever the case.
                SearchHistory.Add(a);
                int count = SearchHistory.Items.Count;
                SearchHistory.Add(new Uri(a.ToString().ToUpperInvariant(), UriKind.Relative));
                Assert.Equal(count, SearchHistory.Items.Count);
                SearchHistory.Add(b);
                // a after b is kept, because only a repeat of the newest entry is skipped.
                SearchHistory.Add(a);
                Assert.Equal(new[] { a, b, a }, SearchHistory.Items.Take(3).Select(i => i.Uri));

                // Saving length 2 drops everything past the two newest entries, both in memory and
                // in the file.
                Settings.SearchHistoryLength = 2;
                Settings.Save();
                Assert.Equal(new[] { a, b }, SearchHistory.Items.Select(i => i.Uri));
                Assert.Equal(new[] { a.ToString(), b.ToString() }, StoredHistory());

                // With the length set to 0 and not saved, an add is ignored and the list stays a,
                // b.
                Settings.SearchHistoryLength = 0;
                SearchHistory.Add(Search("rule-c"));
                Assert.Equal(new[] { a, b }, SearchHistory.Items.Select(i => i.Uri));
            }
            finally
            {
                Settings.SearchHistoryLength = length;
                Settings.Save();
            }
        }
    }
}
