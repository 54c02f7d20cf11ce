/*
 * Opens the web part's tool pane on the running site and applies a list and a default city with
 * OK. It checks that the values are kept for other browsers, and that a failing list leaves the
 * kept values as they were.
 */
namespace BraleTo.SharePoint.WeatherStation.Tests
{
    using Xunit;

    /// <summary>
    /// The web part's editor in the tool pane of the running site.
    /// </summary>
    public class EditorTests : IClassFixture<RunningSite>
    {
        /// <summary>
        /// ToolPaneView=2 with the web part's ID makes the page build the tool pane for that web
        /// part.
        /// </summary>
        private const string ToolPane = "default.aspx?ToolPaneView=2&WebPartID=WeatherStation";

        private readonly RunningSite site;

        public EditorTests(RunningSite site)
        {
            this.site = site;
        }

        [Fact]
        public void DefaultCityAppliedInTheToolPaneIsShownAndAnUnknownListChangesNothing()
        {
            var browser = new Browser();
            this.site.InstallResources();
            this.site.SetFeature(TestFarm.WeatherStationFeatureId, "Activate");
            var pane = browser.Get(ToolPane);
            Assert.Contains("value=\"/Weather Locations\" name=\"WeatherStationToolPart$ListTextBox\"", pane);

            // OK keeps the properties and redirects to the page without the query. The request
            // follows that redirect, so London's forecast comes back.
            var page = browser.Submit(ToolPane, pane, "WeatherStationToolPart$ListTextBox", "/Weather Locations", "WeatherStationToolPart$txtDefaultCountry", "United Kingdom", "WeatherStationToolPart$txtDefaultRegion", "London", "OK", "OK");
            Assert.Contains("<th>Monday<br />Cloudy</th>", page);

            // A new browser has no cookies, so it sees only the values kept on the server.
            pane = new Browser().Get(ToolPane);
            Assert.Contains("value=\"United Kingdom\" name=\"WeatherStationToolPart$txtDefaultCountry\"", pane);
            Assert.Contains("value=\"London\" name=\"WeatherStationToolPart$txtDefaultRegion\"", pane);

            pane = browser.Submit(ToolPane, pane, "WeatherStationToolPart$ListTextBox", "/Lost Locations", "WeatherStationToolPart$txtDefaultCountry", "United States", "WeatherStationToolPart$txtDefaultRegion", "Seattle", "OK", "OK");
            // ApplyChanges fails on the unknown list, so its message is shown HTML-encoded and
            // nothing is kept. A fresh browser therefore still sees London.
            Assert.Contains("<span id=\"ToolPaneMessage\" class=\"ms-error\">Object reference not set to an instance of an object</span>", pane);
            Assert.Contains("<th>Monday<br />Cloudy</th>", new Browser().Get(string.Empty));
        }
    }
}
