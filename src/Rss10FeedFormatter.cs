/*
 * Feed is assigned only after every item has been mapped and listed, so a failure part-way through
 * leaves Feed at its earlier value (null before any successful read).
 */
using System;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Xml;
using System.Xml.Linq;

namespace Craigslist
{
    /// <summary>
    /// Reads an RSS 1.0 (RDF) feed: each item's title, link, description (as Summary) and dc:date
    /// (as PublishDate). A document that is not RSS 1.0 throws, so callers take their failure path.
    /// </summary>
    public class Rss10FeedFormatter
    {
        static readonly XNamespace Rdf = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
        /// <summary>
        /// Items are matched by this namespace plus local name, so item elements in any other
        /// namespace are skipped and produce an empty feed rather than an error.
        /// </summary>
        static readonly XNamespace Rss = "http://purl.org/rss/1.0/";
        static readonly XNamespace Dc = "http://purl.org/dc/elements/1.1/";

        public SyndicationFeed Feed { get; private set; }

        public void ReadFrom(XmlReader reader)
        {
            var root = XDocument.Load(reader).Root;
            if (root.Name != Rdf + "RDF")
                throw new XmlException("Not an RSS 1.0 feed: " + root.Name);

            Feed = new SyndicationFeed(root.Elements(Rss + "item").Select(item =>
            {
                var entry = new SyndicationItem { Title = new TextSyndicationContent((string)item.Element(Rss + "title") ?? "") };
                var link = (string)item.Element(Rss + "link");
                // An item without a link gets no entry in Links, and OSearchResultsPage then
                // throws on Links.First().
                if (link != null) entry.Links.Add(new SyndicationLink(new Uri(link.Trim(), UriKind.RelativeOrAbsolute)));
                var description = (string)item.Element(Rss + "description");
                if (description != null) entry.Summary = new TextSyndicationContent(description);
                var date = (string)item.Element(Dc + "date");
                // A dc:date that is not an XML date-time throws here and fails the whole read.
                if (date != null) entry.PublishDate = XmlConvert.ToDateTimeOffset(date);
                return entry;
            }).ToList());
        }
    }
}
