/*
 * Gig search page that collects a category, a pay type, a title-or-all text mode and a picture
 * filter, then navigates to OSearchResultsPage with them in the query string. Choosing a category
 * is a round trip. BtnCategory_Click sets a flag, puts the category names on the root frame's
 * DataContext and navigates to SelectValuePage. When this page loads again, the flag makes
 * GigsSearch_Loaded read SelectValuePage.SelectedValue and rebind the button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Net;


namespace Craigslist
{
    public partial class GigsSearch : PhoneApplicationPage
    {
        private bool isReturningFromCategorySelection;

        /// <summary>
        /// "A" searches all text and "T" searches titles only; SearchText_RadioButton_Checked
        /// switches between them.
        /// </summary>
        private string searchType = "A";

        private string gigType = String.Empty;

        public GigsSearch()
        {
            this.InitializeComponent();

            var categories = CategoriesGigs.Get();

            // The first gig category is the default. ElementAt(0) throws if the list is empty.
            BtnCategory.DataContext = categories.ElementAt(0);

            this.Loaded += this.GigsSearch_Loaded;

            all.IsChecked = true;
            entire.IsChecked = true;
        }

        private void GigsSearch_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.isReturningFromCategorySelection)
            {
                this.isReturningFromCategorySelection = false;

                var categoryName = SelectValuePage.SelectedValue;

                // SelectedValue stays null when the user leaves the selection page without
                // choosing, so the current category is kept.
                if (categoryName != null)
                {
                    var category = CategoriesGigs.Get(categoryName);
                    BtnCategory.DataContext = category;

                }
            }
        }

        private void BtnCategory_Click(object sender, RoutedEventArgs e)
        {
            // The flag has to be set before navigating, so that the next Loaded event knows to
            // read the selection.
            this.isReturningFromCategorySelection = true;

            string val = (string)BtnCategory.Content;

            var frame = Application.Current.RootVisual as PhoneApplicationFrame;
            frame.DataContext = CategoriesGigs.Get().Select(c => c.Name);

            NavigationService.Navigate(SelectValuePage.CreateUri("", val));
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            string key = (BtnCategory.DataContext as Category).SearchKey;

            Location location = Locations.GetLocation(
                Settings.Country, Settings.Location);

            // gigType is sent as addThree, the picture checkbox as "1" or "0", and srchCat as
            // "gigs".
            string queryString = String.Format("/OSearchResultsPage.xaml?location={0}&category={1}&subArea={2}&query={3}&addThree={4}&hasPic={5}&searchType={6}&srchCat={7}", 
                    location.SearchKey, key, location.subareaPostKey, HttpUtility.UrlEncode(TxtBoxSearch.Text), gigType, 
                    hasImage.IsChecked.GetValueOrDefault() ? "1" : "0", searchType, "gigs");

            var uri = new Uri(queryString, UriKind.Relative);

            NavigationService.Navigate(uri);
        }

        /// <summary>
        /// Shared by the pay radio buttons. The checked one decides the value, and when neither is
        /// checked addThree is empty.
        /// </summary>
        private void Pay_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (pay.IsChecked.GetValueOrDefault())
            {
                gigType = "forpay";
            }
            else if (nopay.IsChecked.GetValueOrDefault())
            {
                gigType = "nopay";
            }
            else
            {
                gigType = String.Empty;
            }
        }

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
