namespace BraleTo.SharePoint.WeatherStation.LanguagePacks.nlNL.Administration
{
    using System;
    using System.IO;
    using System.Resources;
    using BraleTo.SharePoint.WeatherStation;
    using Microsoft.SharePoint;

    /// <summary>
    /// This class is the feature receiver.
    /// </summary>
    public class FeatureReceiver : FeatureReceiverBase
    {
        /// <summary>
        /// This creates the lists within the web which has the feature activated.
        /// </summary>
        /// <param name="web">The web context.</param>
        private void CreateLists(SPWeb web)
        {
            try
            {
                // The template is uploaded first. The list below is created from a template named
                // WeatherLocations.
                this.UploadTemplate(Constants.WeatherStationListTemplatePath, Constants.WeatherStationTemplateName, Constants.WeatherStationTemplateName, Constants.WeatherStationTemplateName);

                // The feature's site and web are opened again here, inside the elevated delegate,
                // so they carry elevated rights, and the using blocks dispose them.
                using (SPSite site = new SPSite(web.Site.Url))
                {
                    using (SPWeb web1 = site.OpenWeb(web.ServerRelativeUrl))
                    {
                        // Creation is skipped when a list with this title already exists.
                        if (!ListExists(web1, "Weather Locations"))
                        {
                            FeatureHelper.CreateListFromTemplate(web1, Constants.WeatherStationTemplateName, "Weer Locaties", Utilities.GetLocalizedString("List_Description"));
                        }
                    }
                }
            }
            finally
            {
                Site.CatchAccessDeniedException = true;
            }
        }

        /// <summary>
        /// Handles List exists.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="listName">Name of the list.</param>
        /// <returns>True or False as to whether the list exists already.</returns>
        private static bool ListExists(SPWeb web, string listName)
        {
            try
            {
                // The SPListCollection string indexer throws rather than returning null for an
                // unknown title, so the catches below mean "not found".
                return (web.Lists[listName] != null);
            }
            catch (SPException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the list templates.
        /// </summary>
        /// <param name="web">The web.</param>
        private static void DeleteListTemplates(SPWeb web)
        {
            // Only WeatherLocations.stp is targeted. Lists already created from it are not touched
            // here.
            FeatureHelper.DeleteFile(web, "List Template Gallery", "WeatherLocations.stp");
        }

        /// <summary>
        ///  This method uploads the templates onto the itended servers in the farm.
        /// </summary>
        /// <param name="StrFilePath">String File location on machine hosting the install.</param>
        /// <param name="StrFolderName">String</param>
        /// <param name="StrFileTitle">Template title.</param>
        /// <param name="StrFileDescription">Template Description.</param>
        private void UploadTemplate(string StrFilePath, string StrFolderName, string StrFileTitle, string StrFileDescription)
        {
            // This is the feature's web, not the elevated site opened in CreateLists.
            SPWeb objWeb = this.Web;
            try
            {
                // ensure that updates are allow from the current web.
                objWeb.AllowUnsafeUpdates = true;
                
                // Get File Contents from disk (byte stream)
                byte[] contents = this.GetFile(StrFilePath);

                // Sanitize the File Path
                if (StrFilePath.IndexOf("\\") != -1)
                {
                    // Keeps only the part after the last backslash for the gallery file name. For
                    // example, "C:\Templates\List.stp" becomes "List.stp".
                    StrFilePath = StrFilePath.Substring(StrFilePath.LastIndexOf("\\") + 1);
                }

                // Get the List Template Gallery from the SPWeb Object
                SPList objSPList = objWeb.GetCatalog(SPListTemplateType.ListTemplateCatalog);
                if (objSPList != null)
                {
                    // Get the Root Folder from the list
                    SPFolder objRootFolder = objSPList.RootFolder;
                    if (objRootFolder != null)
                    {
                        // Insert the List Template into the Folder Files Collection in the Root Folder
                        objRootFolder.Files.Add(StrFilePath, contents, true);

                        // Ensure that the list template was added
                        if (objRootFolder.Files[StrFilePath] != null)
                        {
                            // Retrieve a list item of the List Template Gallery
                            SPListItem objSPListItem = objRootFolder.Files[StrFilePath].Item;
                            if (objSPListItem != null)
                            {
                                // Add name to list item's name column
                                objSPListItem["TemplateTitle"] = StrFileTitle;
                                // Both columns are set before one Update, so the item is saved a
                                // single time.
                                objSPListItem["TemplateDescription"] = StrFileDescription;
                                objSPListItem.Update();

                                // Update the item to fire ItemUpdated event receivers
                                objSPListItem.ParentList.Update();
                            }
                        }
                    }
                }
            }
            catch
            {
                // "throw;" keeps the stack trace. The finally block still resets
                // AllowUnsafeUpdates.
                throw;
            }
            finally
            {
                // reset the unsafe updates
                objWeb.AllowUnsafeUpdates = false;
            }
        }

        /// <summary>
        /// This returns a byte array from the file on disk.
        /// </summary>
        /// <param name="StrFilePath">File path.</param>
        /// <returns>Bytes from the file.</returns>
        private byte[] GetFile(string StrFilePath)
        {
            StreamReader _objStreamReader = new StreamReader(StrFilePath);
            // StreamReader is used only for its BaseStream. No text decoding takes place.
            Stream _objStream = _objStreamReader.BaseStream;
            // The buffer is sized to the whole file, read in one call.
            byte[] _objData = new byte[_objStream.Length];
            _objStream.Read(_objData, 0, (int)_objStream.Length);
            _objStream.Close();
            _objStreamReader.Close();
            return _objData;
        }

        /// <summary>
        /// Installation wrapper.
        /// </summary>
        /// <param name="properties">The properties of the SPFeatureReceiverProperties fram which data can be loaded to perform the installation.</param>
        public override void Install(SPFeatureReceiverProperties properties)
        {
            // Web is set by SetContext before this runs.
            this.CreateLists(this.Web);
        }

        /// <summary>
        /// Wrapper for the Uninstall.
        /// </summary>
        /// <param name="properties">The properties.</param>
        public override void Uninstall(SPFeatureReceiverProperties properties)
        {
            try
            {
                // A failure to remove the template is swallowed, so deactivation continues.
                DeleteListTemplates(this.Web);
            }
            catch (Exception)
            {
            }
        }
    }
}
