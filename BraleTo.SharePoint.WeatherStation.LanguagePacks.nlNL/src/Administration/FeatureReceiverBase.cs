namespace BraleTo.SharePoint.WeatherStation.LanguagePacks.nlNL.Administration
{
    using System;
    using System.Resources;
    using BraleTo.SharePoint.WeatherStation.Common;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Security;

    /// <summary>
    /// Base feature receiver class.
    /// </summary>
    public abstract class FeatureReceiverBase : SPFeatureReceiver
    {
        /// <summary>
        /// Gets the web.
        /// </summary>
        protected SPWeb Web { get; private set; }

        /// <summary>
        /// Gets the site.
        /// </summary>
        protected SPSite Site { get; private set; }

        /// <summary>
        /// This performs the instalation.
        /// </summary>
        /// <param name="properties">The properties of the SPFeatureReceiverProperties fram which data can be loaded to perform the installation.</param>
        public abstract void Install(SPFeatureReceiverProperties properties);
        
        /// <summary>
        /// This performs the uninstall.
        /// </summary>
        /// <param name="properties">The properties of the SPFeatureReceiverProperties fram which data can be loaded to perform the removal of the feature.</param>
        public abstract void Uninstall(SPFeatureReceiverProperties properties);

        /// <summary>
        /// On feature activation, the installation is run with elevated privileges; if it fails, the feature is removed again.
        /// </summary>
        /// <param name="properties">An SPFeatureReceiverProperties object that represents the properties of the event handler.</param>
        [SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            SPSecurity.CodeToRunElevated deployment = null;
            // Any exception from this block, including the rethrow below, is rethrown by the
            // catches at the end, so the caller sees the activation fail.
            try
            {
                // SetContext must run first, because Install and the rollback below both use Site
                // and Web.
                this.SetContext(properties);
                // The using block disposes the impersonation even when Install throws.
                using (Impersonation imp = Impersonation.Impersonate())
                {
                    try
                    {
                        if (deployment == null)
                        {
                            deployment = (() => { this.Install(properties); });
                        }

                        // The delegate runs under the application pool account. SPSite and SPWeb
                        // objects opened before this call keep the caller's rights; only objects
                        // opened inside are elevated.
                        SPSecurity.RunWithElevatedPrivileges(deployment);
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            // On failure the feature is removed from whichever scope it was
                            // activated at, so a half-installed feature does not stay active.
                            if (properties.Definition.Scope == SPFeatureScope.Site)
                            {
                                this.Site.Features.Remove(properties.Definition.Id);
                            }

                            if (properties.Definition.Scope == SPFeatureScope.Web)
                            {
                                this.Web.Features.Remove(properties.Definition.Id);
                            }
                        }
                        catch (Exception exFeatureDeactivate)
                        {
                            // If the rollback itself fails, its message is appended to the
                            // localized text, and the install error is kept as the inner
                            // exception.
                            throw new FeatureReceiverException(Utilities.GetLocalizedString("Feature_msg_Rollbackfailed") + exFeatureDeactivate.Message, ex);
                        }

                        throw;
                    }
                }
            }
            catch (NullReferenceException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// On feature deactivaion the uninstall is run with elevated privileges.
        /// </summary>
        /// <param name="properties">The SPFeatureReceiverProperties object that provides access to the features installation properties.</param>
        [SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPSecurity.CodeToRunElevated deployment = null;
            try
            {
                // Deactivation has no rollback, and every error from Uninstall is swallowed by the
                // catch below.
                this.SetContext(properties);
                using (Impersonation imp = Impersonation.Impersonate())
                {
                    if (deployment == null)
                    {
                        deployment = (() => { this.Uninstall(properties); });
                    }
                  
                    SPSecurity.RunWithElevatedPrivileges(deployment);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Used to handle the execution of features installation.
        /// </summary>
        /// <param name="properties">The properties of the SPFeatureReceiverProperties fram which data can be loaded when installing the feature.</param>
        [SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        /// <summary>
        /// This is used to perform the uninstall.
        /// </summary>
        /// <param name="properties">The properties of the SPFeatureReceiverProperties fram which data can be loaded to perform the removal of the feature.</param>
        [SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }

        /// <summary>
        /// This ensures that the web site and the site collection is loaded correctly for this install.
        /// To only deploy this to Sub Sites, simply set the application defenition scope to web think detached Sub Site feature installation.
        /// If not, set it to site.
        /// </summary>
        /// <param name="properties">The SPFeatureReceiverProperties packet that is passed to all things in this class.</param>
        private void SetContext(SPFeatureReceiverProperties properties)
        {
            // At site scope, Web is the collection's root web.
            if (properties.Definition.Scope == SPFeatureScope.Site)
            {
                this.Site = properties.Feature.Parent as SPSite;
                if (this.Site != null)
                {
                    this.Web = this.Site.RootWeb;
                }
            }

            // At web scope, Site is the collection that holds the web. Any other scope leaves both
            // Site and Web null.
            if (properties.Definition.Scope == SPFeatureScope.Web)
            {
                this.Web = properties.Feature.Parent as SPWeb;
                if (this.Web != null)
                {
                    this.Site = this.Web.Site;
                }
            }
        }
    }
}
