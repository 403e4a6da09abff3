/*
 * Reads a comma-separated file packaged under the app's Resources folder into a list of rows, each
 * a list of string fields. Each line is cut at every comma, and each piece has quote characters
 * stripped from both ends.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Resources;
using System.IO;

namespace Craigslist
{
    public static class CSVReader
    {
        public static IList<IList<string>> Read(string fileName)
        {
            IList<IList<string>> Values = new List<IList<string>>();
            StreamResourceInfo fileRes = Application.GetResourceStream(new Uri(string.Format("Craigslist;component/Resources/{0}", fileName), UriKind.Relative));
            StreamReader reader = new StreamReader(fileRes.Stream);
            string readLine = reader.ReadLine();
            while (readLine != null)
            {
                List<string> Row = new List<string>();
                Values.Add(Row);
                int StartPos = 0, CommaPos;
                CommaPos = readLine.IndexOf(',');
                // Iterating to commas in current line and adding the substrings to list.
                // Take care of first and last chars in string(quotes)
                string val;
                // Fields are cut at each comma regardless of quoting; for example, the line
                // a,"b",c yields a, b and c.
                while (CommaPos != -1)
                {
                    val = readLine.Substring(StartPos, CommaPos - StartPos);
                    val = val.Trim(new Char[] { '"' });
                    Row.Add(val);
                    StartPos = CommaPos + 1;
                    CommaPos = readLine.IndexOf(',', StartPos);
                }

                // Adding the last value if exist
                val = readLine.Substring(StartPos);
                val = val.Trim(new Char[] { '"' });
                Row.Add(val);
                readLine = reader.ReadLine();
            }
            reader.Close();

            return Values;
        }
    }
}
