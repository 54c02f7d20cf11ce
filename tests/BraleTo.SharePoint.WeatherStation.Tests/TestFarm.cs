namespace BraleTo.SharePoint.WeatherStation.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Web;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.ApplicationRuntime;
    using Xunit;

    /// <summary>
    /// A farm laid out by stubs/layout.sh in a temporary folder, as the stand-in host lays it out,
    /// with the context of its root web set as a request would set it.
    /// </summary>
    internal sealed class TestFarm : IDisposable
    {
        public static readonly Guid WeatherStationFeatureId = new Guid("B1ECBB1D-984C-40f9-8C82-49BE89495FE2");

        public static readonly Guid InstallerFeatureId = new Guid("78373E94-9AA9-41D0-A0FC-8865B0245F3B");

        public static readonly Guid DutchInstallerFeatureId = new Guid("E462932D-DE33-4510-9C14-3849E7ABA640");

        public static readonly Guid DutchFeatureId = new Guid("407300F3-EEB3-44C2-BF60-EB2FA9F511F7");

        static TestFarm()
        {
            // The site's web.config names this factory; Mono reads no configuration file of a test
            // assembly, so it is handed to ASP.NET as that configuration would hand it.
            typeof(HttpContext).GetField("provider_factory", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new SPResourceProviderFactory());
        }

        public TestFarm()
        {
            this.Root = Path.Combine(Path.GetTempPath(), "ccws-" + Guid.NewGuid().ToString("N"));
            var layout = Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(RepositoryRoot, "stubs", "layout.sh") + "\" \"" + this.Root + "\"") { UseShellExecute = false });
            layout.WaitForExit();
            Assert.Equal(0, layout.ExitCode);
            Environment.SetEnvironmentVariable("SP_HIVE_ROOT", this.HivePath);
            Environment.SetEnvironmentVariable("SP_WEB_APPLICATION_PATH", this.SitePath);
            this.Restart();
        }

        public static string RepositoryRoot
        {
            get
            {
                var folder = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(folder, "WeatherStation.slnx")))
                {
                    folder = Path.GetDirectoryName(folder.TrimEnd('/'));
                }

                return folder;
            }
        }

        public string Root { get; private set; }

        public string HivePath
        {
            get { return Path.Combine(this.Root, "hive"); }
        }

        public string SitePath
        {
            get { return Path.Combine(this.Root, "site"); }
        }

        public string FeaturesPath
        {
            get { return Path.Combine(this.HivePath, "template", "features"); }
        }

        public SPSite Site
        {
            get { return SPContext.Current.Site; }
        }

        /// <summary>
        /// Activates the installer feature and lets the timer copy Weather Station's resources.
        /// </summary>
        public void InstallResources()
        {
            this.Site.Features.Add(InstallerFeatureId);
            SPTimerService.RunDueJobs();
        }

        /// <summary>
        /// Builds the farm again from the hive, as a restart of the host does.
        /// </summary>
        public void Restart()
        {
            SPFarm.Reset();
            SPContext.Current = new SPContext(new SPSite("http://localhost/").RootWeb);
        }

        public void Dispose()
        {
            SPContext.Current = null;
            SPFarm.Reset();
            Directory.Delete(this.Root, true);
        }
    }
}
