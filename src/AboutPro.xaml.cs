/*
 * Handles the taps of an about page. Each handler configures one phone launcher task and calls
 * Show, which hands control to the system. Feedback and recommendation open the email composer,
 * and the info link opens the web browser. The two remaining handlers open the marketplace, either
 * as a search or as one app's detail page. No state is shared between handlers.
 */
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using System.Resources;

namespace Craigslist
{
    public partial class AboutPro : PhoneApplicationPage
    {

        public AboutPro()
        {
            InitializeComponent();
        }

        private void feedback_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Microsoft.Phone.Tasks.EmailComposeTask email = new Microsoft.Phone.Tasks.EmailComposeTask();
            email.To = "feedback@jalvovan.example";
            email.Subject = "Craigs7 Pro feedback";
            email.Show();
        }

        private void craigs7Pro_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var webBrowserTask = new Microsoft.Phone.Tasks.WebBrowserTask();
            webBrowserTask.URL = "http://jalvovan.example/craigs7Pro.html";
            webBrowserTask.Show();
        }

        private void recommend_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string appURL = "http://redirect.zune.net/External/LaunchZuneProtocol.aspx?pathuri=navigate%3FphoneAppID=APP_ID_PLACEHOLDER";
            // No recipient is set, so the user picks one in the composer; the body carries the
            // store link on its own line after the greeting text.
            string myMessage = "Hi, \nI think you might be interested in this Craigslist app for Windows Phone.\n\nCraigs7 - by Jalvovan\n" + appURL + "\n";

            Microsoft.Phone.Tasks.EmailComposeTask email = new Microsoft.Phone.Tasks.EmailComposeTask();
            email.Subject = "Check this app out...";
            email.Body = myMessage;       
            email.Show();

        }

        private void moreapps_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var newTask =  new Microsoft.Phone.Tasks.MarketplaceSearchTask() { ContentType = Microsoft.Phone.Tasks.MarketplaceContentType.Applications, SearchTerms = "Jalvovan" };
            newTask.Show();
        }

        private void BrowseLBoxItems_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Runs on any selection change, including a cleared selection, and ignores which item
            // was picked: it always opens the detail page for the one fixed app identifier.
            var newTask = new Microsoft.Phone.Tasks.MarketplaceDetailTask { ContentType = Microsoft.Phone.Tasks.MarketplaceContentType.Applications, ContentIdentifier = "PRO_APP_ID_PLACEHOLDER" };
            newTask.Show();

        }

    }
}
