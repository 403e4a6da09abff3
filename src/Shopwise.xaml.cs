/*
 * Page that searches Shopwise products for text taken from the query string or typed into the
 * search box, and opens a product pivot page for a tapped result. A search sets the shared
 * ShopwiseSearch.searchString and sends an asynchronous HTTP request. On completion, the response
 * is parsed into ShopwiseSearch.prodList on the UI thread and bound to the list.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.IO;
using System.Windows.Navigation;

namespace Craigslist
{
    public partial class Shopwise : PhoneApplicationPage
    {
        /// <summary>
        /// The GIF decoder is registered before InitializeComponent creates the page's XAML
        /// elements, and it is registered again each time the page is constructed.
        /// </summary>
        public Shopwise()
        {
            // Gif decoder
            ImageTools.IO.Decoders.AddDecoder<ImageTools.IO.Gif.GifDecoder>();

            InitializeComponent();
            
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            string searchText = "";
            
            // A missing or empty searchText leaves the page idle until button1 is pressed.
            if (this.NavigationContext.QueryString.ContainsKey("searchText"))
            {
                 searchText = this.NavigationContext.QueryString["searchText"];
                if (searchText != "")
                {
                    // The text is shown in the username box, so button1_Click can repeat or change
                    // the search.
                    username.Text = searchText;
                    startShopwiseSearch(searchText);
                }
            }
        }
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            startShopwiseSearch(username.Text);
        }

        /// <summary>
        /// Same request flow as SearchResultsPage: searchString is set first because
        /// CreateShopwiseUri reads it.
        /// </summary>
        void startShopwiseSearch(string searchText)
        {
            ShopwiseSearch.searchString = searchText; // this is a static string global var, use it for building REST URLs

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(
                    new Uri(
                        ShopwiseSearch.CreateShopwiseUri()));

            showLoadingScreen(true);
            webRequest.BeginGetResponse(new AsyncCallback(onWebRequestComplete), webRequest);

        }

        /// <summary>
        /// On failure, only the loading indicator is hidden; no message is shown and the list keeps
        /// its earlier items.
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
                    this.Dispatcher.BeginInvoke(() => UpdateUIShop(results));
                }
            }
            catch (Exception)
            {
                this.Dispatcher.BeginInvoke(() => showLoadingScreen(false));
            }
        }

        /// <summary>
        /// Runs on the UI thread through BeginInvoke. The list is unbound before prodList is
        /// rebuilt and rebound afterwards.
        /// </summary>
        void UpdateUIShop(string data)
        {
            this.listBox1.ItemsSource = null;
            
            ShopwiseSearch.parseSearchResults(data);

            showLoadingScreen(false);

            this.TxtNoResultsMessage.Visibility = (ShopwiseSearch.prodList == null || ShopwiseSearch.prodList.Count() == 0) ?
                System.Windows.Visibility.Visible :
                System.Windows.Visibility.Collapsed;
            this.listBox1.ItemsSource = ShopwiseSearch.prodList;

        }
        
        private void listBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                ProductResults value = e.AddedItems[0] as ProductResults;
                string productID = value.ProductID;
 
                Uri detailsUri = new Uri(string.Format("/ShopwiseItemPivot.xaml?name={0}&productId={1}", Uri.EscapeDataString(value.Name), productID), UriKind.RelativeOrAbsolute);

                // Clearing the selection raises SelectionChanged again with no added items, which
                // the Count check ignores.
                this.listBox1.SelectedItem = null; //"reset" the selection so the same item can be picked again
                this.NavigationService.Navigate(detailsUri); // navigate to the new "Pivot"
            }
        }

        void reviewimage_LoadingFailed(object sender, System.UnhandledExceptionEventArgs e)
        {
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


    }

}
