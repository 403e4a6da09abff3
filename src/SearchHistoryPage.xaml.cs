/*
 * Hosts a search history control and, when the page loads, copies the page's NavigationService
 * into the control's NavigationService property.
 */
using System.Windows;
using Microsoft.Phone.Controls;

namespace Craigslist
{
    public partial class SearchHistoryPage : PhoneApplicationPage
    {
        public SearchHistoryPage()
        {
            InitializeComponent();

            Loaded += SearchHistoryPage_Loaded;
        }

        private void SearchHistoryPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.SearchHistoryControl.NavigationService = this.NavigationService;
        }
    }
}
