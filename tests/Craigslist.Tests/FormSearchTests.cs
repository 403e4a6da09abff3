/*
 * Drives each category search form with Handset taps and typing, then checks the feed URL the
 * results page asked the server for and the listing ids it showed. Open starts the app and taps
 * the main-page entry for a form. Search fires the form's search, or any other action, and counts
 * feed requests before and after so that only the URL this search caused is returned. Go skips the
 * forms and navigates straight to the results page with a hand-built query, so the page's choice
 * between browsing an index feed and running a search can be checked on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PhoneStandIn;
using Xunit;

namespace Craigslist.Tests
{
    public class FormSearchTests
    {
        /// <summary>
        /// Every feed URL asserted below is this prefix plus a path, and Feeds filters the server
        /// log by it.
        /// </summary>
        const string Site = "http://newyork.craigslist.org/";

        /// <summary>
        /// Each call restarts the app through Phone.Start, so no page left open by an earlier test
        /// affects the form. Phone.Page fails the test if the tapped entry leads to another page
        /// type.
        /// </summary>
        static T Open<T>(string entry) where T : class
        {
            Phone.Start();
            Handset.Tap(entry);
            return Phone.Page<T>();
        }

        /// <summary>Taps the form's search button and returns the listing URL it caused and the ids shown.</summary>
        static (string url, string[] ids) Search(Action act = null)
        {
            // The count is taken before acting because earlier searches in the run stay in the
            // shared request log. Only the difference is compared.
            int before = Feeds().Length;
            (act ?? (() => Handset.Tap("button1")))();
            Phone.Page<OSearchResultsPage>();
            var list = Phone.Find<ListBox>("LBoxItems");
            // The results page finishes in one of three ways: a bound item list, the no-results
            // text or the error text. Waiting on any of them also covers feeds with no matches.
            Phone.Wait(() => list.ItemsSource != null || Shown("TxtNoResultsMessage") || Shown("TxtExceptionMessage"));
            Assert.False(Shown("TxtExceptionMessage"));
            var urls = Feeds();
            // Exactly one new feed request is allowed, so a search that fetched twice or not at
            // all fails here, and urls.Last() is then the one this search made.
            Assert.Equal(before + 1, urls.Length);
            // A null ItemsSource, as in the no-results case, becomes an empty array. Each id is
            // the last path segment of the item link without .html, so .../mnh/cpg/4801000226.html
            // gives 4801000226.
            var ids = ((IEnumerable<ItemDetailClass>)list.ItemsSource ?? new ItemDetailClass[0])
                .Select(r => r.Links.Split('/').Last().Replace(".html", "")).ToArray();
            return (urls.Last(), ids);
        }

        /// <summary>
        /// Posting pages end in .html and are fetched when a result opens, so dropping them leaves
        /// only feed requests.
        /// </summary>
        static string[] Feeds() => Phone.Requests(Site).Where(u => !u.EndsWith(".html")).ToArray();

        static bool Shown(string name) => Phone.Find<UIElement>(name).Visibility == Visibility.Visible;

        /// <summary>
        /// location and subArea are fixed to newyork.craigslist.org and mnh, and the rest of the
        /// query comes from the caller; the navigation runs inside Handset.Run.
        /// </summary>
        static (string url, string[] ids) Go(string query) =>
            Search(() => Handset.Run(() => Handset.Frame.Navigate(new Uri("/OSearchResultsPage.xaml?location=newyork.craigslist.org&subArea=mnh&" + query, UriKind.Relative))));

        [Fact]
        public void Jobs_FiltersAndTitleOnlyGoToJobSearch()
        {
            Open<JobsSearch>("jobs");
            Handset.Type("TxtBoxSearch", "engineer");
            Handset.Check("telecommute");
            Handset.Tap("title");
            var (url, ids) = Search();

            // Title-only sets srchType=T and the telecommute box fills addOne. The unused add
            // slots stay in the URL as empty parameters.
            Assert.Equal(Site + "search/jjj/mnh?query=engineer&srchType=T&addOne=telecommuting&addTwo=&addThree=&addFour=&addFive=&format=rss", url);
            Assert.Equal(new[] { "4801000219" }, ids);
        }

        [Fact]
        public void Housing_CategoryBedroomsPricesAndCatsGoToHousingSearch()
        {
            Open<HousingSearch>("housing");
            Handset.Tap("BtnCategory");
            Phone.Page<SelectValuePage>();
            // Picking a value on SelectValuePage returns to the form, and that page is waited for
            // before the next button is tapped.
            Handset.Tap("apts/housing for rent");
            Phone.Page<HousingSearch>();
            Handset.Tap("BtnBedRoom");
            Phone.Page<SelectValuePage>();
            Handset.Tap("2BR");
            Phone.Page<HousingSearch>();
            Handset.Type("TxtBoxMin", "2000");
            Handset.Type("TxtBoxMax", "4000");
            Handset.Check("cats");
            var (url, ids) = Search();

            // The category apts/housing for rent becomes aap in the path, 2BR becomes bedrooms=2
            // and the cats box becomes addTwo=purrr.
            Assert.Equal(Site + "search/aap/mnh?query=&srchType=A&minAsk=2000&maxAsk=4000&bedrooms=2&addTwo=purrr&addThree=&format=rss", url);
            Assert.Equal(new[] { "4801000208" }, ids);
        }

        [Fact]
        public void Services_EmptyKeywordBrowsesAKeywordSearchesBothInHistoryNewestFirst()
        {
            Open<ServicesSearch>("services");
            Handset.Type("TxtBoxSearch", "");
            var (url, ids) = Search();
            // An empty keyword with nothing else set browses the category's index feed instead of
            // calling search.
            Assert.Equal(Site + "mnh/bbb/index.rss", url);
            Assert.Equal(new[] { "4801000221", "4801000222" }, ids);

            Handset.Back();
            Phone.Page<ServicesSearch>();
            Handset.Type("TxtBoxSearch", "network");
            (url, ids) = Search();
            Assert.Equal(Site + "search/bbb/mnh?query=network&srchType=A&minAsk=&maxAsk=&bedrooms=&addTwo=&addThree=&format=rss", url);
            Assert.Equal(new[] { "4801000222" }, ids);
            // History is newest first, and the empty keyword is stored as query=emptyString in the
            // results-page URI.
            Assert.Equal(new[] {
                "/OSearchResultsPage.xaml?location=newyork.craigslist.org&category=bbb&subArea=mnh&query=network&hasPic=0&searchType=A&srchCat=serv",
                "/OSearchResultsPage.xaml?location=newyork.craigslist.org&category=bbb&subArea=mnh&query=emptyString&hasPic=0&searchType=A&srchCat=serv" },
                SearchHistory.Items.Take(2).Select(i => i.Uri.ToString()));
        }

        [Fact]
        public void Personals_WarningThenAgesAndAdTypeSearchOrBrowse()
        {
            Phone.Start();
            // Answering Cancel to the adult-content warning must leave the app on MainPage without
            // opening the form.
            Handset.AnswerMessageBox = (c, t, b) => MessageBoxResult.Cancel;
            Handset.Tap("personals");
            Assert.StartsWith("WARNING: This section may include adult content", Assert.Single(Handset.Messages));
            Assert.IsType<MainPage>(Handset.Page);

            // Open restarts the app, and Phone.Start's default answer of OK lets the form open.
            Open<PersonalsSearch>("personals");
            Handset.Type("TxtBoxSearch", "museum");
            Handset.Type("TxtBoxMin", "30");
            Handset.Type("TxtBoxMax", "33");
            Handset.Tap("w4m");
            var (url, ids) = Search();
            // The ad type is appended to the keyword as museum+w4m, and the ages travel in the
            // minAsk and maxAsk slots.
            Assert.Equal(Site + "search/ppp/mnh?query=museum+w4m&srchType=A&minAsk=30&maxAsk=33&bedrooms=&addTwo=&addThree=&format=rss", url);
            Assert.Equal(new[] { "4801000223" }, ids);

            // The ages bound the ad's age each on its own: 36 and up leaves out the 31 and 35-year-olds.
            Handset.Back();
            Phone.Page<PersonalsSearch>();
            Handset.Type("TxtBoxSearch", "");
            Handset.Type("TxtBoxMin", "36");
            Handset.Type("TxtBoxMax", "");
            Handset.Tap("all");
            (url, ids) = Search();
            // With no keyword, a minimum age alone still forces a search, and the all ad type adds
            // nothing to the query.
            Assert.Equal(Site + "search/ppp/mnh?query=&srchType=A&minAsk=36&maxAsk=&bedrooms=&addTwo=&addThree=&format=rss", url);
            Assert.Equal(new[] { "4801000225" }, ids);

            Handset.Back();
            Phone.Page<PersonalsSearch>();
            Handset.Type("TxtBoxMin", "");
            (url, ids) = Search();
            // With every field cleared, the form browses the index feed, which lists all three
            // ads.
            Assert.Equal(Site + "mnh/ppp/index.rss", url);
            Assert.Equal(new[] { "4801000223", "4801000224", "4801000225" }, ids);
        }

        [Fact]
        public void Gigs_NothingSetBrowsesPaidSearchesForPayAndOpensThePosting()
        {
            Open<GigsSearch>("gigs");
            var (url, ids) = Search();
            Assert.Equal(Site + "mnh/ggg/index.rss", url);
            Assert.Equal(new[] { "4801000226", "4801000227" }, ids);

            Handset.Back();
            Phone.Page<GigsSearch>();
            // Tapping pay adds addThree=forpay, and that alone switches the form from browsing to
            // searching.
            Handset.Tap("pay");
            (url, ids) = Search();
            Assert.Equal(Site + "search/ggg/mnh?query=&srchType=A&minAsk=&maxAsk=&bedrooms=&addTwo=&addThree=forpay&format=rss", url);
            Assert.Equal(new[] { "4801000226" }, ids);

            Handset.Pick("LBoxItems", 0);
            Phone.Page<ItemDetailsPage>();
            // Opening the first result fetches its posting page under mnh/cpg, and that request is
            // what the wait looks for.
            Phone.Wait(() => Phone.Requests(Site + "mnh/cpg/4801000226.html").Length > 0);
        }

        [Fact]
        public void ResultsPage_ChoosesBrowseOrSearchFromWhatIsSet()
        {
            Phone.Start();
            Assert.EndsWith("/mnh/jjj/index.rss", Go("category=jjj&query=&addOne=&addTwo=&addThree=&addFour=&addFive=&hasPic=0&srchCat=jobs").url);
            // query=emptyString is sent as an empty query, and a max age of 40 alone is enough to
            // search.
            Assert.StartsWith(Site + "search/ppp/mnh?query=&srchType=A&minAsk=&maxAsk=40&", Go("category=ppp&query=emptyString&minPrice=&maxPrice=40&hasPic=0&srchCat=pers").url);
            // For gigs, a max price of 300 alone leads to a search.
            Assert.StartsWith(Site + "search/ggg/mnh?query=&srchType=A&minAsk=&maxAsk=300&", Go("category=ggg&query=&addThree=&minPrice=&maxPrice=300&hasPic=0&srchCat=gigs").url);
            // A min price of 100 alone still browses the index.
            Assert.EndsWith("/mnh/ggg/index.rss", Go("category=ggg&query=&addThree=&minPrice=100&maxPrice=&hasPic=0&srchCat=gigs").url);
            // Category apa with bedrooms=0 browses, and the feed path uses aap, not the apa that
            // was passed in.
            Assert.EndsWith("/mnh/aap/index.rss", Go("category=apa&query=&minPrice=&maxPrice=&bedrooms=0&addTwo=&addThree=&hasPic=0&srchCat=hous").url);
        }
    }
}
