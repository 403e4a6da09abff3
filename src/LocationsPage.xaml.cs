/*
 * Lets the user pick a location within one country and passes it back. CreateUri puts the encoded
 * country in the query string, and Loaded decodes it to fill the list. A tap stores the pick in
 * the static Location and calls GoBack, so the opening page reads Location when it is shown again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Net;

namespace Craigslist
{
    public partial class LocationsPage : PhoneApplicationPage
    {
        /// <summary>
        /// Static so the value outlives this page instance; it keeps the last pick until another
        /// selection overwrites it.
        /// </summary>
        public static string Location { get; private set; }

        public LocationsPage()
        {
            InitializeComponent();
            this.Loaded += LocationsPage_Loaded;
        }

        public static Uri CreateUri(string country)
        {
            return new Uri(String.Format("/LocationsPage.xaml?country={0}",
                HttpUtility.UrlEncode(country)), UriKind.RelativeOrAbsolute);
        }

        private void LocationsPage_Loaded(object sender, RoutedEventArgs e)
        {
            string country = HttpUtility.UrlDecode(NavigationContext.QueryString["country"]);
            this.LBoxLocations.ItemsSource = Locations.GetLocalisations(country);
        }

        private void LBoxLocations_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LocationsPage.Location = e.AddedItems[0] as string;
            NavigationService.GoBack();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }
    }
}
