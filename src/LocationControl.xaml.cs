/*
 * Lets the user pick a country and a location and save them as the app's settings. Each button
 * records which choice is under way, puts the candidate list on the frame's DataContext and
 * navigates to SelectValuePage. When the control is loaded again on return, it copies
 * SelectValuePage.SelectedValue into the matching button. The Change button is enabled only while
 * the shown pair differs from the saved Settings, and pressing it writes and saves both values.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace Craigslist
{
	public partial class LocationControl : UserControl
	{
        /// <summary>
        /// Must be set by the host page before any button is clicked; MainPage assigns it in its
        /// Loaded handler.
        /// </summary>
        public NavigationService NavigationService { get; set; }

        private bool isCountrySelection;
        /// <summary>
        /// Set just before navigating away, so that only a load following this control's own
        /// selection reads SelectedValue; ordinary loads leave the buttons as they are.
        /// </summary>
        private bool isReturningFromLocationSelection = false;

        public LocationControl()
		{
            InitializeComponent();
            
            BtnCountry.Content = Settings.Country;
            BtnLocation.Content = Settings.Location;

            Loaded += new RoutedEventHandler(LocationControl_Loaded);
		}

        private void NavigateToSelectValuePage(string title, string value, object values, bool isCountrySelection)
        {
            isReturningFromLocationSelection = true;
            // Remembered so the Loaded handler knows which button receives the picked value when
            // the page comes back.
            this.isCountrySelection = isCountrySelection;
            (System.Windows.Application.Current.RootVisual as PhoneApplicationFrame).DataContext = values;
            NavigationService.Navigate(SelectValuePage.CreateUri(title, value));
        }

        private void LocationControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (isReturningFromLocationSelection)
            {
                isReturningFromLocationSelection = false;

                if (SelectValuePage.SelectedValue != null)
                {
                    if (isCountrySelection)
                    {
                        isCountrySelection = false;
                        string selectedCountry = SelectValuePage.SelectedValue;
                        BtnCountry.Content = SelectValuePage.SelectedValue;
                        // A new country makes the old location invalid, so the first location of
                        // that country is shown instead; this expects the country to have at least
                        // one location.
                        BtnLocation.Content = Locations.GetLocalisations(selectedCountry).First();

                    }
                    else
                    {
                        BtnLocation.Content = SelectValuePage.SelectedValue;
                    }

                    // enable or disable change button
                    if ((Settings.Country != (string)BtnCountry.Content)
                        || (Settings.Location != (string)BtnLocation.Content))
                    {
                        BtnChange.IsEnabled = true;
                    }
                    else
                    {
                        BtnChange.IsEnabled = false;
                    }

                }
            }

            // Runs on every load, so the warning follows the button state even when no selection
            // was made.
            if (BtnChange.IsEnabled)
            {
                changeWarn.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                changeWarn.Visibility = System.Windows.Visibility.Collapsed;
            }

        }

        private void BtnChange_Click(object sender, RoutedEventArgs e)
        {
            Settings.Country = (string)BtnCountry.Content;
            Settings.Location = (string)BtnLocation.Content;
            Settings.Save();

            BtnChange.IsEnabled = false;
            changeWarn.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void BtnCountry_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            NavigateToSelectValuePage("COUNTRY", (string)BtnCountry.Content, Locations.GetCountries(), true);
        }

        private void BtnLocation_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string selectedCountry = (string)BtnCountry.Content;
            NavigateToSelectValuePage("LOCATION", (string)BtnLocation.Content, Locations.GetLocalisations(selectedCountry), false);
        }

    }
    

}
