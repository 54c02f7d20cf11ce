namespace BraleTo.SharePoint.WeatherStation.Administration
{

    using Microsoft.SharePoint.Administration;
    using System;

    

    /// <summary>
    /// This is Timer service to add resources to the webApplication of the Site.
    /// </summary>
    [CLSCompliant(false)]
    public class ResourceTimerJobUpdate : SPJobDefinition
    {
        /// <summary>
        /// Initializes a new instance of the<see cref="ResourceTimerJobUpdate"/> class.
        /// </summary>
        public ResourceTimerJobUpdate()
        {

        }

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="jobName"></param>
        /// <param name="service"></param>
        /// <param name="server"></param>
        /// <param name="targetType"></param>
        public ResourceTimerJobUpdate(string jobName, SPService service, SPServer server, SPJobLockType targetType)
            : base(jobName, service, server, targetType)
        {
            // Title is what Central Administration shows for the job, so it mirrors the job name.
            this.Title = jobName;
        }

        /// <summary>
        ///  Parameterized constructor
        /// </summary>
        /// <param name="jobName"></param>
        /// <param name="webApplication">SPWeabApplication.</param>
        public ResourceTimerJobUpdate(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.None)
        {
            // Binds the job to a web application with no lock, so it can run on every server that
            // hosts the application. Each server copies its own resources.
            this.Title = jobName;
        }

        /// <summary>
        /// This method to execute the current Instance of the object.
        /// </summary>
        /// <param name="targetInstanceId">The job intance.</param>
        public override void Execute(Guid targetInstanceId)
        {
            try
            {
                // This log and the null check matter because the empty constructor, used when the
                // job is loaded back from configuration, leaves WebApplication to be set by
                // SharePoint.
                LogInformation.WriteLog("entered excute method for Adding Resources to WebApplication : " + (WebApplication != null ? WebApplication.DisplayName : string.Empty), "Excute");
                if (WebApplication != null)
                {
                    Common.CopyFolder(WebApplication);
                }
                else
                {
                    LogInformation.WriteLog("WebApplication is null", "Excute");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, not rethrown, so the timer service does not record the
                // run as failed or retry it.
                LogInformation.WriteLog("Exception occured in Excute for Adding Resources : " + ex.ToString(), "Excute");
            }
        }
    }
}
