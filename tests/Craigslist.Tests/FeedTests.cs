/*
 * Checks the RSS 1.0 reader and the request URLs that CraigslistAPI builds. Feeds are parsed from
 * inline XML through Rss10FeedFormatter. Each request test runs one API call with the handset
 * page's dispatcher and waits for ItemsReceived. It then takes the single new request from the
 * log, so every call must send exactly one request.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using PhoneStandIn;
using Xunit;

namespace Craigslist.Tests
{
    public class FeedTests
    {
        /// <summary>
        /// Parses the string and returns the formatter. ReadFrom throws an XmlException for a
        /// document that is not RSS 1.0, and the test below relies on that.
        /// </summary>
        static Rss10FeedFormatter Read(string xml)
        {
            var formatter = new Rss10FeedFormatter();
            formatter.ReadFrom(XmlReader.Create(new StringReader(xml)));
            return formatter;
        }

        [Fact]
        public void Rss10_ReadsTheItemsAndRejectsOtherFeeds()
        {
            var items = Read(@"<rdf:RDF xmlns:rdf='http://www.w3.org/1999/02/22-rdf-syntax-ns#' xmlns='http://purl.org/rss/1.0/' xmlns:dc='http://purl.org/dc/elements/1.1/'>
  <channel><title>ch</title><link>http://h/</link></channel>
  <item><title>Bike &amp;#9733; - $60</title><link> http://h/bik/1.html </link><description>Red&lt;br&gt;fast</description><dc:date>2026-12-03T18:40:00-05:00</dc:date></item>
  <item><title>Plain</title></item>
</rdf:RDF>").Feed.Items.ToList();

            Assert.Equal(2, items.Count);
            // The title is entity-decoded once: &amp;#9733; becomes the literal text &#9733; and
            // is not decoded again.
            Assert.Equal("Bike &#9733; - $60", items[0].Title.Text);
            // Whitespace around the link is trimmed before the Uri is built.
            Assert.Equal(new Uri("http://h/bik/1.html"), items[0].Links.Single().Uri);
            Assert.Equal("Red<br>fast", items[0].Summary.Text);
            // The dc:date keeps its own -05:00 offset rather than being converted to local time.
            Assert.Equal(new DateTimeOffset(2026, 12, 3, 18, 40, 0, TimeSpan.FromHours(-5)), items[0].PublishDate);
            Assert.Equal(TimeSpan.FromHours(-5), items[0].PublishDate.Offset);
            // An item with only a title has no links and a null summary.
            Assert.Equal(("Plain", 0, null), (items[1].Title.Text, items[1].Links.Count, items[1].Summary));

            Assert.ThrowsAny<XmlException>(() => Read("<rss version='2.0'><channel><item><title>x</title></item></channel></rss>"));
        }

        /// <summary>Calls the API as the pages do and returns the URL that reached the server.</summary>
        static string Requested(Action<CraigslistAPI> call)
        {
            var api = new CraigslistAPI { Dispatcher = Handset.Page.Dispatcher };
            bool answered = false;
            api.ItemsReceived += (items, exception) => answered = true;
            // Counting logged requests before the call lets Single below pick out the one request
            // the call added. It fails if the call made none or several.
            int before = Phone.Requests("craigslist.").Length;
            call(api);
            Phone.Wait(() => answered);
            return Phone.Requests("craigslist.").Skip(before).Single();
        }

        [Fact]
        public void Searches_PutTheFiltersInTheUrlWithAndWithoutSubArea()
        {
            Phone.Start();
            const string ny = "newyork.craigslist.org";

            // The sub-area follows the category, and a null price leaves its value empty. The
            // query is form-encoded, so a space becomes +. hasPic "1" appends hasPic=1 at the end,
            // while "0" leaves it off.
            Assert.Equal("http://newyork.craigslist.org/search/sys/mnh?query=red+bike&srchType=A&minAsk=10&maxAsk=&format=rss&hasPic=1",
                Requested(a => a.Search(ny, "sys", "mnh", "red bike", 10, null, "1", "A")));
            // Sub-area "none" ends the path with the category and a slash.
            Assert.Equal("http://london.craigslist.co.uk/search/bik/?query=&srchType=T&minAsk=&maxAsk=90&format=rss",
                Requested(a => a.Search("london.craigslist.co.uk", "bik", "none", "", null, 90, "0", "T")));

            // On the New York host the apa category becomes aap in the path, while on another host
            // apa stays as it is.
            Assert.Equal("http://newyork.craigslist.org/search/aap/mnh?query=cats&srchType=A&minAsk=&maxAsk=3000&bedrooms=2&addTwo=purrr&addThree=&format=rss&hasPic=1",
                Requested(a => a.HousingSearch(ny, "apa", "mnh", "cats", null, 3000, "2", "purrr", "", "1", "A")));
            Assert.Equal("http://seattle.craigslist.org/search/apa/?query=&srchType=A&minAsk=1000&maxAsk=&bedrooms=1&addTwo=&addThree=&format=rss",
                Requested(a => a.HousingSearch("seattle.craigslist.org", "apa", "none", "", 1000, null, "1", "", "", "0", "A")));

            // c# is encoded as c%23, and the five job fields are sent in order as addOne to
            // addFive.
            Assert.Equal("http://newyork.craigslist.org/search/sof/mnh?query=c%23&srchType=T&addOne=&addTwo=part-time&addThree=&addFour=&addFive=&format=rss",
                Requested(a => a.JobSearch(ny, "sof", "mnh", "c#", "", "part-time", "", "", "", "0", "T")));
            Assert.Equal("http://newyork.craigslist.org/search/aap/?query=&srchType=A&addOne=&addTwo=&addThree=&addFour=&addFive=&format=rss&hasPic=1",
                Requested(a => a.JobSearch(ny, "apa", "none", "", "", "", "", "", "", "1", "A")));
        }

        [Fact]
        public void Browse_PutsTheSubAreaBeforeTheCategoryAndMapsNewYorkApartments()
        {
            Phone.Start();
            // Browse puts the sub-area before the category, unlike search, and leaves it out for
            // "none".
            Assert.Equal("http://newyork.craigslist.org/brk/sys/index.rss", Requested(a => a.Browse("newyork.craigslist.org", "sys", "brk")));
            Assert.Equal("http://london.craigslist.co.uk/bik/index.rss", Requested(a => a.Browse("london.craigslist.co.uk", "bik", "none")));
            Assert.Equal("http://newyork.craigslist.org/mnh/aap/index.rss", Requested(a => a.Browse("newyork.craigslist.org", "apa", "mnh")));
            Assert.Equal("http://seattle.craigslist.org/see/apa/index.rss", Requested(a => a.Browse("seattle.craigslist.org", "apa", "see")));
        }
    }
}
