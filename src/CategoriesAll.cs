using System.Collections.Generic;
using System.Linq;

namespace Craigslist
{
    public static class CategoriesAll
    {	
    	// CSV file rows
        static IList<IList<string>> itemsList = null;
    	/// <summary>
    	/// Lazily loaded enumerable; because Load is an iterator, each enumeration builds new
    	/// Category objects from the cached rows.
    	/// </summary>
    	static IEnumerable<Category> Items;
        
        /// <summary>Get all the items in the collection.</summary>
        public static IEnumerable<Category> Get()
        {
            if (Items == null) Items = Load();
            return Items;
        }

        /// <summary>Get the item with the given name.</summary>
        public static Category Get(string name)
        {
            var items = Get();
            return items.Where(c => c.Name == name).FirstOrDefault();
        }

        /// <summary>Get the name of the item value given by searchKey</summary>
        public static string GetCategoryNameBySearchKey(string searchKey)
        {
            var items = Get();
            return (from c in items where c.SearchKey == searchKey select c.Name).FirstOrDefault();
        }

        /// <summary>
        /// Each row needs at least two columns (name, search key) or indexing throws when
        /// enumerated. The CSV is read on first enumeration, not when Get is called.
        /// </summary>
        static IEnumerable<Category> Load()
        {
            if (itemsList == null) itemsList = CSVReader.Read("all_categories_mapping.csv");

            foreach (var row in itemsList)
            {
                yield return new Category(row[0], row[1]);
            }
        }

    }
}
