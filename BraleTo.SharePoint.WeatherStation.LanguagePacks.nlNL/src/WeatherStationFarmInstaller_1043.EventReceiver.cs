namespace BraleTo.SharePoint.WeatherStation.LanguagePacks.nlNL
{
    using System;
    using BraleTo.SharePoint.WeatherStation.LanguagePacks.nlNL.Administration;
    using BraleTo.SharePoint.WeatherStation.LanguagePacks.nlNL.TimerJobs;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// This is used in deployment only.
    /// </summary>
    [CLSCompliant(false)]
    public class WeatherStationFarmInstaller : SPFeatureReceiver
    {
        /// <summary>
        /// On feture activation event, this schedules the timer job that copies the resource files.
        /// </summary>
        /// <param name="properties">Provides access to feature properties, web scope properties, site scope (Site collection) properties
        /// and application scope (Farm level) properties for the feature receiver.</param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // As in the job helpers below, failures here are logged and then rethrown, so
            // activation itself fails.
            try
            {
                LogInformation.WriteLog("Entered", "FeatureActivated_WeatherStationLanguagePackFarmInstaller");
                
                // The direct cast assumes site-collection scope. Any other parent type throws
                // InvalidCastException, which is logged and rethrown below.
                SPSite site = (SPSite)properties.Feature.Parent;
                if (site != null)
                {
                    // Add the solution id. Moved here as the solutions there are loaded without waitingin to reboot. Better place, but not as clean.
                    LogInformation.WriteLog("Adding the solution id to the farm", "FeatureActivated_WeatherStationLanguagePackFarmInstaller");
                    // The id must be in the farm property before the job is scheduled. The job
                    // reads it from there and only logs if it is missing.
                    SPFarm.Local.Properties[Constants.WeldeLiaSolutionId] = Constants.CcWSSolutionId;
                    // Without Update the property is not saved and the timer job would not see it.
                    SPFarm.Local.Update();
                    LogInformation.WriteLog("Added the solution id to the farm", "FeatureActivated_WeatherStationLanguagePackFarmInstaller");

                    LogInformation.WriteLog("Got the site", "FeatureActivated_WeatherStationLanguagePackFarmInstaller");
                    LogInformation.WriteLog("Got the Solution", "FeatureActivated_WeatherStationLanguagePackFarmInstaller");
                    
                    // Allow Unsafe Updates
                    site.AllowUnsafeUpdates = true;
                    
                    LogInformation.WriteLog("Creating Timer job for adding resources", "FeatureActivated_WeatherStationLanguagePackFarmInstaller");

                    // Create the new Job
                    InitialiseJobUpdate(site.WebApplication);
                    site.AllowUnsafeUpdates = false;
                    LogInformation.WriteLog("Created Timer job for adding resources", "FeatureActivated_WeatherStationLanguagePackFarmInstaller");
                }
            }
            catch (Exception e)
            {
                LogInformation.WriteLog(e.Message + e.StackTrace, "FeatureActivated_WeatherStationLanguagePackFarmInstaller");
                // "throw;" keeps the original stack trace and lets SharePoint report the
                // activation as failed.
                throw;
            }
        }

        /// <summary>
        /// On feature deactivation, this schedules the timer job that removes the resource files from the server.
        /// </summary>
        /// <param name="properties">Provides access to feature properties, web scope properties, site scope (Site collection) properties
        /// and application scope (Farm level) properties for the feature receiver.</param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                // Same direct cast as on activation, so only site-collection scope works.
                SPSite site = (SPSite)properties.Feature.Parent;
                LogInformation.WriteLog("In FeatureDeactivating", "FeatureDeactivating_WeatherStationLanguagePackFarmInstaller");
                
                if (site != null)
                {
                    // Add the solution id. Moved here as the solutions there are loaded without waitingin to reboot. Better place, but not as clean.
                    LogInformation.WriteLog("Adding the solution id to the farm", "FeatureActivated_WeatherStationLanguagePackFarmInstaller");
                    // The id is written again because the update job removes it after its run. The
                    // reset job reads it from the same property.
                    SPFarm.Local.Properties[Constants.WeldeLiaSolutionId] = Constants.CcWSSolutionId;
                    SPFarm.Local.Update();
                    LogInformation.WriteLog("Added the solution id to the farm", "FeatureActivated_WeatherStationLanguagePackFarmInstaller");

                    LogInformation.WriteLog("Got Site", "FeatureDeactivating_WeatherStationLanguagePackFarmInstaller");
                    site.AllowUnsafeUpdates = true;
                    LogInformation.WriteLog("Creating Timer job Update", "FeatureDeactivating_WeatherStationLanguagePackFarmInstaller");

                    // Create the new Job
                    InitialiseJobReset(site.WebApplication);
                    site.AllowUnsafeUpdates = false;
                    LogInformation.WriteLog("Created Timer job Update", "FeatureDeactivating_WeatherStationLanguagePackFarmInstaller");
                }
            }
            catch (Exception e)
            {
                // Logged, then rethrown so deactivation fails visibly.
                LogInformation.WriteLog(e.Message + e.StackTrace, "FeatureDeactivating_WeatherStationLanguagePackFarmInstaller");
                throw;
            }
        }

        /// <summary>
        /// On feture installation, nothing is done in this procedure.
        /// </summary>
        /// <param name="properties">Provides access to feature properties, web scope properties, site scope (Site collection) properties
        /// and application scope (Farm level) properties for the feature receiver.</param>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        /// <summary>
        /// Nothing is specifically done on the feature uninstall event.
        /// </summary>
        /// <param name="properties">Provides access to feature properties, web scope properties, site scope (Site collection) properties
        /// and application scope (Farm level) properties for the feature receiver. </param>
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }

        /// <summary>
        /// Initialises the job reset.
        /// </summary>
        /// <param name="WebApplication">The web application.</param>
        private static void InitialiseJobReset(SPWebApplication WebApplication)
        {
            // Errors are logged here and rethrown, so the calling receiver fails when no job was
            // scheduled.
            try
            {
                if (WebApplication != null)
                {
                    // Remove Existing
                    foreach (SPJobDefinition job in WebApplication.JobDefinitions)
                    {
                        // Both the update and the delete job are removed, matched by Name or
                        // Title. This way a pending copy job cannot run after the removal job is
                        // scheduled.
                        if (job.Name == Constants.TimerJobUpdateName || job.Title == Constants.TimerJobUpdateName || job.Name == Constants.TimerJobDeleteName || job.Title == Constants.TimerJobDeleteName)
                        {
                            LogInformation.WriteLog("Found TimerJob : " + job.Name, "InitialiseJobReset_WeatherStationLanguagePackFarmInstaller");
                            job.Delete();
                        }
                    }

                    LogInformation.WriteLog("Creaing Timer job for Removing the resources", "InitialiseJobReset_WeatherStationLanguagePackFarmInstaller");
                    {
                        // The constructor also uses this name as Title, so later cleanup finds the
                        // job either way.
                        ResourceTimerJobReset newJob = new ResourceTimerJobReset(Constants.TimerJobDeleteName, WebApplication);
                        {
                            SPOneTimeSchedule schedule = new SPOneTimeSchedule();
                            // A one-time schedule set to now makes the job due at once, and it
                            // runs a single time.
                            schedule.Time = DateTime.Now;
                            newJob.Schedule = schedule;
                            // The job is not saved or scheduled until Update is called.
                            newJob.Update();
                            LogInformation.WriteLog("Updated Timer job for Removing the resources", "InitialiseJobReset_WeatherStationLanguagePackFarmInstaller");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogInformation.WriteLog("Exception : " + ex.ToString(), "InitialiseJobReset_WeatherStationLanguagePackFarmInstaller");
                throw;
            }
        }

        /// <summary>
        /// Initialises the job update.
        /// </summary>
        /// <param name="WebApplication">The web application.</param>
        private static void InitialiseJobUpdate(SPWebApplication WebApplication)
        {
            // Errors are logged here and rethrown, so FeatureActivated fails when no job was
            // scheduled.
            try
            {
                if (WebApplication != null)
                {
                    LogInformation.WriteLog("Got the SPWebService", "FeatureActivated_InitialiseJobUpdate_WeatherStationLanguagePackFarmInstaller");

                    // Remove Existing
                    foreach (SPJobDefinition job in WebApplication.JobDefinitions)
                    {
                        // Removes any pending update or delete job first, so only the job created
                        // below remains.
                        if (job.Name == Constants.TimerJobUpdateName || job.Title == Constants.TimerJobUpdateName || job.Name == Constants.TimerJobDeleteName || job.Title == Constants.TimerJobDeleteName)
                        {
                            LogInformation.WriteLog("Found TimerJob : " + job.Name + " Deleted", "FeatureActivated_InitialiseJobUpdate_WeatherStationLanguagePackFarmInstaller");
                            job.Delete();
                        }
                    }

                    LogInformation.WriteLog("Before Creating timer job", "FeatureActivated_InitialiseJobUpdate_WeatherStationLanguagePackFarmInstaller");
                    {
                        ResourceTimerJobUpdate newJob = new ResourceTimerJobUpdate(Constants.TimerJobUpdateName, WebApplication);
                        {
                            SPOneTimeSchedule schedule = new SPOneTimeSchedule();
                            // A one-time schedule set to now makes the job due at once, and it
                            // runs a single time.
                            schedule.Time = DateTime.Now;
                            newJob.Schedule = schedule;

                            // The job is not saved or scheduled until Update is called.
                            newJob.Update();
                            LogInformation.WriteLog("timer job updated", "FeatureActivated_InitialiseJobUpdate_WeatherStationLanguagePackFarmInstaller");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogInformation.WriteLog("Exception : " + ex.ToString(), "FeatureActivated_InitialiseJobUpdate_WeatherStationLanguagePackFarmInstaller");
                throw;
            }
        }
    }
}
