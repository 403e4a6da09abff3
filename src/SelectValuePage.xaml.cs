/*
 * Generic picker page. Callers put the choices on the root frame's DataContext and navigate here
 * with CreateUri, and the user's pick comes back through the static SelectedValue after GoBack.
 * SelectedValue is reset to null on each load, so a caller that sees null knows nothing was
 * chosen.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Net;

namespace Craigslist
{
    public partial class SelectValuePage : PhoneApplicationPage
    {
        public static string SelectedValue
        {
            get;
            private set;
        }

        public static Uri CreateUri(string title, string selectedValue)
        {
            // Both values are URL-encoded here and decoded again in SelectValuePage_Loaded.
            return new Uri(string.Format("/SelectValuePage.xaml?title={0}&selectedValue={1}", HttpUtility.UrlEncode(title), HttpUtility.UrlEncode(selectedValue)), UriKind.Relative);
        }

        public SelectValuePage()
        {
            InitializeComponent();
            this.Loaded += this.SelectValuePage_Loaded;
        }

        private void SelectValuePage_Loaded(object sender, RoutedEventArgs e)
        {
            SelectValuePage.SelectedValue = null;

            TxtLocation.Text = HttpUtility.UrlDecode(this.NavigationContext.QueryString["title"]);
            // The preselection is set before the handler is attached, so it is not taken as a pick
            // and does not navigate back.
            LBoxLocations.SelectedItem = HttpUtility.UrlDecode(this.NavigationContext.QueryString["selectedValue"]);

            this.Dispatcher.BeginInvoke(() =>
            {
                LBoxLocations.ScrollIntoView(LBoxLocations.SelectedItem);
            });

            LBoxLocations.SelectionChanged += this.LBoxLocations_SelectionChanged;
        }

        private void LBoxLocations_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // AddedItems[0] is the newly chosen name. Picking returns straight to the calling
            // page.
            SelectValuePage.SelectedValue = e.AddedItems[0] as string;
            this.NavigationService.GoBack();
        }
    }
}
