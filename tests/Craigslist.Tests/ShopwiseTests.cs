/*
 * Checks the Shopwise product search page, the product pivot with its offers, details and reviews,
 * the for-sale form's links into Shopwise, and the parser for search results. Pages are read
 * mostly through Handset.Describe, which prints list rows as "[index] field | field", so WaitFor
 * can wait for a given row to render. SearchShopwise types the keyword into the box named username
 * and taps button1, and OpenShopwise starts the app and opens Shopwise from the main page. Request
 * counts taken before an action isolate the requests that action caused.
 */
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Tasks;
using PhoneStandIn;
using Xunit;

namespace Craigslist.Tests
{
    public class ShopwiseTests
    {
        /// <summary>
        /// Product, store and rating images in the expected rows all come from this host.
        /// </summary>
        const string Img = "http://images.shop.example/";

        static void WaitFor(string text) => Phone.Wait(() => Handset.Describe().Contains(text));

        static bool Shown(string name) => Phone.Find<UIElement>(name).Visibility == Visibility.Visible;

        static void SearchShopwise(string keyword)
        {
            Handset.Type("username", keyword);
            Handset.Tap("button1");
        }

        static void OpenShopwise()
        {
            Phone.Start();
            Handset.Tap("Shopwise");
            Phone.Page<Shopwise>();
        }

        [Fact]
        public void Shopwise_KeywordListsMatchingProductsAndOpensThePickedOne()
        {
            OpenShopwise();
            int before = Phone.Requests("searchterm=zzz").Length;
            SearchShopwise("zzz");
            // A keyword with no products shows the no-results text.
            Phone.Wait(() => Shown("TxtNoResultsMessage"));

            SearchShopwise("bike");
            // Each row shows the product image, name, short description and a rating image,
            // stars_4_5 here. The third product has the zero-star image.
            WaitFor("[0] image " + Img + "pr/p2001_100.jpg | 21-Speed Road Bike | Light aluminum road bike, 21 speeds | image " + Img + "stars/stars_4_5.gif");
            Assert.Contains("[2] image " + Img + "pr/p2003_100.jpg | Bike Cable Lock | Coiled cable lock, 6 feet | image " + Img + "stars/stars_0_0.gif", Handset.Describe());
            Assert.False(Shown("TxtNoResultsMessage"));
            // The zzz count has gone up by exactly one, so the later bike search did not repeat
            // it.
            Assert.Equal(before + 1, Phone.Requests("searchterm=zzz").Length);

            Handset.Pick("listBox1", 0);
            Phone.Page<ShopwiseItemPivot>();
        }

        [Fact]
        public void ShopwiseItem_ShowsOffersDetailsAndReviewsAndSharesTheProduct()
        {
            OpenShopwise();
            SearchShopwise("bike");
            WaitFor("Bike Cable Lock");
            Handset.Pick("listBox1", 0);
            Phone.Page<ShopwiseItemPivot>();
            // The offers tab lists each store's logo, name and price. Picking offer 1 opens that
            // store's offer link in the browser.
            WaitFor("[1] image " + Img + "store/outdoor-outlet.gif | Outdoor Outlet | $429.99");
            Handset.Pick("LBoxItems", 1);
            Assert.Equal("http://www.shop.example/offer/p2001/outdoor-outlet", Assert.IsType<WebBrowserTask>(Handset.Tasks.Last()).URL);

            // Pivot tab 1 holds the product details.
            Handset.Pick("pivot1", 1);
            Assert.Contains("[0] 21-Speed Road Bike | Road bike with a light aluminum frame", Handset.Describe());

            Handset.AppBar("email");
            var email = Assert.IsType<EmailComposeTask>(Handset.Tasks.Last());
            // The email and sms shares both carry the product name and link.
            Assert.Contains("21-Speed Road Bike: \n @Shopping.com http://www.shop.example/product/p2001", email.Body);
            Handset.AppBar("sms");
            Assert.StartsWith("Check this out:21-Speed Road Bike@", Assert.IsType<SmsComposeTask>(Handset.Tasks.Last()).Body);

            Handset.Pick("pivot1", 2);
            // Reviews load when pivot tab 2 is shown. Each row holds title, rating, date, pros and
            // cons.
            WaitFor("[1] Solid first road bike | 4 | 2026-10-30 | Easy to assemble | Pedals are basic");
            Assert.Contains("[0] Fast and light | 5 | 2026-08-11 | Light frame, smooth shifting | Hard seat", Handset.Describe());
            Assert.Equal("Reviews from Epinions", Phone.Find<ContentControl>("eopinions").Content);
            Handset.Pick("LBoxItems3", 0);
            Assert.Equal("http://www.shop.example/review/p2001/1", Assert.IsType<WebBrowserTask>(Handset.Tasks.Last()).URL);
            var reviews = Phone.Find<ListBox>("LBoxItems3").ItemsSource;
            Handset.Pick("pivot1", 0);
            Handset.Pick("pivot1", 2);
            // Leaving the tab and coming back loads the reviews again: the list gets a new source
            // that holds the same two entries.
            Phone.Wait(() => Phone.Find<ListBox>("LBoxItems3").ItemsSource != reviews);
            Assert.Equal(2, Phone.Find<ListBox>("LBoxItems3").ItemsSource.Cast<object>().Count());

            Handset.Back();
            Phone.Page<Shopwise>();
            Handset.Pick("listBox1", 2);
            Phone.Page<ShopwiseItemPivot>();
            Handset.Pick("pivot1", 2);
            // Product 2 has no reviews, which shows up as the header text.
            Phone.Wait(() => (string)Phone.Find<ContentControl>("eopinions").Content == "No Reviews Found");

            Handset.Back();
            Phone.Page<Shopwise>();
            var proxy = WebRequest.DefaultWebProxy;
            try
            {
                // With the proxy pointed at an address where requests fail, the page must still
                // hide its loading text on both tabs and not crash.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");
                Handset.Pick("listBox1", 0);
                Phone.Page<ShopwiseItemPivot>();
                Phone.Wait(() => !Shown("loadText"));
                Handset.Pick("pivot1", 2);
                Phone.Wait(() => !Shown("loadText"));
                Assert.Null(Handset.Crash);
            }
            finally
            {
                // Restores the proxy so later tests reach the server again.
                WebRequest.DefaultWebProxy = proxy;
            }
        }

