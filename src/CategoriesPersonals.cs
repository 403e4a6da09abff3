/*
 * Loads the personals categories from a CSV mapping file and answers lookups by category name or
 * by search key. Items caches the lazy iterator from Load, not a finished list, so each
 * enumeration builds new Category objects from the parsed rows kept in itemsList.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;
using System.ServiceModel.Syndication;
using Microsoft.Phone.Controls;
using System.ComponentModel; 
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Xml.Serialization;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
 
namespace Craigslist
{
    public static class CategoriesPersonals
    {
        static IEnumerable<Category> Items;

        public static IEnumerable<Category> Get()
        {
            if (Items == null)
                Items = Load();
            return Items;
        }

        public static Category Get(string name)
        {
            var items = Get();
            // Returns null when no category has this name; with duplicate names the first row
            // wins.
            return items.Where(c => (c.Name == name)).FirstOrDefault();
        }

        public static string GetCategoryNameBySearchKey(string searchKey)
        {
            var items = Get();
            // Returns null when no category has this search key.
            return items.Where(c => (c.SearchKey == searchKey)).Select(c => c.Name).FirstOrDefault();
        }

        static IEnumerable<Category> Load()
        {
            // The CSV file is parsed on the first enumeration and the rows are reused afterwards.
            if (itemsList == null)
                itemsList = CSVReader.Read("personals_categories_mapping.csv");
            foreach (var row in itemsList)
            {

                // Each row must have at least two columns.
                yield return new Category(row[0], row[1]);

            }
        }

        static IList<IList<string>> itemsList = null;
    }
}
