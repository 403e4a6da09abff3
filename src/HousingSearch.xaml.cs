using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace Craigslist
{
    public partial class HousingSearch : PhoneApplicationPage
    {
        /// <summary>
        /// Set just before leaving for the category picker, so the next Loaded event knows to read
        /// the picked value instead of keeping the current category.
        /// </summary>
        private bool isReturningFromCategorySelection;

        /// <summary>
        /// "A" searches the whole listing text and "T" titles only; the radio handler keeps this in
        /// step with the checked button.
        /// </summary>
        private string searchType = "A";

        public HousingSearch()
        {
            this.InitializeComponent();

            var categories = CategoriesHousing.Get();

            // Starts on the first category, so the search button always has a Category to read
            // even if the picker is never opened.
            BtnCategory.DataContext = categories.ElementAt(0);

            var phoneBackgroundBrush = this.Resources["PhoneBackgroundColor"];

            this.Loaded += this.SearchControl_Loaded;

            // Checking this radio button raises its Checked handler, which keeps searchType at "A"
            // to match.
            entire.IsChecked = true;
        }

        private void SearchControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded also fires on first display and on every return from the results page, so the
            // flag limits this to returns from the picker.
            if (this.isReturningFromCategorySelection)
            {
                this.isReturningFromCategorySelection = false;

                var categoryName = SelectValuePage.SelectedValue;

                // Null when the user backed out of the picker without choosing, so the previous
                // category stays.
                if (categoryName != null)
                {
                    var category = CategoriesHousing.Get(categoryName);
                    BtnCategory.DataContext = category;

                }
            }
        }

        private void BtnCategory_Click(object sender, RoutedEventArgs e)
        {
            this.isReturningFromCategorySelection = true;

            string val = (string)BtnCategory.Content;

            var page = Application.Current.RootVisual as PhoneApplicationFrame;
            // The picker lists whatever sits on the frame's DataContext, so the housing category
            // names must be set here before navigating.
            page.DataContext = CategoriesHousing.Get().Select(c => c.Name);

            NavigationService.Navigate(SelectValuePage.CreateUri("", val));
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            string key = (BtnCategory.DataContext as Category).SearchKey;

            string queryString = "";

            Location location = Locations.GetLocation(
                Settings.Country, Settings.Location);

            // An empty box is sent as "emptyString" so the query value is never blank.
            string fullQuery = TxtBoxSearch.Text != "" ? TxtBoxSearch.Text : "emptyString";

            // Missing prices and bedrooms become "none"; _addTwo and _addThree go in as they are,
            // so when null they leave their values empty.
            queryString = string.Format("/OSearchResultsPage.xaml?location={0}&category={1}&subArea={2}&query={3}&minAsk={4}&maxAsk={5}&bedrooms={6}&addTwo={7}&addThree={8}&hasPic={9}&searchType={10}&srchCat={11}", 
                    location.SearchKey, key, location.subareaPostKey, System.Net.HttpUtility.UrlEncode(fullQuery), 
                    txtMinAsk.Text != "" ? txtMinAsk.Text : "none", txtMaxAsk.Text != "" ? txtMaxAsk.Text : "none", 
                    _bedroomNumber != null ? _bedroomNumber : "none", _addTwo, _addThree,
                    hasImage.IsChecked.GetValueOrDefault() && hasImage.IsChecked.HasValue ? "1" : "0", searchType, "housing");

            var uri = new Uri(queryString, UriKind.Relative);

            NavigationService.Navigate(uri);
        }

        private void SearchText_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // GetValueOrDefault already yields false for null, so the HasValue test changes
            // nothing.
            if (title.IsChecked.GetValueOrDefault() && title.IsChecked.HasValue)
            {
                searchType = "T";
            }
            else
            {
                searchType = "A";
            }
        }

        private string _bedroomNumber;
        private string _addTwo;
        private string _addThree;
        /// <summary>
        /// Recomputes all three filters from every box on each change, so the last click never
        /// leaves stale values. Two bedrooms wins over three when both are checked, and w over l
        /// over s.
        /// </summary>
        private void HousingKeywordCheckBox_Changed(object sender, RoutedEventArgs args)
        {
            if (twobr.IsChecked.GetValueOrDefault() && twobr.IsChecked.HasValue)
            {
                _bedroomNumber = twobr.Tag.ToString();
            }
            else if ((bool)thrbr.IsChecked && thrbr.IsChecked.HasValue)
            {
                _bedroomNumber = thrbr.Tag.ToString();
            }
            else
            {
                _bedroomNumber = null;

            }

            if (wd.IsChecked.GetValueOrDefault() && wd.IsChecked.HasValue)
            {
                _addTwo = wd.Tag.ToString();
            }
            else
            {
                _addTwo = null;
            }

            if (w.IsChecked.GetValueOrDefault() && w.IsChecked.HasValue)
            {
                _addThree = w.Tag.ToString();
            }
            else if (l.IsChecked.GetValueOrDefault() && l.IsChecked.HasValue)
            {
                _addThree = l.Tag.ToString();
            }
            else if (s.IsChecked.GetValueOrDefault() && s.IsChecked.HasValue)
            {
                _addThree = s.Tag.ToString();
            }
            else
            {
                _addThree = null;
            }
        }
    }
}
