/*
 * Services search page that picks a category through SelectValuePage, collects a text mode and a
 * picture filter, and navigates to OSearchResultsPage. The category round trip works as on the gig
 * page. A click flags the trip and puts the category names on the root frame's DataContext, and
 * the Loaded handler applies SelectValuePage.SelectedValue when the flag is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace Craigslist
{
    public partial class ServicesSearch : PhoneApplicationPage
    {
        private bool isReturningFromCategorySelection;

        private string searchType = "A";

        public ServicesSearch()
        {
            this.InitializeComponent();

            var categories = CategoriesServices.Get();

            // The first services category is the default; ElementAt(0) throws on an empty list.
            BtnCategory.DataContext = categories.ElementAt(0);

            this.Loaded += this.ServicesSearch_Loaded;

            entire.IsChecked = true;
        }

        private void ServicesSearch_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.isReturningFromCategorySelection)
            {
                this.isReturningFromCategorySelection = false;

                var categoryName = SelectValuePage.SelectedValue;

                // Null means the user left the selection page without picking, so the current
                // category stays.
                if (categoryName != null)
                {
                    var category = CategoriesServices.Get(categoryName);
                    BtnCategory.DataContext = category;

                }
            }
        }

        private void BtnCategory_Click(object sender, RoutedEventArgs e)
        {
            // Set before navigating, so that the next Loaded event reads the selection.
            this.isReturningFromCategorySelection = true;

            string val = (string)BtnCategory.Content;

            var frame = Application.Current.RootVisual as PhoneApplicationFrame;
            frame.DataContext = CategoriesServices.Get().Select(c => c.Name);

            NavigationService.Navigate(SelectValuePage.CreateUri("", val));
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            string key = (BtnCategory.DataContext as Category).SearchKey;

            Location location = Locations.GetLocation(
                Settings.Country, Settings.Location);

            // An empty search box is sent as the literal query "emptyString" instead of an empty
            // value, unlike the gig and housing pages.
            string fullQuery = TxtBoxSearch.Text != "" ? TxtBoxSearch.Text : "emptyString";

            // srchCat is "serv", subArea comes from the saved location's subareaPostKey, and the
            // picture checkbox is sent as "1" or "0".
            string queryString = string.Format("/OSearchResultsPage.xaml?location={0}&category={1}&subArea={2}&query={3}&hasPic={4}&searchType={5}&srchCat={6}", 
                    location.SearchKey, key, location.subareaPostKey, System.Net.HttpUtility.UrlEncode(fullQuery), 
                    hasImage.IsChecked.GetValueOrDefault() ? "1" : "0", searchType, "serv");

            var uri = new Uri(queryString, UriKind.Relative);

            NavigationService.Navigate(uri);
        }

        /// <summary>
        /// "T" limits the search to titles. Any other radio state restores "A".
        /// </summary>
        private void SearchText_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (title.IsChecked.GetValueOrDefault())
            {
                searchType = "T";
            }
            else
            {
                searchType = "A";
            }
        }
    }
}
