/*
 * User control that loads its markup and exposes a settable navigation service; its list selection
 * handler is empty, so selecting an item does nothing here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace Craigslist
{
    public partial class ItemListDisplayControl : UserControl
    {
        public ItemListDisplayControl()
        {           
            InitializeComponent();
           
        }

        public NavigationService NavigationService { get; set; }

        private void LBoxItems_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }


    }
}
