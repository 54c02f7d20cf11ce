namespace BraleTo.SharePoint.WeatherStation.Common
{
    using Microsoft.SharePoint.Utilities;

    /// <summary>
    /// Constants Class
    /// </summary>
    internal class Constants
    {
        /// <summary>
        /// Gets ProductName.
        /// </summary>
        public static string ProductName
        {
            get { return "Weather Station"; }
        }

        /// <summary>
        /// Gets Token.
        /// </summary>
        internal static string Token
        {
            get
            {
                return
                    "YOUR_LICENSE_TOKEN";
            }
        }

        /// <summary>
        /// Gets PropertyBagLicenseInfoKey.
        /// </summary>
        internal static string PropertyBagLicenseInfoKey
        {
            get
            {
                // Key under which the licence status string is kept in a property bag; changing it
                // orphans stored status.
                return "A77B23F4F0674C7590A299EC8DA9626B";
            }
        }

        /// <summary>
        /// Gets FeatureFolderPath.
        /// </summary>
        public static string FeatureFolderPath
        {
            get
            {
                // Resolves to the features folder under the SharePoint installation root on the
                // local server, so each server gets its own path.
                return SPUtility.GetGenericSetupPath("template\\features");
            }
        }

        /// <summary>
        /// Gets FeatureLogFilePath.
        /// </summary>
        public static string FeatureLogFilePath
        {
            get
            {
                return FeatureFolderPath + "\\CcWeatherStation\\LogFiles\\FeatureLog.txt";
            }
        }

        /// <summary>
        /// Gets the Weather Station List Template path.
        /// </summary>
        public static string WeatherStationListTemplatePath
        {
            get
            {
                return FeatureFolderPath + "\\CcWeatherStation\\Lists\\WeatherLocations.stp";
            }
        }

        /// <summary>
        /// Gets the weather station template name.
        /// </summary>
        public static string WeatherStationTemplateName
        {
            get
            {
                return "WeatherLocations";
            }
        }

        /// <summary>
        /// Gets the Solution Not Deployed Exception Message.
        /// </summary>
        public static string SolutionNotDeployedExceptionMessage
        {
            get
            {
                // Looked up on each access, so the text follows the current localization.
                return Utilities.GetLocalizedString("Webpart_msg_SolutioNotDeployed");
            }
        }

        /// <summary>
        /// Gets the TimerJobUpdateName.
        /// </summary>
        internal static string TimerJobUpdateName
        {
            // The job names are also matched against existing job titles when cleaning up; both
            // installer methods rely on these exact values.
            get { return "ccWeatherStationAddResourceJob"; }
        }

        /// <summary>
        /// Gets the TimerJobDeleteName.
        /// </summary>
        internal static string TimerJobDeleteName
        {
            // Renaming either value leaves jobs created under the old name undeleted by the
            // cleanup loops.
            get { return "ccWeatherStationDeleteResourceJob"; }
        }
    }
}
