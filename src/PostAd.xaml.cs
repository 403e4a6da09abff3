/*
 * Shows a web page inside the app. The target address arrives as the url query parameter, is
 * stored on navigation, and is opened in the embedded browser once the page has loaded.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace Craigslist
{
    public partial class PostAd : PhoneApplicationPage
    {
        string url = "";

        public PostAd()
        {
            InitializeComponent();

            Loaded += Browser_Loaded;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Retrieve the url from the navigation manager
            url = NavigationContext.QueryString["url"];
        }

        private void Browser_Loaded(object sender, RoutedEventArgs e)
        {
            Uri uri = new Uri(url, UriKind.Absolute);
            webBrowser1.Navigate(uri);
        }
    }
}
