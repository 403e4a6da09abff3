/*
 * Page that passes its own navigation service to the embedded bookmark control so the control can
 * navigate.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;

namespace Craigslist
{
    public partial class FavroiteBrowse : PhoneApplicationPage
    {
        public FavroiteBrowse()
        {
            InitializeComponent();
            this.Loaded += FavroiteBrowse_Loaded;
        }

        void FavroiteBrowse_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded event, so the control always receives the page's current
            // NavigationService.
            this.BookmarkControl.NavigationService = this.NavigationService;
        }
    }
}
