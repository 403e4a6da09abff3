/*
 * Shows the saved bookmarks in a list and lets the user open, remove and cap them. The list binds
 * directly to the read-only bookmark collection, and that collection's change events keep the
 * empty-list message in step. Opening an item fills static fields on the details page before
 * navigating: the item list, the current item, its fields and the page to return to. A text box
 * edits the stored bookmark list length, and its save button shows only while the entry is a valid
 * new number.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;

namespace Craigslist
{
    public partial class BookmarkControl : UserControl
    {
        /// <summary>
        /// Must be set by the hosting page before an item is tapped, since a user control has no
        /// navigation service of its own.
        /// </summary>
        public NavigationService NavigationService { get; set; }

        public BookmarkControl()
        {
            InitializeComponent();

            ReadOnlyObservableCollection<BookmarkItem> items = Bookmark.Items;
            ((INotifyCollectionChanged)items).CollectionChanged += new NotifyCollectionChangedEventHandler(BookmarkControl_CollectionChanged);

            LBoxItemsBookmark.ItemsSource = Bookmark.Items;


            // Upper bound for paging through items on the details page, equal to the bookmark
            // count at construction.
            ItemDetailsPage.maxIndex = Bookmark.Items.Count;

            // Update the visibility of the NoResultsMessage
            UpdateNoItemsMessage();

            //set bookmark length
            TxtHistoryLength.Text = Settings.BookmarkListLength.ToString();
            TxtHistoryLength.TextChanged += TxtHistoryLength_TextChanged;


            // The snapshot is built here and again on each tap, so a bookmark removed in between
            // does not shift the indexes.
            List<ItemDetailClass> list = new List<ItemDetailClass>();
            ItemDetailClass itm;
            foreach (BookmarkItem b in Bookmark.Items)
            {
                itm = new ItemDetailClass();
                itm.Links = b.Uri.ToString();
                itm.Title = b.Title;
                itm.Summary = b.Html;
                itm.PostedDate = b.DatePosted;
                list.Add(itm);
            }

            ItemDetailsPage.fullItemList = list;
            ItemDetailsPage.usePreSetValues = false;

        }

        private void BookmarkControl_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateNoItemsMessage();
        }

        private void UpdateNoItemsMessage()
        {
            ReadOnlyObservableCollection<BookmarkItem> items = Bookmark.Items;
            TxtNoResultsMessage.Visibility = items.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        private void LBoxItemsBookmark_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

            if (e.AddedItems.Count > 0)
            {
                BookmarkItem fav = (BookmarkItem)e.AddedItems[0];

                // Taken again from the bookmarks, so that fullItemList has the same order and count
                // as the list box.
                ItemDetailsPage.fullItemList = Bookmark.Items.Select(b => new ItemDetailClass { Links = b.Uri.ToString(), Title = b.Title, Summary = b.Html, PostedDate = b.DatePosted }).ToList();
                ItemDetailsPage.maxIndex = Bookmark.Items.Count;
                // SelectedIndex lines up with the rebuilt list because both come from the same
                // bookmark order; for example, tapping the third row picks element 2.
                ItemDetailsPage.SyndicationItem = ItemDetailsPage.fullItemList.ElementAt(LBoxItemsBookmark.SelectedIndex);
                ItemDetailsPage.itemTitle_IDP = fav.Title;
                ItemDetailsPage.itemHtml_IDP = fav.Html;
                ItemDetailsPage.itemEmail_IDP = fav.Email;
                ItemDetailsPage.itemDate_IDP = fav.DatePosted;
                ItemDetailsPage.originUri = new Uri("/FavroiteBrowse.xaml", UriKind.Relative);

                // The bookmark link and its row index also go in the query string, alongside the
                // static fields set above.
                Uri uri = new Uri(String.Format("/ItemDetailsPage.xaml?itemLink={0}&SelectedIndex={1}", fav.Uri, LBoxItemsBookmark.SelectedIndex), UriKind.Relative);

                NavigationService.Navigate(uri);

                // Clearing the selection lets the same row be tapped again; the change event this
                // raises has no added items and is skipped by the check above.
                LBoxItemsBookmark.SelectedItem = null;

            }
        }

        private void BtnSaveHistoryLength_Click(object sender, RoutedEventArgs e)
        {
            Settings.BookmarkListLength = int.Parse(TxtHistoryLength.Text);
            Settings.Save();
            BtnSaveHistoryLength.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the save button only when the text parses and differs from the stored length: with
        /// 20 stored, typing 25 shows it, while 20 or abc hides it.
        /// </summary>
        private void TxtHistoryLength_TextChanged(object sender, TextChangedEventArgs e)
        {
            int result = -1;
            if (int.TryParse(TxtHistoryLength.Text, out result))
            {
                BtnSaveHistoryLength.Visibility = result == Settings.BookmarkListLength ?
                 System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }
            else
            {
                BtnSaveHistoryLength.Visibility = System.Windows.Visibility.Collapsed;              
            }
        }

        /// <summary>
        /// Restores the stored length when focus leaves the box with text that is not a whole
        /// number.
        /// </summary>
        private void TxtHistoryLength_LostFocus(object sender, RoutedEventArgs e)
        {
            int result = -1;
            if (!int.TryParse(TxtHistoryLength.Text, out result))
            {
               TxtHistoryLength.Text = Settings.BookmarkListLength.ToString();
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag carries the bookmark it belongs to; removal is by link string,
            // and the resulting collection change updates the empty-list message.
            BookmarkItem bookmark = (BookmarkItem)((sender as MenuItem).Tag);
            if (bookmark != null)
            {
                Bookmark.Remove(bookmark.Uri.ToString());
            }
        }

    }
}
