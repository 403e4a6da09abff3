/*
 * Downloads the page at the url query value and checks whether it contains "Date: " followed by
 * text. If it does, an in-page reply form built from that address is shown in the WebBrowser
 * control. A failed download hides the browser instead. The regex only decides whether the form
 * appears; its captured text is not used.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;

namespace Craigslist
{
    public partial class HiddenEmail : PhoneApplicationPage
    {
        public string url;
        
        public HiddenEmail()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The query-string indexer throws if the page is opened without a url key.
            url = NavigationContext.QueryString["url"];

            var webClient = new WebClient();
            webClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(webClient_DownloadStringCompleted);
            webClient.DownloadStringAsync(new Uri(url, UriKind.RelativeOrAbsolute));
        }


        void webClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                var res = e.Result;

                var regex = new System.Text.RegularExpressions.Regex("(?:Date: )(.+)");
                var match = regex.Match(res);

                // When there is no match, the browser is left unchanged and visible.
                if (match.Success)
                {
                    // Scripting is enabled on this WebBrowser in the XAML, so the referenced
                    // script files can run. The form replies to the listing's own host and id.
                    Uri listing = new Uri(url);
                    // The reply id is the last path segment without its extension: a path ending
                    // in /1234.html gives /reply/1234 on the same host.
                    WebBrowser.NavigateToString(string.Format("<html><body> \t<script type=\"text/javascript\" src=\"http://www.craigslist.org/js/jquery-1.4.2.js\"></script><script type=\"text/javascript\" src=\"http://www.craigslist.org/js/postings.js\"></script> <p> <div><form id=\"reply\" action=\"http://{0}/reply/{1}\" method=\"GET\">\t\t\t<button type=\"submit\" value=\"Reply To This Post\">Reply To This Post</button>\t\t</form>\t\t</div></p></body></html>",
                        listing.Host, System.IO.Path.GetFileNameWithoutExtension(listing.AbsolutePath)));
                  
                }
            }
            else
            {
                this.WebBrowser.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }
}
