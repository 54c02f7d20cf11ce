/*
 * Copies the feature's .resx resource files into an App_GlobalResources\CcWeatherStation folder
 * under the IIS path of each zone of a web application, and removes that folder again. Both
 * methods walk the same zones and build the target path the same way, so a change to the folder
 * name must be made in both. Progress is written through LogInformation.
 */
namespace BraleTo.SharePoint.WeatherStation.Administration
{
    using System;
    using System.IO;
    using Microsoft.SharePoint.Administration;
    using CC = BraleTo.SharePoint.WeatherStation.Common;
    
    public static class Common
    {
        /// <summary>
        /// Copy folder. 
        /// </summary>
        /// <param name="webApplication">Web Applicaion where app_globalresources folder is created.</param>
        [CLSCompliant(false)]
        public static void CopyFolder(SPWebApplication webApplication)
        {
            LogInformation.WriteLog(
                " Entred CopyFolder Method for WebApplication : " + webApplication.DisplayName, "CopyFolder");

            // Each SPUrlZone key maps to its own IisSettings entry with its own physical path, so
            // every zone that passes the check below gets its own copy.
            foreach (SPUrlZone spUrlZone in webApplication.IisSettings.Keys)
            {

                if (webApplication.IisSettings[spUrlZone] != null
                    && !string.IsNullOrEmpty(webApplication.IisSettings[spUrlZone].Path.ToString()))
                {
                    LogInformation.WriteLog(
                        " Entred CopyFolder Method for UrlZone : "
                        + webApplication.IisSettings[spUrlZone].Path.ToString(),
                        "CopyFolder");
                    var virDir = webApplication.IisSettings[spUrlZone].Path.ToString()
                                 + "\\App_GlobalResources\\CcWeatherStation";
                    // CreateDirectory also creates a missing App_GlobalResources parent folder.
                    if (!Directory.Exists(virDir))
                    {
                        Directory.CreateDirectory(virDir);
                    }

                    // Only .resx files at the top level of the source folder are copied; if that
                    // folder is absent GetFiles throws and the zones after this one are not
                    // processed.
                    string[] files = Directory.GetFiles(
                        CC.Constants.FeatureFolderPath + "\\CcWeatherStationFarmInstaller\\AppResources\\CcWeatherStation",
                        "*.resx");
                    foreach (string sourcePath in files)
                    {
                        string targetFilename = Path.GetFileName(sourcePath);
                        // Overwrite is true, so a repeated run replaces earlier copies instead of
                        // failing on files that already exist.
                        File.Copy(sourcePath, Path.Combine(virDir, targetFilename), true);
                    }
                }
            }
        }

        /// <summary>
        /// Delete Folder.
        /// </summary>
        /// <param name="webApplication">
        /// Web Application.
        /// </param>
        [CLSCompliant(false)]
        public static void DeleteFolder(SPWebApplication webApplication)
        {
            LogInformation.WriteLog(
                " Entred CopyFolder Method for WebApplication : " + webApplication.DisplayName, "DeleteFolder");

            foreach (SPUrlZone spUrlZone in webApplication.IisSettings.Keys)
            {
                if (webApplication.IisSettings != null
                    && !string.IsNullOrEmpty(webApplication.IisSettings[spUrlZone].Path.ToString()))
                {
                    LogInformation.WriteLog(
                        " Entred DeleteFolder Method for UrlZone : "
                        + webApplication.IisSettings[spUrlZone].Path.ToString(),
                        "DeleteFolder");
                    var virDir = webApplication.IisSettings[spUrlZone].Path.ToString()
                                 + "\\App_GlobalResources\\CcWeatherStation";
                    // The existence check makes deletion a no-op for zones that were never
                    // populated; the recursive delete removes the files inside as well.
                    if (Directory.Exists(virDir))
                    {
                        Directory.Delete(virDir, true);
                    }
                }
            }
        }
    }
}
