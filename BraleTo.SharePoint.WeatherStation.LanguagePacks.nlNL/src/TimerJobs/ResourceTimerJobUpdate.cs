namespace BraleTo.SharePoint.WeatherStation.LanguagePacks.nlNL.TimerJobs
{
    using System;
    using BraleTo.SharePoint.WeatherStation.LanguagePacks.nlNL.Administration;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// This timer job will deploy the custom resources (100 files) to the default webApp app_globalresources directory.
    /// </summary>
    [System.CLSCompliant(false)]
    public class ResourceTimerJobUpdate : SPJobDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceTimerJobUpdate"/> class.
        /// </summary>
        public ResourceTimerJobUpdate()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceTimerJobUpdate" /> class.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="service">The service.</param>
        /// <param name="server">The server.</param>
        /// <param name="targetType">Type of the target.</param>
        public ResourceTimerJobUpdate(string jobName, SPService service, SPServer server, SPJobLockType targetType)
            : base(jobName, service, server, targetType)
        {
            // The title is set to the job name. The installer's cleanup matches jobs on either
            // Name or Title.
            this.Title = jobName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceTimerJobUpdate"/> class.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="webApplication">The web application.</param>
        public ResourceTimerJobUpdate(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.None)
        {
            // SPJobLockType.None means no lock is taken, so every server running the timer service
            // executes the job.
            this.Title = jobName;
        }

        /// <summary>
        /// This method is executed by SharePoint during a timer run. This copies the solutions resource files to the web applications VirtualDirectory App_GlobalResources Folder.
        /// </summary>
        /// <param name="targetInstanceId">The ID of a specific server. </param>
        public override void Execute(Guid targetInstanceId)
        {
            // Every exception is caught and logged, so the run always ends as if it succeeded.
            // Only the log file records a failure.
            try
            {
                LogInformation.WriteLog("entered excute method for Adding Resources to WebApplication : " + this.WebApplication.DisplayName, "Excute");

                // Get SolutionID
                if (SPFarm.Local.Properties[Constants.WeldeLiaSolutionId] != null)
                {
                    // A value that is not a valid Guid throws here. The catch logs it, and the
                    // property stays set.
                    Guid solutionId = new Guid(SPFarm.Local.Properties[Constants.WeldeLiaSolutionId].ToString());
                    SPSolution solution = SPFarm.Local.Solutions[solutionId];

                    if (solution != null && solution.DeployedWebApplications != null && solution.DeployedWebApplications.Count > 0)
                    {
                        // Get WebApplication to deplot resources too
                        foreach (SPWebApplication webApp in solution.DeployedWebApplications)
                        {
                            if (webApp != null)
                            {
                                Common.CopyFolder(webApp);
                            }
                            else
                            {
                                LogInformation.WriteLog("WebApplication is null", "Excute");
                            }
                        }
                    }
                    else
                    {
                        LogInformation.WriteLog("Solution or deployedwebapplications is null", "Excute");
                    }

                    // The id is removed after a single pass, whether or not any copy succeeded.
                    // The reset job reads the same property.
                    SPFarm.Local.Properties.Remove(Constants.WeldeLiaSolutionId);
                    // Saves the property removal to the farm configuration.
                    SPFarm.Local.Update();
                }
                else
                {
                    LogInformation.WriteLog("Solution Id from Farm properties is null", "Excute");
                }
            }
            catch (System.Exception ex)
            {
                LogInformation.WriteLog("Exception occured in Excute for Adding Resources : " + ex.ToString(), "Excute");
            }
        }
    }
}
