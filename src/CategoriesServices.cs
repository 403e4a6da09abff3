/*
 * Supplies the service categories from a CSV mapping as Category objects, and finds one by name or
 * a name by its search key.
 */
using System.Collections.Generic;
using System.Linq;

namespace Craigslist
{
    public static class CategoriesServices
    {
        private static IEnumerable<Category> Items;
        private static IList<IList<string>> itemsList = null;

        public static IEnumerable<Category> Get()
        {
            return Items ?? (Items = Load());
        }

        public static Category Get(string name)
        {
            var cats = Get();
            return cats.Where(c => c.Name == name).FirstOrDefault();
        }

        public static string GetCategoryNameBySearchKey(string searchKey)
        {
            var cats = Get();
            // If several rows share the search key, the first one's name wins; no match yields
            // null.
            return cats
                .Where(c => c.SearchKey == searchKey)
                .Select(c => c.Name).FirstOrDefault();
        }

        private static IEnumerable<Category> Load()
        {
            if (itemsList == null)
            {
                // Because Load is an iterator, this read happens on the first enumeration, not
                // when Get() is first called.
                itemsList = CSVReader.Read("services_categories_mapping.csv");
            }

            foreach (var row in itemsList)
            {
                yield return new Category(row[0], row[1]);
            }
        }
    }
}
