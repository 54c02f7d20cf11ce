/*
 * Supplies the fixed names, setup-root paths and identifiers used to install and remove the
 * language pack's feature, list template, resources, webtemp file and timer jobs. Each property is
 * recomputed on every access, and the path properties are built on FeatureFolderPath.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace BraleTo.SharePoint.WeatherStation.LanguagePacks.nlNL
{
    public static class Constants
    {
        #region Constants

        public static string LanguageSufix
        {
            get
            {
                return "nl-NL";
            }
        }

        /// <summary>
        /// Resolved through SPUtility.GetGenericSetupPath, so the result depends on the server's
        /// SharePoint install location.
        /// </summary>
        public static string FeatureFolderPath
        {
            get
            {
                return SPUtility.GetGenericSetupPath(@"template\features");
            }
        }

        public static string WeatherStationListTemplatePath
        {
            get
            {
                // The appended part begins with a backslash, so the join assumes FeatureFolderPath
                // has no trailing separator.
                return FeatureFolderPath + @"\CcWeatherStation\Lists\WeatherLocations.stp";
            }
        }

        public static string WeatherStationTemplateName
        {
            get
            {
                return "WeatherLocations";
            }
        }

        public static string FeatureName
        {
            get
            {
                return "WeldeLia_1043";
            }
        }

        public static string FeatureLogFilePath
        {
            get
            {
                // Example: setup root + "template\features\WeldeLia_1043\LogFiles\FeatureLog.txt".
                return FeatureFolderPath + @"\" + FeatureName + @"\LogFiles\FeatureLog.txt";
            }
        }

        public static string ResourceFileRelativePathInFeature
        {
            get
            {
                // This has no leading separator, unlike
                // ResourceFolderRelativePathInVirtualDirectory, which starts with a backslash, so
                // callers must join each one accordingly.
                return FeatureName + "\\AppResources\\WeldeLia";
            }
        }

        public static string ResourceFolderRelativePathInVirtualDirectory
        {
            get
            {
                return @"\App_GlobalResources\WeldeLia";
            }
        }

        public static string WebtempDestinationFilePath
        {
            get
            {
                // Points into the template\1043\xml folder under the setup root, not into the
                // features folder.
                return SPUtility.GetGenericSetupPath("template\\1043\\xml") +
                   @"\" + "webtempWeatherStation.xml";
            }
        }

        public static string SolutionNotDeployedExceptionMessage
        {
            get { return "Weather Station feature is not deployed to this WebApplication. To use this feature, first deploy the solution to this WebApplication through installer and activate feature."; }
        }

        internal static string WeldeLiaSolutionId
        {
            get
            {
                return "WeldeLiaSolutionId";
            }
        }

        /// <summary>
        /// Parses a new Guid on every call; the instances compare equal by value, so using them in
        /// comparisons is unaffected.
        /// </summary>
        internal static System.Guid CcWSSolutionId
        {
            get
            {
                return new System.Guid("7D0D2E72-3FB9-40c2-BCC5-5854671EE1B4");
            }
        }

 
        /// <summary>
        /// Must stay distinct from TimerJobDeleteName so the add and delete jobs can be told apart
        /// by name.
        /// </summary>
        internal static string TimerJobUpdateName
        {
            get
            {
                return "BelteRiaLanguagePackAddResourceJob";
            }
        }

        internal static string TimerJobDeleteName
        {
            get
            {
                return "BelteRiaLanguagePackDeleteResourceJob";
            }
        }


        #endregion
    }
}
