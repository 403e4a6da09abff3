/*
 * Handles two taps on an about page by handing off to phone launchers: one opens the email
 * composer with a fixed recipient and subject for feedback, and the other opens the web browser at
 * a fixed page. Neither handler keeps any state.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks; 
using System.Net;


namespace Craigslist
{
    public partial class About : PhoneApplicationPage
    {
        public About()
        {
            InitializeComponent();
        }

        private void feedback_Click(object sender, RoutedEventArgs e)
        {
            EmailComposeTask emailComposeTask = new EmailComposeTask();

            emailComposeTask.To = "feedback@appmaker.example";
            emailComposeTask.Subject = "Craigs7 feedback";
            emailComposeTask.Show();
        }

        private void craigs7Pro_Click(object sender, RoutedEventArgs e)
        {
            var webBrowserTask = new WebBrowserTask();
            webBrowserTask.URL = "http://appmaker.example/craigs7Pro.html";
            webBrowserTask.Show();
        }
    }
}
