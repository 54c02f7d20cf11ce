using System;
using System.IO;
using System.Resources;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace BraleTo.SharePoint.WeatherStation.LanguagePacks.nlNL.Administration
{
    static class FeatureHelper
    {
        #region methods

        /// <summary>
        /// Creates a new custom list from custom list template.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="customTemplateName">The name of the custom list template.</param>
        /// <param name="title">The title.</param>
        /// <param name="description">The description.</param>
        public static void CreateListFromTemplate(SPWeb web, string customTemplateName, string title, string description)
        {
            // Skips creation when a list with this title already exists, so calling this again is
            // harmless.
            if (!ListExists(web, title))
            {
                // Throws or yields nothing usable if no custom template with this name is visible
                // to the web; the indexer result is passed straight to Lists.Add.
                SPListTemplate listTemplate = web.Site.GetCustomListTemplates(web)[customTemplateName];

                web.Lists.Add(title, description, listTemplate);
                web.Update();
            }
        }

        /// <summary>
        /// Deletes the file.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="listName">Name of the list.</param>
        /// <param name="fileName">Name of the file.</param>
        public static void DeleteFile(SPWeb web, string listName, string fileName)
        {
            // Non-batch form: the catalog list is updated right after the delete.
            DeleteFile(web, listName, fileName, false);
        }

        /// <summary>
        /// Deletes the file.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="listName">Name of the list.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="batch">If set to <c>true</c> indicates a batch operation. Changes to database have to be saved manually through <see cref="SPList.Update"/>.</param>
        public static void DeleteFile(SPWeb web, string listName, string fileName, bool batch)
        {
            // Null web or empty list name is silently ignored rather than thrown; listName is only
            // checked here, the catalog searched is always the list template catalog.
            if (web == null || string.IsNullOrEmpty(listName))
                return;

            SPList list;
            try
            {
                // The list template catalog is not available on every web; either exception means
                // there is nothing to delete, so the method returns.
                list = web.GetCatalog(SPListTemplateType.ListTemplateCatalog);
            }
            catch (ArgumentException)
            {
                return;
            }
            catch (SPException)
            {
                return;
            }

            string relativeFilePath;

            foreach (SPListItem item in list.Items)
            {
                // Built from the root folder URL, e.g. "_catalogs/lt" plus "/" plus "X.stp" gives
                // "_catalogs/lt/X.stp".
                relativeFilePath = list.RootFolder + "/" + fileName;

                // If is root of a site created replace "//" with "/"
                relativeFilePath = relativeFilePath.Replace("//", "/");

                
                // Folders are skipped and the URL match ignores case; only the first match is
                // deleted.
                if (item.FileSystemObjectType == SPFileSystemObjectType.File && 
                    string.Compare(item.Url, relativeFilePath, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    try
                    {
                        item.Delete();
                        break;
                    }
                    // May be already in recycle bin
                    catch (SPException)
                    {
                        // A failed delete still stops the loop, since the item cannot be matched
                        // twice.
                        break;
                    }
                }
            }
            // In batch mode the caller must call SPList.Update itself to save the change.
            if (!batch)
            {
                list.Update();
            }
        }
        /// <summary>
        /// Tests wheter a list exists
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="listName">Name of the list.</param>
        /// <returns>
        /// 	<c>true</c> if the list exists; otherwise, <c>false</c>.
        /// </returns>
        public static bool ListExists(SPWeb web, string listName)
        {
            if (web == null)
                throw new ArgumentNullException("web");

            if (string.IsNullOrEmpty(listName))
                throw new ArgumentNullException("listName");

            try
            {
                // Lookup by title throws for a missing list, so both exceptions mean "not found".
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

        #endregion methods
    }
}
