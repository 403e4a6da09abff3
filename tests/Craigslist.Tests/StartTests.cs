/*
 * Checks app startup end to end: it starts the app twice, waits for both first-run requests, then
 * asserts the main panorama's headers, the visible trial entries, the trial flag, an unchanged
 * request count and a stored false firstRun value.
 */
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using PhoneStandIn;
using Xunit;

namespace Craigslist.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_OpensTheMainPageWithTrialEntriesAndSendsThePingsOnce()
        {
            Phone.Start();
            Phone.Wait(() => Phone.Requests("app-site.example/craigs7Proinapp.html").Length > 0);
            Phone.Wait(() => Phone.Requests("app-site.example/craigs7ProFirstRunTrial.html").Length > 0);
            // Counted once the first start's requests have arrived, so the later equality shows
            // that the second Start added none.
            int pings = Phone.Requests("app-site.example").Length;
            Phone.Start();

            var pano = Phone.Find<Panorama>("mainPano");
            Assert.Equal(new object[] { "search", "browse", "more", "location" }, pano.Items.Cast<PanoramaItem>().Select(i => i.Header));
            Assert.Equal(Visibility.Visible, Phone.Find<ListBoxItem>("BuyCraigsPro").Visibility);
            Assert.Equal(Visibility.Visible, Phone.Find<ListBoxItem>("PostYourAdListEntry").Visibility);
            Assert.Equal(Visibility.Visible, Phone.Find<ListBoxItem>("shopwiseSearch").Visibility);
            Assert.True(Settings.isTrial);

            Handset.Settle();
            Assert.Equal(pings, Phone.Requests("app-site.example").Length);
            Assert.Empty(Phone.Requests("FirstRunPurchase"));
            // The key must exist rather than merely default to false, so startup did write it.
            Assert.True(IsolatedStorageSettings.ApplicationSettings.TryGetValue("firstRun", out bool firstRun));
            Assert.False(firstRun);
        }
    }
}
