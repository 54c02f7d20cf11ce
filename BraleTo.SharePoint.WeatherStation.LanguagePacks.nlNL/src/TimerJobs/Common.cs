namespace BraleTo.SharePoint.WeatherStation.LanguagePacks.nlNL.TimerJobs
{
    using System.IO;
    using BraleTo.SharePoint.WeatherStation.LanguagePacks.nlNL.Administration;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Contains methods used by timer jobs.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Be very carefull modifying this function; its a delicate balance between accomplishing the desired results and not curropting the deployment.
        /// It was very tricky to get right.
        /// </summary>
        /// <param name="webApplication">The web application to copy files to.</param>
        [System.CLSCompliant(false)]
        public static void CopyFolder(SPWebApplication webApplication)
        {
            LogInformation.WriteLog(" Entred CopyFolder Method for WebApplication : " + webApplication.DisplayName, "CopyFolder");

            // Each IIS zone of a web application has its own virtual directory on disk, so the
            // files are copied into every zone's folder, not only the default zone's.
            foreach (SPUrlZone urlZone in webApplication.IisSettings.Keys)
            {
                // Zones with no IIS settings or an empty path are skipped.
                if (webApplication.IisSettings[urlZone] != null && !string.IsNullOrEmpty(webApplication.IisSettings[urlZone].Path.ToString()))
                {
                    LogInformation.WriteLog(" Entred CopyFolder Method for UrlZone : " + webApplication.IisSettings[urlZone].Path.ToString(), "CopyFolder");

                    // Set Destination, must end with App_GlobalResources (avoid conflicting with core.*.resx files, which the new version could overwrite, causing errors (based on how we do replace))
                    string destinationFolder = webApplication.IisSettings[urlZone].Path.ToString() + "\\" + Constants.ResourceFolderRelativePathInVirtualDirectory;

                    // Check Folder Exists in Destination
                    if (!Directory.Exists(destinationFolder))
                    {
                        // CreateDirectory also creates any missing parent folders along the path.
                        Directory.CreateDirectory(destinationFolder);
                    }

                    // Deploy Files (100)
                    foreach (string filename in Directory.GetFiles(Constants.FeatureFolderPath + @"\CcWeatherStationFarmInstaller_1043\AppResources\WeldeLia", "*.resx"))
                    {
                        // Only the file name is kept, so each .resx lands directly in the
                        // destination folder under its source name.
                        string f = Path.GetFileName(filename);
                        // Overwrite is true, so activating again replaces files from an earlier
                        // copy instead of throwing.
                        File.Copy(filename, Path.Combine(destinationFolder, f), true);
                    }
                }
            }
        }

        /// <summary>
        /// Be very carefull modifying this, the logic must be exact or safety files may get deleted.
        /// </summary>
        /// <param name="webApplication">The web application to copy files to.</param>
        [System.CLSCompliant(false)]
        public static void DeleteFiles(SPWebApplication webApplication)
        {
            LogInformation.WriteLog(" Entred CopyFolder Method for WebApplication : " + webApplication.DisplayName, "DeleteFolder");

            // Walks every IIS zone, as CopyFolder does.
            foreach (SPUrlZone urlZone in webApplication.IisSettings.Keys)
            {
                if (webApplication.IisSettings != null && !string.IsNullOrEmpty(webApplication.IisSettings[urlZone].Path.ToString()))
                {
                    LogInformation.WriteLog(" Entred DeleteFolder Method for UrlZone : " + webApplication.IisSettings[urlZone].Path.ToString(), "DeleteFolder");

                    // Set Destination
                    string destinationFolder = webApplication.IisSettings[urlZone].Path.ToString() + Constants.ResourceFolderRelativePathInVirtualDirectory;
                    
                    // Check Folder Exists in Destination, then only delete the 100 FILES
                    if (Directory.Exists(destinationFolder))
                    {
                        // Only files matching "*.<LanguageSufix>.resx" are deleted. Other resource
                        // files in the same folder are left in place.
                        foreach (string filename in Directory.GetFiles(destinationFolder, "*." + Constants.LanguageSufix + ".resx"))
                        {
                            // Delete Files
                            try
                            {
                                // A failed delete is logged and the loop moves on, so one locked
                                // file does not stop the others from being removed.
                                File.Delete(filename);
                            }
                            catch (System.Exception ex)
                            {
                                LogInformation.WriteLog(ex.ToString(), "Common_DeleteFolder");
                            }
                        }
                    }
                }
            }
        }
    }
}
