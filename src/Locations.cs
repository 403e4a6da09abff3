/*
 * Holds every location row from a CSV mapping file and answers lookups by country, by localisation
 * and by search key. The static constructor loads the file once, on first use of the class.
 */
using System.Collections.Generic;
using System.Linq;

namespace Craigslist
{
    public static class Locations
    {
        private static List<Location> LocationItems;

        static Locations()
        {
            LocationItems = new List<Location>();

            var rows = CSVReader.Read("countries_url_mapping.csv");

            foreach (var row in rows)
            {
                // Columns 0 to 4 are passed to Location's constructor in order; a row with fewer
                // than five fields throws.
                LocationItems.Add(new Location(row[0], row[1], row[2], row[3], row[4]));
            }
        }

        public static IEnumerable<string> GetCountries()
        {
            return LocationItems.Select(l => l.Country).Distinct();
        }

        public static IEnumerable<string> GetLocalisations(string country)
        {
            // Returns each localisation once for the given country; an unknown country gives an
            // empty sequence.
            return LocationItems.Where(l => country == l.Country).Select(l => l.Localisation).Distinct();
        }

        public static Location GetLocation(string country, string localisation)
        {
            // Returns null when the pair is not found. Both values are compared exactly.
            return LocationItems.Where(l => l.Country == country && l.Localisation == localisation).FirstOrDefault();
        }

        public static string GetLocalisationBySearchKey(string searchKey)
        {
            return LocationItems.Where(l => l.SearchKey == searchKey).Select(l => l.Localisation).FirstOrDefault();
        }
    }
}
