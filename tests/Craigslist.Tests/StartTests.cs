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
            Phone.Start();

            var pano = Phone.Find<Panorama>("mainPano");
            Assert.Equal(new object[] { "search", "browse", "more", "location" }, pano.Items.Cast<PanoramaItem>().Select(i => i.Header));
            Assert.Equal(Visibility.Visible, Phone.Find<ListBoxItem>("BuyCraigsPro").Visibility);
            Assert.Equal(Visibility.Visible, Phone.Find<ListBoxItem>("PostYourAdListEntry").Visibility);
            Assert.Equal(Visibility.Visible, Phone.Find<ListBoxItem>("shopwiseSearch").Visibility);
            Assert.True(Settings.isTrial);

            Phone.Wait(() => Phone.Requests("app-site.example/craigs7Proinapp.html").Length == 1);
            Assert.Single(Phone.Requests("app-site.example/craigs7ProFirstRunTrial.html"));
            Assert.Empty(Phone.Requests("FirstRunPurchase"));
            Assert.True(IsolatedStorageSettings.ApplicationSettings.TryGetValue("firstRun", out bool firstRun));
            Assert.False(firstRun);
        }

        [Fact]
        public void Start_OutsideTheUsHidesShopwise()
        {
            Phone.Start("Canada", "toronto-mississauga");
            Assert.Equal(Visibility.Collapsed, Phone.Find<ListBoxItem>("shopwiseSearch").Visibility);
        }
    }
}
