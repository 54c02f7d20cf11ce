namespace BraleTo.SharePoint.WeatherStation.Administration
{
    using System;

    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// This is Timer service to delete resources to the webApplication of the Site.
    /// </summary>
     [CLSCompliant(false)]
     public class ResourceTimerJobReset : SPJobDefinition
     {
        /// <summary>
        /// Initializes a new instance of the<see cref="ResourceTimerJobReset"/> class.
        /// </summary>
        public ResourceTimerJobReset()
        {

        }

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="jobName"></param>
        /// <param name="service"></param>
        /// <param name="server"></param>
        /// <param name="targetType"></param>
        public ResourceTimerJobReset(string jobName, SPService service, SPServer server, SPJobLockType targetType)
            : base(jobName, service, server, targetType)
        {
            this.Title = jobName;
        }

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="jobName"></param>
        /// <param name="webApplication">SPWEbApplication.</param>
        public ResourceTimerJobReset(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.None)
        {
            // Lock type None lets each front-end server run the job, so each removes its local
            // copy of the resources.
            this.Title = jobName;
        }

        /// <summary>
        /// This method to execute the current Instance of the object.
        /// </summary>
        /// <param name="targetInstanceId">The job intance.</param>
        public override void Execute(Guid targetInstanceId)
        {
            LogInformation.WriteLog("Entered Excute of the Timer service for Deleting Resources for WebApplication : " + (WebApplication != null ? WebApplication.DisplayName : string.Empty), "Excute");
            try
            {
                if (WebApplication != null)
                {
                    // Reverses the copy made by ResourceTimerJobUpdate for the same web
                    // application.
                    Common.DeleteFolder(WebApplication);
                }
                else
                {
                    LogInformation.WriteLog("WebApplication is null", "Excute");
                }
            }
            catch (Exception ex)
            {
                // Logged only. A failed delete leaves files in place with no retry.
                LogInformation.WriteLog("Exception occured in Excute for Deleting Resources : " + ex.ToString(), "Excute");
            }
        }
    }
}
