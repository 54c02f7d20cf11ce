/*
 * Feature receiver for a site-scoped feature that schedules resource timer jobs on the site's web
 * application. Activation first checks that the solution holding the feature is deployed to that
 * web application. InitialiseJobUpdate then deletes any job carrying either job name and registers
 * a one-time ResourceTimerJobUpdate. Deactivation does the same through InitialiseJobReset with a
 * ResourceTimerJobReset and skips the deployment check. Failures in both handlers are logged
 * through LogInformation and rethrown, so SharePoint reports the activation or deactivation as
 * failed.
 */
namespace BraleTo.SharePoint.WeatherStation.Administration
{
    using System;
    using CC = BraleTo.SharePoint.WeatherStation.Common;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;

    [CLSCompliant(false)]
    public class WeatherStationFarmInstaller : SPFeatureReceiver
    {
        /// <summary>
        /// FeatureActivated
        /// </summary>
        /// <param name="properties">
        /// SPFeatureReceiverPropertie
        /// </param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                LogInformation.WriteLog("Entered", "FeatureActivated_WeatherStationFarmInstaller");
                // A direct cast: if the feature's parent is not an SPSite an InvalidCastException
                // is thrown, logged and rethrown, so the null check below only covers a null
                // parent.
                var site = (SPSite)properties.Feature.Parent;
                // SolutionId identifies the farm solution package that installed this feature
                // definition.
                var solutionId = properties.Definition.SolutionId;
                if (site != null)
                {
                    LogInformation.WriteLog("Got the site", "FeatureActivated_WeatherStationFarmInstaller");
                    var solution = site.WebApplication.Farm.Solutions[solutionId];
                    // The job is only created when the solution is deployed to this particular web
                    // application; a solution deployed elsewhere, or not at all, ends in the
                    // exception below.
                    if (solution != null && solution.DeployedWebApplications != null
                        && solution.DeployedWebApplications.Contains(site.WebApplication))
                    {
                        LogInformation.WriteLog("Got the Solution", "FeatureActivated_WeatherStationFarmInstaller");
                        // AllowUnsafeUpdates is turned on just around job creation and turned off
                        // again once InitialiseJobUpdate returns.
                        site.AllowUnsafeUpdates = true;
                        
                        LogInformation.WriteLog(
                            "Creating Timer job for adding resources",
                            "FeatureActivated_WeatherStationFarmInstaller");

                        // InitialiseJobUpdate logs and rethrows its own failures, so activation
                        // fails when the job could not be created.
                        InitialiseJobUpdate(site.WebApplication);
                        
                        site.AllowUnsafeUpdates = false;
                        LogInformation.WriteLog(
                            "Created Timer job for adding resources",
                            "FeatureActivated_WeatherStationFarmInstaller");
                    }
                    else
                    {
                        // Thrown inside the try, so it is logged with its stack trace before it
                        // propagates and activation fails with the localized message.
                        throw new InvalidOperationException(CC.Constants.SolutionNotDeployedExceptionMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                LogInformation.WriteLog(ex.Message + ex.StackTrace, "FeatureActivated_WeatherStationFarmInstaller");
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// FeatureDeactivating
        /// </summary>
        /// <param name="properties"> SPFeatureReceiverPropertie </param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                // Same direct cast as on activation; there is no deployment check here, so the
                // reset job is scheduled whenever the parent is a site.
                var site = (SPSite)properties.Feature.Parent;

                LogInformation.WriteLog(
                    "In FeatureDeactivating", "FeatureDeactivating_WeatherStationFarmInstaller");
                if (site != null)
                {
                    LogInformation.WriteLog(
                        "Got Site", "FeatureDeactivating_WeatherStationFarmInstaller");
                    site.AllowUnsafeUpdates = true;
                    
                    LogInformation.WriteLog(
                        "Creating Timer job Update", "FeatureDeactivating_WeatherStationFarmInstaller");

                    // As on activation, failures inside InitialiseJobReset are logged and
                    // rethrown, so deactivation fails with them.
                    InitialiseJobReset(site.WebApplication);
                    
                    site.AllowUnsafeUpdates = false;
                    LogInformation.WriteLog(
                        "Created Timer job Update", "FeatureDeactivating_WeatherStationFarmInstaller");
                }
            }
            catch (Exception ex)
            {
                LogInformation.WriteLog(ex.Message + ex.StackTrace, "FeatureDeactivating_WeatherStationFarmInstaller");
                throw;
            }
        }

        /// <summary>
        /// FeatureInstalled
        /// </summary>
        /// <param name="properties">
        /// SPFeatureReceiverPropertie
        /// </param>
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        /// <summary>
        /// FeatureUninstalling
        /// </summary>
        /// <param name="properties">
        /// SPFeatureReceiverPropertie
        /// </param>
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }

