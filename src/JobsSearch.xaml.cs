/*
 * Job search form that starts on the first jobs category and lets the user pick another through
 * SelectValuePage. The pick is a round trip. The click sets a flag, puts the category names on the
 * root frame's DataContext and navigates away. When the page loads again, Loaded reads
 * SelectValuePage.SelectedValue and looks up that Category by name. The search button builds a
 * relative query-string URI for OSearchResultsPage. It takes the location from Settings, the
 * encoded search text, the job-type checkboxes and the title-or-all choice.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Net;

namespace Craigslist
{
    public partial class JobsSearch : PhoneApplicationPage
    {
        public JobsSearch()
        {
            InitializeComponent();
            var categories = CategoriesJobs.Get();
            // ElementAt(0) throws if the category list is empty.
            BtnCategory.DataContext = categories.ElementAt(0);
            Loaded += JobsSearch_Loaded;
            entire.IsChecked = true;        // default to all fields checked
        }

        /// <summary>
        /// Tells a return from the selection page apart from any other Loaded event, so the chosen
        /// category is not reset.
        /// </summary>
        bool isReturningFromCategorySelection = false;

        void JobsSearch_Loaded(object sender, RoutedEventArgs e)
        {
            // Only re-initialize if returning from category selection page
            if (isReturningFromCategorySelection)
            {
                isReturningFromCategorySelection = false;
                // A null selection leaves the current category unchanged.
                if (SelectValuePage.SelectedValue != null)
                    BtnCategory.DataContext = CategoriesJobs.Get(SelectValuePage.SelectedValue);
            }
        }

        private void BtnCategory_Click(object sender, RoutedEventArgs e)
        {
            isReturningFromCategorySelection = true;
            // The button's text is passed to the selection page as the current value.
            var selectedValue = (string)BtnCategory.Content;
            (Application.Current.RootVisual as PhoneApplicationFrame).DataContext = CategoriesJobs.Get().Select(c => c.Name);
            NavigationService.Navigate(SelectValuePage.CreateUri("Select a New Category", selectedValue));
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // The selected Category supplies the key for the category parameter; its display name
            // is not used.
            string category = (BtnCategory.DataContext as Category).SearchKey;

            var location = Locations.GetLocation(Settings.Country, Settings.Location);
            // Unchecked job-type boxes give empty values, as in "&addOne=&". hasPic is always "0"
            // and srchCat is always "jobs".
            var format = "/OSearchResultsPage.xaml?location={0}&category={1}&subArea={2}&query={3}&addOne={4}&addTwo={5}&addThree={6}&addFour={7}&addFive={8}&hasPic={9}&searchType={10}&srchCat={11}";
            var url = String.Format(format,
                location.SearchKey,            // 0
                category,           // 1    
                location.subareaPostKey,   // 2
                HttpUtility.UrlEncode(TxtBoxSearch.Text),       // 3
                (telecommute.IsChecked ?? false) ? "telecommuting" : string.Empty,      // 4
                (contract.IsChecked ?? false) ? "contract" : string.Empty,              // 5
                (internship.IsChecked ?? false) ? "internship" : string.Empty,          // 6
                (parttime.IsChecked ?? false) ? "part-time" : string.Empty,             // 7
                (nonprofit.IsChecked ?? false) ? "non-profit" : string.Empty,           // 8
                "0",
                searchType,  //  T for title,  A for all
                "jobs"      /// 11
            );

            var uri = new Uri(url, UriKind.Relative);
            NavigationService.Navigate(uri);
        }

        // default is A - all
        string searchType = "A";
        /// <summary>
        /// Any checked radio button re-reads the title option, so only "T" or "A" can reach the
        /// URI.
        /// </summary>
        private void SearchText_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (title.IsChecked ?? false)
                searchType = "T";
            else
                searchType = "A";
        }
    }
}
