/*
 * Drives the running site in a browser that asks for nl-NL. It installs the resources, activates
 * the Dutch installer and waits for its Dutch text, then activates the Dutch and Weather Station
 * site features and picks a Dutch city through two postbacks.
 */
namespace BraleTo.SharePoint.WeatherStation.Tests
{
    using Xunit;

    /// <summary>
    /// The Dutch pack's site feature and the web part shown in nl-NL on the running site.
    /// </summary>
    public class DutchTests : IClassFixture<RunningSite>
    {
        private readonly RunningSite site;

        public DutchTests(RunningSite site)
        {
            this.site = site;
        }

        [Fact]
        public void WebPartSpeaksDutchAndReadsTheDutchList()
        {
            var browser = new Browser("nl-NL");
            this.site.InstallResources();
            this.site.SetFeature(TestFarm.DutchInstallerFeatureId, "Activate");
            // The Dutch pack's resources are copied by a timer job, so the page is polled once a
            // second for up to 30 seconds until the Dutch message shows.
            RunningSite.WaitFor(() => browser.Get(string.Empty).Contains("De functie Weather Station is niet geactiveerd"), 30);

            this.site.SetFeature(TestFarm.DutchFeatureId, "Activate");
            this.site.SetFeature(TestFarm.WeatherStationFeatureId, "Activate");
            var page = browser.PostBack("default.aspx", browser.Get(string.Empty), "ddlCountrySelection", "Netherlands");
            Assert.Contains("<option value=\"\">Kies een stad</option>", page);
            page = browser.PostBack("default.aspx", page, "ddlRegionSelection", "Amsterdam");

            Assert.Contains("<th>Maandag<br /><img", page);
            // nl-NL writes decimals with a comma: 9 °C is 9 × 1.8 + 32 = 48.2 °F, shown as 48,2.
            Assert.Contains("<td class=\"ccws-label\">Hoog</td><td>9&#176;C / 48,2&#176;F</td>", page);
            Assert.Contains("<td class=\"ccws-label\">Laag</td><td>4&#176;C / 39,2&#176;F</td>", page);
            Assert.Contains("<td class=\"ccws-label\">Neerslag</td><td>80%</td>", page);
        }
    }
}
