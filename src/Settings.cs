/*
 * Holds app-wide settings in static properties, loaded from IsolatedStorageSettings with defaults
 * on first use of the class and written back by Save. Country, location, the first-run flag and
 * the two list lengths are persisted; the trial and pro flags and the trial message live only in
 * memory, with isTrial refreshed from the license whenever App is activated. Save raises an event
 * for each list length that differs from its stored value.
 */
using System;
using System.IO.IsolatedStorage;

namespace Craigslist
{
    public static class Settings
    {
        #region Events

        /// <summary>
        /// Raised by Save with a null sender when the new length differs from the stored one,
        /// before the settings are written to storage.
        /// </summary>
        public static event EventHandler SearchHistoryLengthChanged;
        public static event EventHandler BookmarkListLengthChanged; 

        #endregion

        static Settings()
        {
            Country = ReadValue<string>("Country", "US");
            Location = ReadValue<string>("Location", "new york city-manhattan");
            firstRun = ReadValue<bool>("firstRun", true);

            SearchHistoryLength = ReadValue<int>("SearchHistoryLength", 10);
            BookmarkListLength = ReadValue<int>("BookmarkListLength", 15);

            // Not read from storage, so these reset on every start.
            craigsPro = true;
            isTrial = false;

            trialMessage = "Trial version limited to top 20 search results. " +
                           "Get the full version to see all the results and experience the " +
                           "full power of craigslist. Go to the marketplace now?";
        }

        #region Methods

        /// <summary>
        /// Returns the value stored under name, or defaultValue when the key is absent.
        /// </summary>
        private static T ReadValue<T>(string name, T defaultValue)
        {
            T value;
            return IsolatedStorageSettings.ApplicationSettings.TryGetValue(name, out value)
                ? value
                : defaultValue;
        }

        #endregion

        #region Properties

        public static string Country { get; set; }
        public static string Location { get; set; }
        public static int SearchHistoryLength { get; set; }
        public static int BookmarkListLength { get; set; }
        public static bool isTrial { get; set; }
        public static bool firstRun { get; set; }
        public static string trialMessage { get; set; }
        public static bool craigsPro { get; set; }

        #endregion

        public static void Save()
        {
            IsolatedStorageSettings.ApplicationSettings["Country"] = Country;
            IsolatedStorageSettings.ApplicationSettings["Location"] = Location;
            IsolatedStorageSettings.ApplicationSettings["firstRun"] = firstRun;

            //If search history length has been changed, fire off an event
            if (ReadValue<int>("SearchHistoryLength", -1) != SearchHistoryLength)
            {
                // A missing key reads as -1, which differs from any length of zero or more, so the
                // first Save stores the value and raises the event; a stored 10 changed to 20
                // likewise stores 20 and fires.
                IsolatedStorageSettings.ApplicationSettings["SearchHistoryLength"] = SearchHistoryLength;
                if (SearchHistoryLengthChanged != null) SearchHistoryLengthChanged(null, new EventArgs());
            }

            //If the numebr of bookmarks has changed, store hte variable
            if (ReadValue<int>("BookmarkListLength", -1) != BookmarkListLength)
            {
                IsolatedStorageSettings.ApplicationSettings["BookmarkListLength"] = BookmarkListLength;
                if (BookmarkListLengthChanged != null) BookmarkListLengthChanged(null, new EventArgs());
            }

            
            // Writes the dictionary to isolated storage now; the assignments above only update it
            // in memory.
            IsolatedStorageSettings.ApplicationSettings.Save();
        }
    }
}
