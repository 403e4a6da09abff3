/*
 * Page hosting a search control; once loaded it hands the control its own NavigationService, so
 * the control can navigate to search results through the page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace Craigslist
{
    public partial class ForSaleSearchOld : PhoneApplicationPage
    {
        public ForSaleSearchOld()
        {
            InitializeComponent();

            this.Loaded += ForSaleSearchOld_Loaded;
        }

        void ForSaleSearchOld_Loaded(object sender, RoutedEventArgs e)
        {
            this.SearchControl.NavigationService = this.NavigationService;
        }
    }
}
