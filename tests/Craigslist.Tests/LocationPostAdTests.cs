/*
 * Checks the main page's country and location pickers, the post-ad page's rules for when
 * submitting is allowed, and how Settings writes the location and the list lengths to
 * IsolatedStorageSettings. Choose taps a picker button, waits for SelectValuePage and taps a
 * value, and the caller then waits for the page it expects back. Tests that change Settings put US
 * and new york city-manhattan back in finally blocks, because the store is shared by the whole run
 * and later tests start from that location.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Tasks;
using PhoneStandIn;
using Xunit;

namespace Craigslist.Tests
{
    public class LocationPostAdTests
    {
        static void Choose(string button, string value)
        {
            Handset.Tap(button);
            Phone.Page<SelectValuePage>();
            Handset.Tap(value);
        }

        static bool Shown(string name) => Phone.Find<UIElement>(name).Visibility == Visibility.Visible;

        static string Content(string name) => (string)Phone.Find<ContentControl>(name).Content;

        [Fact]
        public void Location_PickedPairIsSavedOnChangeAndUsedByTheNextSearch()
        {
            try
            {
                Phone.Start();
                Handset.Tap("BtnCountry");
                Phone.Page<SelectValuePage>();
                var list = Phone.Find<ListBox>("LBoxLocations");
                // The picker opens with a COUNTRY header, the three countries and the current
                // country preselected.
                Assert.Equal("COUNTRY", Phone.Find<TextBlock>("TxtLocation").Text);
                Assert.Equal(new[] { "US", "Canada", "UK" }, list.ItemsSource.Cast<string>());
                Assert.Equal("US", list.SelectedItem);
                // Picking Canada moves the location to toronto-city of toronto and marks the pair
                // as unsaved: BtnChange is enabled and changeWarn is shown.
                Handset.Tap("Canada");
                Phone.Page<MainPage>();
                Assert.Equal("Canada", Content("BtnCountry"));
                Assert.Equal("toronto-city of toronto", Content("BtnLocation"));
                Assert.True(Phone.Find<Button>("BtnChange").IsEnabled);
                Assert.True(Shown("changeWarn"));

                // Going back to the saved country brings back its location and clears the unsaved
                // state again.
                Choose("BtnCountry", "US");
                Assert.Equal("new york city-manhattan", Content("BtnLocation"));
                Assert.False(Phone.Find<Button>("BtnChange").IsEnabled);
                Assert.False(Shown("changeWarn"));

                Choose("BtnCountry", "Canada");
                Handset.Tap("BtnLocation");
                // The location list is the one Locations.GetLocalisations gives for the chosen
                // country.
                Assert.Equal(Locations.GetLocalisations("Canada"), Phone.Find<ListBox>("LBoxLocations").ItemsSource.Cast<string>());
                Handset.Tap("toronto-mississauga");
                Phone.Page<MainPage>();
                // Only BtnChange writes the pair, both to Settings and to the Country and Location
                // keys of ApplicationSettings.
                Handset.Tap("BtnChange");
                Assert.Equal(("Canada", "toronto-mississauga"), (Settings.Country, Settings.Location));
                Assert.Equal("Canada", IsolatedStorageSettings.ApplicationSettings["Country"]);
                Assert.Equal("toronto-mississauga", IsolatedStorageSettings.ApplicationSettings["Location"]);
                Assert.False(Phone.Find<Button>("BtnChange").IsEnabled);
                Assert.False(Shown("changeWarn"));

                // Mississauga maps to the toronto.craigslist.ca host and the mss subarea. The
                // count taken before the search isolates the one browse request it makes.
                int before = Phone.Requests("toronto.craigslist.ca/mss/atq/index.rss").Length;
                Handset.Tap("for sale");
                Phone.Page<ForSaleSearch2>();
                Handset.Type("TxtBoxSearch", "");
                Handset.Tap("button1");
                Phone.Page<SearchResultsPage>();
                Phone.Wait(() => Phone.Requests("toronto.craigslist.ca/mss/atq/index.rss").Length == before + 1);
                Handset.Back();
                Handset.Back();
                Phone.Page<MainPage>();
                // Outside the US the Shopwise entry on the main page is hidden.
                Assert.False(Shown("shopwiseSearch"));
            }
            finally
            {
                Settings.Country = "US";
                Settings.Location = "new york city-manhattan";
                Settings.Save();
            }
        }

        [Fact]
        public void PostAd_SubmitOpensThePostingFormOnlyForASpecificUsOrCanadianLocation()
        {
            Phone.Start();
            Handset.Tap("Post Your Ad");
            Phone.Page<PostAdPrepare>();
            Handset.Tap("BtnSubmit");
            // Phone.Start clears Handset.Tasks, so the single task is the browser task BtnSubmit
            // opened for the default location and category.
            Assert.Equal("http://post.craigslist.org/nyc/S/bik/mnh", Assert.IsType<WebBrowserTask>(Assert.Single(Handset.Tasks)).URL);

            // Picking the all for sale category shows categoryWarn.
            Choose("BtnCategory", "all for sale");
            Phone.Page<PostAdPrepare>();
            Assert.True(Shown("categoryWarn"));

            // UK moves the location to london, turns submit off and shows both euWarn and the
            // website link.
            Choose("BtnCountry", "UK");
            Phone.Page<PostAdPrepare>();
            Assert.Equal("london", Content("BtnLocation"));
            Assert.False(Phone.Find<Button>("BtnSubmit").IsEnabled);
            Assert.True(Shown("euWarn"));
            Assert.True(Shown("WebsiteLink"));

            Choose("BtnCountry", "US");
            Phone.Page<PostAdPrepare>();
            Assert.True(Phone.Find<Button>("BtnSubmit").IsEnabled);
            Assert.False(Shown("euWarn"));
            Assert.False(Shown("WebsiteLink"));

            // A city-wide choice such as new york city-all turns submit off again and shows
            // locationWarn.
            Choose("BtnLocation", "new york city-all");
            Phone.Page<PostAdPrepare>();
            Assert.False(Phone.Find<Button>("BtnSubmit").IsEnabled);
            Assert.True(Shown("locationWarn"));
        }

        [Fact]
        public void Settings_SaveWritesTheLocationAlwaysAndALengthOnlyWhenItChanged()
        {
            var store = IsolatedStorageSettings.ApplicationSettings;
            var raised = new List<string>();
            EventHandler history = (s, e) => raised.Add("history"), bookmarks = (s, e) => raised.Add("bookmarks");
            // The current lengths are kept so that the finally block can put them back.
            int historyLength = Settings.SearchHistoryLength, bookmarkLength = Settings.BookmarkListLength;
            Settings.SearchHistoryLengthChanged += history;
            Settings.BookmarkListLengthChanged += bookmarks;
            try
            {
                // A first Save brings the store in line with Settings, so only the changes below
                // raise events. Anything it raised is cleared.
                Settings.Save();
                raised.Clear();
                Settings.Country = "UK";
                Settings.Location = "london";
                Settings.Save();
                // Saving only a location change raises neither length event, but Country, Location
                // and firstRun are still written.
                Assert.Empty(raised);
                Assert.Equal("UK", store["Country"]);
                Assert.Equal("london", store["Location"]);
                Assert.Equal(Settings.firstRun, store["firstRun"]);

                // Each length change raises only its own event on the next Save, and its new value
                // is stored.
                Settings.SearchHistoryLength = historyLength + 1;
                Settings.Save();
                Assert.Equal(new[] { "history" }, raised);
                Assert.Equal(historyLength + 1, store["SearchHistoryLength"]);
                Settings.BookmarkListLength = bookmarkLength + 1;
                Settings.Save();
                Assert.Equal(new[] { "history", "bookmarks" }, raised);
                Assert.Equal(bookmarkLength + 1, store["BookmarkListLength"]);
            }
            finally
            {
                // These events are static, so the handlers are removed here, or they would stay
                // attached for the rest of the run.
                Settings.SearchHistoryLengthChanged -= history;
                Settings.BookmarkListLengthChanged -= bookmarks;
                Settings.Country = "US";
                Settings.Location = "new york city-manhattan";
                Settings.SearchHistoryLength = historyLength;
                Settings.BookmarkListLength = bookmarkLength;
                Settings.Save();
            }
        }
    }
}
