/*
 * Runs the Dutch pack's features on a TestFarm of their own in each test. It checks the
 * installer's farm property and timer jobs, the resource files those jobs leave in the WeldeLia
 * folder, and the Dutch site feature's list, with SPContext.Current cleared.
 */
namespace BraleTo.SharePoint.WeatherStation.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using BraleTo.SharePoint.WeatherStation.LanguagePacks.nlNL.TimerJobs;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Xunit;

    /// <summary>
    /// The Dutch pack's installer feature, resource timer jobs and site feature, run as the
    /// host runs them.
    /// </summary>
    public class LanguagePackTests
    {
        /// <summary>
        /// The solution ID that the Dutch installer is expected to store in the farm's properties.
        /// </summary>
        private static readonly Guid WeatherStationSolutionId = new Guid("7D0D2E72-3FB9-40c2-BCC5-5854671EE1B4");

        [Fact]
        public void InstallerStoresTheSolutionIdAndSchedulesOneUpdateJob()
        {
            using (var farm = new TestFarm())
            {
                farm.Site.Features.Add(TestFarm.DutchInstallerFeatureId);

                Assert.Equal(WeatherStationSolutionId, SPFarm.Local.Properties["WeldeLiaSolutionId"]);
                // Activation leaves exactly one job definition, the update job.
                Assert.IsType<ResourceTimerJobUpdate>(Assert.Single(farm.Site.WebApplication.JobDefinitions));
            }
        }

        [Fact]
        public void ResourceJobsCopyThePackAndRemoveOnlyItsDutchFiles()
        {
            using (var farm = new TestFarm())
            {
                var folder = Path.Combine(farm.SitePath, "App_GlobalResources", "WeldeLia");

                farm.Site.Features.Add(TestFarm.DutchInstallerFeatureId);
                SPTimerService.RunDueJobs();
                // The names are sorted ordinally because GetFiles promises no order. '.' sorts
                // before 'L' and 'n' before 'r', which gives this sequence.
                Assert.Equal(
                    new[] { "CcWeatherStation.nl-NL.resx", "CcWeatherStationLicensing.nl-NL.resx", "WeldeLia.nl-NL.resx", "WeldeLia.resx" },
                    Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
                // Running the update job also removes the stored solution ID.
                Assert.False(SPFarm.Local.Properties.ContainsKey("WeldeLiaSolutionId"));

                farm.Site.Features.Remove(TestFarm.DutchInstallerFeatureId);
                SPTimerService.RunDueJobs();
                // The reset job deletes the three nl-NL files and leaves WeldeLia.resx, which
                // names no culture.
                Assert.Equal(new[] { "WeldeLia.resx" }, Directory.GetFiles(folder).Select(Path.GetFileName));
                Assert.False(SPFarm.Local.Properties.ContainsKey("WeldeLiaSolutionId"));
            }
        }

        [Fact]
        public void SiteFeatureCreatesTheDutchListOutsideARequestAndFailsWithoutItsTemplate()
        {
            using (var farm = new TestFarm())
            {
                var site = farm.Site;
                SPContext.Current = null;

                site.Features.Add(TestFarm.DutchFeatureId);
                // The Dutch list is built from the Weather Station feature's template, so deleting
                // that file below makes the Dutch activation fail.
                Assert.Equal(5, site.RootWeb.Lists["Weer Locaties"].Items.Count);

                site.Features.Remove(TestFarm.DutchFeatureId);
                File.Delete(Path.Combine(farm.FeaturesPath, "CcWeatherStation", "Lists", "WeatherLocations.stp"));
                Assert.Throws<FileNotFoundException>(() => site.Features.Add(TestFarm.DutchFeatureId));
                // The failed activation does not leave the feature active.
                Assert.DoesNotContain(site.Features.Cast<SPFeature>(), feature => feature.DefinitionId == TestFarm.DutchFeatureId);
            }
        }
    }
}
