using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.IO;
using System;

namespace Craigslist
{
    public static class CSVReader
    {
        static string Seperator = ",";
        static bool CheckSeperator = true;
        static List<IList<string>> items;
        /// <summary>
        /// Reads a comma-separated file from isolated storage and returns one list of trimmed
        /// fields per line; throws if the file is absent.
        /// </summary>
        public static IList<IList<string>> Read(string file)
        {
            // Shared static list is replaced on each call, so a returned list belongs to the
            // caller even though the field is reassigned.
            items = new List<IList<string>>();

            using (var storage = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var fileObj = storage.OpenFile(file, FileMode.Open))
                {
                    using (var reader = new System.IO.StreamReader(fileObj))
                    {
                        string textLine;
                        while ((textLine = reader.ReadLine()) != null)
                        {
                            // Quote state resets per line, so a quoted field cannot span lines.
                            var isInQuote = false;
                            var item = string.Empty;
                            var row = new List<string>();

                            foreach (var s in textLine)
                            {
                                string ch = s.ToString();

                                if (isInQuote)
                                {
                                    // Quote characters are dropped, not kept; a doubled quote
                                    // inside quotes does not yield a literal quote.
                                    if (ch == "\"")
                                    {
                                        isInQuote = false;
                                    }
                                    else
                                    {
                                        item += ch;
                                    }
                                }

                                else
                                {
                                    // Commas inside quotes are kept as text; outside they end the
                                    // field, e.g. a,"b,c" gives [a, b,c].
                                    if (CheckSeperator && ch == Seperator)
                                    {
                                        row.Add(item.Trim());
                                        item = string.Empty;
                                        continue;
                                    }

                                    CheckSeperator = false;

                                    if (ch == "\"")
                                    {
                                        isInQuote = true;
                                    }
                                    else
                                    {
                                        item += ch;
                                    }

                                    CheckSeperator = true;
                                }
                            }

                            // The trailing field is always added, so an empty line yields one
                            // empty field and "a," yields [a, ""].
                            row.Add(item.Trim());//Adding the last element

                            items.Add(row);
                        }
                    }
                }

            }
            return items;
        }
    }
}
