/*
 * Keeps an XML cache document in the application's isolated storage: on first use of the class it
 * loads cache.xml, or creates that file with an empty items root when it is absent.
 */
using System.Xml.Linq;
using System.IO.IsolatedStorage;
using System.IO;

namespace Craigslist
{
    public static class ItemCache
    {
        private static XDocument XDoc;

        /// <summary>
        /// A static constructor runs once, before the first access to any member of the class.
        /// </summary>
        static ItemCache()
        {
            IsolatedStorageFile fileStore = IsolatedStorageFile.GetUserStoreForApplication();
            string cacheFileName = "cache.xml";

            if (!fileStore.FileExists(cacheFileName))
            {
                // Saving the new document right away leaves a well-formed file, so the Load branch
                // can parse it on later runs.
                using (IsolatedStorageFileStream cacheFileStream = fileStore.OpenFile(cacheFileName, FileMode.OpenOrCreate))
                {
                    XDoc = new XDocument(new XElement("items"));

                    XDoc.Save(cacheFileStream);
                }
            }
            else
            {
                // If the file holds no well-formed XML, Load throws and the class fails to
                // initialize with a TypeInitializationException.
                using (IsolatedStorageFileStream cacheFileStream = fileStore.OpenFile(cacheFileName, FileMode.OpenOrCreate))
                {
                    XDoc = XDocument.Load(cacheFileStream);
                }
            }
        }

        public static bool ItemExists(string itemId)
        {
            return false;
        }

        public static CraigslistItem GetItem(string itemId)
        {
            return null;
        }

        public static void SetItem(string itemId, CraigslistItem item)
        {

        }
    }
}
