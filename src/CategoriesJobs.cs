/*
 * Serves job categories read from a CSV mapping file, with lookups by name and by search key. Get
 * caches the enumerable returned by Load, but Load is an iterator. Each enumeration therefore
 * builds new Category objects, from the first two columns of each row. The file is read when the
 * first enumeration starts, and its rows are then kept in itemsList and reused.
 */
using System.Collections.Generic;
using System.Linq;

namespace Craigslist
{
    public static class CategoriesJobs
    {
        private static IEnumerable<Category> Items;

        public static IEnumerable<Category> Get()
        {
            if (Items == null)
            {
                Items = Load();
            }
            return Items;
        }

        public static Category Get(string name)
        {
            var items = CategoriesJobs.Get();

            // Returns null when no category matches. Names are compared with exact, case-sensitive
            // string equality.
            return items.Where(c => c.Name == name).FirstOrDefault();
        }

        public static string GetCategoryNameBySearchKey(string searchKey)
        {
            var items = CategoriesJobs.Get();

            return items.Where(c => c.SearchKey == searchKey).Select(c => c.Name).FirstOrDefault();
        }

        static IList<IList<string>> itemsList = null;

        private static IEnumerable<Category> Load()
        {
            if (itemsList == null) 
            {
                itemsList = CSVReader.Read("jobs_categories_mapping.csv");
            }

            foreach (var row in itemsList)
            {
                yield return new Category(row[0], row[1]);
            }
        }
    }
}
