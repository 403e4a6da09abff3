/*
 * User control that lists search history entries, shows a message while the list is empty, and
 * lets the user edit and save the history length setting. It subscribes to the history
 * collection's change notifications so the empty message follows adds and removes. The host must
 * set NavigationService before an item is tapped, because a selection navigates to the entry's
 * stored URI.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Craigslist
{

    public partial class SearchHistoryControl : UserControl
    {
        public SearchHistoryControl()
        {
            InitializeComponent();

            // The cast below throws if the collection does not implement INotifyCollectionChanged.
            var coll = SearchHistory.Items;
            ((System.Collections.Specialized.INotifyCollectionChanged)coll).CollectionChanged += SearchHistoryControl_CollectionChanged;

            this.LBoxItems.ItemsSource = SearchHistory.Items;
            
            UpdateNoItemsMessage();

            this.TxtHistoryLength.Text = Settings.SearchHistoryLength.ToString();
            this.TxtHistoryLength.TextChanged += TxtHistoryLength_TextChanged;
        }
        
        void SearchHistoryControl_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateNoItemsMessage();
        }

        private void UpdateNoItemsMessage()
        {
            this.TxtNoResultsMessage.Visibility = SearchHistory.Items.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        public NavigationService NavigationService
        {
            get;
            set;
        }

        void LBoxItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var value = (SearchHistoryItem)e.AddedItems[0];
                NavigationService.Navigate(value.Uri);
                // Clearing the selection lets the same entry be tapped again; this raises
                // SelectionChanged again with no added items, and the Count check ignores that
                // event.
                this.LBoxItems.SelectedItem = null;
            }
        }

        private void BtnSaveHistoryLength_Click(object sender, RoutedEventArgs e)
        {
            // TextChanged shows the button only when the text parses, so the text is expected to
            // be numeric here.
            Settings.SearchHistoryLength = int.Parse(this.TxtHistoryLength.Text);
            Settings.Save();
            this.BtnSaveHistoryLength.Visibility = Visibility.Collapsed;
        }

        private void TxtHistoryLength_TextChanged(object sender, TextChangedEventArgs e)
        {
            int result;
            // Example: with a saved length of 10, the text "12" shows the Save button, while "10"
            // or "abc" hides it.
            if (int.TryParse(this.TxtHistoryLength.Text, out result))
                this.BtnSaveHistoryLength.Visibility = result == Settings.SearchHistoryLength ? Visibility.Collapsed : Visibility.Visible;
            else
                this.BtnSaveHistoryLength.Visibility = Visibility.Collapsed;
        }

        private void TxtHistoryLength_LostFocus(object sender, RoutedEventArgs e)
        {
            int result;
            // Text that does not parse is replaced with the saved value when focus leaves, so the
            // box holds a valid number after editing.
            if (!int.TryParse(this.TxtHistoryLength.Text, out result))
                this.TxtHistoryLength.Text = Settings.SearchHistoryLength.ToString();
        }
    }
}
