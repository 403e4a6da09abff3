/*
 * Housing search page that gathers a category, bedrooms, a price range, pet flags, a text mode and
 * a picture filter, then navigates to OSearchResultsPage with them as query parameters. Category
 * and bedroom choices each use the SelectValuePage round trip. A click sets that button's own flag
 * and puts the option names on the root frame's DataContext. HousingSearch_Loaded later applies
 * SelectValuePage.SelectedValue for whichever flag is set. The price boxes show "Min" and "Max" as
 * placeholders: GotFocus clears them, LostFocus restores them in gray, and button1_Click turns
 * them back into empty strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.Net;

namespace Craigslist
{
    public partial class HousingSearch : PhoneApplicationPage
    {
        string searchType = "A";

        public HousingSearch()
        {
            InitializeComponent();
            IEnumerable<Category> categories = CategoriesHousing.Get();
            this.BtnCategory.DataContext = categories.ElementAt(0);
            IEnumerable<Category> brCategories = CategoriesBedrooms.Get();
            this.BtnBedRoom.DataContext = brCategories.ElementAt(0);
            this.Loaded += new RoutedEventHandler(HousingSearch_Loaded);

            this.entire.IsChecked = true;
        }

        /// <summary>
        /// Each click sets only its own flag, so the shared SelectedValue is applied to the button
        /// that opened the picker and looked up in that button's list.
        /// </summary>
        bool isReturningFromCategorySelection = false;
        bool isReturningFromBedroomSelection = false;
        private void HousingSearch_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.isReturningFromCategorySelection)
            {
                this.isReturningFromCategorySelection = false;
                if (SelectValuePage.SelectedValue != null)
                {
                    this.BtnCategory.DataContext = CategoriesHousing.Get(SelectValuePage.SelectedValue);
                }
            }
            if (this.isReturningFromBedroomSelection)
            {
                this.isReturningFromBedroomSelection = false;
                if (SelectValuePage.SelectedValue != null)
                {
                    this.BtnBedRoom.DataContext = CategoriesBedrooms.Get(SelectValuePage.SelectedValue);
                }
            }
        }

        /// <summary>
        /// Placeholders are recognized by their text, so a user who types exactly "Min" or "Max"
        /// sends an empty price.
        /// </summary>
        string defaultMinPriceTextValue = "Min";
        string defaultMaxPriceTextValue = "Max";
        private void MinTB_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only the placeholder is cleared, so a typed price survives when the box gets focus
            // again.
            if (this.TxtBoxMin.Text == this.defaultMinPriceTextValue)
                this.TxtBoxMin.Text = "";
        }

        private void MinTB_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only an empty box gets its placeholder back, drawn in gray.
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

        private void BtnCategory_Click(object sender, RoutedEventArgs e)
        {
            this.isReturningFromCategorySelection = true;
            string currentValue = BtnCategory.Content as string;
            PhoneApplicationFrame frame = (PhoneApplicationFrame)Application.Current.RootVisual;
            frame.DataContext = CategoriesHousing.Get().Select(c => c.Name);
            // currentValue is passed so that SelectValuePage preselects the current option in its
            // list.
            this.NavigationService.Navigate(SelectValuePage.CreateUri("", currentValue));
        }

        private void BtnBedrooms_Click(object sender, RoutedEventArgs e)
        {
            this.isReturningFromBedroomSelection = true;
            string currentValue = BtnBedRoom.Content as string;
            PhoneApplicationFrame frame = (PhoneApplicationFrame)Application.Current.RootVisual;
            frame.DataContext = CategoriesBedrooms.Get().Select(c => c.Name);
            this.NavigationService.Navigate(SelectValuePage.CreateUri("", currentValue));
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons keep their current Category in DataContext, so the search keys are read
            // from there and not from the button text.
            var category = (BtnCategory.DataContext as Category).SearchKey;
            var brCategory = (BtnBedRoom.DataContext as Category).SearchKey;
            var location = Locations.GetLocation(Settings.Country, Settings.Location);

            // Get price
            string minPrice = TxtBoxMin.Text;
            string maxPrice = TxtBoxMax.Text;

            // A placeholder means no price was entered, so an empty parameter is sent. Example:
            // Min left untouched and Max set to 1200 give minPrice= and maxPrice=1200.
            if (minPrice == defaultMinPriceTextValue)
                minPrice = "";
            if (maxPrice == defaultMaxPriceTextValue)
                maxPrice = "";

            // A checked cats box sends "purrr" as addTwo and a checked dogs box sends "wooof" as
            // addThree. bedrooms carries the search key of the bedroom category, and srchCat is
            // "hous".
            var targetFormat = "/OSearchResultsPage.xaml?location={0}&category={1}&subArea={2}&query={3}&minPrice={4}&maxPrice={5}&bedrooms={6}&addTwo={7}&addThree={8}&hasPic={9}&searchType={10}&srchCat={11}";
            var target = new Uri(string.Format(targetFormat,
                location.SearchKey,
                category,
                location.subareaPostKey,
                HttpUtility.UrlEncode(TxtBoxSearch.Text),
                minPrice ?? string.Empty,
                maxPrice ?? string.Empty,
                brCategory,
                this.cats.IsChecked.GetValueOrDefault() ? "purrr" : string.Empty,
                this.dogs.IsChecked.GetValueOrDefault() ? "wooof" : string.Empty,
                this.hasImage.IsChecked.GetValueOrDefault() ? "1" : "0",
                searchType,
                "hous")
                , UriKind.RelativeOrAbsolute);
            NavigationService.Navigate(target);
        }

        /// <summary>
        /// Any state other than title being checked, including null, selects "A".
        /// </summary>
        private void SearchText_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.title.IsChecked == true)
            {
                this.searchType = "T";
            }
            else
            {
                this.searchType = "A";
            }
        }
    }
}
