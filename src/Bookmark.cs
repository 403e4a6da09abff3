/*
 * Keeps a list of bookmarks in memory and in an XML file in isolated storage, with the newest
 * entry first in both. The static constructor loads the file, or creates it with an empty items
 * root, then exposes the list read-only and subscribes to changes of the list-length setting. Add
 * and Remove change the in-memory collection and the XML document together and then save. Because
 * removal deletes an XML element by its position, the collection and the XML children must stay in
 * the same order. When the length setting shrinks, the oldest entries are trimmed from the end of
 * both and the file is saved again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Xml.Linq;
using System.Collections.ObjectModel;

namespace Craigslist
{
    public static class Bookmark
    {
        /// <summary>
        /// Working list, newest first; its positions match the item elements under XDoc's root,
        /// which Remove and RemoveExceedingItems rely on.
        /// </summary>
        private static ObservableCollection<BookmarkItem> ItemBMColl;
        /// <summary>
        /// In-memory copy of the stored file; every change is applied here first and then written
        /// out whole by Save.
        /// </summary>
        private static XDocument XDoc;
        public static ReadOnlyObservableCollection<BookmarkItem> Items { get; private set; }
        private static string Filename = "Bookmark_list.xml";

        /// <summary>
        /// Returns true only when a new entry was inserted and saved; it returns false when the
        /// list is full, when the length setting is 0, or when the uri equals the newest entry.
        /// </summary>
        public static bool Add(Uri uri)
        {
            if (CheckListExceeded())
            {
                MessageBox.Show("Cannot add to bookmark. Max length reached. Delete something before adding a new one.", "Max Bookmark length reached", MessageBoxButton.OK);
                return false;
            }
            if (Settings.BookmarkListLength > 0) // if setting is currently not 0
            { 
                // make sure b4 adding to add only new items
                Uri firstElm = ItemBMColl.FirstOrDefault() == null ? null : ItemBMColl.FirstOrDefault().Uri;
                if (firstElm == null || String.Compare(uri.ToString(), firstElm.ToString(), StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    Console.WriteLine("Count:{0}", ItemBMColl.Count);
                    // The entry's details come from ItemDetailsPage's static fields, so they must
                    // hold the values for this uri when Add is called.
                    ItemBMColl.Insert(0, new BookmarkItem(uri, ItemDetailsPage.itemTitle_IDP, ItemDetailsPage.itemHtml_IDP, ItemDetailsPage.itemDate_IDP, ItemDetailsPage.itemEmail_IDP));
                    Console.WriteLine("Count:{0}", ItemBMColl.Count);
                    // Inserting at the front of both the collection and the XML keeps their
                    // positions aligned; the child order here differs from the constructor's
                    // argument order, which Load tolerates because it reads the children by name.
                    XDoc.Root.AddFirst(new XElement("item",
                        new XElement("uri", uri.ToString()),
                        new XElement("title", ItemDetailsPage.itemTitle_IDP),
                        new XElement("html", ItemDetailsPage.itemHtml_IDP),
                        new XElement("email", ItemDetailsPage.itemEmail_IDP),
                        new XElement("date", ItemDetailsPage.itemDate_IDP)));
                    Save();
                    return true;
                }
            }
            return false;
        }
        
        // For blocking the settings pressure
        private static bool CheckListExceeded()
        {
            int itemslefttoadd = Settings.BookmarkListLength - ItemBMColl.Count;
            
            // With a length of 10 and 10 or more items, nothing more is added. A length of 0 with
            // no items also counts as full, so Add shows the message.
            if (itemslefttoadd <= 0)
                return true;

            return false;
        }
        
        /// <summary>
        /// Matches ignoring case, removes the first match from the collection and the XML element
        /// at the same position, then saves; returns false when nothing matches.
        /// </summary>
        public static bool Remove(string uri)
        {
            int index = 0;
            foreach (var item in ItemBMColl)
            {
                // Make sure we are only removing one item
                if (String.Compare(uri, item.Uri.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // Returning right after the removal keeps the foreach from moving on over the
                    // changed collection, which would throw.
                    ItemBMColl.Remove(item);
                    XDoc.Root.Elements().ElementAt(index).Remove();
                    Save();
                    return true;
                }
                index += 1;
            }
            return false;



        }

        /// <summary>
        /// Runs once before the class is first used; Load must come first because it creates
        /// ItemBMColl, which Items wraps.
        /// </summary>
        static Bookmark()
        {
            Load();
            Items = new ReadOnlyObservableCollection<BookmarkItem>(ItemBMColl);
            Settings.BookmarkListLengthChanged += new EventHandler(Settings_BookmarkListLengthChanged);
        }

        private static void Load()
        {
            // Load from isolated storage.
            IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication();
            // The first run writes an empty items root, so later loads and saves always find a
            // root element.
            if (!file.FileExists(Filename))
            {
                using (var stream = file.OpenFile(Filename, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    XDoc = new XDocument(new XElement("items"));
                    XDoc.Save(stream);
                }
            }
            else
            {
                using (var stream = file.OpenFile(Filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    XDoc = XDocument.Load(stream);
                }
            }

            ItemBMColl = new ObservableCollection<BookmarkItem>();
            // Every item needs uri, title, html, email and date children, because Element returns
            // null for a missing one and reading Value then throws; the uri must also be absolute
            // for new Uri to accept it.
            foreach (var item in XDoc.Root.Descendants("item"))
            {
                string uri = item.Element("uri").Value;
                string title = item.Element("title").Value;
                string html = item.Element("html").Value;
                string email = item.Element("email").Value;
                string date = item.Element("date").Value;               
                Uri furl = new Uri(uri);
                
                ItemBMColl.Add(new BookmarkItem(furl, title, html, date, email)); 
            }
        }

        /// <summary>
        /// If the items exceeded the list length. Remove some items from the end.       
        /// </summary>
        /// <returns>true if we removed or not</returns>
        private static bool RemoveExceedingItems()
        {
            // Example: with 8 items and a new length of 5 this gives 3, so the last 3 entries, the
            // oldest since Add inserts at the front, leave both lists; a length at or above the
            // count removes nothing.
            int numberOfItemsToRemove = ItemBMColl.Count - Settings.BookmarkListLength;

            if (numberOfItemsToRemove > 0)
            {
                while (numberOfItemsToRemove > 0)
                {
                    ItemBMColl.RemoveAt(ItemBMColl.Count - 1);
                    XDoc.Root.Elements("item").Last().Remove();
                    numberOfItemsToRemove -= 1;
                }
                return true;
            }
            return false;
        }

        private static void Save()
        {
            IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication();
            // FileMode.Create truncates an existing file, so each save replaces the whole stored
            // list.
            using (var stream = file.OpenFile(Filename, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                XDoc.Save(stream);
            }
        }

        private static void Settings_BookmarkListLengthChanged(object sender, EventArgs e)
        {
            // The file is only rewritten when trimming actually removed something.
            if (RemoveExceedingItems())
                Save();
        }
    }
}
