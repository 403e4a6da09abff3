/*
 * Exercises bookmarks and the image viewer end to end. Tests open the computers category from the
 * for-sale search, pick postings from its 25-row results, and bookmark them from the application
 * bar. They then check the bookmark page, the stored Bookmark_list.xml and the Bookmark class
 * directly. Bookmarks already on the device are kept, so counts are offsets from the count taken
 * at start. Tests that add bookmarks remove those postings and restore Settings.BookmarkListLength
 * in finally. The last test steps through a posting's two images and double-taps back to the same
 * details page.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Phone.Shell;
using PhoneStandIn;
using Xunit;

namespace Craigslist.Tests
{
    public class BookmarkImageTests
    {
        const string Laptop = "Refurbished 15in laptop, 8GB RAM - $220";
        const string Keyboard = "Mechanical keyboard with blue switches - $45";
        /// <summary>
        /// Exact message the app shows when a bookmark is refused because the list already holds
        /// BookmarkListLength entries.
        /// </summary>
        const string Full = "Max Bookmark length reached: Cannot add to bookmark. Max length reached. Delete something before adding a new one.";

        /// <summary>
        /// Builds the posting URL for an id in the test feed. Tests compare saved Uri strings with
        /// it and remove bookmarks by it.
        /// </summary>
        static string Link(string id) => "http://newyork.craigslist.org/mnh/sys/" + id + ".html";

        /// <summary>
        /// Tells whether the application bar item with exactly this text is enabled. Single throws
        /// if none or several match, which fails the test.
        /// </summary>
        static bool On(string button) =>
            Handset.Page.ApplicationBar.Buttons.OfType<ApplicationBarMenuItem>().Single(b => b.Text == button).IsEnabled;

        /// <summary>
        /// Reuses the row parser from BrowseHistoryTests on the bookmark list.
        /// </summary>
        static string[] Rows() => BrowseHistoryTests.Rows("LBoxItemsBookmark");

        /// <summary>
        /// Clears the query, picks the computers category and waits until the results list holds 25
        /// items, so Open can then pick any of those rows.
        /// </summary>
        static void OpenComputers()
        {
            Handset.Pick("SearchLBoxItems", 0);
            Phone.Page<ForSaleSearch2>();
            Handset.Type("TxtBoxSearch", "");
            Handset.Tap("BtnCategory");
            Handset.Tap("computers");
            Handset.Tap("Search");
            Phone.Page<SearchResultsPage>();
            Phone.Wait(() => Phone.Find<ListBox>("LBoxItems").ItemsSource?.Cast<object>().Count() == 25);
        }

        /// <summary>Opens a posting of the results and waits until its page has loaded.</summary>
        static void Open(int row)
        {
            Handset.Pick("LBoxItems", row);
            Phone.Page<ItemDetailsPage>();
            // Waiting for the reply item means later reads of the title, date and images see the
            // loaded posting, not an empty page.
            Phone.Wait(() => On("reply"));
        }

        static void BackToResults()
        {
            // Settle runs after the back navigation, so the results page is idle before the next
            // row is picked.
            Handset.Back();
            Phone.Page<SearchResultsPage>();
            Handset.Settle();
        }

        static void OpenBookmarks()
        {
            // Two back steps return from the results through the search form to the main page. The
            // first BrowseLBoxItems2 row there opens the bookmark page.
            Handset.Back();
            Handset.Back();
            Handset.Pick("BrowseLBoxItems2", 0);
            Phone.Page<FavroiteBrowse>();
        }

        [Fact]
        public void Bookmarks_SavesThePostingListsItNewestFirstOpensAndDeletesIt()
        {
            try
            {
                Phone.Start();
                int before = Bookmark.Items.Count;
                OpenComputers();
                Open(0);
                Handset.AppBar("bookmark");
                // After saving, the bookmark item is disabled, so the same posting can't be saved
                // twice from this page.
                Assert.False(On("bookmark"));
                BackToResults();
                Open(3);
                // Row 3 is a posting without images, unlike row 0, which has two.
                Assert.Empty(Phone.Find<ListBox>("LBoxImages").ItemsSource.Cast<object>());
                string date = Phone.Find<TextBlock>("TxtDatePosted").Text;
                Handset.AppBar("bookmark");
                Assert.False(On("bookmark"));
                // The newest bookmark sits at index 0. It carries the keyboard posting's title,
                // body, the date shown on the page and its reply address.
                var saved = Bookmark.Items[0];
                Assert.Equal((Link("4801000122"), Keyboard, "Loud and clicky, all keys work.", date, "sys-4801000122@reply.craigslist.org"),
                    (saved.Uri.ToString(), saved.Title, saved.Html, saved.DatePosted, saved.Email));

                BackToResults();
                OpenBookmarks();
                var rows = Rows();
                Assert.Equal(before + 2, rows.Length);
                // The newest row shows the title and date joined by " | ". The older laptop row is
                // compared by title only, after splitting off its date.
                Assert.Equal(new[] { Keyboard + " | " + date, Laptop }, new[] { rows[0], rows[1].Split(" | ")[0] });

                // Row 1 is the older laptop bookmark. Opening it shows that a bookmark reopens its
                // own posting.
                Handset.Pick("LBoxItemsBookmark", 1);
                Phone.Page<ItemDetailsPage>();
                Assert.Equal(Laptop, Phone.Find<TextBlock>("TxtItemTitle").Text);
                Handset.Back();
                Phone.Page<FavroiteBrowse>();

                // Deleting row 0 through its context menu removes the keyboard bookmark, so the
                // laptop moves to the top.
                Handset.RowMenu("LBoxItemsBookmark", 0, "delete");
                Assert.Equal(before + 1, Rows().Length);
                Assert.StartsWith(Laptop + " | ", Rows()[0]);
                Handset.Pick("LBoxItemsBookmark", 0);
                Phone.Page<ItemDetailsPage>();
                Assert.Equal(Laptop, Phone.Find<TextBlock>("TxtItemTitle").Text);
                Handset.Back();
                Phone.Page<FavroiteBrowse>();
                Handset.RowMenu("LBoxItemsBookmark", 0, "delete");
                Assert.Equal(before, Bookmark.Items.Count);
                // The no-results text is visible only when the list ends up empty, which here
                // happens only if no bookmarks existed before the test.
                Assert.Equal(before == 0 ? Visibility.Visible : Visibility.Collapsed, Phone.Find<TextBlock>("TxtNoResultsMessage").Visibility);
            }
            finally
            {
                // Loops until neither posting is found. Remove reports one removal per call, and
                // the same uri can be stored more than once.
                while (Bookmark.Remove(Link("4801000125")) || Bookmark.Remove(Link("4801000122"))) { }
            }
        }

        [Fact]
        public void Bookmarks_WhenFullRefuseAndTheSavedLengthTrimsTheList()
        {
            int length = Settings.BookmarkListLength;
            try
            {
                Phone.Start();
                int before = Bookmark.Items.Count;
                // Leaves room for exactly one more bookmark. The first save fills the list, and
                // the second is refused with the Full message.
                Settings.BookmarkListLength = before + 1;
                OpenComputers();
                Open(0);
                Handset.AppBar("bookmark");
                BackToResults();
                Open(3);
                Handset.AppBar("bookmark");
                Assert.Equal(Full, Assert.Single(Handset.Messages));
                Assert.Equal(before + 1, Bookmark.Items.Count);
                // The refused keyboard posting is not stored, so the laptop, id 4801000125, stays
                // newest.
                Assert.Equal(Link("4801000125"), Bookmark.Items[0].Uri.ToString());

                BackToResults();
                OpenBookmarks();
                // The bookmark page shows the current limit. Saving a limit equal to the old count
                // trims the list back to that count at once.
                Assert.Equal((before + 1).ToString(), Phone.Find<TextBox>("TxtHistoryLength").Text);
                Handset.Type("TxtHistoryLength", before.ToString());
                Handset.Tap("BtnSaveHistoryLength");
                Assert.Equal(before, Settings.BookmarkListLength);
                Assert.Equal(before, Bookmark.Items.Count);
                Assert.Equal(before, Rows().Length);
            }
            finally
            {
                Settings.BookmarkListLength = length;
                Settings.Save();
                while (Bookmark.Remove(Link("4801000125"))) { }
            }
        }

        [Fact]
        public void Bookmark_AddsNewestFirstSkipsARepeatOfTheNewestRemovesByUriAndTrims()
        {
            Phone.Start();
            int length = Settings.BookmarkListLength;
            Uri a = new Uri(Link("rule-a")), b = new Uri(Link("rule-b")), c = new Uri(Link("rule-c"));
            try
            {
                int count = Bookmark.Items.Count;
                // Sets the limit three above the current count, so the three successful adds below
                // fit and the fourth is refused.
                Settings.BookmarkListLength = count + 3;
                Settings.Save();
                // Bookmark.Add takes the posting's fields from these static ItemDetailsPage
                // fields, as the saved entry checked below shows.
                ItemDetailsPage.itemTitle_IDP = "title a";
                ItemDetailsPage.itemHtml_IDP = "html a";
                ItemDetailsPage.itemDate_IDP = "date a";
                ItemDetailsPage.itemEmail_IDP = "a@example.org";
                Assert.True(Bookmark.Add(a));
                // An upper-cased copy of the newest uri is refused, so the repeat check ignores
                // case.
                Assert.False(Bookmark.Add(new Uri(a.ToString().ToUpperInvariant())));
                Assert.Equal(("title a", "html a", "date a", "a@example.org"),
                    (Bookmark.Items[0].Title, Bookmark.Items[0].Html, Bookmark.Items[0].DatePosted, Bookmark.Items[0].Email));
                Assert.True(Bookmark.Add(b));
                // Adding a again succeeds because only a repeat of the newest entry is skipped,
                // which leaves a, b, a at the top.
                Assert.True(Bookmark.Add(a));
                // With count + 3 entries the list is full, so c is refused with the Full message
                // and not stored.
                Assert.False(Bookmark.Add(c));
                Assert.Equal(Full, Assert.Single(Handset.Messages));
                Assert.Equal(new[] { a, b, a }, Bookmark.Items.Take(3).Select(i => i.Uri));

                // Remove also matches regardless of case, and it returns false when no entry has
                // the uri.
                Assert.True(Bookmark.Remove(b.ToString().ToUpperInvariant()));
                Assert.False(Bookmark.Remove(c.ToString()));
                Assert.Equal(new[] { a, a }, Bookmark.Items.Take(2).Select(i => i.Uri));
                // The stored file holds one element per item in list order, and each element has a
                // uri child.
                using (var stream = IsolatedStorageFile.GetUserStoreForApplication().OpenFile("Bookmark_list.xml", FileMode.Open, FileAccess.Read))
                    Assert.Equal(Bookmark.Items.Select(i => i.Uri.ToString()), XDocument.Load(stream).Root.Elements().Select(e => e.Element("uri").Value));

                // Saving a smaller limit trims from the old end. From count + 2 entries down to
                // count + 1, the newest entry, a, stays first.
                Settings.BookmarkListLength = count + 1;
                Settings.Save();
                Assert.Equal(count + 1, Bookmark.Items.Count);
                Assert.Equal(a, Bookmark.Items[0].Uri);
            }
            finally
            {
                Settings.BookmarkListLength = length;
                Settings.Save();
                while (Bookmark.Remove(a.ToString())) { }
            }
        }

        [Fact]
        public void Images_ShowThePickedPhotoFlickToTheNextWrapAndDoubleTapReturns()
        {
            Phone.Start();
            OpenComputers();
            Open(0);
            var details = Handset.Page;
            // Row 0's posting has two images, which sets the "of 2" counts traced below.
            Assert.Equal(2, Phone.Find<ListBox>("LBoxImages").ItemsSource.Cast<object>().Count());
            (string, string) Shown() => (Phone.Find<TextBlock>("showCount").Text,
                (Phone.Find<Image>("Image").Source as BitmapImage)?.UriSource?.ToString());

            // Picking the second thumbnail opens the viewer on image 2 of 2. Each flick switches
            // to the other image, so the view goes 2, 1, 2.
            Handset.Pick("LBoxImages", 1);
            Phone.Page<ImagePage>();
            Assert.Equal(("showing 2 of 2 images", "http://images.craigslist.org/a1b2c4.jpg"), Shown());
            Handset.Flick("Image");
            Assert.Equal(("showing 1 of 2 images", "http://images.craigslist.org/a1b2c3.jpg"), Shown());
            Handset.Flick("Image");
            Assert.Equal(("showing 2 of 2 images", "http://images.craigslist.org/a1b2c4.jpg"), Shown());

            // Double-tap returns to the very same details page instance. Once pending work
            // settles, that page still shows its posting and nothing has crashed.
            Handset.DoubleTap("Image");
            Assert.Same(details, Phone.Page<ItemDetailsPage>());
            Handset.Settle();
            Assert.Null(Handset.Crash);
            Assert.Equal(Laptop, Phone.Find<TextBlock>("TxtItemTitle").Text);
        }
    }
}
