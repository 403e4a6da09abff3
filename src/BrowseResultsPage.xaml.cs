/*
 * Page whose constructor only loads its markup through InitializeComponent; no other logic is
 * written here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Resources;
namespace Craigslist
{
    public partial class BrowseResultsPage : PhoneApplicationPage
    {
        public BrowseResultsPage()
        {
            InitializeComponent();         
        }
		

    }
}
