namespace BraleTo.SharePoint.WeatherStation.LanguagePacks.nlNL.TimerJobs
{
    using System;
    using BraleTo.SharePoint.WeatherStation.LanguagePacks.nlNL.Administration;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// This timer job will remove the custom resources (100 files) from the default app_globalresources directory.
    /// </summary>
    [System.CLSCompliant(false)]
    public class ResourceTimerJobReset : SPJobDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceTimerJobReset" /> class.
        /// </summary>
        public ResourceTimerJobReset()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceTimerJobReset" /> class.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="service">The service.</param>
        /// <param name="server">The server.</param>
        /// <param name="targetType">Type of the target.</param>
        public ResourceTimerJobReset(string jobName, SPService service, SPServer server, SPJobLockType targetType)
            : base(jobName, service, server, targetType)
        {
            // The title is set to the job name. The installer's cleanup matches jobs on either
            // Name or Title.
            this.Title = jobName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceTimerJobReset"/> class.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="webApplication">The web application.</param>
        public ResourceTimerJobReset(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.None)
        {
            // With SPJobLockType.None the job takes no lock, so every server running the timer
            // service executes it.
            this.Title = jobName;
        }

        /// <summary>
        /// This method is executed by SharePoint during a timer run. This removes the solutions resource files from the web applications VirtualDirectory App_GlobalResources Folder.
        /// </summary>
        /// <param name="targetInstanceId">The ID of a specific server. </param>
        public override void Execute(Guid targetInstanceId)
        {
            // Every exception is caught and logged, so the run always ends as if it succeeded. The
            // cause is only visible in the log file.
            try
            {
                LogInformation.WriteLog("Entered Excute of the Timer service for Deleting Resources for WebApplication : " + this.WebApplication.DisplayName, "Excute");

                // Get SolutionID
                if (SPFarm.Local.Properties[Constants.WeldeLiaSolutionId] != null)
                {
                    // The stored value must parse as a Guid. Otherwise the constructor throws, the
                    // catch below logs it, and the property is left in place.
                    Guid solutionId = new Guid(SPFarm.Local.Properties[Constants.WeldeLiaSolutionId].ToString());
                    SPSolution solution = SPFarm.Local.Solutions[solutionId];

                    if (solution != null && solution.DeployedWebApplications != null && solution.DeployedWebApplications.Count > 0)
                    {
                        // Files are removed from every web application the solution is deployed
                        // to, not only the one this job is attached to.
                        foreach (SPWebApplication webApp in solution.DeployedWebApplications)
                        {
                            if (webApp != null)
                            {
                                Common.DeleteFiles(webApp);
                                LogInformation.WriteLog("Finished removing resources from Web Application : " + webApp.DisplayName, "Excute");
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

                    // The property is shared with ResourceTimerJobUpdate. Once it is removed here,
                    // either job finds no id and only logs until an installer writes it again.
                    SPFarm.Local.Properties.Remove(Constants.WeldeLiaSolutionId);
                    // Without Update the removal of the property is not saved to the farm
                    // configuration.
                    SPFarm.Local.Update();
                }
                else
                {
                    LogInformation.WriteLog("Solution Id from Farm properties is null", "Excute");
                }
            }
            catch (System.Exception ex)
            {
                LogInformation.WriteLog("Exception occured in Excute for Deleting Resources : " + ex.ToString(), "Excute");
            }
        }
    }
}
