/*
 * Runs the example app twice as its own dotnet process on one store directory, giving it commands
 * on standard input, to check that the location, bookmarks and search history survive a real
 * restart. RunExample points the process's data directory at the store and its proxy at
 * Phone.Server, then returns everything the app printed.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Craigslist.Tests
{
    /// <summary>A real restart: the example is run twice as its own process on one isolated store.</summary>
    public class RestartTests
    {
        static string RunExample(string store, string commands)
        {
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet",
                Path.Combine(AppContext.BaseDirectory, "Example.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            // XDG_DATA_HOME decides where the example keeps its store, so both runs share it.
            start.Environment["XDG_DATA_HOME"] = store;
            start.Environment["http_proxy"] = Phone.Server;
            using var process = Process.Start(start);
            // Semicolons separate commands, and a final quit ends the run. Closing input keeps the
            // process from waiting for more.
            process.StandardInput.Write(commands.Replace(";", "\n") + "\nquit\n");
            process.StandardInput.Close();
            // Output is read to the end before waiting, so a full output pipe cannot hold up the
            // exit.
            var output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000));
            Assert.DoesNotContain("the app ended", output);
            return output;
        }

        [Fact]
        public void Restart_KeepsTheLocationTheBookmarksAndTheSearchHistory()
        {
            var store = Path.Combine(Phone.Store, "restart");
            RunExample(store, "tap for sale;type TxtBoxSearch laptop;tap BtnCategory;tap computers;tap Search;pick LBoxItems 0;"
                + "appbar bookmark;back;back;back;tap BtnCountry;tap Canada;tap change");

            var output = RunExample(store, "tap Bookmarks;back;tap Search History");

            // Output before the bookmarks header is the main page as the second run printed it at
            // start.
            var main = output.Substring(0, output.IndexOf("== FavroiteBrowse"));
            Assert.Contains("<Canada> #BtnCountry", main);
            Assert.Contains("<toronto-city of toronto> #BtnLocation", main);
            Assert.DoesNotContain("Shopwise", main);
            Assert.Contains("[0] Refurbished 15in laptop, 8GB RAM - $220", output.Substring(output.IndexOf("== FavroiteBrowse")));
            // The history entry keeps the location it was made in, not the Canada location saved
            // after it.
            Assert.Contains("[0] new york city-manhattan | computers | 'laptop'", output.Substring(output.IndexOf("== SearchHistoryPage")));
        }
    }
}
