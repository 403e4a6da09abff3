// Replacement for the outside servers the app talks to: the listing site's RSS 1.0 feeds and
// posting pages, computed from Data/listings.csv.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Server
{
    public static class Listings
    {
        public class Listing
        {
            public string Id, Host, Sub, Cat, Title, Body, Reply;
            public DateTimeOffset Date;
            public int? Price;
            public int Bedrooms;
            public string[] Tags, Photos;

            public string Link
            {
                get { return "http://" + Host + "/" + (Sub == "" ? "" : Sub + "/") + Cat + "/" + Id + ".html"; }
            }

            /// <summary>Title as shown in the feed: the data title plus the asking price.</summary>
            public string FeedTitle
            {
                get { return Price.HasValue ? Title + " - $" + Price.Value : Title; }
            }

            /// <summary>A personals ad's age: the number that ends its title (" - NN").</summary>
            public int? Age
            {
                get { var m = Regex.Match(Title, @" - (\d+)$"); return m.Success ? int.Parse(m.Groups[1].Value) : (int?)null; }
            }
        }

        public class Filter
        {
            public string Query = "";
            public bool TitleOnly, HasPic;
            public int? MinAsk, MaxAsk;
            public int Bedrooms;
            public string[] Tags = new string[0];
        }

        /// <summary>An "all" category covers every category of its section.</summary>
        static readonly Dictionary<string, string[]> Sections = new Dictionary<string, string[]>
        {
            ["sss"] = "atq app bik bks cta sys ele fur zip tls wan".Split(' '),
            ["hhh"] = "apa aap roo sub hsw vac prk off rea".Split(' '),
            ["jjj"] = "acc ofc edu fbh lab eng sls sof web wri".Split(' '),
            ["bbb"] = "cps crs evs hss lbs lss sks".Split(' '),
            ["ccc"] = "act ats kid com laf muc pet rid vol".Split(' '),
            ["ggg"] = "cpg crg cwg evg lbg tlg wrg".Split(' '),
            ["ppp"] = "stp w4w w4m m4w m4m mis".Split(' '),
        };

        static readonly XNamespace Rdf = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
        static readonly XNamespace Rss = "http://purl.org/rss/1.0/";
        static readonly XNamespace Dc = "http://purl.org/dc/elements/1.1/";

        /// <summary>All listings, newest first.</summary>
        public static readonly List<Listing> All = Load();

        static List<Listing> Load()
        {
            // id,host,sub,cat,date,price,bedrooms,tags,photos,reply,title,body
            return ReplacementServer.ReadCsv("listings.csv").Select(r => new Listing
            {
                Id = r[0], Host = r[1], Sub = r[2], Cat = r[3],
                Date = DateTimeOffset.Parse(r[4]),
                Price = r[5] == "" ? (int?)null : int.Parse(r[5]),
                Bedrooms = r[6] == "" ? 0 : int.Parse(r[6]),
                Tags = r[7].Split(' ', StringSplitOptions.RemoveEmptyEntries),
                Photos = r[8].Split(' ', StringSplitOptions.RemoveEmptyEntries),
                Reply = r[9], Title = r[10], Body = r[11],
            }).OrderByDescending(l => l.Date).ToList();
        }

        public static IEnumerable<Listing> Select(string host, string sub, string cat, Filter f)
        {
            var cats = Sections.TryGetValue(cat, out var section) ? section : new[] { cat };
            // In personals the site reads minAsk and maxAsk as the ad's age; elsewhere as its price.
            bool personals = cat == "ppp" || Sections["ppp"].Contains(cat);
            Func<Listing, int?> ask = l => personals ? l.Age : l.Price;
            var words = f.Query.ToLowerInvariant().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            return All.Where(l => l.Host == host && (sub == null || l.Sub == sub) && cats.Contains(l.Cat))
                .Where(l =>
                {
                    string text = WebUtility.HtmlDecode(l.FeedTitle);
                    if (!f.TitleOnly) text += " " + WebUtility.HtmlDecode(Regex.Replace(l.Body, "<[^>]+>", " "));
                    text = text.ToLowerInvariant();
                    return words.All(w => text.Contains(w));
                })
                .Where(l => f.MinAsk == null || ask(l) >= f.MinAsk)
                .Where(l => f.MaxAsk == null || ask(l) <= f.MaxAsk)
                .Where(l => !f.HasPic || l.Photos.Length > 0)
                .Where(l => f.Bedrooms == 0 || l.Bedrooms == f.Bedrooms)
                .Where(l => f.Tags.All(t => l.Tags.Contains(t)));
        }

        public static XDocument Feed(string host, string sub, string cat, Filter f)
        {
            var items = Select(host, sub, cat, f).ToList();
            string channelLink = "http://" + host + "/" + (sub == null ? "" : sub + "/") + cat + "/";
            return new XDocument(new XElement(Rdf + "RDF",
                new XAttribute(XNamespace.Xmlns + "rdf", Rdf.NamespaceName),
                new XAttribute("xmlns", Rss.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "dc", Dc.NamespaceName),
                new XElement(Rss + "channel",
                    new XAttribute(Rdf + "about", channelLink),
                    new XElement(Rss + "title", host + " " + (sub ?? "") + " " + cat),
                    new XElement(Rss + "link", channelLink),
                    new XElement(Rss + "description", items.Count + " listings"),
                    new XElement(Dc + "language", "en-us"),
                    new XElement(Rss + "items", new XElement(Rdf + "Seq",
                        items.Select(l => new XElement(Rdf + "li", new XAttribute(Rdf + "resource", l.Link)))))),
                items.Select(l => new XElement(Rss + "item",
                    new XAttribute(Rdf + "about", l.Link),
                    new XElement(Rss + "title", l.FeedTitle),
                    new XElement(Rss + "link", l.Link),
                    new XElement(Rss + "description", l.Body),
                    new XElement(Dc + "date", l.Date.ToString("yyyy-MM-dd'T'HH:mm:sszzz")),
                    new XElement(Dc + "type", "text")))));
        }

        /// <summary>The posting page in the layout the app's regexes read, or null when unknown.</summary>
        public static string Posting(string host, string sub, string cat, string id)
        {
            var l = All.FirstOrDefault(x => x.Id == id && x.Host == host && x.Sub == (sub ?? "") && x.Cat == cat);
            if (l == null) return null;

            string zone = l.Date.Offset.TotalHours switch { -5 => "EST", -8 => "PST", 0 => "GMT", var h => "UTC" + h };
            string date = "Date: " + l.Date.ToString("yyyy-MM-dd") + ", " + l.Date.ToString("h:mmtt").PadLeft(7) + " " + zone + "<br>\n";
            string title = WebUtility.HtmlEncode(WebUtility.HtmlDecode(l.FeedTitle));
            var sb = new StringBuilder();
            sb.Append("<!DOCTYPE html>\n<html>\n<head><title>" + title + "</title></head>\n<body>\n");
            sb.Append("<h2>" + title + "</h2>\n<hr>\n");
            sb.Append(date);
            if (l.Reply == "mail")
            {
                string addr = l.Cat + "-" + l.Id + "@reply.craigslist.org";
                string subject = WebUtility.UrlEncode(WebUtility.HtmlDecode(l.FeedTitle));
                sb.Append("Reply to: <a href=\"mailto:" + addr + "?subject=" + subject + "&amp;body=" +
                    WebUtility.UrlEncode(l.Link) + "\">" + addr + "</a><br>\n");
            }
            else if (l.Reply == "button")
            {
                sb.Append("<form id=\"reply\" action=\"http://" + l.Host + "/reply/" + l.Id + "\" method=\"GET\">\n" +
                    "<button type=\"submit\" value=\"Reply To This Post\">Reply To This Post</button>\n</form>\n");
            }
            sb.Append("<hr>\n<div id=\"userbody\">\n" + l.Body + "\n</div>\n");
            if (l.Photos.Length > 0)
            {
                sb.Append("<table summary=\"craigslist hosted images\">\n");
                for (int i = 0; i < l.Photos.Length; i++)
                    sb.Append("<tr><td align=\"center\"><img src=\"http://images.craigslist.org/" + l.Photos[i] +
                        ".jpg\" alt=\"image " + (i + 1) + "\"></td></tr>\n");
                sb.Append("</table>\n");
            }
            sb.Append("<p>PostingID: " + l.Id + "</p>\n</body>\n</html>\n");
            return sb.ToString();
        }
    }
}
