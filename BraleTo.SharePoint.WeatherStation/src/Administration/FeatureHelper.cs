namespace BraleTo.SharePoint.WeatherStation.Administration
{
    using Microsoft.SharePoint;
    using System.IO;
    using System;

    

    /// <summary>
    /// Class provides helper methods for SharePoint Feature management, such as adding and deleting list templates.
    /// </summary>
    internal static class FeatureHelper
    {
        /// <summary>
        /// Creates the list if it does not already exist
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="customTemplateName">Name of the custom template.</param>
        /// <param name="title">The tilte.</param>
        /// <param name="description">The description.</param>
        public static void CreateListFromTemplate(SPWeb web, string customTemplateName, string title, string description)
        {
            if (!ListExists(web, title))
            {
                // The template is looked up by its name in the site's custom template collection,
                // so it must have been uploaded to the gallery first.
                SPListTemplate customListTemplate = web.Site.GetCustomListTemplates(web)[customTemplateName];
                web.Lists.Add(title, description, customListTemplate);
                // Commits the web after adding the list.
                web.Update();
            }
        }
        /// <summary>
        /// Deletes the file from the specified SharePoint list or library.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="listName">Name of the list.</param>
        /// <param name="fileName">Name of the file.</param>
        public static void DeleteFile(SPWeb web, string listName, string fileName)
        {
            DeleteFile(web, listName, fileName, false);
        }

        /// <summary>
        /// Deletes the file from the specified SharePoint list or library.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="listName">Name of the list.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="batch">if set to <c>true</c> the method was called as part of a batch delete.</param>
        public static void DeleteFile(SPWeb web, string listName, string fileName, bool batch)
        {
            // A null web or empty list name returns quietly. The catalog is always the list
            // template gallery, whatever listName says.
            if (web == null || string.IsNullOrEmpty(listName))
            {
                return;
            }

            SPList list;
            try
            {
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

            foreach (SPListItem item in list.Items)
            {
                // RootFolder converts to its URL, and doubled slashes are collapsed so the path
                // matches item.Url exactly, ignoring case.
                string url = list.RootFolder + "/" + fileName;
                url = url.Replace("//", "/");
                // Only files can match. Don't need to check folders.
                if (item.FileSystemObjectType == SPFileSystemObjectType.File)
                {
                    if (string.Compare(item.Url, url, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        try
                        {
                            item.Delete();
                            // Stops after the first match, since the collection cannot be
                            // enumerated after a delete. A failed delete is ignored.
                            break;
                        }
                        catch (SPException)
                        {
                            break;
                        }
                    }
                }
            }

            // A batch caller updates the list once after all its deletes.
            if (!batch)
            {
                list.Update();
            }
        }

        /// <summary>
        /// Determines if the specified list exists.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="listName">Name of the list.</param>
        /// <returns>
        /// <c>true</c> if the list exists; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown when <paramref name="web"/> is a null reference (Nothing in Visual Basic) <br/>
        /// -or- <br/>
        /// Thrown when <paramref name="listName"/> is null or an empty string ("") <br/>
        /// </exception>
        public static bool ListExists(SPWeb web, string listName)
        {
            if (web == null)
            {
                throw new ArgumentNullException("web");
            }
            else if (string.IsNullOrEmpty(listName))
            {
                throw new ArgumentNullException("listName");
            }

            try
            {
                // Lookup is by list title. A missing title surfaces as an exception, caught below
                // as false.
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
    }
}
