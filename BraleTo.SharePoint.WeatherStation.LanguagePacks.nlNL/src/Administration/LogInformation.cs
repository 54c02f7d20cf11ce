namespace BraleTo.SharePoint.WeatherStation.LanguagePacks.nlNL.Administration
{
    using System;
    using System.IO;
    using BraleTo.SharePoint.WeatherStation.LanguagePacks.nlNL.TimerJobs;

    /// <summary>
    /// Helper needed to write a logfile.
    /// </summary>
    public static class LogInformation
    {
        /// <summary>
        /// Method to write the Log file.
        /// </summary>
        /// <param name="message">Logged Message.</param>
        /// <param name="methodName">Method name.</param>
        public static void WriteLog(string message, string methodName)
        {
            // Every failure while logging is swallowed, so a missing or locked log file never
            // interrupts an install or a timer job.
            try
            {
                // The second argument opens the file in append mode. The file is created if
                // absent, and earlier entries are kept.
                StreamWriter sw = new StreamWriter(Constants.FeatureLogFilePath, true);
                sw.WriteLine(sw.NewLine + message + "_" + methodName + "_" + DateTime.Now);
                sw.Close();
            }
            catch
            {
            }
        }
    }
}
