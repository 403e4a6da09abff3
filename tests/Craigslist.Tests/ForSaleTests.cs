/*
 * Runs the for-sale search end to end. The filters typed and checked on ForSaleSearch2 go into one
 * feed request, and the results page lists the matching postings with local dates. The search also
 * becomes the newest history entry. A second test covers an empty search, a query with no matches,
 * and a server that can't be reached. For that last case it points the default web proxy at port 1
 * on the loopback address and restores the proxy in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using PhoneStandIn;
using Xunit;

namespace Craigslist.Tests
{
    public class ForSaleTests
    {
        static void OpenForSale()
        {
            Phone.Start();
            Handset.Tap("for sale");
            Phone.Page<ForSaleSearch2>();
        }

        [Fact]
        public void ForSaleSearch_SendsTheFiltersListsTheMatchesAndRecordsTheSearch()
        {
            OpenForSale();
            Handset.Type("TxtBoxSearch", "laptop");
            // Focusing a price box clears its placeholder, and leaving it empty puts Min or Max
            // back.
            foreach (var (name, placeholder) in new[] { ("TxtBoxMin", "Min"), ("TxtBoxMax", "Max") })
            {
                var box = Phone.Find<TextBox>(name);
                Handset.Run(() => box.Focus());
                Assert.Equal("", box.Text);
                Handset.Leave();
                Assert.Equal(placeholder, box.Text);
            }
            Handset.Type("TxtBoxMax", "300");
            Handset.Tap("BtnCategory");
            Phone.Page<SelectValuePage>();
            Handset.Tap("computers");
            Phone.Page<ForSaleSearch2>();
            // Choosing a category on SelectValuePage returns to the form, where the button now
            // shows the category name.
            Assert.Equal("computers", Phone.Find<Button>("BtnCategory").Content);
            Handset.Check("hasImage");
            Handset.Check("title");
            int before = Phone.Requests("craigslist.").Length;
            var earlier = SearchHistory.Items.ToList();

            Handset.Tap("Search");
            Phone.Page<SearchResultsPage>();
            var list = Phone.Find<ListBox>("LBoxItems");
            Phone.Wait(() => list.ItemsSource != null);

            var rows = list.ItemsSource.Cast<ItemDetailClass>().ToList();
            // Only the two postings matching the query appear, in feed order.
            Assert.Equal(new[] { "Refurbished 15in laptop, 8GB RAM - $220", "Mom's old laptop, works great - $180" }, rows.Select(r => r.Title));
            Assert.Equal(Date("2026-12-03T18:40:00-05:00"), rows[0].PostedDate);
            Assert.Equal(Date("2026-12-03T11:55:00-05:00"), rows[1].PostedDate);
            Assert.Contains("Mom's old laptop, works great - $180", Handset.Describe());
            // Min stays empty because its box holds only the placeholder. The title box gives
            // srchType=T, and the image box appends hasPic=1.
            Assert.Equal(new[] { "http://newyork.craigslist.org/search/sys/mnh?query=laptop&srchType=T&minAsk=&maxAsk=300&format=rss&hasPic=1" },
                Phone.Requests("craigslist.").Skip(before));

            var newest = SearchHistory.Items.First();
            Assert.Equal(("laptop", "", "300"), (newest.Query, newest.MinPrice, newest.MaxPrice));
            Assert.Contains("hasPic=1", newest.Uri.ToString());
            // The older entries follow the new one unchanged, except any pushed off the end by the
            // length limit.
            Assert.Equal(earlier.Take(SearchHistory.Items.Count - 1), SearchHistory.Items.Skip(1));
        }

        [Fact]
        public void ForSaleSearch_ShowsNoResultsAndUnreachableServerMessages()
        {
            OpenForSale();
            Handset.Tap("Search");
            Phone.Page<SearchResultsPage>();
            // A search with no query requests the category's index feed instead of a search URL.
            Phone.Wait(() => Phone.Requests("craigslist.").LastOrDefault() == "http://newyork.craigslist.org/mnh/atq/index.rss");
            Handset.Back();
            Phone.Page<ForSaleSearch2>();
            Handset.Type("TxtBoxSearch", "zzzqqq");
            Handset.Tap("Search");
            Phone.Page<SearchResultsPage>();
            // A query with no matches shows the no-results text but not the error text. The failed
            // request below shows the reverse.
            Phone.Wait(() => Phone.Find<TextBlock>("TxtNoResultsMessage").Visibility == Visibility.Visible);
            Assert.Equal(Visibility.Collapsed, Phone.Find<TextBlock>("TxtExceptionMessage").Visibility);

            Handset.Back();
            Phone.Page<ForSaleSearch2>();
            var proxy = WebRequest.DefaultWebProxy;
            try
            {
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");
                Handset.Tap("Search");
                Phone.Page<SearchResultsPage>();
                Phone.Wait(() => Phone.Find<TextBlock>("TxtExceptionMessage").Visibility == Visibility.Visible);
                Assert.Equal(Visibility.Collapsed, Phone.Find<TextBlock>("TxtNoResultsMessage").Visibility);
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
        }

        /// <summary>
        /// Converts a feed timestamp to local time and formats it as the result rows show it: month
        /// name, two-digit day, year and 12-hour time.
        /// </summary>
        static string Date(string feedDate) => DateTimeOffset.Parse(feedDate).ToLocalTime().ToString("MMMM dd yyyy, hh:mm tt");
    }
}
