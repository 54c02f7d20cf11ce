/*
 * Picks cities on the running site as a browser does, posting each drop-down change back through
 * Browser.PostBack, and checks the forecast table's markup. ForecastTests also checks the page
 * before activation and a feed that cannot be read. ForecastSequenceTests picks the sample cities
 * one after another on a fresh site.
 */
namespace BraleTo.SharePoint.WeatherStation.Tests
{
    using System.IO;
    using Xunit;

    /// <summary>
    /// The forecast web part on the running site, used as a browser uses it.
    /// </summary>
    public class ForecastTests : IClassFixture<RunningSite>
    {
        private readonly RunningSite site;

        public ForecastTests(RunningSite site)
        {
            this.site = site;
        }

        [Fact]
        public void ForecastOfThePickedCityShowsOnceTheFeatureIsActive()
        {
            var browser = new Browser();
            this.site.InstallResources();
            // Before the Weather Station feature is active, the page shows no drop-down list.
            Assert.DoesNotContain("<select", browser.Get(string.Empty));

            this.site.SetFeature(TestFarm.WeatherStationFeatureId, "Activate");
            // The country is posted back first, and the region list it fills is then posted with
            // the city.
            var page = browser.PostBack("default.aspx", browser.Get(string.Empty), "ddlCountrySelection", "United States");
            page = browser.PostBack("default.aspx", page, "ddlRegionSelection", "Seattle");

            Assert.Contains("<th>Monday<br /><img", page);
            Assert.Contains("<th>Wednesday<br /><img", page);
            // The forecast stops before Thursday.
            Assert.DoesNotContain("Thursday", page);
            // Each temperature shows Celsius and Fahrenheit: 10 × 1.8 + 32 = 50 and 5 × 1.8 + 32 =
            // 41.
            Assert.Contains("<td>10&#176;C / 50&#176;F</td>", page);
            Assert.Contains("<td>5&#176;C / 41&#176;F</td>", page);
            Assert.Contains("<td>90%</td>", page);

            page = browser.PostBack("default.aspx", page, "ddlCountrySelection", "United Kingdom");
            page = browser.PostBack("default.aspx", page, "ddlRegionSelection", "London");
            Assert.Contains("<th>Tuesday<br />Light Rain</th>", page);
            // en-US writes decimals with a point: 13 × 1.8 + 32 = 55.4.
            Assert.Contains("<td>13&#176;C / 55.4&#176;F</td>", page);

            // The sample feeds are files in the site's feeds folder. New York has not been picked
            // earlier in this test, so its feed is first needed after the file is gone.
            File.Delete(Path.Combine(this.site.Root, "site", "feeds", "newyork.xml"));
            page = browser.PostBack("default.aspx", page, "ddlCountrySelection", "United States");
            page = browser.PostBack("default.aspx", page, "ddlRegionSelection", "New York");
            Assert.Contains("<p>The weather feed of this city could not be read.</p>", page);
        }
    }

    /// <summary>
    /// One browser picking the sample cities one after another, on a site of its own so that no
    /// feed is cached yet.
    /// </summary>
    public class ForecastSequenceTests : IClassFixture<RunningSite>
    {
        private readonly RunningSite site;

        public ForecastSequenceTests(RunningSite site)
        {
            this.site = site;
        }

        [Fact]
        public void EachCityPickedInTurnShowsItsOwnForecast()
        {
            var browser = new Browser();
            this.site.InstallResources();
            this.site.SetFeature(TestFarm.WeatherStationFeatureId, "Activate");
            var page = browser.PostBack("default.aspx", browser.Get(string.Empty), "ddlCountrySelection", "Netherlands");
            page = browser.PostBack("default.aspx", page, "ddlRegionSelection", "Amsterdam");
            Assert.Contains("<th>Maandag<br />", page);
            // Only the region changes; PostBack keeps the selected country.
            page = browser.PostBack("default.aspx", page, "ddlRegionSelection", "Rotterdam");
            Assert.Contains("<th>Maandag<br />", page);

            page = browser.PostBack("default.aspx", page, "ddlCountrySelection", "United Kingdom");
            page = browser.PostBack("default.aspx", page, "ddlRegionSelection", "London");
            Assert.Contains("<th>Monday<br />", page);

            page = browser.PostBack("default.aspx", page, "ddlCountrySelection", "United States");
            page = browser.PostBack("default.aspx", page, "ddlRegionSelection", "New York");
            Assert.Contains("<th>Monday<br />", page);
        }
    }
}
