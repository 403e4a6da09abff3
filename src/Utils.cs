/*
 * Static helpers that append trace text to a text box, clean HTML entities out of listing titles
 * and open a URL in the phone's browser.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using Microsoft.Phone.Tasks;
using System.Net;

namespace Craigslist
{
    public static class Utils
    {

        public static void Trace(string s)
        {
        }

        public static void Trace(string s, TextBox txtBox)
        {
            // The text is appended without a newline, and a null box is ignored.
            if(txtBox != null)
                txtBox.Text += s;
        }

        /// <summary>
        /// Applies fixed replacements in order: the named and numeric entities in the first group
        /// become plain characters, and the symbol entities in the second group are dropped, except
        /// one that becomes a space. Entities not listed are left as written, and null input throws
        /// on the first Replace. Example: "Bike &amp;gt; Car&amp;quot;" becomes "Bike &gt; Car\"".
        /// </summary>
        public static string cleanTitle(string origTitle)
        {
            string cleanedTitle = origTitle;

            // &nbsp; is removed rather than replaced with a space, so "a&nbsp;b" becomes "ab".
            cleanedTitle = cleanedTitle.Replace("&nbsp;", "");
            cleanedTitle = cleanedTitle.Replace("&gt;", ">");
            cleanedTitle = cleanedTitle.Replace("&ndash;", "-");
            cleanedTitle = cleanedTitle.Replace("&#8217;", "'");
            cleanedTitle = cleanedTitle.Replace("&apos;", "'");
            cleanedTitle = cleanedTitle.Replace("&quot;", "\"");

            cleanedTitle = cleanedTitle.Replace("&#9658;", "");
            cleanedTitle = cleanedTitle.Replace("&#9742;", "");
            cleanedTitle = cleanedTitle.Replace("&#9824;", "");
            cleanedTitle = cleanedTitle.Replace("&#9733;", " ");
            cleanedTitle = cleanedTitle.Replace("&#9605;", "");
            cleanedTitle = cleanedTitle.Replace("&#9638;", "");
            cleanedTitle = cleanedTitle.Replace("&#9758;", "");
            cleanedTitle = cleanedTitle.Replace("&#9775;", "");
            cleanedTitle = cleanedTitle.Replace("&#9830;", "");
            cleanedTitle = cleanedTitle.Replace("&#9606;", "");
            cleanedTitle = cleanedTitle.Replace("&#10026;", "");
            cleanedTitle = cleanedTitle.Replace("&#9780;", "");
            
            return cleanedTitle;
        }

        public static void openBrowserTask(string url)
        {
            // Show hands control to the phone's browser, which moves the app to the background.
            WebBrowserTask webBrowserTask = new WebBrowserTask();
            webBrowserTask.URL = url;
            webBrowserTask.Show();
        }
    }


}
