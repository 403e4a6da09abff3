using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using PhoneStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Craigslist.Tests
{
    /// <summary>
    /// Starts the app on the phone stand-in the way example/ does, once per test, with one
    /// replacement server and one isolated store for the whole run.
    /// </summary>
    static class Phone
    {
        public static readonly string Server;
        public static readonly string Store = Path.Combine(Path.GetTempPath(), "craigslist-tests-" + Guid.NewGuid().ToString("N"));

        static Phone()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Store);
            Server = global::Server.ReplacementServer.Address(global::Server.ReplacementServer.Start("http://127.0.0.1:0"));
            WebRequest.DefaultWebProxy = new WebProxy(Server);
        }

        /// <summary>Starts the app on the main page, in the default location, as a trial.</summary>
        public static void Start(string country = "US", string location = "new york city-manhattan")
        {
            Handset.Trial = true;
            Handset.Tasks.Clear();
            Handset.Messages.Clear();
            Handset.AnswerMessageBox = (c, t, b) => MessageBoxResult.OK;
            Settings.Country = country;
            Settings.Location = location;
            Handset.Start(() => new App());
            Handset.Settle();
            Assert.Equal("MainPage", Handset.Page.GetType().Name);
        }

        public static T Find<T>(string name) => (T)Handset.Find(name);

        /// <summary>Runs the app until the page of that type shows, and returns it.</summary>
        public static T Page<T>() where T : class
        {
            Assert.True(Handset.RunUntil(() => Handset.Page is T), "expected " + typeof(T).Name + ", on " + Handset.Page?.GetType().Name);
            Assert.Null(Handset.Crash);
            return Handset.Page as T;
        }

        public static void Wait(Func<bool> condition) => Assert.True(Handset.RunUntil(condition), "timed out");

        public static string[] Requests(string contains) =>
            global::Server.ReplacementServer.Requests.Where(r => r.Contains(contains)).ToArray();
    }
}
