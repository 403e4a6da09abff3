/*
 * Rebuilds the fields of a saved search from its URI by trying three patterns in turn, from the
 * one with bedroom and extra parameters down to location, category, subarea and query only.
 * Location and category search keys are turned into display names through their lookups. Text
 * after a stray ampersand is then cut from the query and both prices, with the query's tail kept
 * in Misc. Any exception, such as from a null uri, is swallowed, leaving the properties set so far
 * and the rest null.
 */
using System;
using System.Text.RegularExpressions;

namespace Craigslist
{
    public class SearchHistoryItem
    {
        public SearchHistoryItem(Uri uri)
        {
            try
            {
                this.Uri = uri;
                // When this pattern matches, only groups 1 to 6 are read below; the bedroom and
                // two extra values are ignored.
                Regex rgx = new Regex("(?:location=)(.+)&(?:category=)(.+)&(?:subArea=)(.*)&(?:query=)(.*)&(?:minPrice=)(.*)&(?:maxPrice=)(.*)&(?:bedrooms=)(.*)&(?:addTwo=)(.*)&(?:addThree=)(.*)");
                Match match = rgx.Match(uri.ToString());

                if (!match.Success)
                {
                    //We didn't match the bedrooms and action stuff, so match with the rest except allowed it
                    rgx = new Regex("(?:location=)(.+)&(?:category=)(.+)&(?:subArea=)(.*)&(?:query=)(.*)&(?:minPrice=)(.*)&(?:maxPrice=)(.*)");
                    // Without the bedroom parameters, the open-ended last group takes everything
                    // after maxPrice=, such as "50&sort=date", which the trimming below cuts back
                    // to "50".
                    match = rgx.Match(uri.ToString());
                }
                if (match.Success)
                {
                    //Read a normal search field
                    this.Location = Locations.GetLocalisationBySearchKey(match.Groups[1].Value);
                    this.Category = CategoriesAll.GetCategoryNameBySearchKey(match.Groups[2].Value);
                    this.SubArea = match.Groups[3].Value;
                    this.Query = match.Groups[4].Value;
                    this.MinPrice = match.Groups[5].Value;
                    this.MaxPrice = match.Groups[6].Value;
                }
                else
                {
                    //We didn't match either. It's probably a housing search then..
                    rgx = new Regex("(?:location=)(.+)&(?:category=)(.+)&(?:subArea=)(.*)&(?:query=)(.*)");
                    // Only location, category, subarea and query are read here, so MinPrice and
                    // MaxPrice stay null and their trimming below is skipped.
                    match = rgx.Match(uri.ToString());
                    if (match.Success)
                    {
                        //We have a housing search. 
                        this.Location = Locations.GetLocalisationBySearchKey(match.Groups[1].Value);
                        this.Category = CategoriesAll.GetCategoryNameBySearchKey(match.Groups[2].Value);
                        this.SubArea = match.Groups[3].Value;
                        this.Query = match.Groups[4].Value;
                    }
                }

                if (Query != null)
                {
                    // The query group is open-ended in the last pattern, so later parameters land
                    // in it: "bike&sort=date" leaves Query "bike" and Misc "sort=date".
                    int queryAmpersand = Query.IndexOf('&');
                    if (queryAmpersand != -1)
                    {
                        this.Misc = Query.Substring(queryAmpersand + 1);
                        Query = Query.Substring(0, queryAmpersand);
                    }
                }

                if (MaxPrice != null)
                {
                    int maxPriceAmpersand = MaxPrice.IndexOf('&');
                    if (maxPriceAmpersand != -1)
                    {
                        MaxPrice = MaxPrice.Substring(0, maxPriceAmpersand);
                    }
                }

                if (MinPrice != null)
                {
                    int minPriceAmpersand = MinPrice.IndexOf('&');
                    if (minPriceAmpersand != -1)
                    {
                        MinPrice = MinPrice.Substring(0, minPriceAmpersand);
                    }
                }
            }
            catch (Exception) { }

        }

        public string Location { get; set; }
        public string Category { get; set; }
        public string SubArea { get; set; }
        public string Query { get; set; }
        public string MinPrice { get; set; }
        public string MaxPrice { get; set; }
        public string hasPic { get; set; }
        public string Misc { get; set; }
        public Uri Uri { get; set; }

    }
}
