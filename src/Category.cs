/*
 * Pairs a display name with the key used to identify the category in searches and lookups.
 */
namespace Craigslist
{
    public class Category
    {
        public Category(string name, string searchKey)
        {
            Name = name;
            SearchKey = searchKey;
        }

        public string Name { get; private set; }
        public string SearchKey { get; private set; }
    }
}
