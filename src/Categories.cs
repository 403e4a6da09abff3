/*
 * Provides shared static state: a cached list of housing categories read from a CSV mapping,
 * parsing of a product search feed in XML, plain result holders, and a persisted search history
 * capped in length. CategoriesHousing reads its rows once and answers lookups by name or by search
 * key. ShopwiseSearch keeps its query and results in static fields. A caller sets searchString,
 * fetches the response for CreateShopwiseUri, and passes the body to parseSearchResults.
 * SearchHistory keeps an observable list and an XML document in the same order, loads them from
 * isolated storage in its static constructor, and saves after each change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO.IsolatedStorage;
using System.Xml.Linq;
using System.IO;

namespace Craigslist
{
    public static class CategoriesHousing
    {
        /// <summary>
        /// Holds the lazy iterator returned by Load, not a materialized list, so every enumeration
        /// builds fresh Category objects from the cached CSV rows.
        /// </summary>
        static IEnumerable<Category> Items;
        /// <summary>
        /// Raw CSV rows, read on the first enumeration and reused by every later one.
        /// </summary>
        static IList<IList<string>> itemsList = null;

        public static IEnumerable<Category> Get()
        {
            if (Items == null)
                Items = Load();
            return Items;
        }
        /// <summary>
        /// Returns the first category whose Name matches exactly, with case counting, or null when
        /// none matches.
        /// </summary>
        public static Category Get(string name)
        {
            return Get().Where(c => c.Name == name).FirstOrDefault();
        }
        /// <summary>
        /// Reverse lookup that maps a search key back to its display name, or returns null if no
        /// category uses that key.
        /// </summary>
        public static string GetCategoryNameBySearchKey(string searchKey)
        {
            return Get().Where(c => c.SearchKey == searchKey).Select(c => c.Name).FirstOrDefault();
        }
        static IEnumerable<Category> Load()
        {
            if (itemsList == null)
                itemsList = CSVReader.Read("house_categories_mapping.csv");
            
            foreach (var row in itemsList)
            {
                // Each row needs at least two columns, or the indexing throws when this item is
                // reached.
                yield return new Category(row[0], row[1]);
            }
        }
    }

    public static class ShopwiseSearch
    {
        /// <summary>
        /// Must be set before CreateShopwiseUri is called; it is URL-encoded into the searchterm
        /// parameter, so spaces and symbols reach the query string encoded.
        /// </summary>
        public static string searchString;
        /// <summary>
        /// Shared result list, created once in the static constructor and refilled by each
        /// parseSearchResults call; callers read the same instance after every parse.
        /// </summary>
        public static List<ProductResults> prodList;

        static ShopwiseSearch()
        {
            prodList = new List<ProductResults>();
        }

        public static string CreateShopwiseUri()
        {
            return string.Format("http://shop-search.example/shopcom_keysrch.php?searchterm={0}", System.Net.HttpUtility.UrlEncode(searchString));
        }

        public static void parseSearchResults(string data)
        {
            try
            {
                // Cleared first, so a failed parse leaves only the products read before the error,
                // or none.
                prodList.Clear();

                // Every element lookup must carry this namespace; a bare element name would match
                // nothing in the feed.
                XNamespace ns = "urn:types.partner.api.shopping.com";
                string reviewGifUrl = "";

                var oDoc = XDocument.Parse(data);

                var products = from product in oDoc.Descendants(ns + "product")
                               select product;
                foreach (var product in products)
                {
                    reviewGifUrl = "";
                    string title = product.Element(ns + "name").Value;
                    string shortDesc = "";

                    if (product.Element(ns + "shortDescription") != null)
                        shortDesc = product.Element(ns + "shortDescription").Value;

                    XElement rating = product.Element(ns + "rating");
                    if (rating != null)
                    {
                        var items = rating.Descendants(ns + "sourceURL");
                        if (items != null && items.Count() > 0)
                        {
                            reviewGifUrl = items.First().Value;
                        }
                    }
                    // A product with no rating sourceURL gets a fixed default star image, so
                    // reviewGifURL is never left empty.
                    if (reviewGifUrl == "")
                        reviewGifUrl = "http://img.shopping.com/sc/pr/sdc_stars_sm_0.gif";

                    var sourceUrls = from sourceUrl in product.Descendants(ns + "sourceURL")
                                     select sourceUrl;
                    // Takes the first sourceURL anywhere under the product in document order. A
                    // product with none makes First throw, and the catch below then drops this
                    // product and all later ones.
                    string imgSrc = sourceUrls.First().Value;
                    // The explicit string cast yields null instead of throwing when the id
                    // attribute is absent.
                    string prodId = (string)product.Attribute("id");

                    ProductResults o = new ProductResults
                    {
                        Name = title,
                        ImageSource = imgSrc,
                        shortDescription = shortDesc,
                        reviewGifURL = reviewGifUrl,
                        ProductID = prodId
                    };
                    prodList.Add(o);
                }
            }
            catch (Exception)
            {
                // Any parse error ends the method without signalling; callers can judge the
                // outcome only from what prodList contains.
                return;
            }
        }
    }

    public class ImageResults
    {
        public string Username { get; set; }

        public string Message { get; set; }

        public string ImageSource { get; set; }
    }

    /// <summary>
    /// One entry of prodList, filled field by field in parseSearchResults.
    /// </summary>
    public class ProductResults
    {
        public string Name { get; set; }

        public string ProductID { get; set; }
        public string ImageSource { get; set; }

        public string shortDescription { get; set; }

        public string reviewGifURL { get; set; }
    }

    public class Thumbnails
    {
        public string Username { get; set; }

        public string Message { get; set; }

        public string ImageSource { get; set; }
    }

    public static class SearchHistory
    {
        /// <summary>
        /// ItemColl and the child elements of XDoc.Root are kept in the same order, newest first,
        /// so trimming by position removes matching entries from both.
        /// </summary>
        static ObservableCollection<SearchHistoryItem> ItemColl;
        static XDocument XDoc;
        static string Filename = "search_history.xml";

        /// <summary>
        /// Read-only view over ItemColl, so callers see changes but only Add and the trimming step
        /// can modify the history.
        /// </summary>
        public static ReadOnlyObservableCollection<SearchHistoryItem> Items { get; private set; }
        public static void Add(Uri uri)
        {
            // A history length of zero or less turns recording off.
            if (Settings.SearchHistoryLength > 0)
            {
                var uriAnkerItem = ItemColl.FirstOrDefault() != null ? ItemColl.FirstOrDefault().Uri : null;
                // Skips the entry when it equals the newest one, compared as strings ignoring case
                // in the current culture; adding the same search twice in a row stores it once.
                if (uriAnkerItem == null ||
                       string.Compare(uri.ToString(), uriAnkerItem.ToString(), StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    ItemColl.Insert(0, new SearchHistoryItem(uri));
                    XDoc.Root.AddFirst(new XElement("uri") { Value = uri.ToString() });
                    // Example: with a limit of 3 and 3 stored items, the insert makes 4, and the
                    // oldest entry is removed from both the list and the XML before saving.
                    RemoveExceedingItems();
                    Save();
                }
            }
        }

        static SearchHistory()
        {
            // Load must run first because it creates ItemColl, which the read-only wrapper wraps.
            Load();

            Items = new ReadOnlyObservableCollection<SearchHistoryItem>(ItemColl);

            Settings.SearchHistoryLengthChanged += Settings_SearchHistoryLengthChanged;
        }

        static void Load()
        {
            var isoFile = IsolatedStorageFile.GetUserStoreForApplication();
            if (!isoFile.FileExists(Filename))
            {
                // A missing file is created with an empty items root, so the first run leaves a
                // readable file for later loads.
                using (var stream = isoFile.OpenFile(Filename, FileMode.Create, FileAccess.ReadWrite))
                {
                    XDoc = new XDocument(new XElement("items"));
                    XDoc.Save(stream);
                }
            }
            else
            {
                using (var stream = isoFile.OpenFile(Filename, FileMode.Open, FileAccess.Read))
                {
                    XDoc = XDocument.Load(stream);
                }
            }

            ItemColl = new ObservableCollection<SearchHistoryItem>();
            // Each element under the root becomes a relative Uri in file order, which keeps the
            // newest-first order.
            foreach (var item in from i in XDoc.Root.Descendants()
                                 select new Uri(i.Value, UriKind.Relative))
            {
                ItemColl.Add(new SearchHistoryItem(item));
            }
        }

        static bool RemoveExceedingItems()
        {
            // Removes entries from the end, which holds the oldest ones, and returns true only
            // when something was removed so callers can skip a save.
            int diff = ItemColl.Count - Settings.SearchHistoryLength;
            if (diff > 0)
            {
                for (; diff > 0; diff--)
                {
                    ItemColl.RemoveAt(ItemColl.Count - 1);
                    XDoc.Root.Elements().Last().Remove();
                }

                return true;
            }

            return false;
        }

        static void Save()
        {
            var isoFile = IsolatedStorageFile.GetUserStoreForApplication();
            // FileMode.Create truncates the existing file, so the whole document is rewritten on
            // each save.
            using (var stream = isoFile.OpenFile(Filename, FileMode.Create, FileAccess.ReadWrite))
            {
                XDoc.Save(stream);
            }
        }

        /// <summary>
        /// A lower limit takes effect at once; a higher limit changes nothing until more items are
        /// added.
        /// </summary>
        static void Settings_SearchHistoryLengthChanged(object sender, EventArgs e)
        {
            if (RemoveExceedingItems())
                Save();
        }
    }
}
