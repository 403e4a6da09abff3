/*
 * Page that runs a classifieds search or a category browse from its query-string parameters, lists
 * the results and opens a details page for a tapped item. OnNavigatedTo reads the URI built by
 * CreateUri. It searches when a query or price bound is present and browses otherwise. The API's
 * ItemsReceived callback fills the list and shares it through ItemDetailsPage's static fields. A
 * second pivot item runs a Shopwise product search for the same query, with the HTTP response
 * posted back to the UI thread. Trial users cannot open items beyond a fixed index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.ServiceModel.Syndication;
using System.IO;
using System.Windows.Navigation;

namespace Craigslist
{
    public partial class SearchResultsPage : PhoneApplicationPage
    {
        /// <summary>
        /// The URI this page was reached with; it is handed to ItemDetailsPage so the details page
        /// can return to these results.
        /// </summary>
        private Uri searchUri;
        public static Uri originSearchUri;

        /// <summary>
        /// Search parameters read from the query string in OnNavigatedTo; URIs from CreateUri
        /// always carry every key, using empty strings for unset values.
        /// </summary>
        private string location;
        private string category;
        private string query;
        private string minPrice;
        private string maxPrice;
        private string subArea;

        /// <summary>
        /// Reset to "0" on each navigation unless the URI supplies hasPic.
        /// </summary>
        private string hasPic;

        /// <summary>
        /// Builds the relative URI that OnNavigatedTo parses. Only query is URL-encoded, and it is
        /// decoded again on arrival; null optional values become empty strings. Example:
        /// CreateUri("sf", "sss", "", "bike", null, "300") gives
        /// /SearchResultsPage.xaml?location=sf&amp;category=sss&amp;subArea=&amp;query=bike&amp;minPrice=&amp;maxPrice=300&amp;hasPic=&amp;searchType=A.
        /// </summary>
        public static Uri CreateUri(string location, string category, string subAreaKey, string query = null, string minPrice = null, string maxPrice = null, string hasPic = null, string searchType = "A")
        {
            return new Uri(string.Format("/SearchResultsPage.xaml" +
                "?location={0}" +
                "&category={1}" +
                "&subArea={2}" +
                "&query={3}" +
                "&minPrice={4}" +
                "&maxPrice={5}" +
                "&hasPic={6}" +
                "&searchType={7}",
                location,
                category,
                subAreaKey,
                query == null ? string.Empty : HttpUtility.UrlEncode(query),
                minPrice == null ? string.Empty : minPrice,
                maxPrice == null ? string.Empty : maxPrice,
                hasPic == null ? string.Empty : hasPic,
                searchType), UriKind.Relative);
        }


        /// <summary>
        /// Ensures the item list's SelectionChanged handler is attached only once, since Loaded
        /// fires again each time the user returns to this page.
        /// </summary>
        private bool firstTime = true;

        public SearchResultsPage()
        {
            InitializeComponent();
            this.Loaded += SearchResultsPage_Loaded;
        }

        void SearchResultsPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The setup is skipped while the second pivot item is selected.
            if (this.resultsPivot == null || this.resultsPivot.SelectedIndex != 1)
            {
                // Refreshed on each load so the results control navigates with this page's current
                // NavigationService.
                this.itemDisplayControl.NavigationService = this.NavigationService;

                if (firstTime == true)
                {
                    this.itemDisplayControl.LBoxItems.SelectionChanged += LBoxItems_SelectionChanged;
                    firstTime = false;
                }
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            
            this.searchUri = e.Uri;
            
            // Defaults used when the URI lacks hasPic or searchType.
            hasPic = "0";
            string searchType = "A";

            // Hides messages left over from an earlier search before the new request starts.
            this.TxtNoResultsMessage.Visibility = System.Windows.Visibility.Collapsed;
            this.TxtExceptionMessage.Visibility = System.Windows.Visibility.Collapsed;
            this.TxtNoShopwiseResults.Visibility = System.Windows.Visibility.Collapsed;

            // These three keys are read without a ContainsKey check, so the indexer throws if the
            // URI omits any of them.
            location = this.NavigationContext.QueryString["location"];
            category = this.NavigationContext.QueryString["category"];
            subArea = this.NavigationContext.QueryString["subArea"];
            if (this.NavigationContext.QueryString.ContainsKey("query"))
                query = HttpUtility.UrlDecode(this.NavigationContext.QueryString["query"]);
            if (this.NavigationContext.QueryString.ContainsKey("minPrice"))
                minPrice = this.NavigationContext.QueryString["minPrice"];
            if (this.NavigationContext.QueryString.ContainsKey("maxPrice"))
                maxPrice = this.NavigationContext.QueryString["maxPrice"];
            if (this.NavigationContext.QueryString.ContainsKey("hasPic"))
                hasPic = this.NavigationContext.QueryString["hasPic"];
            if (this.NavigationContext.QueryString.ContainsKey("searchType"))
                searchType = this.NavigationContext.QueryString["searchType"];

            string categoryName = CategoriesForsale.GetCategoryNameBySearchKey(category);
            CraigslistAPI api = new CraigslistAPI();
            api.Dispatcher = this.Dispatcher;
            api.ItemsReceived += api_ItemsReceived;
           
            // The loading indicator stays visible until api_ItemsReceived hides it.
            showLoadingScreen(true);
            // Browse/Search
            if (!string.IsNullOrEmpty(query) || !string.IsNullOrEmpty(minPrice) || !string.IsNullOrEmpty(maxPrice))
            {
                // Prices are parsed as double and then truncated, so "199.99" becomes 199; an
                // empty bound becomes null, and non-numeric text throws FormatException.
                int? minPrices = string.IsNullOrEmpty(minPrice) ? (int?)null : (int)double.Parse(minPrice);
                int? maxPrices = string.IsNullOrEmpty(maxPrice) ? (int?)null : (int)double.Parse(maxPrice);

                // Only searches, not browses, are added to history; the full page URI is stored so
                // a history entry replays the same search.
                SearchHistory.Add(e.Uri);
                this.resultsPivot.Title = query;
                api.Search(location, category, subArea, query, minPrices, maxPrices, hasPic, searchType);
            }
            else
            {
                categoryName = CategoriesAll.GetCategoryNameBySearchKey(category);
                this.resultsPivot.Title = categoryName;
                api.Browse(location, category, subArea);
                // A browse has no query to send to Shopwise, so the Shopwise pivot item is
                // removed.
                this.resultsPivot.Items.Remove(this.shopOnline);
            }
        }

        /// <summary>
        /// Hides the loader and clears the list, then shows an error message, an empty-results
        /// message or the mapped items. On success, the list is also stored in ItemDetailsPage's
        /// static fields.
        /// </summary>
        void api_ItemsReceived(IEnumerable<SyndicationItem> items, bool exception)
        {
            {
                showLoadingScreen(false);

                itemDisplayControl.LBoxItems.ItemsSource = null;

                if (exception)
                {
                    this.TxtExceptionMessage.Visibility = System.Windows.Visibility.Visible;
                }
                else if (items == null || items.Count() == 0)
                {
                    this.TxtNoResultsMessage.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    List<ItemDetailClass> itemsList = new List<ItemDetailClass>();
                    foreach (var item in items)
                    {
                        var itemDetails = new ItemDetailClass();
                        // First() throws for an item with no links; the first link's URI
                        // identifies the item on the details page.
                        itemDetails.Links = item.Links.First().Uri.ToString();
                        itemDetails.Title = Utils.cleanTitle(item.Title.Text);
                        itemDetails.Summary = item.Summary.Text;
                        // Full month name, two-digit day, year and 12-hour time with an AM/PM
                        // marker, converted to the device's local time.
                        itemDetails.PostedDate = item.PublishDate.ToLocalTime().ToString("MMMM dd yyyy, hh:mm tt");

                        itemsList.Add(itemDetails);
                    }
                    itemDisplayControl.LBoxItems.ItemsSource = itemsList;

                    ItemDetailsPage.fullItemList = itemsList;
                    // Set to the item count, which equals itemsList.Count; this enumerates items
                    // again.
                    ItemDetailsPage.maxIndex = items.Count();
                    ItemDetailsPage.usePreSetValues = false;
                }
            }
        }

        /// <summary>
        /// Opens the tapped result on ItemDetailsPage, passing the item through static fields and
        /// its link and list position through the query string.
        /// </summary>
        void LBoxItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                int selectedIndex = itemDisplayControl.LBoxItems.SelectedIndex;
                // Trial users can open indices 0 through 20; for example, the 22nd item (index 21)
                // shows the trial prompt instead.
                if (Settings.isTrial && selectedIndex > 20 )
                {
                    MessageBoxResult result = MessageBox.Show(Settings.trialMessage, "Limited Trial", MessageBoxButton.OKCancel);
                    if (result == MessageBoxResult.OK)
                    {
                        MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
                        marketplaceDetailTask.Show();
                    }
                }
                else
                {
                    ItemDetailClass value = e.AddedItems[0] as ItemDetailClass;

                    ItemDetailsPage.SyndicationItem = value; // Pass it to the ItemDetailsPage class static item
                    ItemDetailsPage.originUri = this.searchUri; // pass back the URL of this search result page.
                    string itemLink = value.Links;
                    // The link is a full URL, so it is encoded to travel as a single query value.
                    string UrlEncodedItemLink = HttpUtility.UrlEncode(itemLink);
                    Uri detailsUri = new Uri(string.Format("/ItemDetailsPage.xaml" +
                                "?itemLink={0}" +
                                "&SelectedIndex={1}",
                                UrlEncodedItemLink, selectedIndex), UriKind.RelativeOrAbsolute);

                    this.NavigationService.Navigate(detailsUri);
                }
                
            }
        }

        private void shopWiseEntry_Click(object sender, RoutedEventArgs e)
        {
            // query is empty for browse navigations, but browse removes the Shopwise pivot item
            // that holds this entry.
            Uri detailsUri = new Uri(string.Format("/Shopwise.xaml?searchText={0}", Uri.EscapeDataString(query)), UriKind.RelativeOrAbsolute);
            this.NavigationService.Navigate(detailsUri);
        }

        private void reviewimage_LoadingFailed(object sender, System.UnhandledExceptionEventArgs e)
        {
            
        }

        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }
        #region shopwise code

        /// <summary>
        /// Selecting the second pivot item starts a Shopwise search for the current query, but only
        /// when the country setting is "US". The search runs again each time that item is selected.
        /// </summary>
        private void Craigs7_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.TxtNoResultsMessage.Visibility = System.Windows.Visibility.Collapsed;
            this.TxtExceptionMessage.Visibility = System.Windows.Visibility.Collapsed;
            this.TxtNoShopwiseResults.Visibility = System.Windows.Visibility.Collapsed;

            if (this.resultsPivot != null)
            {
                if (this.resultsPivot.SelectedIndex == 1)
                {
                    if (Settings.Country == "US")   
                    {
                        this.startShopwiseSearch(query);
                    }
                    else
                    {
                        SearchOnline.Visibility = System.Windows.Visibility.Collapsed;
                        TxtNoShopwiseResults.Text = "Shopwise search results, currently not supported in " + Settings.Country +".Please stay tuned.";
                        TxtNoShopwiseResults.Visibility = System.Windows.Visibility.Visible;
                        TxtNoShopwiseResults.TextWrapping = System.Windows.TextWrapping.Wrap;


                    }
                }
                else
                {
                    TxtNoShopwiseResults.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }
       

        

        /// <summary>
        /// Shows or hides the loading text and the indeterminate progress bar together.
        /// </summary>
        void showLoadingScreen(bool show)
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
        /// Order matters here: ShopwiseSearch.searchString must be set before CreateShopwiseUri
        /// reads it.
        /// </summary>
        void startShopwiseSearch(string searchText)
        {
            this.searchString.Text = searchText;
            ShopwiseSearch.searchString = searchText; // this is a static string global var, use it for building REST URLs

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(
                    new Uri(
                        ShopwiseSearch.CreateShopwiseUri()));

            showLoadingScreen(true);
            // The response is handled on a background thread in onWebRequestComplete.
            webRequest.BeginGetResponse(new AsyncCallback(onWebRequestComplete), webRequest);

        }

        /// <summary>
        /// Runs off the UI thread, so results and failures are posted back with
        /// Dispatcher.BeginInvoke. Any exception, including an HTTP error status raised by
        /// EndGetResponse, takes the error path.
        /// </summary>
        void onWebRequestComplete(IAsyncResult ar)
        {
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)ar.AsyncState;
                using (HttpWebResponse response = (HttpWebResponse)webRequest.EndGetResponse(ar))
                using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                {
                    string results = streamReader.ReadToEnd();
                    // The body is read in full before the using blocks dispose the response, and
                    // only the string is passed to the UI thread.
                    this.Dispatcher.BeginInvoke(() => UpdateUIShop(results, false));
                }
            }
            catch (Exception)
            {
                this.Dispatcher.BeginInvoke(() => UpdateUIShop(null, true));
            }
        }

        /// <summary>
        /// Parses the response into ShopwiseSearch's static prodList and binds it; the
        /// empty-results case reuses TxtNoResultsMessage.
        /// </summary>
        void UpdateUIShop(string data, bool exception)
        {
            showLoadingScreen(false);

            if (exception)
            {
                this.TxtExceptionMessage.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.shopwiselistBox.ItemsSource = null;
                ShopwiseSearch.parseSearchResults(data);
            
                this.TxtNoResultsMessage.Visibility = (ShopwiseSearch.prodList == null || ShopwiseSearch.prodList.Count() == 0) ?
                    System.Windows.Visibility.Visible :
                    System.Windows.Visibility.Collapsed;

                this.shopwiselistBox.ItemsSource = ShopwiseSearch.prodList;
            }
        }
        
        private void shopwiselistBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                ProductResults value = e.AddedItems[0] as ProductResults;
                string productID = value.ProductID;
               
                // The product name is escaped because it can contain spaces or ampersands; the ID
                // is inserted unchanged.
                Uri detailsUri = new Uri(string.Format("/ShopwiseItemPivot.xaml?name={0}&productId={1}", Uri.EscapeDataString(value.Name), productID), UriKind.RelativeOrAbsolute);

                 //"reset" selected index so that it can be selected later on!!!!
                 this.shopwiselistBox.SelectedItem = null;
                this.NavigationService.Navigate(detailsUri); // navigate to the new "Pivot"
            }
        }

      
        #endregion //shopwise code

       
    }
}
