/*
 * Collects for-sale search criteria and navigates to the results page with them. The criteria are
 * a keyword, a price range, a category, a title-only or all-text mode and an image filter.
 * Choosing a category is a round trip: the category button sets a flag and puts the category names
 * on the root frame, then navigates to a selection page. On return the Loaded handler runs again
 * and uses that flag to read the chosen value back. The keyword and price boxes show placeholder
 * text, which is treated as empty when the search is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace Craigslist
{
    public partial class ForSaleSearch2 : PhoneApplicationPage
    {
        // used to detect whether we are returning from category selection
        private bool isReturningFromCategorySelection = false;
        /// <summary>
        /// The placeholder strings also act as markers: a box whose text equals one of them counts
        /// as blank, so a user who types exactly "Min" or "Max" sends an empty price.
        /// </summary>
        private string defaultSearchTextValue = "Enter search keyword";

        private string defaultMinPriceTextValue = "Min";
        private string defaultMaxPriceTextValue = "Max";
        /// <summary>
        /// Passed as the last results argument. The radio handler sets it to "T" when the title
        /// button is checked and to "A" otherwise, and "A" matches the button the constructor
        /// checks.
        /// </summary>
        private string searchType = "A";
        public ForSaleSearch2()
        {
            InitializeComponent();
            var categories = CategoriesForsale.Get();
            // The second category returned by Get is the default until the user picks another.
            BtnCategory.DataContext = categories.ElementAt(1);
            entire.IsChecked = true;
            Loaded += ForSaleSearch2_Loaded;
        }

        void ForSaleSearch2_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded also fires on the first display, so without this flag a SelectedValue left
            // over from an earlier selection could replace the default category.
            if (this.isReturningFromCategorySelection)
            {
                // Cleared first so that a later Loaded, such as after coming back from the results
                // page, keeps the current category.
                this.isReturningFromCategorySelection = false;

                if (SelectValuePage.SelectedValue != null)
                {
                    BtnCategory.DataContext = CategoriesForsale.Get(SelectValuePage.SelectedValue);
                }
            }
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            string category = (BtnCategory.DataContext as Category).SearchKey;

            Location location = Locations.GetLocation(Settings.Country, Settings.Location);
            string min = TxtBoxMin.Text;
            string max = TxtBoxMax.Text;
            if (min == defaultMinPriceTextValue)
            {
                min = "";
            }
            if (max == defaultMaxPriceTextValue)
            {
                max = "";
            }
            // An unchecked or null hasImage gives "0", and the keyword placeholder is sent as an
            // empty keyword.
            base.NavigationService.Navigate(SearchResultsPage.CreateUri(location.SearchKey, category, location.subareaPostKey, TxtBoxSearch.Text == defaultSearchTextValue ? "" : TxtBoxSearch.Text, min, max, hasImage.IsChecked.GetValueOrDefault() ? "1" : "0", this.searchType));
        }

        private void BtnCategory_Click(object sender, RoutedEventArgs e)
        {
            // Set before navigating away so the Loaded handler knows, on return, to read the
            // selection.
            this.isReturningFromCategorySelection = true;
            string key = (string)BtnCategory.Content;
           
            (Application.Current.RootVisual as PhoneApplicationFrame).DataContext = from c in CategoriesForsale.Get() select c.Name;
            NavigationService.Navigate(SelectValuePage.CreateUri("", key));
        }

        #region textbox events
        private void MinTB_GotFocus(object sender, RoutedEventArgs e)
        {
            if (TxtBoxMin.Text == defaultMinPriceTextValue)

                TxtBoxMin.Text = "";
        }

        private void MinTB_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied box gets its placeholder back in gray, so the placeholder check in
            // BtnSearch_Click matches it again.
            if (TxtBoxMin.Text == string.Empty)
            {
                TxtBoxMin.Text = defaultMinPriceTextValue;

                var solid = new SolidColorBrush();
                solid.Color = Colors.Gray;
                TxtBoxMin.Foreground = solid;
            }
        }


        private void MaxTB_GotFocus(object sender, RoutedEventArgs e)
        {
            if (TxtBoxMax.Text == defaultMaxPriceTextValue)
                TxtBoxMax.Text = "";
        }

        private void MaxTB_LostFocus(object sender, RoutedEventArgs e)
        {
            if (TxtBoxMax.Text == string.Empty)
            {
                TxtBoxMax.Text = defaultMaxPriceTextValue;

                var solid = new SolidColorBrush();
                solid.Color = Colors.Gray;
                TxtBoxMax.Foreground = solid;
            }
        }

        private void shopWiseEntry_Click(object sender, RoutedEventArgs e)
        {
            Uri shopWiseResultsLocation;
            // A real keyword is escaped into the query string, so "red bike" becomes
            // searchText=red%20bike; the placeholder sends no query at all.
            if (this.TxtBoxSearch.Text != this.defaultSearchTextValue)
            {
                shopWiseResultsLocation = new Uri(string.Format("/Shopwise.xaml?searchText={0}", Uri.EscapeDataString(this.TxtBoxSearch.Text)), UriKind.RelativeOrAbsolute);
            }
            else
            {
                shopWiseResultsLocation = new Uri("/Shopwise.xaml", UriKind.RelativeOrAbsolute);
            }
            base.NavigationService.Navigate(shopWiseResultsLocation);

        }

        private void SearchText_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, and comparing it with true treats a null state as unchecked,
            // which gives "A".
            if (this.title.IsChecked == true)
            {
                searchType = "T";
                return;
            }
            searchType = "A";
        }
        #endregion
    }
}
