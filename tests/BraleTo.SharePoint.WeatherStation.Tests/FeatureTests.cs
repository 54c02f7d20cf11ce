/*
 * Each test builds its own TestFarm in a using block and drives the site and installer features'
 * activation and deactivation directly. It then checks the lists, the list template catalog, the
 * timer job definitions and the resource folders. Missing files are made by deleting them from the
 * farm's folders before the step that needs them.
 */
namespace BraleTo.SharePoint.WeatherStation.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using BraleTo.SharePoint.WeatherStation.Administration;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Xunit;

    /// <summary>
    /// Weather Station's site feature, installer feature and resource timer jobs, run as the
    /// host runs them.
    /// </summary>
    public class FeatureTests
    {
        [Fact]
        public void SiteFeatureCreatesTheLocationsListOnceAndRemovesItsTemplate()
        {
            using (var farm = new TestFarm())
            {
                farm.InstallResources();

                // Activation creates the Weather Locations list from the feature's template, with
                // five sample items.
                farm.Site.Features.Add(TestFarm.WeatherStationFeatureId);
                var list = farm.Site.RootWeb.Lists["Weather Locations"];
                Assert.Equal(5, list.Items.Count);
                Assert.Contains(list.Items.Cast<SPListItem>(), item => (string)item["Title"] == "London" && (string)item["Country"] == "United Kingdom");

                farm.Site.Features.Remove(TestFarm.WeatherStationFeatureId);
                // Deactivation removes the list template from the catalog, while the list itself
                // stays.
                Assert.Equal(0, farm.Site.RootWeb.GetCatalog(SPListTemplateType.ListTemplateCatalog).Items.Count);

                farm.Site.Features.Add(TestFarm.WeatherStationFeatureId);
                Assert.Contains(farm.Site.Features.Cast<SPFeature>(), feature => feature.DefinitionId == TestFarm.WeatherStationFeatureId);
                // Same ID: the second activation reuses the existing list instead of creating
                // another.
                Assert.Equal(list.ID, farm.Site.RootWeb.Lists["Weather Locations"].ID);
            }
        }

        [Fact]
        public void SiteFeatureIsTakenOffWhenItsTemplateCannotBeRead()
        {
            using (var farm = new TestFarm())
            {
                farm.InstallResources();
                // With the template deleted, activation fails while reading it.
                File.Delete(Path.Combine(farm.FeaturesPath, "CcWeatherStation", "Lists", "WeatherLocations.stp"));

                Assert.Throws<FileNotFoundException>(() => farm.Site.Features.Add(TestFarm.WeatherStationFeatureId));

                // The failed activation leaves neither the feature nor the list behind. The list
                // indexer throws ArgumentException for a missing title.
                Assert.DoesNotContain(farm.Site.Features.Cast<SPFeature>(), feature => feature.DefinitionId == TestFarm.WeatherStationFeatureId);
                Assert.Throws<ArgumentException>(() => farm.Site.RootWeb.Lists["Weather Locations"]);
            }
        }

        [Fact]
        public void SiteFeatureActivatedOutsideARequestCreatesTheListInItsOwnSite()
        {
            using (var farm = new TestFarm())
            {
                // The site is taken before SPContext.Current is cleared, and only this reference
                // is used afterwards.
                var site = farm.Site;
                farm.InstallResources();
                SPContext.Current = null;

                site.Features.Add(TestFarm.WeatherStationFeatureId);

                Assert.Equal(5, site.RootWeb.Lists["Weather Locations"].Items.Count);
            }
        }

        [Fact]
        public void InstallerSchedulesOneUpdateJobAndOnDeactivationTheResetJob()
        {
            using (var farm = new TestFarm())
            {
                farm.Site.Features.Add(TestFarm.InstallerFeatureId);
                farm.Site.Features.Remove(TestFarm.InstallerFeatureId);
                // Deactivation leaves exactly one job, the reset job, so the update job scheduled
                // by activation is not kept beside it.
                Assert.IsType<ResourceTimerJobReset>(Assert.Single(farm.Site.WebApplication.JobDefinitions));

                farm.Site.Features.Add(TestFarm.InstallerFeatureId);
                // Reactivation likewise leaves only the update job.
                Assert.IsType<ResourceTimerJobUpdate>(Assert.Single(farm.Site.WebApplication.JobDefinitions));
            }
        }

        [Fact]
        public void InstallerRefusesWhenTheSolutionIsNotDeployed()
        {
            using (var farm = new TestFarm())
            {
                farm.InstallResources();
                File.Delete(Path.Combine(farm.HivePath, "solutions", "BraleTo.SharePoint.WeatherStation", "manifest.xml"));
                // The farm is restarted after the manifest is deleted, and the installer must then
                // find the solution not deployed.
                farm.Restart();

                var refusal = Assert.Throws<InvalidOperationException>(() => farm.Site.Features.Add(TestFarm.InstallerFeatureId));

                Assert.StartsWith("Weather Station is not deployed to this web application.", refusal.Message);
                // The refusal schedules no job.
                Assert.Empty(farm.Site.WebApplication.JobDefinitions);
            }
        }

        [Fact]
        public void ResourceJobsCopyAndRemoveTheResourcesAndLogTheirRuns()
        {
            using (var farm = new TestFarm())
            {
                var folder = Path.Combine(farm.SitePath, "App_GlobalResources", "CcWeatherStation");

                farm.InstallResources();
                Assert.True(File.Exists(Path.Combine(folder, "CcWeatherStation.resx")));
                Assert.True(File.Exists(Path.Combine(folder, "CcWeatherStationLicensing.resx")));
                // InstallResources leaves no job definition behind once the resources are copied.
                Assert.Empty(farm.Site.WebApplication.JobDefinitions);

                farm.Site.Features.Remove(TestFarm.InstallerFeatureId);
                // Deactivation only schedules the reset job; running the due jobs is what deletes
                // the folder.
                SPTimerService.RunDueJobs();
                Assert.False(Directory.Exists(folder));

                // Both the copying and the deleting runs write to the feature's log file.
                var log = File.ReadAllText(Path.Combine(farm.FeaturesPath, "CcWeatherStation", "LogFiles", "FeatureLog.txt"));
                Assert.Contains("Adding Resources to WebApplication", log);
                Assert.Contains("Deleting Resources for WebApplication", log);
            }
        }
    }
}
