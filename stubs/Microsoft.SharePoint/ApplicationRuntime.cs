// Stand-in of SharePoint's web application runtime (Microsoft.SharePoint.ApplicationRuntime and
// .ApplicationPages), not SharePoint itself: the global application that starts the timer service,
// the resource provider of App_GlobalResources and the Site collection features page.
namespace Microsoft.SharePoint.ApplicationRuntime
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Resources;
    using System.Web;
    using System.Web.Compilation;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// The application of the site (its Global.asax): starts the timer service.
    /// </summary>
    public class SPHttpApplication : HttpApplication
    {
        /// <summary>
        /// Starts the timer service with the first application instance.
        /// </summary>
        public override void Init()
        {
            base.Init();
            SPTimerService.Start();
        }
    }

    /// <summary>
    /// Reads global resources from App_GlobalResources\**\classKey[.culture].resx of the web
    /// application, as SharePoint's ASP.NET does, with the usual culture fallback (nl-NL, nl, neutral).
    /// </summary>
    public sealed class SPResourceProviderFactory : ResourceProviderFactory
    {
        /// <summary>
        /// Creates the provider of a global resource class.
        /// </summary>
        /// <param name="classKey">The class key (Mono prefixes it with "Resources.").</param>
        /// <returns>The provider.</returns>
        public override IResourceProvider CreateGlobalResourceProvider(string classKey)
        {
            return new GlobalResourceProvider(classKey.StartsWith("Resources.", StringComparison.Ordinal) ? classKey.Substring(10) : classKey);
        }

        /// <summary>
        /// Local resources are not used.
        /// </summary>
        /// <param name="virtualPath">The page.</param>
        /// <returns>Null, so the default provider is used.</returns>
        public override IResourceProvider CreateLocalResourceProvider(string virtualPath)
        {
            return null;
        }

        private sealed class GlobalResourceProvider : IResourceProvider
        {
            private readonly string classKey;

            internal GlobalResourceProvider(string classKey)
            {
                this.classKey = classKey;
            }

            public IResourceReader ResourceReader
            {
                get { return null; }
            }

            public object GetObject(string resourceKey, CultureInfo culture)
            {
                var folder = Path.Combine(SPFarm.Local.WebApplication.IisSettings[SPUrlZone.Default].Path.FullName, "App_GlobalResources");
                for (var current = culture ?? CultureInfo.CurrentUICulture; Directory.Exists(folder); current = current.Parent)
                {
                    var fileName = this.classKey + (current.Name.Length == 0 ? string.Empty : "." + current.Name) + ".resx";
                    var value = Directory.GetFiles(folder, fileName, SearchOption.AllDirectories)
                        .SelectMany(file => XDocument.Load(file).Root.Elements("data"))
                        .Where(data => (string)data.Attribute("name") == resourceKey)
                        .Select(data => (string)data.Element("value"))
                        .FirstOrDefault();
                    if (value != null || current.Name.Length == 0)
                    {
                        return value;
                    }
                }

                return null;
            }
        }
    }
}

namespace Microsoft.SharePoint.ApplicationPages
{
    using System;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Site Settings > Site collection features: lists the site collection features of the hive
    /// with Activate or Deactivate, which run the receivers inside the request.
    /// </summary>
    public class ManageFeaturesPage : Page
    {
        private string message;

        /// <summary>
        /// Activates or deactivates the posted feature.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var action = this.Request.Form["Action"];
            if (action == null)
            {
                return;
            }

            var featureId = new Guid(this.Request.Form["FeatureId"]);
            try
            {
                if (action == "Activate")
                {
                    SPContext.Current.Site.Features.Add(featureId);
                }
                else
                {
                    SPContext.Current.Site.Features.Remove(featureId);
                }

                this.message = action + "d.";
            }
            catch (Exception ex)
            {
                this.message = ex.Message;
            }
        }

        /// <summary>
        /// Writes the page.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected override void Render(HtmlTextWriter writer)
        {
            var active = SPContext.Current.Site.Features.Cast<SPFeature>().Select(feature => feature.DefinitionId).ToList();
            writer.Write("<html><head><title>Site collection features</title></head><body><h1>Site collection features</h1>");
            writer.Write("<p id=\"Message\">{0}</p><table>", HttpUtility.HtmlEncode(this.message));
            foreach (var definition in SPFarm.Local.FeatureDefinitions.Where(item => item.Scope == SPFeatureScope.Site).OrderBy(item => item.DisplayName))
            {
                var isActive = active.Contains(definition.Id);
                writer.Write(
                    "<tr><td>{0}</td><td>{1}</td><td>{2}</td><td><form method=\"post\"><input type=\"hidden\" name=\"FeatureId\" value=\"{1}\"/><input type=\"submit\" name=\"Action\" value=\"{3}\"/></form></td></tr>",
                    HttpUtility.HtmlEncode(definition.DisplayName),
                    definition.Id,
                    isActive ? "Active" : string.Empty,
                    isActive ? "Deactivate" : "Activate");
            }

            writer.Write("</table><p><a href=\"/\">Home</a></p></body></html>");
        }
    }
}
