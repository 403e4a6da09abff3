/*
 * Drives the app through the PhoneStandIn handset to check two things. First, each link on the
 * about page launches one phone task with the expected target, and the buy entry on the main page
 * collapses once the license is full. Second, activation rereads the license, and the app survives
 * only the listed unhandled errors. Both tests change Handset.Trial and set it back to true in
 * finally, so later tests start in trial mode even when an assertion fails.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Tasks;
using PhoneStandIn;
using Xunit;

namespace Craigslist.Tests
{
    public class AboutLifecycleTests
    {
        /// <summary>
        /// Taps the named element and asserts that the tap queued exactly one launcher task. It
        /// then returns that newest task cast to T. Assert.IsType fails the test if the task has
        /// another type, so each caller also checks which kind of task was launched.
        /// </summary>
        static T Shown<T>(string tap)
        {
            int before = Handset.Tasks.Count;
            Handset.Tap(tap);
            Assert.Equal(before + 1, Handset.Tasks.Count);
            return Assert.IsType<T>(Handset.Tasks.Last());
        }

        [Fact]
        public void About_LinksOpenTheirTasksAndTheUpgradeEntryShowsOnlyInTrial()
        {
            try
            {
                Phone.Start();
                Handset.Tap("About/Feedback");
                Phone.Page<AboutPro>();
                Assert.Equal("feedback@jalvovan.example", Shown<EmailComposeTask>("send feedback").To);
                Assert.Equal("http://jalvovan.example/craigs7Pro.html", Shown<WebBrowserTask>("about the pro version").URL);
                // Contains rather than Equal, because the recommendation mail body may hold other
                // text around this link.
                Assert.Contains("http://redirect.zune.net/External/LaunchZuneProtocol.aspx?pathuri=navigate%3FphoneAppID=APP_ID_PLACEHOLDER",
                    Shown<EmailComposeTask>("recommend this app to a friend").Body);
                var search = Shown<MarketplaceSearchTask>("more apps from this developer");
                Assert.Equal(("Jalvovan", MarketplaceContentType.Applications), (search.SearchTerms, search.ContentType));
                Assert.Equal("PRO_APP_ID_PLACEHOLDER", Shown<MarketplaceDetailTask>("get the pro version in the marketplace").ContentIdentifier);

                // Going back from the about page lands on the main page, whose pro entry and
                // upgrade entry each launch their own task.
                Handset.Back();
                Phone.Page<MainPage>();
                Assert.Equal("http://app-site.example/craigs7Pro.html", Shown<WebBrowserTask>("craigs7ProEntry").URL);
                Shown<MarketplaceDetailTask>("Upgrade to Full Version");

                // Switching to a full license and starting a fresh App instance makes the main
                // page build again with the non-trial state, and that collapses the BuyCraigsPro
                // entry.
                Handset.Trial = false;
                Handset.Start(() => new App());
                Phone.Page<MainPage>();
                Assert.Equal(Visibility.Collapsed, Phone.Find<ListBoxItem>("BuyCraigsPro").Visibility);
            }
            finally
            {
                Handset.Trial = true;
            }
        }

        [Fact]
        public void Lifecycle_ActivateRereadsTheLicenseAndOnlyListedErrorsAreSurvived()
        {
            try
            {
                Phone.Start();
                // Activate runs twice with opposite license flags to show that Settings.isTrial
                // follows every activation rather than keeping the value read at start.
                Handset.Trial = false;
                Handset.Activate();
                Assert.False(Settings.isTrial);
                Handset.Trial = true;
                Handset.Activate();
                Assert.True(Settings.isTrial);

                // A WebException with this message is absorbed and leaves Crash null. The
                // InvalidOperationException below is recorded as the crash, message included.
                Handset.Run(() => throw new WebException("The remote server returned an error: NotFound."));
                Assert.Null(Handset.Crash);
                Handset.Run(() => throw new InvalidOperationException("boom"));
                Assert.Equal("boom", Assert.IsType<InvalidOperationException>(Handset.Crash).Message);
            }
            finally
            {
                Handset.Trial = true;
            }
        }
    }
}
