/*
 * Builds Craigslist RSS URLs for searches, browsing and a fixed best-of feed, fetches them
 * asynchronously and raises ItemsReceived with the feed items. Every public request method ends in
 * SendRequest, whose callback ResponseHandler parses the response body as RSS 1.0 and posts the
 * event through Dispatcher. Dispatcher has to be set before a response arrives, because both the
 * success path and the failure path post through it. Each call starts an independent request, so
 * results from overlapping calls can come back in any order through the same event.
 */
using System;
using System.Net;
using System.Xml;
using System.Windows.Threading;
using System.ServiceModel.Syndication;
using System.Collections.Generic;

namespace Craigslist
{
    public class CraigslistAPI
    {
        /// <summary>
        /// On success, items holds the parsed feed items and the flag is false. When the request or
        /// parsing threw, items is null and the flag is true.
        /// </summary>
        public delegate void OnItemsReceived(IEnumerable<SyndicationItem> items, bool exception);
        public event OnItemsReceived ItemsReceived;

        public Dispatcher Dispatcher 
        {
            get;
            set;
        }

        /// <summary>
        /// A subArea of "none" selects the URL without a sub-area segment, and null prices become
        /// empty minAsk and maxAsk values. Only query is URL-encoded; the other values are inserted
        /// as given. Example: category "sss", query "bike", searchType "A" and minPrice 5 give the
        /// path /search/sss/?query=bike&amp;srchType=A&amp;minAsk=5&amp;maxAsk=&amp;format=rss on
        /// the location host.
        /// </summary>
        public void Search(string location, string category, string subArea, string query, int? minPrice, int? maxPrice, string hasPic, string searchType)
        {
            string uri;
            if (subArea == "none")
            {
                uri = string.Format("http://{0}/search/{1}/?query={2}&srchType={3}&minAsk={4}&maxAsk={5}&format=rss",
                    location, category, HttpUtility.UrlEncode(query), searchType, minPrice.HasValue ? minPrice.Value.ToString() : string.Empty, maxPrice.HasValue ? maxPrice.Value.ToString() : string.Empty);
            }
            else
            {
                uri = string.Format("http://{0}/search/{1}/{2}?query={3}&srchType={4}&minAsk={5}&maxAsk={6}&format=rss",
                    location, category, subArea, HttpUtility.UrlEncode(query), searchType, minPrice.HasValue ? minPrice.Value.ToString() : string.Empty, maxPrice.HasValue ? maxPrice.Value.ToString() : string.Empty);
            }

            // Only the exact string "1" adds the picture filter.
            if (hasPic == "1")
            {
                uri += "&hasPic=1";
            }

            SendRequest(new Uri(uri, UriKind.Absolute));
        }

        public void Browse(string location, string category, string subArea)
        {
            // On New York locations, category "apa" is swapped for "aap" before the URL is built.
            // HousingSearch and JobSearch make the same swap; Search does not.
            if (location.IndexOf("newyork") != -1 && category == "apa")
            {
                category = "aap";
            }

            string uri;
            if (subArea == "none")
            {
                uri = string.Format("http://{0}/{1}/index.rss", location, category);
            }
            else
            {
                // With a sub-area, the sub-area comes before the category in the browse path. In
                // the search URLs it follows the category.
                uri = string.Format("http://{0}/{1}/{2}/index.rss", location, subArea, category);
            }

            SendRequest(new Uri(uri, UriKind.Absolute));
        }

        public void BestOfCraigslist()
        {
            string uri = "http://www.craigslist.org/about/best/all/index.rss";

            SendRequest(new Uri(uri, UriKind.Absolute));
        }

        private void SendRequest(Uri uri)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);

            request.AllowAutoRedirect = true;

