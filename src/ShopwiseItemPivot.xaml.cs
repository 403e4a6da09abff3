/*
 * Shows one product's offers, details and reviews in a pivot, using the name and productId query
 * values. Navigating to the page starts a background HTTP request for offer XML. The callback
 * reads the response body and passes it through the Dispatcher to a parser, which fills the offer
 * and detail lists and sets the product used by the email and SMS buttons. Reviews are requested
 * separately each time the third pivot item is selected, and they are bound to the third list.
 * Each request shows the loading indicator, and every completion path hides it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Xml.Linq;
using System.Linq;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Tasks;



namespace Craigslist
{ 
    public partial class ShopwiseItemPivot : PhoneApplicationPage
    {
        /// <summary>
        /// Every completed fetch fills new lists, so a fetch that runs again does not repeat
        /// entries.
        /// </summary>
        private List<productOffer> prodList = new List<productOffer>();
        /// <summary>
        /// Bound to the second list. It holds the details of each product parsed, which is at most
        /// one because the parse loop stops after the first product.
        /// </summary>
        private List<productDetails> prodDetailsList = new List<productDetails>();
        private List<productReview> reviewList = new List<productReview>();
        /// <summary>
        /// Starts empty, so sharing before the offers load concatenates nulls, which C# treats as
        /// empty strings, and the message has no product name or link.
        /// </summary>
        private productDetails selectedProduct = new productDetails();

        private string productId;
        private string name;


        public ShopwiseItemPivot()
        {
            InitializeComponent();
            createPivots();
        }

        private void createPivots()
        {
            
        }

       

        /// <summary>
        /// Runs on every navigation to the page, including back navigation, so each arrival starts
        /// a new request. The query-string indexer throws if name or productId is absent.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            name = NavigationContext.QueryString["name"];
            productId = NavigationContext.QueryString["productId"];
            

            string url = "http://shopapi.example/shopcom_pidoffer.php?pid=" + productId;
            HttpWebRequest request = HttpWebRequest.Create(new Uri(url)) as HttpWebRequest;
            request.BeginGetResponse(onWebRequestComplete, request);            
            // Completion always reaches the UI through Dispatcher.BeginInvoke, which runs only
            // after this handler returns, so the indicator cannot be hidden before it is shown.
            showLoadingScreen(true);
        }

        /// <summary>
        /// Runs on a background thread, so it must not touch controls directly. A network failure
        /// or an error status makes EndGetResponse throw, and the catch only hides the indicator,
        /// leaving the no-results message as it was.
        /// </summary>
        private void onWebRequestComplete(IAsyncResult ar)
        {
            try
            {
                using (HttpWebResponse response = ((HttpWebRequest)ar.AsyncState).EndGetResponse(ar) as HttpWebResponse)
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    string results = reader.ReadToEnd();
                    // The body is read fully into a string before the response is disposed, so the
                    // queued call does not depend on the stream.
                    Dispatcher.BeginInvoke(() => UpdateUIItemResults(results));
                }
            }
            catch (Exception)
            {
                Dispatcher.BeginInvoke(() => showLoadingScreen(false));
            }
        }

        private void UpdateUIItemResults(string data)
        {
            // A parse error or a missing required element ends the update with nothing bound, and
            // the no-results message shows.
            try
            {
                // New lists are made each time; the old ones stay bound to their list boxes until
                // ItemsSource is set below.
                prodList = new List<productOffer>();
                prodDetailsList = new List<productDetails>();
                // Every element lookup must be qualified with this namespace; a bare name such as
                // "product" would match nothing.
                XNamespace ns = "urn:types.partner.api.shopping.com";
                XDocument xml = XDocument.Parse(data);
                String webUrl = "";
                // The first productURL anywhere in the document becomes the shared web link, or
                // the link stays empty when there is none.
                var urls = from item in xml.Descendants(ns + "productURL") select item;
                if (urls != null && urls.Count() > 0)
                {
                    webUrl = urls.First().Value;
                }
                var prodOffers = from item in xml.Descendants(ns + "product") select item;
                int iterCount = 0;
                foreach (XElement item in prodOffers)
                {
                    string storeName = "";
                    string sLogo = "";
                    string productName = "";
                    string Description = "";
                    if (item.Element(ns + "fullDescription") != null)
                    {
                        Description = item.Element(ns + "fullDescription").Value;
                    }

                    // A product without a name element throws here, and the whole update ends in
                    // the catch.
                    productName = item.Element(ns + "name").Value;                    

                    var imageData = item.Descendants(ns + "sourceURL");
                    // Takes the third sourceURL under the product as its image. A product with
                    // fewer than three throws ArgumentOutOfRangeException, and the no-results
                    // message shows.
                    XElement iData = imageData.ElementAt(2);
                    string productImage = iData.Value;

                    productDetails prodDetails = new productDetails
                    {
                        ProductName = productName,
                        Description = Description,
                        webLink = webUrl,
                        ImageURL = productImage
                    };

                    prodDetailsList.Add(prodDetails);

                    // The product kept for the email and SMS buttons is the last one processed,
                    // which, because of the break below, is the first product.
                    selectedProduct = prodDetails;

                    this.bckImage.Source = new BitmapImage(new Uri(productImage, UriKind.RelativeOrAbsolute));

                    iterCount++;
                    // Each offer must carry basePrice and offerURL; the store element and its logo
                    // are optional.
                    foreach (XElement offer in item.Descendants(ns + "offer"))
                    {
                        string basePrice = offer.Element(ns + "basePrice").Value;
                        string offerUrl = offer.Element(ns + "offerURL").Value;
                        XElement storeInfo = offer.Element(ns + "store");
                        if (storeInfo != null)
                        {
                            storeName = storeInfo.Element(ns + "name").Value;
                            var storeLogoData = storeInfo.Descendants(ns + "sourceURL");
                            if (storeLogoData != null && storeLogoData.Count() > 0)
                            {
                                sLogo = storeLogoData.First().Value;
                            }
                        }

                        // One entry is added per offer, so a product with four offers adds four
                        // rows, each repeating the product name.
                        productOffer resultItem = new productOffer
                        {                          
                            ProductName = productName,
                            StoreLogo = sLogo,
                            StoreName = storeName,
                            OfferUrl = offerUrl,
                            Price = "$" + basePrice
                        };
                        this.prodList.Add(resultItem);
                    }

                    // iterCount reaches 1 after the first product, so the offers of any later
                    // products are never read; a response with three products lists only the first
                    // one's offers.
                    if (iterCount == 1)
                    {
                        break;
                    }
                }

                showLoadingScreen(false);
                // The message shows only when no offers were added, even if a product's details
                // were parsed.
                TxtNoResultsMessage.Visibility = prodList == null || prodList.Count() ==0 ? Visibility.Visible : Visibility.Collapsed;
                LBoxItems.ItemsSource = prodList;

                LBoxItems2.ItemsSource = prodDetailsList;
            }
            catch (Exception)
            {
                showLoadingScreen(false);
                TxtNoResultsMessage.Visibility = Visibility.Visible;
            }
           
        }
        /// <summary>
        /// The text and the progress bar change together, and turning IsIndeterminate off when
        /// hidden stops the bar's animation.
        /// </summary>
        private void showLoadingScreen(bool show)
        {
            if (show)
            {
                loadText.Visibility = System.Windows.Visibility.Visible;
                progbar.IsIndeterminate = true;
                progbar.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                loadText.Visibility = System.Windows.Visibility.Collapsed;
                progbar.IsIndeterminate = false;
                progbar.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// This runs every time the reviews pivot is selected, so reviews are fetched again and
        /// replace reviewList.
        /// </summary>
        private void fetchReview()
        {
            // Uses the same request and callback pattern as the offer fetch, with the same
            // productId.
            string url = "http://shopapi.example/shopcom_reviews.php?pid=" + productId;
            HttpWebRequest request = HttpWebRequest.Create(new Uri(url)) as HttpWebRequest;
            request.BeginGetResponse(onReviewRequestComplete, request);
            showLoadingScreen(true);

        }

        /// <summary>
        /// Mirrors onWebRequestComplete: a failure only hides the indicator and leaves the review
        /// list and its label unchanged.
        /// </summary>
        private void onReviewRequestComplete(IAsyncResult ar)
        {
            try
            {
                using (HttpWebResponse response = ((HttpWebRequest)ar.AsyncState).EndGetResponse(ar) as HttpWebResponse)
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    string results = reader.ReadToEnd();
                    Dispatcher.BeginInvoke(() => UpdateReviewsUI(results));
                }
            }
            catch (Exception)
            {
                Dispatcher.BeginInvoke(() => showLoadingScreen(false));
            }
        }

        private void UpdateReviewsUI(string data)
        {
            // A malformed response or a review without one of the elements read below ends the
            // update, and the loading indicator is hidden.
            try
            {
                // Replaced before parsing; the list box keeps showing the previous list until the
                // assignment below runs.
                reviewList = new List<productReview>();
                XNamespace ns = "urn:types.partner.api.shopping.com";
                XDocument xml = XDocument.Parse(data);
                var reviews = from item in xml.Descendants(ns + "product") select item;
                int iterCount = 0;
                int noOfResults = 0;

                foreach (XElement item in reviews)
                {
                    string authorId = "";
                    string postDate = "";
                    string summary = "";
                    string pros = "";
                    string cons = "";
                    string review = "";
                    string fullReviewURL = "";
                    string overallRating = "";

                    // A product without a name element throws here and ends the update.
                    string productName = item.Element(ns + "name").Value;

                    // Each consumerReview under the product becomes one entry. authorID, postDate,
                    // summary, pros, cons, reviewContent and fullReviewURL are all required.
                    foreach (XElement consumerReview in item.Descendants(ns + "consumerReview"))
                    {                   
                            authorId = consumerReview.Element(ns + "authorID").Value;
                            postDate = consumerReview.Element(ns + "postDate").Value;
                            summary = consumerReview.Element(ns + "summary").Value;
                            pros = consumerReview.Element(ns + "pros").Value;
                            cons = consumerReview.Element(ns + "cons").Value;
                            review = consumerReview.Element(ns + "reviewContent").Value;
                            fullReviewURL = consumerReview.Element(ns + "fullReviewURL").Value;
                            // Reset for every review so that one without a rating shows an empty
                            // rating rather than the previous review's.
                            overallRating = "";

                            // Only the "&#39;" entity becomes an apostrophe; reviewContent is left as
                            // received.
                            summary = summary.Replace("&#39;", "'");
                            pros = pros.Replace("&#39;", "'");
                            cons = cons.Replace("&#39;", "'");

                            // The rating element is optional, but once it is present it must
                            // contain overallRating.
                            XElement productReviewRating = consumerReview.Element(ns + "rating");
                            if (productReviewRating != null)
                            {
                                overallRating = productReviewRating.Element(ns + "overallRating").Value;
                            }

                            productReview revs = new productReview
                            {                            
                                authorID = authorId,
                                postDate = postDate,
                                summary = summary,
                                pros = pros,
                                cons = cons,
                                reviewContent = review,
                                fullReviewURL = fullReviewURL,
                                overallRating = overallRating
                            };

                            // Counts reviews across all products processed so far, and it is
                            // tested after each product.
                            noOfResults++;

                        this.reviewList.Add(revs);
                    }
                
                    // Reassigned after each product, but always to the same reviewList, which by
                    // then holds every review so far.
                    LBoxItems3.ItemsSource = reviewList;
                    eopinions.Visibility = System.Windows.Visibility.Visible;
                    // Only the label text changes when there are no reviews; the label was made
                    // visible just above in either case.
                    if (noOfResults == 0)
                    {
                        eopinions.Content = "No Reviews Found";
                    }
                    if (iterCount == 1)
                    {
                        break;
                    }
                }
                showLoadingScreen(false);
            }
            catch (Exception)
            {
                showLoadingScreen(false);
            }
        }

      

        /// <summary>
        /// The null check covers SelectionChanged firing while InitializeComponent is still
        /// building the pivot, before the pivot1 field is set. Index 2 is the third pivot item, and
        /// every visit to it fetches the reviews again and hides the application bar.
        /// </summary>
        private void pivot1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.pivot1 != null)
            {
                if (pivot1.SelectedIndex == 2)
                {
                    ApplicationBar.IsVisible = false;
                    fetchReview();
                }
                else {
                    this.ApplicationBar.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Clearing SelectedItem lets the same offer be tapped again. That clear raises this event
        /// once more with no added items, which the count check ignores.
        /// </summary>
        private void LBoxItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                productOffer selectedProdOffer = e.AddedItems[0] as productOffer;

                WebBrowserTask webBrowserTask = new WebBrowserTask();
                webBrowserTask.URL = selectedProdOffer.OfferUrl;
                LBoxItems.SelectedItem = null;
                webBrowserTask.Show();
            }
        }

        private void LBoxItems2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void storelogo_LoadingFailed(object sender, UnhandledExceptionEventArgs e)
        {

        }

        /// <summary>
        /// Follows the same pattern as the offer list, but opens the review's full review URL.
        /// </summary>
        private void LBoxItems3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                productReview selectedReview = e.AddedItems[0] as productReview;

                WebBrowserTask webBrowserTask = new WebBrowserTask();
                webBrowserTask.URL = selectedReview.fullReviewURL;
                LBoxItems3.SelectedItem = null;
                webBrowserTask.Show();
            }
        }

        /// <summary>
        /// The product name is inserted into the search link as it is, and the body carries both
        /// the shared web link and that search link.
        /// </summary>
        private void ApplicationBarEmailButton_Click(object sender, EventArgs e)
        {
            string amazonurl = "http://www.amazon.com/s/ref=nb_sb_noss?url=search-alias%3Daps&field-keywords=" + selectedProduct.ProductName + "&tag=YOUR_AMAZON_TAG";
            string emailBody = "Hi,\n I think you might be interested in this. \n" + selectedProduct.ProductName + ": \n @Shopping.com " + selectedProduct.webLink + " \n @Amazon " + amazonurl;

            EmailComposeTask email = new EmailComposeTask();
            email.Body = emailBody;
            email.Subject = "Check this out...";
            email.Show();
        }

        private void ApplicationBarSmsButton_Click(object sender, EventArgs e)
        {
            SmsComposeTask sms = new SmsComposeTask();
            string textMsgBody = "Check this out:" + selectedProduct.ProductName + "@ http://www.shopping.com/?linkin_id=YOUR_LINKIN_ID";
            sms.Body = textMsgBody;
            sms.Show();
        }

        /// <summary>
        /// Opens a fixed address in the phone's browser, whatever product is shown.
        /// </summary>
        private void Amazon_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask webBrowserTask = new WebBrowserTask();
            webBrowserTask.URL = "http://www.epinions.com/";

            webBrowserTask.Show();
        }
    }
}
