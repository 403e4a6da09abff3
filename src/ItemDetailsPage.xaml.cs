/*
 * Displays one posting, either a feed item picked from fullItemList by currentIndex or, when
 * usePreSetValues selects bookmark mode, the stored _IDP strings of a bookmark.
 * FillInTheDetailScreen fills the text, sets the navigation buttons and starts a download of the
 * posting page. The download handler takes image links and a reply route from that HTML and sets
 * the reply button. The previous and next handlers move currentIndex, reload the item and refill.
 * On leaving, the list, index and count go to PhoneApplicationService state; on arrival they are
 * read back, unless originUri is set, in which case the query string supplies the link and index.
 */
using System;
using System.Text.RegularExpressions;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Craigslist
{
    public partial class ItemDetailsPage : PhoneApplicationPage
    {
        /// <summary>
        /// URL-decoded address of the shown posting. It is the download target and the key the
        /// completion handler checks to drop stale results, and it is what the bookmark, share and
        /// browser actions send.
        /// </summary>
        string itemLink;
        /// <summary>
        /// Position of the shown posting in fullItemList, or in Bookmark.Items in bookmark mode. It
        /// is saved to state as a string under "Index".
        /// </summary>
        int currentIndex;
        /// <summary>
        /// Set by the download handler only when a mailto link was parsed; the reply button opens
        /// it.
        /// </summary>
        EmailComposeTask respondEmail;
        /// <summary>
        /// Feed item shown when usePreSetValues is false, taken from fullItemList at currentIndex.
        /// </summary>
        public static ItemDetailClass SyndicationItem;
        public static Uri originUri;
        public static string itemURL_IDP = null;
        public static string itemTitle_IDP = null;
        /// <summary>
        /// Body HTML of the shown posting. In bookmark mode, image links are parsed from it before
        /// the download returns.
        /// </summary>
        public static string itemHtml_IDP = null;
        public static string itemDate_IDP = null;
        public static string itemEmail_IDP = null;

        public static IEnumerable<Uri> imagesList_IDP = null;
        /// <summary>
        /// True means bookmark mode: content comes from the _IDP strings, and previous and next
        /// walk Bookmark.Items instead of fullItemList.
        /// </summary>
        public static bool usePreSetValues = false;
        /// <summary>
        /// Set by GetEmail when replying must go through the web page. Each fill resets it so that
        /// one posting's choice does not carry over to the next.
        /// </summary>
        public static bool showBrowserForEmail = false;
    
        public static IEnumerable<ItemDetailClass> fullItemList;
        public static IEnumerable<Uri> imageUriList;
        /// <summary>
        /// Acts as the item count: the next button is disabled once currentIndex reaches maxIndex -
        /// 1.
        /// </summary>
        public static int maxIndex;

        public ItemDetailsPage()
        {
            InitializeComponent();
            // Filling waits for Loaded so the controls and the ApplicationBar exist; OnNavigatedTo
            // runs first and sets the index and link the fill uses.
            Loaded += new RoutedEventHandler(ItemDetailsPage_Loaded);
        }

        private void FillInTheDetailScreen()
        {
            showBrowserForEmail = false;
            ApplicationBarIconButton button;

            // Bookmark mode shows the stored strings and parses images from the stored HTML at
            // once. Button 2, which the bookmark handler also disables, is turned off because the
            // item already came from the bookmarks.
            if (usePreSetValues)
            {
                TxtDatePosted.Text = itemDate_IDP;
                TxtItemTitle.Text = itemTitle_IDP;
                WebBrowser.NavigateToString(itemHtml_IDP);
                LBoxImages.ItemsSource = imageUriList = GetImagesUri(itemHtml_IDP);

                button = (ApplicationBarIconButton)ApplicationBar.Buttons[2];
                button.IsEnabled = false;
            }
            else
            {
                // The title and date are copied into the _IDP statics as well, so those hold the
                // shown posting in either mode. In this branch the images wait for the download.
                string html = SyndicationItem.Summary;
                itemHtml_IDP = html;
                TxtItemTitle.Text = itemTitle_IDP = SyndicationItem.Title;
                TxtDatePosted.Text = itemDate_IDP = SyndicationItem.PostedDate;
                WebBrowser.NavigateToString(html);
            }

            button = (ApplicationBarIconButton)ApplicationBar.Buttons[3];
            // Button 3 moves forward. For example, with maxIndex 10 it is disabled at index 9,
            // since 9 >= 9, and enabled at index 8.
            if (currentIndex >= (maxIndex - 1))
            {
                button.IsEnabled = false;
            }
            else
            {
                button.IsEnabled = true;
            }

            button = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
            // Button 0 moves back and has nothing before index 0.
            if (currentIndex == 0)
            {
                button.IsEnabled = false;
            }
            else
            {
                button.IsEnabled = true;
            }

            // A new client is made for each fill, so several downloads can be in flight; the
            // UserState check in the handler keeps only the current one.
            WebClient webClient = new WebClient();
            webClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(webClient_DownloadStringCompleted);
            // The reply button stays in its last state until this completes; the handler sets it
            // from what the page holds. The link goes along, so a download for a posting that is
            // no longer shown is dropped.
            webClient.DownloadStringAsync(new Uri(itemLink, UriKind.RelativeOrAbsolute), itemLink);
        }

        private void ItemDetailsPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Any failure while filling is swallowed, leaving the page partly filled instead of
            // crashing on load.
            try
            {
                FillInTheDetailScreen();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the image addresses found inside the hosted-images table, or an empty list when
        /// there is no such table. The result is also kept in imagesList_IDP.
        /// </summary>
        private IEnumerable<Uri> GetImagesUri(string html)
        {
            List<Uri> imageList = new List<Uri>();

            // The character class has no quote inside the body, so a table containing a quoted
            // attribute beyond the allowed set does not match and yields no images.
            const string pOuterTable = @"(?:<table summary=""craigslist hosted images"">)[\n\s\w=<>""://.-]+(?:</table>)";
            const string pImageURI = @"(?:<img src="")([\n\s\w=<>://.-]+)(?:"")";
            Regex regEx;
            Match match;

            regEx = new Regex(pOuterTable);
            match = regEx.Match(html);

            // Only img tags inside the matched table are read, so images elsewhere in the page are
            // ignored.
            if (match.Success)
            {
                html = match.Value;
                regEx = new Regex(pImageURI);
                match = regEx.Match(html);
                while (match.Success)
                {
                    // Group 1 is the src text between the quotes.
                    imageList.Add(new Uri(match.Groups[1].Value, UriKind.RelativeOrAbsolute));
                    match = match.NextMatch();
                }
            }

            imagesList_IDP = imageList;
            return imageList;
        }

        /// <summary>
        /// Works out the reply route. A true result means a route exists: email then holds an
        /// EmailComposeTask, a plain reply string, or null with showBrowserForEmail set. A false
        /// result means none was found, and the caller disables reply.
        /// </summary>
        private bool GetEmail(string html, out object email)
        {
            email = null;

            try
            {
                // Finds the reply value on the line after "Date:". Group 2 is the text between
                // "Reply to: " and the next <br>.
                const string pValueMailTo = @"(?:Date: )(.+)(?:<br>\nReply to: )(.+)(?:<br>)";
                Regex regEx = new Regex(pValueMailTo);
                Match match = regEx.Match(html);
                // On success there are always three groups (the whole match plus two captures), so
                // the count test does not narrow the match.
                if (match.Success && match.Groups.Count == 3)
                {
                    string v = match.Groups[2].Value;
                    // A value that starts with an anchor carries a mailto href; any other value is
                    // taken as plain text.
                    bool isValue = v.StartsWith("<a href");
                    if (isValue)
                    {
                        const string pHref = @"(?:<a href="")([^""]+)";
                        regEx = new Regex(pHref);
                        match = regEx.Match(v);
                        if (match.Success)
                        {
                            v = match.Groups[1].Value;
                            // For example, "mailto:X?subject=S&amp;body=B" gives To X, Subject
                            // decode(S) and Body as the greeting plus decode(B). Greedy groups
                            // split at the last "?subject=" and "&amp;".
                            const string pValue = @"(?:mailto:)(.+)(?:\?subject=)(.+)&amp;(?:body=)(.+)";
                            regEx = new Regex(pValue);
                            match = regEx.Match(v);
                            if (match.Success && match.Groups.Count == 4)
                            {
                                itemEmail_IDP = match.Groups[1].Value;
                                email = new EmailComposeTask()
                                {
                                    To = match.Groups[1].Value,
                                    Subject = HttpUtility.UrlDecode(match.Groups[2].Value),
                                    Body = ("Hi, \n Is this still available?  \n") + HttpUtility.UrlDecode(match.Groups[3].Value)
                                };
                            }
                        }
                    }
                    else
                    {
                        // A plain string is returned in email; the handler then finds no compose
                        // task and disables reply.
                        email = v;
                    }
                    // True is returned whenever the Reply-to line matched, even if the href or
                    // mailto parse failed and email is still null.
                    return true;
                }
                
                // A "Reply To This Post" button means the reply form lives on the site, so the
                // browser is used instead of email.
                const string pReplyButton = @"(?:""Reply To This Post"")(.+)";
                regEx = new Regex(pReplyButton);
                match = regEx.Match(html);

                if (match.Success)
                {
                    showBrowserForEmail = true;
                    return true;
                }

                // Last fallback: any mailto link in the page. The body group stops at a quote so
                // that it does not run past the href attribute.
                const string p = @"(?:mailto:)(.+)(?:\?subject=)(.+)&amp;(?:body=)([^""]+)";

                regEx = new Regex(p);
                match = regEx.Match(html);
                if (match.Success && match.Groups.Count == 4)
                {
                    itemEmail_IDP = match.Groups[1].Value;
                    email = new EmailComposeTask()
                    {
                        To = match.Groups[1].Value,
                        Subject = HttpUtility.UrlDecode(match.Groups[2].Value),
                        Body = ("Hi, \n Is this still available?  \n") + HttpUtility.UrlDecode(match.Groups[3].Value)
                    };

                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                // A parse failure falls back to the browser, so reply stays available.
                showBrowserForEmail = true;
                return true;
            }
        }

        void webClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // A download started for an earlier posting finishes after the user has moved on; its
            // result is dropped here.
            if ((string)e.UserState != itemLink)
                return;
            if (e.Error == null)
            {
                string html = e.Result;
                // Images from the fetched page replace any parsed earlier from stored HTML.
                LBoxImages.ItemsSource = imageUriList = GetImagesUri(html);

                object email;
                ApplicationBarIconButton button = (ApplicationBarIconButton)ApplicationBar.Buttons[1];

                bool emailAcquired = GetEmail(html, out email);

                // The GetEmail result decides button 1: no route disables it, the browser route
                // enables it, and otherwise it is enabled only when a compose task was built.
                if(emailAcquired == false)
                {
                    button.IsEnabled = false;
                    return;
                }
                if(showBrowserForEmail == true)
                {
                    button.IsEnabled = true;
                    return;
                }

                respondEmail = email as EmailComposeTask;

                if(respondEmail != null)
                {
                    button.IsEnabled = true;
                }
                else
                {
                    button.IsEnabled = false;
                }
            }
            else
            {
                // A failed download hides the browser and shows the no-results message; the
                // buttons keep their previous states.
                WebBrowser.Visibility = Visibility.Collapsed;
                TxtNoResultsMessage.Visibility = Visibility.Visible;
            }

        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Dictionary Add throws on an existing key, so each key is removed before it is added.
            if (PhoneApplicationService.Current.State.ContainsKey("List"))
            {
                PhoneApplicationService.Current.State.Remove("List");
            }
            PhoneApplicationService.Current.State.Add("List", fullItemList);


            if (PhoneApplicationService.Current.State.ContainsKey("Index"))
            {
                PhoneApplicationService.Current.State.Remove("Index");
            }
            // Numbers are stored as strings; OnNavigatedTo reads them back with "as string" and
            // Convert.ToInt32.
            PhoneApplicationService.Current.State.Add("Index", currentIndex.ToString());


            if (PhoneApplicationService.Current.State.ContainsKey("maxIndex"))
            {
                PhoneApplicationService.Current.State.Remove("maxIndex");
            }
            PhoneApplicationService.Current.State.Add("maxIndex", maxIndex.ToString());

        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // When originUri is set, the link and index come only from the query string and saved
            // state is ignored. The link is URL-decoded to match how it was encoded.
            if(originUri != null)
                {
                itemLink = HttpUtility.UrlDecode(NavigationContext.QueryString["itemLink"]);
                currentIndex = Convert.ToInt32(NavigationContext.QueryString["SelectedIndex"]);
                return;
                
                }

            // The index must be restored before the list so that ElementAt below picks the right
            // item.
            if (PhoneApplicationService.Current.State.ContainsKey("Index"))
            {
                string s = PhoneApplicationService.Current.State["Index"] as string;
                if (!string.IsNullOrEmpty(s))
                {
                    Utils.Trace("***** in DetailsPage: OnNavigatedTo: Found index\t ( " + DateTime.Now.Ticks + " *****)");
                    currentIndex = Convert.ToInt32(s);
                }
            }

            if (PhoneApplicationService.Current.State.ContainsKey("maxIndex"))
            {
                string s = PhoneApplicationService.Current.State["maxIndex"] as string;
                if (!string.IsNullOrEmpty(s))
                {
                    Utils.Trace("***** in DetailsPage: OnNavigatedTo: Found maxIndex\t ( " + DateTime.Now.Ticks + " *****)");
                    maxIndex = Convert.ToInt32(s);
                }
            }

            if (PhoneApplicationService.Current.State.ContainsKey("List"))
            {
               // Without a saved "List" entry, SyndicationItem and itemLink keep whatever they
               // held before.
               var dataList = PhoneApplicationService.Current.State["List"] as IEnumerable<ItemDetailClass>;
               Utils.Trace("***** in DetailsPage: OnNavigatedTo: Found List\t ( " + DateTime.Now.Ticks + " *****)");
               fullItemList = dataList;
               SyndicationItem = fullItemList.ElementAt(currentIndex);
               itemLink = HttpUtility.UrlDecode(SyndicationItem.Links);

            }
        }

        private void BtnEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The tapped element's Tag must carry the compose task; any other Tag does
                // nothing, and exceptions are swallowed.
                EmailComposeTask email = (sender as FrameworkElement).Tag as EmailComposeTask;
                if (email != null)
                {
                    email.Show();
                }
            }
            catch (Exception)
            {
            }
        }

        void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The element's DataContext is one of the Uri items bound to LBoxImages.
            Uri selectedUri = (Uri) (sender as FrameworkElement).DataContext;
            // The image address is URL-encoded so that its own query characters survive inside the
            // url parameter.
            Uri imageLink = new Uri(string.Format("/ImagePage.xaml?url={0}", HttpUtility.UrlEncode(selectedUri.ToString())), UriKind.RelativeOrAbsolute);
            NavigationService.Navigate(imageLink);
        }

        private void ApplicationBarEmailButton_Click(object sender, EventArgs e)
        {
            // When the reply route is the web form, the posting itself opens in the browser
            // instead of an email.
            if(showBrowserForEmail)
            {
                WebBrowserTask browseTask = new WebBrowserTask();
                browseTask.URL = itemLink;
                browseTask.Show();
                return;
            }

            if(respondEmail != null)
                respondEmail.Show();
        }

        private void ApplicationBarShareEmailButton_Click(object sender, EventArgs e)
        {
            // The share email has no recipient, so the user picks one in the compose screen.
            string emailBody = "Hi, \n I think you might be interested in this.\n \n" + itemLink;

            EmailComposeTask email = new EmailComposeTask() { Body = emailBody, Subject = "Check this out..." };

            email.Show();
        }

        private void ApplicationBarShareSmsButton_Click(object sender, EventArgs e)
        {
            SmsComposeTask sms = new SmsComposeTask() { Body = "Check this out: " + itemLink };
            sms.Show();
        }

        private void ApplicationBarNextButton_Click(object sender, EventArgs e)
        {
            try
            {
                // In trial mode, index 21 is the last one reachable: tapping next there shows the
                // trial message. OK opens the store page, and both answers return without
                // advancing.
                if (Settings.isTrial && (currentIndex > 20))
                {
                    MessageBoxResult mr = MessageBox.Show(Settings.trialMessage, "Limited Trial", MessageBoxButton.OKCancel);
                    if (mr == MessageBoxResult.OK)
                    {
                        MarketplaceDetailTask mDetailTask = new MarketplaceDetailTask();
                        mDetailTask.Show();
                        return;
                    }
                    else return;
                }

                // The new index is written to state at once, not only in OnNavigatedFrom.
                currentIndex++;

                if (PhoneApplicationService.Current.State.ContainsKey("Index"))
                {
                    PhoneApplicationService.Current.State.Remove("Index");
                }
                PhoneApplicationService.Current.State.Add("Index", currentIndex.ToString());


                // The item and link are reloaded from whichever list the current mode walks, and
                // the fill below reads them.
                if (usePreSetValues == false)
                {
                    ItemDetailClass idc = fullItemList.ElementAt(currentIndex);
                    SyndicationItem = idc;
                    itemLink = HttpUtility.UrlDecode(idc.Links);
                }
                else
                {
                    BookmarkItem bookmarkItem = Bookmark.Items.ElementAt(currentIndex);
                    itemLink = HttpUtility.UrlDecode(bookmarkItem.Uri.ToString());
                    usePreSetValues = true;

                    itemTitle_IDP = bookmarkItem.Title;
                    itemHtml_IDP = bookmarkItem.Html;
                    itemEmail_IDP = bookmarkItem.Email;
                    itemDate_IDP = bookmarkItem.DatePosted;
                }

                // Old images are cleared so they are not shown under the new posting; in feed mode
                // only the download refills them.
                LBoxImages.ItemsSource = null;
                FillInTheDetailScreen();

                // Enabled for the new posting, except in bookmark mode, where the fill keeps it
                // disabled.
                ApplicationBarIconButton button = (ApplicationBarIconButton)ApplicationBar.Buttons[2];
                button.IsEnabled = !usePreSetValues;

                // Next slides left and previous slides right, giving a sense of direction.
                TransitionElement te = TransitionElement("SlideLeftFadeIn");
                var currentPage = (PhoneApplicationPage)((PhoneApplicationFrame)Application.Current.RootVisual).Content;
                ITransition transition = te.GetTransition(currentPage);

                // The transition is stopped on completion so that it does not keep holding the
                // page's animated state.
                transition.Completed += (object c, EventArgs d) =>
                {
                    transition.Stop();
                };
                transition.Begin();
            }
            catch (Exception)
            {
            }
        }

        private void ApplicationBarBookmarkButton_Click(object sender, EventArgs e)
        {
            Bookmark.Add(new Uri(itemLink, UriKind.RelativeOrAbsolute));
            ApplicationBarIconButton button = (ApplicationBarIconButton)ApplicationBar.Buttons[2];
            button.IsEnabled = false;
        }

        private void ApplicationBarPrevButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Button 0 is disabled at index 0, so going below 0 is prevented only through the
                // button state set by the fill.
                currentIndex--;

                if (PhoneApplicationService.Current.State.ContainsKey("Index"))
                {
                    PhoneApplicationService.Current.State.Remove("Index");
                }
                PhoneApplicationService.Current.State.Add("Index", currentIndex.ToString());


                if (usePreSetValues == false)
                {
                    ItemDetailClass idc = fullItemList.ElementAt(currentIndex);
                    SyndicationItem = idc;
                    itemLink = HttpUtility.UrlDecode(idc.Links);
                }
                else
                {
                    BookmarkItem bookmarkItem = Bookmark.Items.ElementAt(currentIndex);
                    itemLink = HttpUtility.UrlDecode(bookmarkItem.Uri.ToString());
                    usePreSetValues = true;

                    itemTitle_IDP = bookmarkItem.Title;
                    itemHtml_IDP = bookmarkItem.Html;
                    itemEmail_IDP = bookmarkItem.Email;
                    itemDate_IDP = bookmarkItem.DatePosted;
                }

                LBoxImages.ItemsSource = null;
                FillInTheDetailScreen();

                ApplicationBarIconButton button = (ApplicationBarIconButton)ApplicationBar.Buttons[2];
                // Same rule as in the next handler: the bookmark button is enabled for feed items
                // and disabled in bookmark mode.
                button.IsEnabled = !usePreSetValues;

                TransitionElement te = TransitionElement("SlideRightFadeIn");
                var currentPage = (PhoneApplicationPage)((PhoneApplicationFrame)Application.Current.RootVisual).Content;
                ITransition transition = te.GetTransition(currentPage);

                transition.Completed += (object c, EventArgs d) =>
                {
                    transition.Stop();
                };
                transition.Begin();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds a slide transition from a mode name.
        /// </summary>
        private TransitionElement TransitionElement(string mode)
        {
            // The parse is case-sensitive, so the name must match a SlideTransitionMode member
            // exactly; any other name throws.
            SlideTransitionMode slideMode = (SlideTransitionMode)Enum.Parse(typeof(SlideTransitionMode), mode, false);
            TransitionElement te = new SlideTransition()
            {
                Mode = slideMode
            };
            return te;
        }

        private void ImageLBoxItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectedIndex = LBoxImages.SelectedIndex;

            // SelectedIndex is -1 when nothing is selected, for example after ItemsSource is reset
            // to null, so no navigation happens then.
            if (selectedIndex != -1)
            {
                // Only the index is passed, unlike the tap handler, which passes the image
                // address.
                Uri imageLink = new Uri(string.Format("/ImagePage.xaml?index={0}", selectedIndex), UriKind.RelativeOrAbsolute);
                NavigationService.Navigate(imageLink);
            }
        }

        private void ApplicationBarBrowserViewMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the posting's address in the phone browser, whatever the reply route is.
            WebBrowserTask wbt = new WebBrowserTask();
            wbt.URL = itemLink;
            wbt.Show();
        }

    }
    

}
