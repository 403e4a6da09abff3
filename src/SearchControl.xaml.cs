/*
 * Reusable search panel for for-sale listings that turns a category, keyword and price range into
 * navigation to the results page or to the Shopwise page. As a UserControl, it depends on the
 * hosting page to assign NavigationService, which every navigating handler calls. The category
 * choice goes through SelectValuePage, with a flag set before leaving and checked on Loaded. The
 * text boxes use placeholder strings that are cleared on focus and removed before searching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Windows.Media;
using System.Net;

namespace Craigslist
{
    public partial class SearchControl : UserControl
    {
        /// <summary>
        /// Stays null until a host assigns it; if it is never set, any navigating handler throws a
        /// NullReferenceException.
        /// </summary>
        public NavigationService NavigationService { get; set; }
        private string defaultSearchTextValue = "Enter search keyword";
        private string defaultMinPriceTextValue = "Min";
        private string defaultMaxPriceTextValue = "Max";

        public SearchControl()
        {
            InitializeComponent();
            IEnumerable<Category> categories = CategoriesForsale.Get();
            // Starts on the second for-sale category; the list needs at least two entries or
            // ElementAt throws.
            this.BtnCategory.DataContext = categories.ElementAt(1);
            this.Loaded += new RoutedEventHandler(SearchControl_Loaded);
        }

        bool isReturningFromCategorySelection = false;
        private void SearchControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a return from the category picker with a non-null SelectedValue replaces the
            // current category.
            if (this.isReturningFromCategorySelection)
            {
                this.isReturningFromCategorySelection = false;
                if (SelectValuePage.SelectedValue != null)
                {
                    this.BtnCategory.DataContext = CategoriesForsale.Get(SelectValuePage.SelectedValue);
                }
            }
        }

        /// <summary>
        /// Builds a results URI in which only the query is URL-encoded; location, category and
        /// prices are inserted as given.
        /// </summary>
        private void ShowSearchPage(string location, 
            string category, 
            string query, 
            string minPrice, 
            string maxPrice)
        {
            var target = new Uri(string.Format("/SearchResultsPage.xaml?" + 
                "location={0}&category={1}&query={2}&minPrice={3}&maxPrice={4}", 
                location, 
                category, 
                HttpUtility.UrlEncode(query),
                minPrice,
                maxPrice), 
                UriKind.Relative);
            NavigationService.Navigate(target);
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            // The as cast yields null for a DataContext that is not a Category, and reading
            // SearchKey then throws.
            var category = (BtnCategory.DataContext as Category).SearchKey;
            var location = Locations.GetLocation(Settings.Country, Settings.Location);

            // Get price
            string minPrice = TxtBoxMin.Text;
            string maxPrice = TxtBoxMax.Text;

            // Placeholder text means no limit was entered, so it becomes an empty string.
            if( minPrice == defaultMinPriceTextValue )
                minPrice = "";
            if(maxPrice == defaultMaxPriceTextValue)
                maxPrice = "";

            // The keyword placeholder likewise becomes an empty query; the other arguments pass
            // the location's subarea key and the fixed values null and A.
            var target = SearchResultsPage.CreateUri(location.SearchKey, 
                category, 
                location.subareaPostKey, 
                TxtBoxSearch.Text == defaultSearchTextValue ? "" : TxtBoxSearch.Text, 
                minPrice, 
                maxPrice,
                null,
                "A");
            NavigationService.Navigate(target);
        }

        private void BtnCategory_Click(object sender, RoutedEventArgs e)
        {
            this.isReturningFromCategorySelection = true;
            string currentValue = BtnCategory.Content as string;
            PhoneApplicationFrame frame = (PhoneApplicationFrame)Application.Current.RootVisual;
            // Category names are placed on the root frame's DataContext before navigating to the
            // picker page, and the current label travels in its URI.
            frame.DataContext = CategoriesForsale.Get().Select(c => c.Name);
            NavigationService.Navigate(SelectValuePage.CreateUri("", currentValue));
        }

        private void MinTB_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.TxtBoxMin.Text == this.defaultMinPriceTextValue)
                this.TxtBoxMin.Text = "";
        }

        /// <summary>
        /// An emptied box gets the placeholder back in gray, which BtnSearch_Click later treats as
        /// no limit.
        /// </summary>
        private void MinTB_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.TxtBoxMin.Text == string.Empty)
            {
                this.TxtBoxMin.Text = this.defaultMinPriceTextValue;
                SolidColorBrush brush = new SolidColorBrush();
                brush.Color = Colors.Gray;
                this.TxtBoxMin.Foreground = brush;
            }
        }

        private void MaxTB_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.TxtBoxMax.Text == this.defaultMaxPriceTextValue)
                this.TxtBoxMax.Text = "";
        }

        private void MaxTB_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.TxtBoxMax.Text == string.Empty)
            {
                this.TxtBoxMax.Text = this.defaultMaxPriceTextValue;
                SolidColorBrush brush = new SolidColorBrush();
                brush.Color = Colors.Gray;
                this.TxtBoxMax.Foreground = brush;
            }
        }

        private void shopWiseEntry_Click(object sender, RoutedEventArgs e)
        {
            Uri uri;
            // decide whether we should land on shopwise page without search parameter or not
            if (this.TxtBoxSearch.Text != this.defaultSearchTextValue)
            {
                uri = new Uri(string.Format("/Shopwise.xaml?searchText={0}", Uri.EscapeDataString(this.TxtBoxSearch.Text)), UriKind.RelativeOrAbsolute);
            }
            else
            {
                uri = new Uri("/Shopwise.xaml", UriKind.RelativeOrAbsolute);
            }
            NavigationService.Navigate(uri);
        }
    }
}
