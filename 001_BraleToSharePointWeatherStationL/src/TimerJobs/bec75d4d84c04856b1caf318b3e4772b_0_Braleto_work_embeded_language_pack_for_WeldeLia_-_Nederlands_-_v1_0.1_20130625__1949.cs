using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Administration;
using System.Web;
using BraleTo.SharePoint.WeatherStation.LanguagePacks.nlNL.Administration;

namespace BraleTo.SharePoint.WeatherStation.LanguagePacks.nlNL.TimerJobs
{
#pragma warning disable 3024
    [CLSCompliant(false)]
    public class ResourceTimerJobReset : SPJobDefinition
    {
        public ResourceTimerJobReset() : base() { }

        /// <summary>
        /// Initializes a new instance of the "ResourceTimerJobReset" class.
        /// </summary>
        /// <param name="jobName">Name of Job.</param>
        /// <param name="service">SPService</param>
        /// <param name="server">SPServer</param>
        /// <param name="targetType">SPJobLockType</param>
        public ResourceTimerJobReset(string jobName, SPService service, SPServer server, SPJobLockType targetType)
            : base(jobName, service, server, targetType)
        {
            this.Title = jobName;
        }

        /// <summary>
        /// Initializes a new instance of the "ResourceTimerJobReset" class.
        /// </summary>
        /// <param name="jobName">Name of Job.</param>
        /// <param name="webApplication">The SPWebApplication object associated to the job definition</param>
        public ResourceTimerJobReset(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.None)
        {
            this.Title = jobName;
        }

        /// <summary>
        /// override the execute method to perfom the required activity
        /// </summary>
        /// <param name="targetInstanceId"></param>
        public override void Execute(Guid targetInstanceId)
        {
          
            // WebApplication is read before the try block, so a job with no web application throws
            // here instead of being logged.
            LogInformation.WriteLog("Entered Excute of the Timer service for Deleting Resources for WebApplication : " + this.WebApplication.DisplayName,"Excute");
            try
            {
                // The farm property holds the solution id and is the trigger for this job; when
                // absent nothing is deleted.
                if (SPFarm.Local.Properties[Constants.WeldeLiaSolutionId] != null)
                {
                    Guid currentSolutionId = new Guid(SPFarm.Local.Properties[Constants.WeldeLiaSolutionId].ToString());
                    SPSolution solution = SPFarm.Local.Solutions[currentSolutionId];
                    // Each deployed web application is cleaned, not only the one the job is bound
                    // to.
                    if (solution != null && solution.DeployedWebApplications != null && solution.DeployedWebApplications.Count != 0)
                    {
                        foreach (SPWebApplication webapp in solution.DeployedWebApplications)
                        {
                            if (webapp != null)
                            {
                                Common.DeleteFiles(webapp);
                            }
                            else
                            {
                                LogInformation.WriteLog("WebApplication is null","Excute");
                            }
                        }
                    }
                    else
                    {
                        LogInformation.WriteLog("Solution or deployedwebapplications is null","Excute");
                    }
                    // Runs even when the solution or its deployments were not found, so the
                    // cleanup is attempted only once per stored id.
                    SPFarm.Local.Properties.Remove(Constants.WeldeLiaSolutionId);
                    // The removal is only persisted after SPFarm.Update; without it the property
                    // would stay and the job would repeat.
                    SPFarm.Local.Update();
                }
                else
                {
                    LogInformation.WriteLog("Solution Id from Farm properties is null","Excute");
                   
                }
                  
            }
            catch (Exception ex)
            {
                // All exceptions are logged and swallowed, so the timer service never sees this
                // job fail and the property may remain for a later run.
                LogInformation.WriteLog("Exception occured in Excute for Deleting Resources : " + ex.ToString(),"Excute");
               
            }
        }
    }
}
#pragma warning restore 3024
