namespace BraleTo.SharePoint.WeatherStation.Administration
{
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebPartPages;
    using BraleTo.SharePoint.WeatherStation.Common;
    using BraleTo.SharePoint.Diagnostics;
    using System;
    using System.Collections.Generic;
    using System.IO;

    
    /// <summary>
    /// Feature Receiver
    /// </summary>
    public class FeatureReceiver : FeatureReceiverBase
    {
        #region Private Method
        /// <summary>
        /// Deploys the list template and creates the list in the web.
        /// </summary>
        /// <param name="web">Web where components are to be deployed.</param>
        private void CreateLists(SPWeb web)
        {
            try
            {
                // Turns access denied into exceptions during deployment instead of a redirect. The
                // finally block restores the default.
                Site.CatchAccessDeniedException = false;
                //Deploying the sharepoint list template to list template gallery.

                UploadTemplate(Constants.WeatherStationListTemplatePath, Constants.WeatherStationTemplateName, Constants.WeatherStationTemplateName, Constants.WeatherStationTemplateName);
                // The site and web are reopened so the list template just uploaded is visible to
                // GetCustomListTemplates, which the feature's web opened earlier may not see.
                using (SPSite site = new SPSite(web.Site.Url))
                {
                    using (SPWeb web1 = site.OpenWeb(web.ServerRelativeUrl))
                    {
                        //Creating the sharepoint list under the current web.
                        if (!ListExists(web1, "Weather Locations"))
                        {
                            // Skipped when a list titled "Weather Locations" exists. FeatureHelper
                            // then checks again by the localized title, so activating twice never
                            // creates a duplicate.
                            FeatureHelper.CreateListFromTemplate(web1, Constants.WeatherStationTemplateName, Utilities.GetLocalizedString("List_Title"), Utilities.GetLocalizedString("List_Description"));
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
        /// Determines whether the specified list exists.
        /// </summary>
        /// <param name="web">The web where list is to be deployed.</param>
        /// <param name="listName">Name of the list</param>
        /// <returns>
        /// <c>true</c> if the list exists; otherwise, <c>false</c>.
        /// </returns>
        private static bool ListExists(SPWeb web, string listName)
        {
            try
            {
                // Lists indexer throws rather than returning null for an unknown title, so the
                // exceptions below mean "not found".
                return web.Lists[listName] != null;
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
        /// Deletes the list templates from list gallery.
        /// </summary>
        /// <param name="web">The web where list templates are deployed.</param>
        private static void DeleteListTemplates(SPWeb web)
        {
            // Deletes the Weather Locations list template.
            FeatureHelper.DeleteFile(web, "List Template Gallery", "WeatherLocations.stp");

        }
        #endregion
        /// <summary>
        /// Deploys the list template of SharePoint to current site and creates the list.
        /// </summary>
        /// <param name="properties"><see cref="SPFeatureReceiverProperties"/> object.</param>
        public override void Install(SPFeatureReceiverProperties properties)
        {
            // Uses the Web property from FeatureReceiverBase.
            CreateLists(Web);
        }

        /// <summary>
        /// Deletes the list template of SharePoint from given site.
        /// </summary>
        /// <param name="properties"><see cref="SPFeatureReceiverProperties"/> object.</param>
        public override void Uninstall(SPFeatureReceiverProperties properties)
        {
            try
            {
                // Uninstall errors are traced and swallowed so feature deactivation still
                // completes. Lists created from the template stay in place.
                DeleteListTemplates(Web);
            }
            catch (Exception exceptionObj)
            {
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(exceptionObj, typeof(FeatureReceiver));
                TraceProvider.UnregisterTraceProvider();
            }
        }

        /// <summary>
        /// Uploads the SharePoint list template file to SharePoint site
        /// </summary>
        private void UploadTemplate(string StrFilePath, string StrFolderName, string StrFileTitle, string StrFileDescription)
        {
            // The feature's web is not disposed here because SharePoint owns it.
            SPWeb web = this.Web;
            try
            {
                web.AllowUnsafeUpdates = true;
                byte[] buffer = GetFile(StrFilePath);
                // extract file name from path
                if (StrFilePath.IndexOf("\\") != -1)
                {
                    // Only the file name after the last backslash becomes the gallery file name,
                    // e.g. C:\x\WeatherLocations.stp becomes WeatherLocations.stp.
                    StrFilePath = StrFilePath.Substring(StrFilePath.LastIndexOf("\\") + 1);
                }

                // get list gallery
                SPList list = web.GetCatalog(SPListTemplateType.ListTemplateCatalog);
                if (list != null)
                {
                    // get the root folder of the list
                    SPFolder folder = list.RootFolder;
                    if (folder != null)
                    {
                        // add the file to the folder
                        folder.Files.Add(StrFilePath, buffer, true);
                        // update the attributes

                        if (folder.Files[StrFilePath] != null)
                        {
                            // TemplateTitle and TemplateDescription are the gallery fields shown
                            // when picking a template. Here both take the template name passed in.
                            SPListItem item = folder.Files[StrFilePath].Item;
                            if (item != null)
                            {
                                item["TemplateTitle"] = StrFileTitle;
                                item["TemplateDescription"] = StrFileDescription;
                                item.Update();
                                item.ParentList.Update();
                            }
                        }
                    }
                }
            }
            catch
            {

                // Rethrows unchanged. The finally block still resets AllowUnsafeUpdates.
                throw;
            }
            finally
            {
                web.AllowUnsafeUpdates = false;
            }

        }

        /// <summary>
        /// Get a file as a byte array
        /// </summary>
        private byte[] GetFile(string StrFilePath)
        {
            //	Create a stream out of the file
            StreamReader streamReader = new StreamReader(StrFilePath);
            // The whole file is read as raw bytes in one call, so the length must fit an int.
            Stream stream = streamReader.BaseStream;
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, (int)stream.Length);
            stream.Close();
            streamReader.Close();
            return bytes;
        }
    }
}
