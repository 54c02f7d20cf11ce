// Stand-in of SharePoint's object model (Microsoft.SharePoint.Administration), not SharePoint itself:
// the farm, its one web application, the solutions found in the hive and the timer jobs, all kept in
// memory in the process that uses them.
namespace Microsoft.SharePoint.Administration
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Xml.Linq;

    /// <summary>
    /// The farm. It is built at first use from two settings (environment variables): SP_HIVE_ROOT,
    /// the hive that SPUtility.GetGenericSetupPath prefixes, and SP_WEB_APPLICATION_PATH, the folder
    /// of the one web application. Every solution whose manifest lies under the hive's "solutions"
    /// folder counts as deployed to that web application.
    /// </summary>
    public sealed class SPFarm
    {
        private static readonly object SyncRoot = new object();

        private static SPFarm local;

        private SPFarm(string hiveRoot, string webApplicationPath)
        {
            this.HiveRoot = hiveRoot;
            this.Properties = new Hashtable();
            this.Solutions = new SPSolutionCollection();
            this.FeatureDefinitions = new List<SPFeatureDefinition>();
            this.WebApplication = new SPWebApplication(this, webApplicationPath);
            this.LoadHive();
        }

        /// <summary>
        /// Gets the farm of this process.
        /// </summary>
        public static SPFarm Local
        {
            get
            {
                lock (SyncRoot)
                {
                    return local ?? (local = new SPFarm(Environment.GetEnvironmentVariable("SP_HIVE_ROOT"), Environment.GetEnvironmentVariable("SP_WEB_APPLICATION_PATH")));
                }
            }
        }

        /// <summary>
        /// Gets the farm's property bag.
        /// </summary>
        public Hashtable Properties { get; private set; }

        /// <summary>
        /// Gets the solutions of the farm.
        /// </summary>
        public SPSolutionCollection Solutions { get; private set; }

        internal string HiveRoot { get; private set; }

        internal SPWebApplication WebApplication { get; private set; }

        internal List<SPFeatureDefinition> FeatureDefinitions { get; private set; }

        /// <summary>
        /// Forgets the farm, as a restart of the host does; the next use builds it again from the
        /// settings.
        /// </summary>
        public static void Reset()
        {
            lock (SyncRoot)
            {
                local = null;
            }
        }

        /// <summary>
        /// Saves the farm's properties. The objects in memory are the store, so nothing else is written.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// Reads the solution manifests (hive\solutions\*\manifest.xml) and the feature definitions
        /// (hive\template\features\*\Feature.xml).
        /// </summary>
        private void LoadHive()
        {
            var solutionOfFeature = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
            var solutionsFolder = Path.Combine(this.HiveRoot, "solutions");
            var manifests = Directory.Exists(solutionsFolder) ? Directory.GetFiles(solutionsFolder, "manifest.xml", SearchOption.AllDirectories) : new string[0];
            foreach (var manifestPath in manifests)
            {
                var manifest = XDocument.Load(manifestPath).Root;
                var solution = new SPSolution(new Guid((string)manifest.Attribute("SolutionId")));
                solution.DeployedWebApplications.Add(this.WebApplication);
                this.Solutions.Add(solution);
                foreach (var location in manifest.Descendants().Where(e => e.Name.LocalName == "FeatureManifest"))
                {
                    solutionOfFeature[((string)location.Attribute("Location")).Split('\\', '/')[0]] = solution.Id;
                }
            }

            foreach (var folder in Directory.GetDirectories(Path.Combine(this.HiveRoot, "template", "features")))
            {
                var featureFile = Path.Combine(folder, "Feature.xml");
                if (File.Exists(featureFile))
                {
                    Guid solutionId;
                    solutionOfFeature.TryGetValue(Path.GetFileName(folder), out solutionId);
                    this.FeatureDefinitions.Add(new SPFeatureDefinition(XDocument.Load(featureFile).Root, solutionId));
                }
            }
        }
    }

    /// <summary>
    /// A solution of the farm.
    /// </summary>
    public sealed class SPSolution
    {
        internal SPSolution(Guid id)
        {
            this.Id = id;
            this.DeployedWebApplications = new Collection<SPWebApplication>();
        }

        internal Guid Id { get; private set; }

        /// <summary>
        /// Gets the web applications the solution is deployed to.
        /// </summary>
        public Collection<SPWebApplication> DeployedWebApplications { get; private set; }
    }

    /// <summary>
    /// The solutions of the farm.
    /// </summary>
    public sealed class SPSolutionCollection : Collection<SPSolution>
    {
        /// <summary>
        /// Gets the solution with the given id, or null.
        /// </summary>
        /// <param name="id">The solution id.</param>
        /// <returns>The solution or null.</returns>
        public SPSolution this[Guid id]
        {
            get { return this.FirstOrDefault(solution => solution.Id == id); }
        }
    }

    /// <summary>
    /// The web application: its folder is the IIS path of the Default zone; it holds one site
    /// collection at "/" and the timer jobs bound to it.
    /// </summary>
    public sealed class SPWebApplication
    {
        internal SPWebApplication(SPFarm farm, string path)
        {
            this.Farm = farm;
            this.DisplayName = "SharePoint - " + path;
            this.IisSettings = new Dictionary<SPUrlZone, SPIisSettings> { { SPUrlZone.Default, new SPIisSettings(path) } };
            this.JobDefinitions = new SPJobDefinitionCollection();
            this.SiteCollection = new SiteCollection(this);
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Gets the farm.
        /// </summary>
        public SPFarm Farm { get; private set; }

        /// <summary>
        /// Gets the IIS settings per zone.
        /// </summary>
        public Dictionary<SPUrlZone, SPIisSettings> IisSettings { get; private set; }

        /// <summary>
        /// Gets the timer jobs of the web application.
        /// </summary>
        public SPJobDefinitionCollection JobDefinitions { get; private set; }

        internal SiteCollection SiteCollection { get; private set; }
    }

    /// <summary>
    /// The IIS settings of one zone.
    /// </summary>
    public sealed class SPIisSettings
    {
        internal SPIisSettings(string path)
        {
            this.Path = new DirectoryInfo(path);
        }

        /// <summary>
        /// Gets the folder of the zone's IIS web site.
        /// </summary>
        public DirectoryInfo Path { get; private set; }
    }

    /// <summary>
    /// The zones of a web application.
    /// </summary>
    public enum SPUrlZone
    {
        /// <summary>The default zone.</summary>
        Default
    }

    /// <summary>
    /// The jobs bound to a web application. Enumeration goes over a copy, so a job can be deleted
    /// while the collection is enumerated, as in SharePoint.
    /// </summary>
    public sealed class SPJobDefinitionCollection : IEnumerable<SPJobDefinition>
    {
        private readonly List<SPJobDefinition> jobs = new List<SPJobDefinition>();

        /// <summary>
        /// Enumerates the jobs.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<SPJobDefinition> GetEnumerator()
        {
            lock (this.jobs)
            {
                return this.jobs.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        internal void Add(SPJobDefinition job)
        {
            lock (this.jobs)
            {
                if (!this.jobs.Contains(job))
                {
                    this.jobs.Add(job);
                }
            }
        }

        internal void Remove(SPJobDefinition job)
        {
            lock (this.jobs)
            {
                this.jobs.Remove(job);
            }
        }
    }

    /// <summary>
    /// A timer job.
    /// </summary>
    public class SPJobDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SPJobDefinition"/> class.
        /// </summary>
        public SPJobDefinition()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPJobDefinition"/> class for a service.
        /// </summary>
        /// <param name="name">The job name.</param>
        /// <param name="service">The service.</param>
        /// <param name="server">The server.</param>
        /// <param name="lockType">The lock type.</param>
        public SPJobDefinition(string name, SPService service, SPServer server, SPJobLockType lockType)
        {
            this.Name = name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPJobDefinition"/> class for a web application.
        /// </summary>
        /// <param name="name">The job name.</param>
        /// <param name="webApplication">The web application.</param>
        /// <param name="server">The server.</param>
        /// <param name="lockType">The lock type.</param>
        public SPJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType)
        {
            this.Name = name;
            this.WebApplication = webApplication;
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the schedule.
        /// </summary>
        public SPSchedule Schedule { get; set; }

        /// <summary>
        /// Gets the web application the job is bound to.
        /// </summary>
        public SPWebApplication WebApplication { get; private set; }

        /// <summary>
        /// Saves the job: it is registered with its web application.
        /// </summary>
        public virtual void Update()
        {
            this.WebApplication.JobDefinitions.Add(this);
        }

        /// <summary>
        /// Deletes the job.
        /// </summary>
        public virtual void Delete()
        {
            this.WebApplication.JobDefinitions.Remove(this);
        }

        /// <summary>
        /// Runs the job.
        /// </summary>
        /// <param name="targetInstanceId">The target instance.</param>
        public virtual void Execute(Guid targetInstanceId)
        {
        }
    }

    /// <summary>
    /// A service of the farm.
    /// </summary>
    public class SPService
    {
    }

    /// <summary>
    /// A server of the farm.
    /// </summary>
    public class SPServer
    {
    }

    /// <summary>
    /// The locks a job takes.
    /// </summary>
    public enum SPJobLockType
    {
        /// <summary>No lock: the job runs on every server.</summary>
        None
    }

    /// <summary>
    /// A schedule of a timer job.
    /// </summary>
    public abstract class SPSchedule
    {
    }

    /// <summary>
    /// Runs a job once, at the given time.
    /// </summary>
    public sealed class SPOneTimeSchedule : SPSchedule
    {
        /// <summary>
        /// Gets or sets the time the job runs.
        /// </summary>
        public DateTime Time { get; set; }
    }

    /// <summary>
    /// The timer service: runs the one-time jobs whose time has come and then deletes them. In the
    /// web process it checks every two seconds.
    /// </summary>
    public static class SPTimerService
    {
        private static readonly object SyncRoot = new object();

        private static Timer timer;

        /// <summary>
        /// Starts checking for due jobs in the background.
        /// </summary>
        public static void Start()
        {
            lock (SyncRoot)
            {
                if (timer == null)
                {
                    timer = new Timer(state => RunDueJobs(), null, 2000, 2000);
                }
            }
        }

        /// <summary>
        /// Runs every one-time job whose time has come, then deletes it.
        /// </summary>
        public static void RunDueJobs()
        {
            lock (SyncRoot)
            {
                foreach (var job in SPFarm.Local.WebApplication.JobDefinitions)
                {
                    var schedule = job.Schedule as SPOneTimeSchedule;
                    if (schedule != null && schedule.Time <= DateTime.Now)
                    {
                        try
                        {
                            job.Execute(Guid.Empty);
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError("Timer job {0} failed: {1}", job.Name, ex);
                        }
                        finally
                        {
                            job.Delete();
                        }
                    }
                }
            }
        }
    }
}
