/*
 * Builds a personals search from the page's inputs and navigates to the results page with
 * everything encoded in the query string. The category button's DataContext holds the chosen
 * Category. Picking another one goes through SelectValuePage: a flag is set before leaving and
 * checked on the Loaded event after coming back. Radio-button handlers keep searchType and
 * addSearchString current, and the min and max boxes show placeholder text while empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using System.Windows.Resources;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Linq;
using System.Net;


namespace Craigslist
{
    public partial class PersonalsSearch : PhoneApplicationPage
    {
        /// <summary>
        /// Placeholder strings shown in the min and max boxes; comparing against them is how the
        /// code tells an untouched box from real input.
        /// </summary>
        string defaultMinPriceTextValue = "Min Age";
        string defaultMaxPriceTextValue = "Max Age";

        /// <summary>
        /// Stays in the entire-ad mode until a radio button changes it.
        /// </summary>
        string searchType = "A";
        /// <summary>
        /// Tag for the selected personals type, appended to the query; empty until a type radio
        /// button is checked.
        /// </summary>
        string addSearchString = "";

        public PersonalsSearch()
        {
            InitializeComponent();

            IEnumerable<Category> categories = CategoriesPersonals.Get();
            // Starts on the first personals category; ElementAt throws if the category list is
            // empty.
            BtnCategory.DataContext = categories.ElementAt(0);

            Loaded += PersonalsSearch_Loaded;
            entire.IsChecked = true;
            all.IsChecked = true;
        }

        private void PersonalsSearch_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a return from the category picker may replace the selection; other loads keep
            // the current category.
            if (isReturningFromCategorySelection)
            {
                isReturningFromCategorySelection = false;
                // A null SelectedValue leaves the previous category in place.
                if (SelectValuePage.SelectedValue != null)
                    BtnCategory.DataContext = CategoriesPersonals.Get(SelectValuePage.SelectedValue);
            }
        }

        private void MinTB_GotFocus(object sender, RoutedEventArgs e)
        {
            if (TxtBoxMin.Text == defaultMinPriceTextValue)
                TxtBoxMin.Text = "";
        }

        /// <summary>
        /// Restores the placeholder in gray when the box is left empty, so button1_Click later
        /// treats it as no limit.
        /// </summary>
        private void MinTB_LostFocus(object sender, RoutedEventArgs e)
        {
            if (TxtBoxMin.Text == string.Empty)
            {
                TxtBoxMin.Text = defaultMinPriceTextValue;
                SolidColorBrush brush = new SolidColorBrush();
                brush.Color = Colors.Gray;

                TxtBoxMin.Foreground = brush;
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
                SolidColorBrush brush = new SolidColorBrush();
                brush.Color = Colors.Gray;

                TxtBoxMax.Foreground = brush;
            }
        }
        bool isReturningFromCategorySelection = false;
        bool isReturningFromBedroomSelection = false;

        private void BtnCategory_Click(object sender, RoutedEventArgs e)
        {
            isReturningFromCategorySelection = true;

            string currentValue = (string)BtnCategory.Content;
            (Application.Current.RootVisual as PhoneApplicationFrame).DataContext = CategoriesPersonals.Get().Select(c => c.Name);

            NavigationService.Navigate(SelectValuePage.CreateUri(String.Empty, currentValue));
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            var category = (BtnCategory.DataContext as Category);
            string minPrice = TxtBoxMin.Text;
            string maxPrice = TxtBoxMax.Text;
            Location loc = Locations.GetLocation(Settings.Country, Settings.Location);

            if (minPrice == defaultMinPriceTextValue)
                minPrice = "";

            if (maxPrice == defaultMaxPriceTextValue)
                maxPrice = "";

            string s_query = "";

            // Empty text with all checked sends the literal marker emptyString, and empty text
            // otherwise sends just the type tag. Typed text with all unchecked gets the tag
            // appended after a space, so hiking with m4w gives hiking m4w, which UrlEncode turns
            // into hiking+m4w.
            if (TxtBoxSearch.Text == "")
            {
                if (all.IsChecked == true)
                    s_query = "emptyString";
                else
                    s_query = addSearchString;
            }
            else
            {
                if (all.IsChecked == false)
                    s_query = TxtBoxSearch.Text + " " + addSearchString;
                else
                    s_query = TxtBoxSearch.Text;
            }

            // Location and category keys and the min and max values are inserted without encoding,
            // and only the query is URL-encoded. hasPic becomes 1 or 0, and srchCat is fixed to
            // pers.
            string url = string.Format("/OSearchResultsPage.xaml?location={0}&category={1}&subArea={2}&query={3}&minPrice={4}&maxPrice={5}&hasPic={6}&searchType={7}&srchCat={8}",
                loc.SearchKey, category.SearchKey, loc.subareaPostKey, HttpUtility.UrlEncode(s_query), minPrice ?? string.Empty, maxPrice ?? string.Empty,
                hasImage.IsChecked.GetValueOrDefault() ? "1" : "0", searchType, "pers");
            Uri uri = new Uri(url, UriKind.Relative);
            NavigationService.Navigate(uri); 
        }

        private void SearchText_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (title.IsChecked == true)
                searchType = "T"; // searching the title only
            else
                searchType = "A"; // searching the entire ad
        }

        private void PersType_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            addSearchString = "";

            // Checks the types in a fixed order and takes the first checked one; if none is
            // checked, the tag stays empty.
            if (w4m.IsChecked == true)
                addSearchString = "w4m";
            else
                if (m4w.IsChecked == true)
                    addSearchString = "m4w";
                else
                    if (m4m.IsChecked == true)
                    addSearchString = "m4m";
                else
                    if (w4w.IsChecked == true)
                    addSearchString = "w4w";
                else
                    if (t4m.IsChecked == true)
                    addSearchString = "t4m";
                else
                    if (m4t.IsChecked == true)
                    addSearchString = "m4t";
                else
                if (mw4mw.IsChecked == true)
                    addSearchString = "mw4mw";
        }
    }
}