        /// <summary>
        /// Initialise Job Reset
        /// </summary>
        /// <param name="WebApplication">
        /// WebApplication
        /// </param>
        private static void InitialiseJobReset(SPWebApplication WebApplication)
        {
            try
            {
                // With a null web application nothing is deleted or scheduled and no error is
                // raised.
                if (WebApplication != null)
                {
                    // Every job definition of the web application is scanned and matched by Name
                    // or Title against both job names.
                    foreach (SPJobDefinition job in WebApplication.JobDefinitions)
                    {
                        // Both names are matched, so a pending update job left by activation is
                        // removed rather than left alongside the new reset job.
                        if (job.Name == CC.Constants.TimerJobUpdateName || job.Title == CC.Constants.TimerJobUpdateName
                            || job.Name == CC.Constants.TimerJobDeleteName
                            || job.Title == CC.Constants.TimerJobDeleteName)
                        {
                            LogInformation.WriteLog(
                                "Found TimerJob : " + job.Name, "InitialiseJobReset_WeatherStationFarmInstaller");
                            // Deletes from the collection while enumerating it; if the enumerator
                            // rejects the change, the catch below logs and rethrows it, and no new
                            // job is created.
                            job.Delete();
                        }
                    }

                    LogInformation.WriteLog(
                        "Creaing Timer job for Removing the resources", "InitialiseJobReset_WeatherStationFarmInstaller");
                    // An SPOneTimeSchedule at DateTime.Now makes the job due immediately, so the
                    // timer service runs it once on its next pass.
                    var timerJob = new ResourceTimerJobReset(
                        CC.Constants.TimerJobDeleteName, WebApplication)
                        {
                            Schedule = new SPOneTimeSchedule
                            {
                                Time = DateTime.Now
                            }
                        };

                    // Update persists the job definition in the farm configuration; without it the
                    // object exists only in memory and is never run.
                    timerJob.Update();

                    LogInformation.WriteLog(
                        "Updated Timer job for Removing the resources", "InitialiseJobReset_WeatherStationFarmInstaller");
                }
            }
            catch (Exception ex)
            {
                LogInformation.WriteLog(
                    "Exception : " + ex.ToString(), "InitialiseJobReset_WeatherStationFarmInstaller");
                throw;
            }
        }

        /// <summary>
        /// Initialise Job Update
        /// </summary>
        /// <param name="WebApplication">
        /// WebApplication
        /// </param>
        private static void InitialiseJobUpdate(SPWebApplication WebApplication)
        {
            try
            {
                if (WebApplication != null)
                {
                    LogInformation.WriteLog(
                        "Got the Webapplication", "FeatureActivated_InitialiseJobUpdate_WeatherStationFarmInstaller");

                    foreach (SPJobDefinition job in WebApplication.JobDefinitions)
                    {
                        // Mirrors InitialiseJobReset: a leftover reset job from an earlier
                        // deactivation is deleted rather than left pending next to the new update
                        // job.
                        if (job.Name == CC.Constants.TimerJobUpdateName || job.Title == CC.Constants.TimerJobUpdateName
                            || job.Name == CC.Constants.TimerJobDeleteName
                            || job.Title == CC.Constants.TimerJobDeleteName)
                        {
                            LogInformation.WriteLog(
                                "Found TimerJob : " + job.Name + " Deleted",
                                "FeatureActivated_InitialiseJobUpdate_WeatherStationFarmInstaller");
                            job.Delete();
                        }
                    }

                    LogInformation.WriteLog(
                        "Before Creating timer job",
                        "FeatureActivated_InitialiseJobUpdate_WeatherStationFarmInstaller");
                    // TimerJobUpdateName is the name the match above looks for, so a later
                    // activation or deactivation finds and replaces this job.
                    var timerJob = new ResourceTimerJobUpdate(
                        CC.Constants.TimerJobUpdateName, WebApplication)
                        {
                            Schedule = new SPOneTimeSchedule
                            {
                                Time = DateTime.Now
                            }
                        };

                    // Persists the job; until this call the timer service has no record of it.
                    timerJob.Update();

                    LogInformation.WriteLog(
                        "timer job updated", "FeatureActivated_InitialiseJobUpdate_WeatherStationFarmInstaller");
                }
            }
            catch (Exception ex)
            {
                // ex.ToString includes the exception type, message, inner exceptions and stack
                // trace; FeatureActivated then logs the message again before rethrowing.
                LogInformation.WriteLog(
                    "Exception : " + ex.ToString(), "FeatureActivated_InitialiseJobUpdate_WeatherStationFarmInstaller");
                throw;
            }
        }
    }
}
