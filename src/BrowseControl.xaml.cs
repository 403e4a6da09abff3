/*
 * Lists categories and, when one is tapped, navigates to the search results page for that category
 * in the country and location stored in Settings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace Craigslist
{
    public partial class BrowseControl : UserControl
    {
        public BrowseControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by the hosting page; the selection handler calls Navigate on it without a null
        /// check.
        /// </summary>
        public NavigationService NavigationService { get; set; }

        private void LBoxCategories_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                Location location = Locations.GetLocation(Settings.Country, Settings.Location);
                NavigationService.Navigate(
                    SearchResultsPage.CreateUri(
                        location.SearchKey,
                        ((Category)e.AddedItems[0]).SearchKey,
                        location.subareaPostKey,
                        null, null, null, null, "A")
                        );
                // Clearing the selection lets the same category be tapped again; the resulting
                // SelectionChanged has no added items, so the count check skips it.
                LBoxCategories.SelectedItem = null;
            }
        }
    }
}