            // The request is passed as the async state so that ResponseHandler can call
            // EndGetResponse on the same object. The callback runs on a background thread.
            request.BeginGetResponse(this.ResponseHandler, request);
        }

        private void ResponseHandler(IAsyncResult asyncResult)
        {
            SyndicationFeed feed = null;

            try
            {
                HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;
                using (var response = (HttpWebResponse)request.EndGetResponse(asyncResult))
                {
                    // A response with a non-OK status that did not throw raises no event, so
                    // listeners hear nothing for that request.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (var reader = XmlReader.Create(response.GetResponseStream()))
                        {
                            // A parse failure jumps to the catch block and is reported with the
                            // exception flag set.
                            var feedFormatter = new Rss10FeedFormatter();

                            feedFormatter.ReadFrom(reader);
                            feed = feedFormatter.Feed;
                        }

                        if (this.ItemsReceived != null)
                        {
                            // The event is raised on the Dispatcher's thread so that handlers can
                            // update UI elements.
                            Dispatcher.BeginInvoke(() =>
                            {
                                this.ItemsReceived(feed == null ? null : feed.Items, false);
                            });
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Every exception in the try block ends up here as a null item list with the flag
                // true: network failures, EndGetResponse errors and XML errors alike.
                feed = null;
                if (this.ItemsReceived != null)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        this.ItemsReceived(feed == null ? null : feed.Items, true);
                    });
                }
            }

        }
        /// <summary>
        /// Same as Search, plus the New York swap and the bedrooms, addTwo and addThree values,
        /// which are inserted unencoded. A null value is formatted as an empty string, so the
        /// parameter name is still sent.
        /// </summary>
        public void HousingSearch(string location, string category, string subArea, string query, int? minPrice, int? maxPrice, string bedrooms, string addTwo, string addThree, string hasPic, string searchType)
        {

            if (location.IndexOf("newyork") != -1 && category == "apa")
            {
                category = "aap";
            }

            string uri;
            if (subArea == "none")
            {
                uri = string.Format("http://{0}/search/{1}/?query={2}&srchType={3}&minAsk={4}&maxAsk={5}&bedrooms={6}&addTwo={7}&addThree={8}&format=rss",
                    location, category, HttpUtility.UrlEncode(query), searchType,
                    minPrice.HasValue ? minPrice.Value.ToString() : string.Empty,
                    maxPrice.HasValue ? maxPrice.Value.ToString() : string.Empty,
                    bedrooms, addTwo, addThree);
            }
            else
            {
                uri = string.Format("http://{0}/search/{1}/{2}?query={3}&srchType={4}&minAsk={5}&maxAsk={6}&bedrooms={7}&addTwo={8}&addThree={9}&format=rss",
                    location, category, subArea, HttpUtility.UrlEncode(query), searchType,
                    minPrice.HasValue ? minPrice.Value.ToString() : string.Empty,
                    maxPrice.HasValue ? maxPrice.Value.ToString() : string.Empty,
                    bedrooms, addTwo, addThree);
            }

            if (hasPic == "1")
            {
                uri += "&hasPic=1";
            }

            SendRequest(new Uri(uri, UriKind.Absolute));
        }

        /// <summary>
        /// Job variant: five add flags take the place of prices, and each flag is inserted as
        /// given.
        /// </summary>
        public void JobSearch(string location, string category, string subArea, string query, string addOne, string addTwo, string addThree, string addFour, string addFive, string hasPic, string searchType)
        {

            if (location.IndexOf("newyork") != -1 && category == "apa")
            {
                category = "aap";
            }

            string uri;
            if (subArea == "none")
            {
                uri = string.Format("http://{0}/search/{1}/?query={2}&srchType={3}&addOne={4}&addTwo={5}&addThree={6}&addFour={7}&addFive={8}&format=rss",
                    location, category, HttpUtility.UrlEncode(query), searchType, addOne, addTwo, addThree, addFour, addFive);
            }
            else
            {
                uri = string.Format("http://{0}/search/{1}/{2}?query={3}&srchType={4}&addOne={5}&addTwo={6}&addThree={7}&addFour={8}&addFive={9}&format=rss",
                    location, category, subArea, HttpUtility.UrlEncode(query), searchType, addOne, addTwo, addThree, addFour, addFive);
            }

            if (hasPic == "1")
            {
                uri += "&hasPic=1";
            }

            SendRequest(new Uri(uri, UriKind.Absolute));
        }
    }
}
