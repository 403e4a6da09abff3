/*
 * Describes one location with its country, localisation name, search key, and area and subarea
 * post keys. Each value is set once by the constructor and cannot be changed afterwards. The job
 * search uses SearchKey and subareaPostKey as the location and subArea parameters.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using System.Windows.Threading; 
using System.Windows.Resources;
using System.Xml.Serialization;
using Microsoft.Phone.Shell;
using System.ServiceModel.Syndication;
using Microsoft.Phone.Tasks;

namespace Craigslist
{
    public class Location
    {
        /// <summary>
        /// The arguments are stored as given, with no check for null or empty values.
        /// </summary>
        public Location(string country, string localisation, string searchKey, string areaPostKey, string subareaPostKey)
        {
            this.Country = country;
            this.Localisation = localisation;
            this.SearchKey = searchKey;
            this.areaPostKey = areaPostKey;
            this.subareaPostKey = subareaPostKey;
        }

        public string Country { get; private set; }
        public string Localisation { get; private set; }
        public string SearchKey { get; private set; }
        public string areaPostKey { get; private set; }
        public string subareaPostKey { get; private set; }
    }
}
