/*
 * Main menu page that sends the user to the app's other pages and fires first-run usage pings. On
 * load it hands its NavigationService to the embedded LocationControl and reads the trial state
 * into Settings. It then shows or hides menu entries by trial state, the craigsPro flag and the
 * saved country. Only after that does it start the pings, which depend on Settings.isTrial already
 * being set. Two list boxes map the text of the chosen item to a page URI, and both ask for
 * consent before opening a personals page.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Craigslist;
using System.Windows.Resources;
using System.IO;
using Microsoft.Phone.Shell;
using ImageTools.IO.Jpeg;
using ImageTools;
using ImageTools.IO.Png;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Info;
using Microsoft.Phone.Marketplace;
using ImageTools.IO.Gif;

namespace Craigslist
{
    public partial class MainPage : PhoneApplicationPage
    {

        /// <summary>
        /// Static, so it outlives page instances: the in-app ping in startMainAnalytics goes out
        /// once per run of the app, while Settings.firstRun covers only the very first run.
        /// </summary>
        private static Boolean firstTime = true;


        // Constructor
        public MainPage()
        {
            // Registers the GIF decoder with ImageTools before the page's markup is built, so GIF
            // images can be decoded by that library.
            ImageTools.IO.Decoders.AddDecoder<GifDecoder>();
            InitializeComponent();
            Loaded += new RoutedEventHandler(MainPage_Loaded);
            

        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {

            // LocationControl cannot navigate on its own; without this, its button clicks would
            // have no NavigationService to use.
            LocationControl.NavigationService = NavigationService;

            //check if trial
            LicenseInformation license = new LicenseInformation();
            // Stored before startMainAnalytics runs below, because that method chooses between the
            // trial and purchase pings from it.
            Settings.isTrial = license.IsTrial();
            if (Settings.isTrial) { BuyCraigsPro.Visibility = System.Windows.Visibility.Visible; }

            if (!Settings.craigsPro) { PostYourAdListEntry.Visibility = System.Windows.Visibility.Collapsed; }

            // The Shopwise search entry is offered only when the saved country is exactly "US".
            if (Settings.Country != "US")
            { shopwiseSearch.Visibility = System.Windows.Visibility.Collapsed; }
            else
            { shopwiseSearch.Visibility = System.Windows.Visibility.Visible; }

            startMainAnalytics();

        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {

            base.OnNavigatingFrom(e);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
        }


        private void BrowseLBoxItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The sender is the list that raised the event; the chosen item is expected to be a
            // ListBoxItem whose Content holds the label text.
            ListBox list = sender as ListBox;
            ListBoxItem choice = list.SelectedItem as ListBoxItem;

            // Items are matched by their displayed text, so each string here must equal the item
            // content exactly; a changed label falls through to the category branch at the end.
            if (choice.Content.ToString() == "Bookmarks")
            {
                Uri uri = new Uri("/FavroiteBrowse.xaml", UriKind.Relative);
                NavigationService.Navigate(uri);
            }

            else if (choice.Content.ToString() == "Post Your Ad")
            {
                Uri uri = new Uri("/PostAdPrepare.xaml", UriKind.Relative);
                NavigationService.Navigate(uri);
            }

            else if (choice.Content.ToString() == "Search History")
            {
                Uri uri = new Uri("/SearchHistoryPage.xaml", UriKind.Relative);
                NavigationService.Navigate(uri);
            }

            else if (choice.Content.ToString() == "Upgrade to Full Version")
            {
                // Opens the app's detail page in the phone's marketplace through the platform
                // task.
                MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
                marketplaceDetailTask.Show();
            }

            else if (choice.Content.ToString() == "About/Feedback")
            {
                Uri uri = new Uri("/AboutPro.xaml", UriKind.Relative);
                NavigationService.Navigate(uri);
            }
            else if (choice.Content.ToString() == "Best Of Craigslist")
            {
       
             
            }
            else
            {
                // Any other text is treated as a category name and passed as the cat query value;
                // for example, "personals" gives /SubCategoryList.xaml?cat=personals once the user
                // presses OK.
                if (choice.Content.ToString() == "personals")
                {
                    MessageBoxResult res = MessageBox.Show("This section may include adult content not suitable for children under age of 18. By clicking OK  you agree that you are over 18yrs old. \nWhen replying to the personals ad, you will be directed to the ad in craigslist website- which will provide you the email address to reply to. \nDeveloper of this app is not responsible for any of the content displayed.", "WARNING", MessageBoxButton.OKCancel);


                    // Cancel returns before navigating and before the list selections below are
                    // reset.
                    if (res == MessageBoxResult.Cancel)
                    {

                        return;
                    }

                }
                Uri uri = new Uri(String.Format("/SubCategoryList.xaml?cat={0}", choice.Content.ToString()), UriKind.RelativeOrAbsolute);
                NavigationService.Navigate(uri);
            }

            BrowseLBoxItems.SelectedIndex = 8;
            BrowseLBoxItems2.SelectedIndex = 5;

        }
        private void craigs7Pro_Click(object sender, RoutedEventArgs e)
        {
        

            // Opens the app's product page in the phone's web browser.
            WebBrowserTask webBrowserTask = new WebBrowserTask();

            webBrowserTask.URL = "http://app-site.example/craigs7Pro.html";
            webBrowserTask.Show();
        }

        private void startMainAnalytics()
        {


            // On the first run one of two pings is sent, chosen by license state. firstRun is then
            // cleared and saved at once, so later launches skip both even if the ping failed.
            if (Settings.firstRun && (!(Settings.isTrial)))
            {
                var webRequest = (HttpWebRequest)WebRequest.Create(new Uri("http://app-site.example/craigs7ProFirstRunPurchase.html"));
                // BeginGetResponse returns at once, so loading the page is not held up by the
                // network.
                webRequest.BeginGetResponse(onWebRequestComplete, webRequest);
                Settings.firstRun = false;
                Settings.Save();
            }
            else if (Settings.firstRun && Settings.isTrial)
            {
                var webRequest = (HttpWebRequest)WebRequest.Create(new Uri("http://app-site.example/craigs7ProFirstRunTrial.html"));
                webRequest.BeginGetResponse(onWebRequestComplete, webRequest);
                Settings.firstRun = false;
                Settings.Save();
            }

            // This check is independent of the first-run pings, so the very first launch sends two
            // requests.
            if (firstTime)
            {
                var webRequest = (HttpWebRequest)WebRequest.Create(new Uri("http://app-site.example/craigs7Proinapp.html"));
                webRequest.BeginGetResponse(onWebRequestComplete, webRequest);
                firstTime = false;
            }


        }

        /// <summary>
        /// The responses are not read, because the requests only record that they were made; each
        /// one is ended and closed, and a failed one is let go.
        /// </summary>
        private void onWebRequestComplete(IAsyncResult ar)
        {
            try
            {
                ((HttpWebRequest)ar.AsyncState).EndGetResponse(ar).Close();
            }
            catch (WebException)
            {
            }
        }

        private void DetectTheme()
        {

        }
        private void SearchLBoxItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox list = sender as ListBox;
            ListBoxItem choice = list.SelectedItem as ListBoxItem;

            // Uses the same text matching as the browse list; text with no branch here does
            // nothing except reset the selection below.
            if (choice.Content.ToString() == "for sale")
            {
                Uri uri = new Uri("/ForSaleSearch2.xaml", UriKind.Relative);
                NavigationService.Navigate(uri);
            }

            else if (choice.Content.ToString() == "jobs")
            {
                Uri uri = new Uri("/JobsSearch.xaml", UriKind.Relative);
                NavigationService.Navigate(uri);
            }

            else if (choice.Content.ToString() == "housing")
            {
                Uri uri = new Uri("/HousingSearch.xaml", UriKind.Relative);
                NavigationService.Navigate(uri);
            }

            else if (choice.Content.ToString() == "services")
            {
                Uri uri = new Uri("/ServicesSearch.xaml", UriKind.Relative);
                NavigationService.Navigate(uri);
            }


            else if (choice.Content.ToString() == "personals")
            {
                // Personals needs the same age and content consent as in the browse list before
                // its search page opens.
                MessageBoxResult res = MessageBox.Show("This section may include adult content not suitable for children under age of 18. By clicking OK  you agree that you are over 18yrs old. \nWhen replying to the personals ad, you will be directed to the ad in craigslist website- which will provide you the email address to reply to.\nDeveloper of this app is not responsible for any of the content displayed.", "WARNING", MessageBoxButton.OKCancel);


                if (res == MessageBoxResult.Cancel)
                {

                    return;
                }
                Uri uri = new Uri("/PersonalsSearch.xaml", UriKind.Relative);
                NavigationService.Navigate(uri);
            }


            else if (choice.Content.ToString() == "Shopwise")
            {
                Uri uri = new Uri("/Shopwise.xaml", UriKind.RelativeOrAbsolute);
                NavigationService.Navigate(uri);
            }


            else if (choice.Content.ToString() == "gigs")
            {
                Uri uri = new Uri("/GigsSearch.xaml", UriKind.RelativeOrAbsolute);
                NavigationService.Navigate(uri);
            }
            SearchLBoxItems.SelectedIndex = 7;

        }

    }
}
