/*
 * Page that lists the subcategories of one top-level category in an embedded browse control, with
 * the category picked by the cat query parameter. The page title shows that parameter, and the
 * matching category class supplies the list source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace Craigslist
{
    public partial class SubCategoryList : PhoneApplicationPage
    {
        public SubCategoryList()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(SubCategoryList_Loaded);
        }

        void SubCategoryList_Loaded(object sender, RoutedEventArgs e)
        {
            // The embedded control has no navigation service of its own, so it is given the page's
            // service once the page has loaded.
            this.BrowseControl.NavigationService = this.NavigationService;

        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The cat parameter must be present. Matching below is exact and case-sensitive, and
            // an unknown value leaves the list source as it was; for example, Jobs matches
            // nothing.
            string category = this.NavigationContext.QueryString["cat"];

            PageTitle.Text = category;

            if (category == "for sale")
            {
                BrowseControl.LBoxCategories.ItemsSource = CategoriesForsale.Get();
            }
            else if (category == "housing")
            {
                BrowseControl.LBoxCategories.ItemsSource = CategoriesHousing.Get();
            }
            else if (category == "jobs")
            {
                BrowseControl.LBoxCategories.ItemsSource = CategoriesJobs.Get();
            }
            else if (category == "services")
            {
                BrowseControl.LBoxCategories.ItemsSource = CategoriesServices.Get();
            }
            else if (category == "personals")
            {
                BrowseControl.LBoxCategories.ItemsSource = CategoriesPersonals.Get();
            }
            else if (category == "gigs")
            {
                BrowseControl.LBoxCategories.ItemsSource = CategoriesGigs.Get();
            }
            else if (category == "community")
            {
                BrowseControl.LBoxCategories.ItemsSource = CategoriesCommunity.Get();
            }

        }

        
    }
}
