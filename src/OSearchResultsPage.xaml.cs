/*
 * Runs a search results page that reads its filters from the navigation query string, calls
 * CraigslistAPI to browse or search, and shows the returned feed items in a list. CreateUri builds
 * the relative uri that brings the page here, and OnNavigatedTo decodes it, records it in
 * SearchHistory and picks Browse, JobSearch or HousingSearch. That choice depends on the srchCat
 * value and on whether any filter is set. Results come back through the ItemsReceived event and
 * are turned into ItemDetailClass objects. That list is shared with ItemDetailsPage through its
 * static fields. Tapping an item puts the selection into those fields and navigates to the details
 * page, with a cap on how far trial users can open items.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Craigslist;
using Microsoft.Phone.Tasks;

namespace Craigslist
{
    /// <summary>
    /// SearchResults Page for Craigslist on Windows Phone 7.
    /// </summary>
    public partial class OSearchResultsPage : PhoneApplicationPage
    {
        /// <summary>
        /// Uri this page was reached with; it is handed to ItemDetailsPage as the origin when an
        /// item is opened.
        /// </summary>
        private Uri searchUri;
        public static Uri originSearchUri;
        /// <summary>
        /// Filter values from the query string; the optional ones are only overwritten when their
        /// key is present, so otherwise they keep what an earlier navigation to this page instance
        /// set, or stay null.
        /// </summary>
        string location, category, query, minPrice, maxPrice, subArea, bedrooms, addOne, addTwo, addThree, addFour, addFive, hasPic;

        /// <summary>
        /// Create Uri to get results for craigslist
        /// </summary>
        /// <param name="location"></param>
        /// <param name="category"></param>
        /// <param name="query"></param>
        /// <param name="minPrice"></param>
        /// <param name="maxPrice"></param>
        /// <returns>Uri</returns>
        public static Uri CreateUri(string location, string category, string subAreaKey, string query = null, string minPrice = null, string maxPrice = null, string extraVars = null)
        {
            // Only query is URL-encoded; the other values go in as given and null ones become
            // empty. extraVars is appended verbatim, so it must begin with &. For example,
            // location x, category y and subArea z give
            // /OSearchResultsPage.xaml?location=x&category=y&subArea=z&query=&minPrice=&maxPrice=.
            return new Uri(String.Format("/OSearchResultsPage.xaml?location={0}&category={1}&subArea={2}&query={3}&minPrice={4}&maxPrice={5}{6}",
                location, category, subAreaKey, query != null ? System.Net.HttpUtility.UrlEncode(query) : String.Empty, minPrice != null ? minPrice : String.Empty, maxPrice != null ? maxPrice : String.Empty,extraVars != null ? extraVars : String.Empty), UriKind.Relative);
        }


        /// <summary>
        /// Set to false once the list's SelectionChanged handler is attached, because Loaded can
        /// fire again each time the page comes back into view. A second subscription would run the
        /// handler, and so the navigation, twice per tap.
        /// </summary>
        bool firstTime = true;
        /// <summary>
        /// Constructor
        /// </summary>
        public OSearchResultsPage()
        {
            InitializeComponent();
            // We have to do this here because this page is of different type.
            this.Loaded += new RoutedEventHandler(OSearchResultsPage_Loaded);

        }

        void OSearchResultsPage_Loaded(object sender, RoutedEventArgs e)
        {
            // When the pivot's second item is selected the handler stops here, so on that load
            // neither the control's NavigationService nor the selection handler is set.
            if(resultsPivot != null && resultsPivot.SelectedIndex == 1)
                return;//Don't show anything in these pivots...
            itemDisplayControl.NavigationService = this.NavigationService;
            if (firstTime)
            {
                itemDisplayControl.LBoxItems.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(LBoxItems_SelectionChanged);
                firstTime = false;
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            searchUri = e.Uri;

            // location, category and subArea are read without a key check, so a uri lacking any of
            // them throws here; CreateUri always writes all three.
            location = NavigationContext.QueryString["location"];
            category = NavigationContext.QueryString["category"];
            subArea = NavigationContext.QueryString["subArea"];
            TxtNoResultsMessage.Visibility = Visibility.Collapsed;
            TxtExceptionMessage.Visibility = Visibility.Collapsed;

            if (NavigationContext.QueryString.ContainsKey("query"))
            {
                query = System.Net.HttpUtility.UrlDecode(NavigationContext.QueryString["query"]);
            }

            if (NavigationContext.QueryString.ContainsKey("minPrice"))
            {
                minPrice = NavigationContext.QueryString["minPrice"];
            }
            if (NavigationContext.QueryString.ContainsKey("maxPrice"))
            {
                maxPrice = NavigationContext.QueryString["maxPrice"];
            }
            if(NavigationContext.QueryString.ContainsKey("bedrooms"))
            {
                bedrooms = NavigationContext.QueryString["bedrooms"];
            }
            if (NavigationContext.QueryString.ContainsKey("addOne"))
            {
                addOne = NavigationContext.QueryString["addOne"];
            }
            if (NavigationContext.QueryString.ContainsKey("addTwo"))
            {
                addTwo = NavigationContext.QueryString["addTwo"];
            }
            if (NavigationContext.QueryString.ContainsKey("addThree"))
            {
                addThree = NavigationContext.QueryString["addThree"];
            }
            if (NavigationContext.QueryString.ContainsKey("addFour"))
            {
                addFour = NavigationContext.QueryString["addFour"];
            }
            if (NavigationContext.QueryString.ContainsKey("addFive"))
            {
                addFive = NavigationContext.QueryString["addFive"];
            }
            if (NavigationContext.QueryString.ContainsKey("hasPic"))
            {
                hasPic = NavigationContext.QueryString["hasPic"];
            }
            // Search type A and category hous are the defaults when those keys are missing.
            string searchType = "A";
            if (NavigationContext.QueryString.ContainsKey("searchType"))
            {
                searchType = NavigationContext.QueryString["searchType"];
            }
            string searchCategory = "hous";
            if (NavigationContext.QueryString.ContainsKey("srchCat"))
            {
                searchCategory = NavigationContext.QueryString["srchCat"];
            }

            string categoryName = CategoriesHousing.GetCategoryNameBySearchKey(category);

            // Setup event handler for API calls
            CraigslistAPI api = new CraigslistAPI();
            api.Dispatcher = Dispatcher;
            api.ItemsReceived += new CraigslistAPI.OnItemsReceived(api_ItemsReceived);

            showLoadingScreen(true);

            int? iMinPrice = null;
            int? iMaxPrice = null;
            // Prices are parsed as doubles and truncated, so 99.9 becomes 99; a non-numeric value
            // throws from Double.Parse.
            if (!String.IsNullOrEmpty(minPrice))
                iMinPrice = (int)Double.Parse(minPrice);

            if (!String.IsNullOrEmpty(maxPrice))
                iMaxPrice = (int)Double.Parse(maxPrice);
            // if user hit search w/o entering anything
            if (query == "emptyString")
            {
                query = string.Empty;
            }

            //// Add to Click History
            SearchHistory.Add(e.Uri);


            // Set a title for Search Page
            resultsPivot.Title = query;

            /// Overloaded and Restricting Search API
            if (searchCategory == "jobs")
            {  
                // jobs browses only when the query and all five add fields are exactly empty and
                // hasPic is 0. They are compared with string.Empty, so a null field from a missing
                // key counts as set and leads to JobSearch.
                if (query == string.Empty && hasPic == "0" && addOne == string.Empty && addTwo == string.Empty && addThree == string.Empty && addFour == string.Empty && addFive == string.Empty)
                {
                    api.Browse(location, category, subArea);
                    return;
                }
                else
                    api.JobSearch(location, category, subArea, query, addOne, addTwo, addThree, addFour, addFive, hasPic, searchType);
                    // This return sits outside the else, but both paths have finished by then, so
                    // the jobs branch always ends here.
                    return;
            }
            else if (searchCategory == "serv")
            {
                // For serv, pers and gigs, a set filter does not return inside the branch; control
                // falls through to the HousingSearch call at the end, as it does for any other
                // category value. Example: srchCat serv with query bike ends in HousingSearch.
                if (query == string.Empty && hasPic == "0")
                {
                    api.Browse(location, category, subArea);
                    return;
                }
            }
            else if (searchCategory == "pers")
            {
                if (query == string.Empty && hasPic == "0" && iMinPrice == null && iMaxPrice == null)
                {
                    api.Browse(location, category, subArea);
                    return;
                }
            }
            else if (searchCategory == "gigs")
            {
                if (query == string.Empty && hasPic == "0" && addThree == string.Empty && iMaxPrice == null)
                {
                    api.Browse(location, category, subArea);
                    return;
                }
            }
            else if (searchCategory == "hous")
            {
                // hous browses only with no text, no picture filter, no prices, bedrooms 0 and
                // empty addTwo and addThree.
                if (query == string.Empty && hasPic == "0" && iMinPrice == null && iMaxPrice == null && bedrooms == "0" && addTwo == string.Empty && addThree == string.Empty)
                {
                    api.Browse(location, category, subArea);
                    return;
                }
                else
                {
                    api.HousingSearch(location, category, subArea, query, iMinPrice, iMaxPrice, bedrooms, addTwo, addThree, hasPic, searchType);
                    return;
                }
            }
            api.HousingSearch(location, category, subArea, query, iMinPrice, iMaxPrice, bedrooms, addTwo, addThree, hasPic, searchType);
        }

        void api_ItemsReceived(IEnumerable<SyndicationItem> items, bool exception)
        {
            try
            {
                // The loading indicator is hidden before any outcome is shown, so the error, empty
                // and filled results all end with it off.
                showLoadingScreen(false);

                if (exception)
                {
                    TxtExceptionMessage.Visibility = Visibility.Visible;
                    return;
                }
                else if (items == null || items.Count() == 0)
                {
                    TxtNoResultsMessage.Visibility = Visibility.Visible;
                    return;
                }
                // Let's give the data to the template for display.

                List<ItemDetailClass> detailedListItems = new List<ItemDetailClass>();
                foreach (SyndicationItem item in items)
                {
                    ItemDetailClass detailedItem = new ItemDetailClass();

                    // Uses each item's first link; an item without links throws here, and the
                    // catch below turns that into the error message with no list shown.
                    detailedItem.Links = item.Links.First().Uri.ToString();
                    detailedItem.Title = Utils.cleanTitle(item.Title.Text);
                    if (item.Summary != null)
                        detailedItem.Summary = item.Summary.Text;
                    else
                        detailedItem.Summary = " ";
                    // Publish time is converted to local time and written as the full month name,
                    // two-digit day, year, and 12-hour time with AM or PM.
                    detailedItem.PostedDate = item.PublishDate.ToLocalTime().ToString("MMMM dd yyyy, hh:mm tt");

                    detailedListItems.Add(detailedItem);
                }
                itemDisplayControl.LBoxItems.ItemsSource = detailedListItems;

                // The list, its count and a cleared usePreSetValues flag go into ItemDetailsPage's
                // static fields; maxIndex is the item count itself, so 25 results set it to 25.
                ItemDetailsPage.fullItemList = detailedListItems;
                ItemDetailsPage.maxIndex = items.Count();
                ItemDetailsPage.usePreSetValues = false;

            }
            catch (Exception)
            {
                // Any exception while building the list shows the same message as a failed
                // request.
                TxtExceptionMessage.Visibility = Visibility.Visible;
            }
        }


        // for Trial
        void LBoxItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deselection events carry no added item and are ignored.
            if (e.AddedItems.Count > 0)
            {
                int itemIndex = itemDisplayControl.LBoxItems.SelectedIndex;
                if (Settings.isTrial)
                {
                    // In trial mode, indexes 0 through 20 (the first 21 results) open normally.
                    // From index 21 on, the user is offered the marketplace page and no navigation
                    // happens.
                    if (itemIndex > 20)
                    {
                        MessageBoxResult result = MessageBox.Show(Settings.trialMessage, "Limited Trial", MessageBoxButton.OKCancel);
                        if (result == MessageBoxResult.OK)
                        {
                            var marketplaceDetailTask = new MarketplaceDetailTask();
                            marketplaceDetailTask.Show();
                        }
                        return;
                    }
                }
                ItemDetailClass itemClass = e.AddedItems[0] as ItemDetailClass;
                // Static fields pass the selected item and this search's uri to the details page
                // before the navigation.
                ItemDetailsPage.SyndicationItem = itemClass;
                ItemDetailsPage.originUri = searchUri;
                string sUri = itemClass.Links;
                
                // The link is URL-encoded so its own ? and & do not split the outer query string;
                // the list position travels as SelectedIndex.
                string encodedUri = System.Net.HttpUtility.UrlEncode(sUri);
                Uri uri = new Uri(String.Format("/ItemDetailsPage.xaml?itemLink={0}&SelectedIndex={1}",
                    encodedUri, itemIndex), UriKind.RelativeOrAbsolute);
                this.NavigationService.Navigate(uri);
            }
        }

        private void reviewimage_LoadingFailed(object sender, System.UnhandledExceptionEventArgs e)
        {

        }
        
        #region Unused things
        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void Craigs7_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        
        #endregion

        /// <summary>
        /// Show or Hide Loading Screen elements
        /// </summary>
        /// <param name="show"></param>
        private void showLoadingScreen(bool show)
        {
            // Indeterminate mode is switched on and off together with visibility, so the bar's
            // animation state always follows whether it is shown.
            if (show)
            {
                loadText.Visibility = Visibility.Visible;
                progbar.IsIndeterminate = true;
                progbar.Visibility = Visibility.Visible;
            }
            else
            {
                loadText.Visibility = Visibility.Collapsed;
                progbar.IsIndeterminate = false;
                progbar.Visibility = Visibility.Collapsed;
            }
        }
    }
}