        [Fact]
        public void ForSale_ComparePricesAndTheShopOnlinePivotSearchTheKeyword()
        {
            Phone.Start();
            Handset.Tap("for sale");
            Phone.Page<ForSaleSearch2>();
            Handset.Type("TxtBoxSearch", "bike");
            int before = Phone.Requests("searchterm=bike").Length;
            // Compare prices carries the form's keyword to Shopwise and makes one search request.
            Handset.Tap("Compare prices");
            Phone.Page<Shopwise>();
            WaitFor("Bike Cable Lock");
            Assert.Equal(before + 1, Phone.Requests("searchterm=bike").Length);
            Handset.Back();
            Handset.Type("TxtBoxSearch", "cable & lock");
            Handset.Tap("Compare prices");
            Phone.Page<Shopwise>();
            Phone.Wait(() => Shown("TxtNoResultsMessage"));
            Assert.Equal("cable & lock", Phone.Find<TextBox>("username").Text);
            // In the request the keyword is URL-encoded, so spaces become + and & becomes %26. The
            // box keeps it unchanged.
            Assert.Single(Phone.Requests("searchterm=cable+%26+lock"));

            Handset.Back();
            Handset.Type("TxtBoxSearch", "bike");
            Handset.Tap("button1");
            Phone.Page<SearchResultsPage>();
            // The results page's second pivot tab runs the same product search, which adds one
            // more bike request.
            Handset.Pick("resultsPivot", 1);
            WaitFor("[0] image " + Img + "pr/p2001_100.jpg | 21-Speed Road Bike");
            Assert.Equal(before + 2, Phone.Requests("searchterm=bike").Length);

            Phone.Start("Canada", "toronto-mississauga");
            Handset.Tap("for sale");
            Phone.Page<ForSaleSearch2>();
            Handset.Type("TxtBoxSearch", "bike");
            Handset.Tap("button1");
            Phone.Page<SearchResultsPage>();
            Handset.Pick("resultsPivot", 1);
            // In a Canadian location the tab shows a not-supported message and sends no request,
            // so the count stays at before + 2.
            Assert.True(Shown("TxtNoShopwiseResults"));
            Assert.Contains("not supported in Canada", Phone.Find<TextBlock>("TxtNoShopwiseResults").Text);
            Assert.Equal(before + 2, Phone.Requests("searchterm=bike").Length);
        }

        [Fact]
        public void ParseSearchResults_TakesImagesAndRatingAndKeepsProductsBeforeAnError()
        {
            const string head = "<r xmlns='urn:types.partner.api.shopping.com'>";
            ShopwiseSearch.parseSearchResults(head +
                "<product id='a'><name>A</name><shortDescription>sa</shortDescription>" +
                "<images><image><sourceURL>img-a1</sourceURL></image><image><sourceURL>img-a2</sourceURL></image></images>" +
                "<rating><ratingImage><sourceURL>stars-a</sourceURL></ratingImage><x><sourceURL>stars-a2</sourceURL></x></rating></product>" +
                "<product id='b'><name>B</name><images><image><sourceURL>img-b</sourceURL></image></images></product>" +
                "<product id='c'><name>C</name><images><image><sourceURL>img-c</sourceURL></image></images><rating/></product>" +
                "<product id='d'><images><image><sourceURL>img-d</sourceURL></image></images></product>" +
                "<product id='e'><name>E</name><images><image><sourceURL>img-e</sourceURL></image></images></product></r>");

            const string zero = "http://img.shopping.com/sc/pr/sdc_stars_sm_0.gif";
            // Only a, b and c come out. a takes its first image and the ratingImage source, and b
            // and c fall back to an empty description and the zero-star image whether rating is
            // missing or empty. d has no name and ends the list there, so the valid e is dropped.
            Assert.Equal(new[] { ("a", "A", "sa", "img-a1", "stars-a"), ("b", "B", "", "img-b", zero), ("c", "C", "", "img-c", zero) },
                ShopwiseSearch.prodList.Select(p => (p.ProductID, p.Name, p.shortDescription, p.ImageSource, p.reviewGifURL)));

            ShopwiseSearch.parseSearchResults("not xml");
            // Input that is not XML leaves prodList empty instead of keeping the earlier results.
            Assert.Empty(ShopwiseSearch.prodList);
        }
    }
}
