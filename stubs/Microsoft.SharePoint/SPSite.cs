// Stand-in of SharePoint's object model (Microsoft.SharePoint), not SharePoint itself: the site
// collection, its root web, features and the request context, kept in memory.
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Web;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.WebControls;

    /// <summary>
    /// The shared state of the one site collection ("/") of a web application; SPSite objects are
    /// handles on it.
    /// </summary>
    internal sealed class SiteCollection
    {
        internal SiteCollection(SPWebApplication webApplication)
        {
            this.Id = Guid.NewGuid();
            this.WebApplication = webApplication;
            this.Features = new SPFeatureCollection(new SPSite(this));
            this.RootWeb = new SPWeb(this);
        }

        internal Guid Id { get; private set; }

        internal SPWebApplication WebApplication { get; private set; }

        internal SPFeatureCollection Features { get; private set; }

        internal SPWeb RootWeb { get; private set; }

        /// <summary>
        /// Gets the absolute URL: the address the current request came to, else localhost.
        /// </summary>
        internal string Url
        {
            get
            {
                return HttpContext.Current == null ? "http://localhost" : HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority);
            }
        }
    }

    /// <summary>
    /// A site collection.
    /// </summary>
    public sealed class SPSite : IDisposable
    {
        private readonly SiteCollection collection;

        /// <summary>
        /// Initializes a new instance of the <see cref="SPSite"/> class. Every URL of the web
        /// application lies in its one site collection.
        /// </summary>
        /// <param name="requestUrl">A URL in the site collection.</param>
        public SPSite(string requestUrl)
            : this(SPFarm.Local.WebApplication.SiteCollection)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPSite"/> class.
        /// </summary>
        /// <param name="id">The site collection id.</param>
        public SPSite(Guid id)
            : this(SPFarm.Local.WebApplication.SiteCollection)
        {
            if (id != this.collection.Id)
            {
                throw new System.IO.FileNotFoundException("There is no site collection with id " + id + ".");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPSite"/> class for the user of the token.
        /// </summary>
        /// <param name="id">The site collection id.</param>
        /// <param name="userToken">The user token.</param>
        public SPSite(Guid id, SPUserToken userToken)
            : this(id)
        {
        }

        internal SPSite(SiteCollection collection)
        {
            this.collection = collection;
            this.CatchAccessDeniedException = true;
        }

        /// <summary>
        /// Gets the absolute URL.
        /// </summary>
        public string Url
        {
            get { return this.collection.Url; }
        }

        /// <summary>
        /// Gets the id.
        /// </summary>
        public Guid ID
        {
            get { return this.collection.Id; }
        }

        /// <summary>
        /// Gets the root web.
        /// </summary>
        public SPWeb RootWeb
        {
            get { return this.collection.RootWeb; }
        }

        /// <summary>
        /// Gets the web application.
        /// </summary>
        public SPWebApplication WebApplication
        {
            get { return this.collection.WebApplication; }
        }

        /// <summary>
        /// Gets the features activated on the site collection.
        /// </summary>
        public SPFeatureCollection Features
        {
            get { return this.collection.Features; }
        }

        /// <summary>
        /// Gets the system account.
        /// </summary>
        public SPUser SystemAccount
        {
            get { return new SPUser(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether access denied goes to the access denied page.
        /// </summary>
        public bool CatchAccessDeniedException { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether updates are allowed on a GET request.
        /// </summary>
        public bool AllowUnsafeUpdates { get; set; }

        /// <summary>
        /// Opens a web by its server relative URL; only the root web exists.
        /// </summary>
        /// <param name="strUrl">The server relative URL.</param>
        /// <returns>The web.</returns>
        public SPWeb OpenWeb(string strUrl)
        {
            if (!string.IsNullOrEmpty(strUrl) && strUrl != "/")
            {
                throw new ArgumentException("There is no web at " + strUrl + ".");
            }

            return this.RootWeb;
        }

        /// <summary>
        /// Opens a web by its id.
        /// </summary>
        /// <param name="gWebId">The web id.</param>
        /// <returns>The web.</returns>
        public SPWeb OpenWeb(Guid gWebId)
        {
            if (gWebId != this.RootWeb.ID)
            {
                throw new System.IO.FileNotFoundException("There is no web with id " + gWebId + ".");
            }

            return this.RootWeb;
        }

        /// <summary>
        /// Gets the list templates uploaded to the web's list template gallery.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <returns>The templates.</returns>
        public SPListTemplateCollection GetCustomListTemplates(SPWeb web)
        {
            return new SPListTemplateCollection(web.GetCatalog(SPListTemplateType.ListTemplateCatalog));
        }

        /// <summary>
        /// Releases the handle.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A web. Every handle on a web is the same object.
    /// </summary>
    public sealed class SPWeb : IDisposable
    {
        private readonly SiteCollection collection;

        private SPList listTemplateGallery;

        internal SPWeb(SiteCollection collection)
        {
            this.collection = collection;
            this.ID = Guid.NewGuid();
            this.Lists = new SPListCollection(this);
            this.Properties = new SPPropertyBag();
            this.Features = new SPFeatureCollection(this);
        }

        /// <summary>
        /// Gets the absolute URL.
        /// </summary>
        public string Url
        {
            get { return this.collection.Url; }
        }

        /// <summary>
        /// Gets the server relative URL.
        /// </summary>
        public string ServerRelativeUrl
        {
            get { return "/"; }
        }

        /// <summary>
        /// Gets the id.
        /// </summary>
        public Guid ID { get; private set; }

        /// <summary>
        /// Gets the site collection.
        /// </summary>
        public SPSite Site
        {
            get { return new SPSite(this.collection); }
        }

        /// <summary>
        /// Gets the lists.
        /// </summary>
        public SPListCollection Lists { get; private set; }

        /// <summary>
        /// Gets the property bag.
        /// </summary>
        public SPPropertyBag Properties { get; private set; }

        /// <summary>
        /// Gets the features activated on the web.
        /// </summary>
        public SPFeatureCollection Features { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether updates are allowed on a GET request.
        /// </summary>
        public bool AllowUnsafeUpdates { get; set; }

        /// <summary>
        /// Gets a gallery of the web; the list template gallery is the one there is.
        /// </summary>
        /// <param name="typeCatalog">The gallery.</param>
        /// <returns>The gallery list.</returns>
        public SPList GetCatalog(SPListTemplateType typeCatalog)
        {
            if (typeCatalog != SPListTemplateType.ListTemplateCatalog)
            {
                throw new ArgumentException("There is no gallery " + typeCatalog + ".");
            }

            return this.listTemplateGallery ?? (this.listTemplateGallery = new SPList(this, "List Template Gallery", string.Empty, "_catalogs/lt", new[] { "TemplateTitle", "TemplateDescription" }));
        }

        /// <summary>
        /// Saves the web. The objects in memory are the store, so nothing else is written.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// Releases the handle.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The property bag of a web.
    /// </summary>
    public sealed class SPPropertyBag : StringDictionary
    {
        /// <summary>
        /// Saves the properties. The objects in memory are the store, so nothing else is written.
        /// </summary>
        public void Update()
        {
        }
    }

    /// <summary>
    /// The context of the current request: its site collection and root web. Outside a request the
    /// caller sets it.
    /// </summary>
    public sealed class SPContext
    {
        private static SPContext current;

        /// <summary>
        /// Initializes a new instance of the <see cref="SPContext"/> class for a web.
        /// </summary>
        /// <param name="web">The web.</param>
        public SPContext(SPWeb web)
        {
            this.Web = web;
            this.Site = web.Site;
            this.FormContext = new SPFormContext();
        }

        /// <summary>
        /// Gets or sets the context: the one set by the caller, else the current request's.
        /// </summary>
        public static SPContext Current
        {
            get
            {
                var http = HttpContext.Current;
                if (current != null || http == null)
                {
                    return current;
                }

                var context = http.Items[typeof(SPContext)] as SPContext;
                if (context == null)
                {
                    http.Items[typeof(SPContext)] = context = new SPContext(new SPSite(http.Request.Url.ToString()).RootWeb);
                }

                return context;
            }

            set
            {
                current = value;
            }
        }

        /// <summary>
        /// Gets the site collection.
        /// </summary>
        public SPSite Site { get; private set; }

        /// <summary>
        /// Gets the web.
        /// </summary>
        public SPWeb Web { get; private set; }

        /// <summary>
        /// Gets the form context.
        /// </summary>
        public SPFormContext FormContext { get; private set; }
    }

    /// <summary>
    /// The form context of a request.
    /// </summary>
    public sealed class SPFormContext
    {
        internal SPFormContext()
        {
            this.FormMode = SPControlMode.Display;
        }

        /// <summary>
        /// Gets or sets the mode of the page.
        /// </summary>
        public SPControlMode FormMode { get; set; }
    }

    /// <summary>
    /// A user.
    /// </summary>
    public sealed class SPUser
    {
        internal SPUser()
        {
            this.UserToken = new SPUserToken();
        }

        /// <summary>
        /// Gets the user's token.
        /// </summary>
        public SPUserToken UserToken { get; private set; }
    }

    /// <summary>
    /// The token of a user.
    /// </summary>
    public sealed class SPUserToken
    {
    }

    /// <summary>
    /// Runs code with the rights of the application pool account; here the process has no other.
    /// </summary>
    public static class SPSecurity
    {
        /// <summary>
        /// Code to run elevated.
        /// </summary>
        public delegate void CodeToRunElevated();

        /// <summary>
        /// Runs the code elevated.
        /// </summary>
        /// <param name="secureCode">The code.</param>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }

    /// <summary>
    /// An error of SharePoint.
    /// </summary>
    [Serializable]
    public class SPException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SPException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public SPException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The scopes of a feature.
    /// </summary>
    public enum SPFeatureScope
    {
        /// <summary>Site collection scope.</summary>
        Site,

        /// <summary>Web scope.</summary>
        Web
    }

    /// <summary>
    /// A feature definition read from a Feature.xml of the hive.
    /// </summary>
    public sealed class SPFeatureDefinition
    {
        internal SPFeatureDefinition(XElement feature, Guid solutionId)
        {
            this.Id = new Guid((string)feature.Attribute("Id"));
            this.DisplayName = (string)feature.Attribute("Title");
            this.Scope = (SPFeatureScope)Enum.Parse(typeof(SPFeatureScope), (string)feature.Attribute("Scope"));
            this.SolutionId = solutionId;
            this.ReceiverType = (string)feature.Attribute("ReceiverClass") + ", " + (string)feature.Attribute("ReceiverAssembly");
        }

        /// <summary>
        /// Gets the feature id.
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Gets the scope.
        /// </summary>
        public SPFeatureScope Scope { get; private set; }

        /// <summary>
        /// Gets the id of the solution the feature came with.
        /// </summary>
        public Guid SolutionId { get; private set; }

        private string ReceiverType { get; set; }

        internal SPFeatureReceiver CreateReceiver()
        {
            return (SPFeatureReceiver)Activator.CreateInstance(Type.GetType(this.ReceiverType, true));
        }
    }

    /// <summary>
    /// A feature activated on a site collection or web.
    /// </summary>
    public sealed class SPFeature
    {
        internal SPFeature(object parent, SPFeatureDefinition definition)
        {
            this.Parent = parent;
            this.Definition = definition;
        }

        /// <summary>
        /// Gets the site collection or web the feature is activated on.
        /// </summary>
        public object Parent { get; private set; }

        /// <summary>
        /// Gets the definition.
        /// </summary>
        public SPFeatureDefinition Definition { get; private set; }

        /// <summary>
        /// Gets the definition id.
        /// </summary>
        public Guid DefinitionId
        {
            get { return this.Definition.Id; }
        }
    }

    /// <summary>
    /// The features activated on a site collection or web. Adding one activates it and calls its
    /// receiver's FeatureActivated (a receiver that throws leaves it deactivated); removing one
    /// calls FeatureDeactivating and deactivates it.
    /// </summary>
    public sealed class SPFeatureCollection : IEnumerable
    {
        private readonly List<SPFeature> features = new List<SPFeature>();

        private readonly object parent;

        internal SPFeatureCollection(object parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Activates a feature of the hive.
        /// </summary>
        /// <param name="featureId">The feature id.</param>
        /// <returns>The activated feature.</returns>
        public SPFeature Add(Guid featureId)
        {
            if (this.features.Any(item => item.DefinitionId == featureId))
            {
                throw new InvalidOperationException("Feature " + featureId + " is already activated.");
            }

            var definition = SPFarm.Local.FeatureDefinitions.FirstOrDefault(item => item.Id == featureId);
            if (definition == null)
            {
                throw new SPException("Feature " + featureId + " is not installed in this farm.");
            }

            var feature = new SPFeature(this.parent, definition);
            this.features.Add(feature);
            try
            {
                definition.CreateReceiver().FeatureActivated(new SPFeatureReceiverProperties(feature));
            }
            catch
            {
                this.features.Remove(feature);
                throw;
            }

            return feature;
        }

        /// <summary>
        /// Deactivates a feature.
        /// </summary>
        /// <param name="featureId">The feature id.</param>
        public void Remove(Guid featureId)
        {
            var feature = this.features.FirstOrDefault(item => item.DefinitionId == featureId);
            if (feature != null)
            {
                feature.Definition.CreateReceiver().FeatureDeactivating(new SPFeatureReceiverProperties(feature));
                this.features.Remove(feature);
            }
        }

        /// <summary>
        /// Enumerates the features.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator GetEnumerator()
        {
            return this.features.ToList().GetEnumerator();
        }
    }

    /// <summary>
    /// Receives the events of a feature.
    /// </summary>
    public abstract class SPFeatureReceiver
    {
        /// <summary>
        /// Called after the feature is activated.
        /// </summary>
        /// <param name="properties">The event's properties.</param>
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }

        /// <summary>
        /// Called before the feature is deactivated.
        /// </summary>
        /// <param name="properties">The event's properties.</param>
        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }

        /// <summary>
        /// Called after the feature is installed.
        /// </summary>
        /// <param name="properties">The event's properties.</param>
        public virtual void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        /// <summary>
        /// Called before the feature is uninstalled.
        /// </summary>
        /// <param name="properties">The event's properties.</param>
        public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }
    }

    /// <summary>
    /// The properties of a feature event.
    /// </summary>
    public sealed class SPFeatureReceiverProperties
    {
        internal SPFeatureReceiverProperties(SPFeature feature)
        {
            this.Feature = feature;
        }

        /// <summary>
        /// Gets the feature.
        /// </summary>
        public SPFeature Feature { get; private set; }

        /// <summary>
        /// Gets the feature's definition.
        /// </summary>
        public SPFeatureDefinition Definition
        {
            get { return this.Feature.Definition; }
        }
    }
}
