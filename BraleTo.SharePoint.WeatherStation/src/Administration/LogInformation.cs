namespace BraleTo.SharePoint.WeatherStation.Administration
{
    using BraleTo.SharePoint.WeatherStation.Common;
    using System;
    using System.IO;
    

    /// <summary>
    /// This class contains a method to write messages to a log file.
    /// </summary>
    public static class LogInformation
    {
        /// <summary>
        /// Logs a message to a text file with specified method name in which the message occurs.
        /// </summary>
        /// <param name="message">Message to log.</param>
        /// <param name="methodName">Method name in which the message occurs</param>
        public static void WriteLog(string message, string methodName)
        {
            try
            {

                // Opens in append mode, so entries build up across runs. Every failure, including
                // a missing folder or a locked file, is swallowed so logging never breaks the
                // caller.
                StreamWriter sw = new StreamWriter(Constants.FeatureLogFilePath, true);
                // Each entry is prefixed with a blank line and ends with the method name and local
                // time, joined by underscores.
                sw.WriteLine(sw.NewLine + message + "_" + methodName + "_" + DateTime.Now);
                sw.Close();



            }
            catch (Exception)
            {
                // Gobble the exception
            }
        }
    }
}
