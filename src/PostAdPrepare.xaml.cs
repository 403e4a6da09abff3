/*
 * Prepares a for-sale ad by letting the user choose country, location and category, then opens the
 * posting form in the browser. Each choice goes through SelectValuePage: the options travel in the
 * root frame's DataContext, and the pick returns in the static SelectValuePage.SelectedValue. A
 * flag set before leaving tells the Loaded handler, which runs again on return, which button to
 * update. Submit is enabled only for Canada or US with a location that does not contain "-all".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace Craigslist
{
    public partial class PostAdPrepare : PhoneApplicationPage
    {
        /// <summary>
        /// Tells the Loaded handler whether a returning location-type selection is a country rather
        /// than a location.
        /// </summary>
        bool isCountrySelection;
        public PostAdPrepare() 
        {
            InitializeComponent();
            this.BtnCountry.Content = Settings.Country;
            this.BtnLocation.Content = Settings.Location;
            IEnumerable<Category> categories = CategoriesForsale.Get();
            // The fourth category is the default choice; ElementAt throws if Get returns fewer
            // than four.
            this.BtnCategory.DataContext = categories.ElementAt(3);
            this.Loaded += new RoutedEventHandler(PostAdPrepare_Loaded);

            this.locationWarn.Visibility = System.Windows.Visibility.Collapsed; 
            // Only Canada and US can submit here. Other countries show euWarn and WebsiteLink and
            // keep submit disabled.
            if ((string)(this.BtnCountry.Content) == "Canada" || (string)(this.BtnCountry.Content) == "US")
            {
                this.euWarn.Visibility = System.Windows.Visibility.Collapsed;
                this.categoryWarn.Visibility = System.Windows.Visibility.Collapsed;
                this.WebsiteLink.Visibility = System.Windows.Visibility.Collapsed;

                // A location containing "-all" is too broad to post to, so submit stays off and
                // locationWarn shows until a specific location is chosen.
                if (Settings.Location.IndexOf("-all") != -1)
                {
                    this.BtnSubmit.IsEnabled = false;
                    this.locationWarn.Visibility = System.Windows.Visibility.Visible; 
                }
                else 
                {
                    this.locationWarn.Visibility = System.Windows.Visibility.Collapsed;
                    this.BtnSubmit.IsEnabled = true;
                }
            }
            else 
            {
                this.BtnSubmit.IsEnabled = false;
                this.euWarn.Visibility = System.Windows.Visibility.Visible;
                this.WebsiteLink.Visibility = System.Windows.Visibility.Visible;

                this.categoryWarn.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Serves both the country and location buttons, so it always sets the location flag.
        /// isCountrySelection then tells Loaded which button receives the result.
        /// </summary>
        private void NavigateToSelectValuePage(string title, 
            string value, 
            object values, 
            bool isCountrySelection)
        {
            this.isReturningFromLocationSelection = true;
            this.isCountrySelection = isCountrySelection;
            PhoneApplicationFrame frame = (PhoneApplicationFrame)Application.Current.RootVisual;
            frame.DataContext = values;
            this.NavigationService.Navigate(SelectValuePage.CreateUri(
                title, value));
        }

        /// <summary>
        /// Set just before navigating away and cleared on the first Loaded after return, so each
        /// selection is applied once.
        /// </summary>
        bool isReturningFromLocationSelection = false;
        bool isReturningFromCategorySelection = false;
        private void PostAdPrepare_Loaded(object sender, RoutedEventArgs e)
        {
            // Category is tested first; at most one branch runs per return.
            if (this.isReturningFromCategorySelection)
            {
                this.isReturningFromCategorySelection = false;
                // A null SelectedValue leaves the buttons unchanged.
                if (SelectValuePage.SelectedValue != null)
                {
                    // The Category object becomes DataContext because BtnSubmit_Click reads its
                    // SearchKey from there.
                    this.BtnCategory.DataContext = CategoriesForsale.Get(SelectValuePage.SelectedValue);
                    // "all for sale" only shows a warning; whether submit is enabled is decided
                    // below from country and location alone.
                    if (SelectValuePage.SelectedValue == "all for sale")
                    {
                        this.categoryWarn.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        this.categoryWarn.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
            else if (this.isReturningFromLocationSelection)
            {
                this.isReturningFromLocationSelection = false;
                if (SelectValuePage.SelectedValue != null)
                {
                    if (this.isCountrySelection)
                    {
                        this.isCountrySelection = false;
                        string country = SelectValuePage.SelectedValue;
                        this.BtnCountry.Content = SelectValuePage.SelectedValue;
                        // A new country resets the location to its first localisation; First
                        // throws if that country has none.
                        this.BtnLocation.Content = Locations.GetLocalisations(country).First();
                    }
                    else
                    {
                        this.BtnLocation.Content = SelectValuePage.SelectedValue;
                    }
                }
            }
            // Runs on every Loaded, including the first, because country or location may have just
            // changed.
            if ((string)(this.BtnCountry.Content) == "Canada" || (string)(this.BtnCountry.Content) == "US")
            {
                this.euWarn.Visibility = System.Windows.Visibility.Collapsed;
                this.WebsiteLink.Visibility = System.Windows.Visibility.Collapsed;

                string location = ((this.BtnLocation.Content).ToString());
                if (location.IndexOf("-all") != -1)
                {
                    this.locationWarn.Visibility = System.Windows.Visibility.Visible;
                    this.BtnSubmit.IsEnabled = false;
                }
                else
                {
                    this.locationWarn.Visibility = System.Windows.Visibility.Collapsed;
                    this.BtnSubmit.IsEnabled = true;
                }
            }
            else
            {
                this.BtnSubmit.IsEnabled = false;
                this.locationWarn.Visibility = System.Windows.Visibility.Collapsed;
                this.euWarn.Visibility = System.Windows.Visibility.Visible;
                this.WebsiteLink.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void BtnCountry_Click(object sender, RoutedEventArgs e)
        {
            NavigateToSelectValuePage("COUNTRY",
                BtnCountry.Content as string,
                Locations.GetCountries(),
                true);
        }

        private void BtnLocation_Click(object sender, RoutedEventArgs e)
        {
            string currentCountry = BtnCountry.Content as string;
            // Offers only the localisations of the country currently shown on BtnCountry.
            NavigateToSelectValuePage("LOCATION",
                BtnLocation.Content as string,
                Locations.GetLocalisations(currentCountry),
                false);
        }

        private void BtnCategory_Click(object sender, RoutedEventArgs e)
        {
            // Uses its own flag instead of NavigateToSelectValuePage so that Loaded treats the
            // result as a category. Only category names are passed, and Loaded maps the chosen
            // name back to a Category.
            this.isReturningFromCategorySelection = true;
            string currentValue = BtnCategory.Content as string;
            PhoneApplicationFrame frame = (PhoneApplicationFrame)Application.Current.RootVisual;
            frame.DataContext = CategoriesForsale.Get().Select(c => c.Name);
            this.NavigationService.Navigate(SelectValuePage.CreateUri(
                "CATEGORY",
                currentValue));
        }

        private void BtnSubmit_Click(object sender, RoutedEventArgs e)
        {
            string country = BtnCountry.Content as string;
            string location = BtnLocation.Content as string;
            // Reads the Category object set as DataContext, not the button text.
            string category = (BtnCategory.DataContext as Category).SearchKey;
            Location loc = Locations.GetLocation(country, location);

            string url;
            if (loc.subareaPostKey != "none")
            {
                url = "http://post.craigslist.org/" + loc.areaPostKey + "/S/" + category + "/" + loc.subareaPostKey;
            }
            else
            {
                url = "http://post.craigslist.org/" + loc.areaPostKey + "/S/" + category + "/none/x";
            }

            // Opens the posting page in the phone's browser; this page does nothing further after
            // that.
            WebBrowserTask browserTask = new WebBrowserTask();
            browserTask.URL = url;
            browserTask.Show();
        }

        private void SendRequest(Uri uri)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            // Returns at once; ResponseHandler is called with the request as AsyncState when the
            // response arrives.
            request.BeginGetResponse(new AsyncCallback(ResponseHandler), request);
        }

        private void ResponseHandler(IAsyncResult asyncResult)
        {
            HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;
            // EndGetResponse completes the call started in SendRequest and raises any network
            // error here, on the callback thread.
            HttpWebResponse result = (HttpWebResponse)request.EndGetResponse(asyncResult);
            // The body is read only for a 200 OK response.
            if (result.StatusCode == HttpStatusCode.OK)
            {
                Stream s = result.GetResponseStream();
                StreamReader reader = new StreamReader(s);
                string responseString = reader.ReadToEnd();
                // Reset the stream.
                reader.BaseStream.Position = 0;
            }
        }
    }
}
