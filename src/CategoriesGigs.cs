/*
 * Loads the gig category list lazily from a CSV mapping file and looks up a category by its name,
 * or a category name by its search key.
 */
using System.Collections.Generic;
using System.Linq;

namespace Craigslist
{
    public static class CategoriesGigs
    {
        /// <summary>
        /// Holds the deferred iterator that Load returns, not a materialized list; each enumeration
        /// reruns Load, which reuses itemsList so the CSV is read only once.
        /// </summary>
        private static IEnumerable<Category> Items;

        public static IEnumerable<Category> Get()
        {
            if (Items == null)
                Items = Load();

            return Items;
        }

        public static Category Get(string name)
        {
            var values = Get();
            // Returns null when no category matches; if names repeat, the first row wins.
            return values.Where(c => c.Name == name).FirstOrDefault();
        }

        public static string GetCategoryNameBySearchKey(string searchKey)
        {
            var values = Get();
            return values.Where(c => c.SearchKey == searchKey).Select(c => c.Name).FirstOrDefault();
        }
        private static IEnumerable<Category> Load()
        {
            if (itemsList == null)
                itemsList = CSVReader.Read(@"gigs_categories_mapping.csv");
            foreach (var row in itemsList)
            {
                yield return new Category(row[0], row[1]);//name, key
            }
        }

        static IList<IList<string>> itemsList = null;

    }
}
