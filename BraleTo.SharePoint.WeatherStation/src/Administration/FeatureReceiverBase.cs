namespace BraleTo.SharePoint.WeatherStation.Administration
{
    using System;
    using BraleTo.SharePoint.WeatherStation.Common;
    using BraleTo.SharePoint.Diagnostics;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Security;

    /// <summary>
    /// The abstract base class for FeatureReceivers. Use it for easier implementation of your own Install/Uninstall logic.
    /// </summary>
    public abstract class FeatureReceiverBase : SPFeatureReceiver
    {
        #region Public Properties
        /// <summary>
        /// Gets the current <see cref="SPWeb">Web</see> context.
        /// </summary>
        /// <value>The Web.</value>
        protected SPWeb Web
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the current <see cref="SPSite">Site</see> context.
        /// </summary>
        /// <value>The Site.</value>
        protected SPSite Site
        {
            get;
            private set;
        }
        #endregion

        #region SPFeatureReceiver overrides

        /// <summary>
        /// Called after a Feature is activated.
        /// This method will be executed as an Administrator on the Sharepoint Server.
        /// If the installation fails, the feature is removed again.
        /// </summary>
        /// <param name="properties">An <see cref="SPFeatureReceiverProperties"/> object that represents the properties of the event.</param>
        [SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // Created lazily inside the impersonation block; the null check is always true on each
            // call.
            SPSecurity.CodeToRunElevated deploymentTask = null;
            try
            {
                // Must precede Install so Site and Web are set for the rollback path.
                this.SetContext(properties);

                using (Impersonation.Impersonate())
                {
                    try
                    {
                        if (deploymentTask == null)
                        {
                            deploymentTask = new SPSecurity.CodeToRunElevated(() => this.Install(properties));
                        }

                        // Install runs under elevated privileges inside the impersonation scope.
                        SPSecurity.RunWithElevatedPrivileges(deploymentTask);
                    }
                    catch (Exception installException)
                    {
                        try
                        {
                            // On failure the feature is removed from its own scope so it does not
                            // stay half-installed; farm and web application scopes get no
                            // rollback.
                            if (properties.Definition.Scope == SPFeatureScope.Site)
                            {
                                this.Site.Features.Remove(properties.Definition.Id);
                            }

                            if (properties.Definition.Scope == SPFeatureScope.Web)
                            {
                                this.Web.Features.Remove(properties.Definition.Id);
                            }
                        }
                        catch (Exception rollbackException)
                        {
                            TraceProvider.RegisterTraceProvider();
                            TraceProvider.WriteTrace(rollbackException, this.GetType());
                            TraceProvider.UnregisterTraceProvider();
                            // Rollback failure wraps both errors, keeping the install exception as
                            // the inner one.
                            throw new FeatureReceiverException(
                                Utilities.GetLocalizedString("Feature_msg_Rollbackfailed") + rollbackException.Message,
                                installException);
                        }

                        // Rethrows the install exception after a successful rollback.
                        throw;
                    }
                }
            }
            catch (NullReferenceException ex)
            {
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(ex, this.GetType());
                TraceProvider.UnregisterTraceProvider();
                throw;
            }
            catch (Exception ex)
            {
                // Every exception, including the rethrow above, is traced and rethrown, so the
                // caller sees the activation fail.
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(ex, this.GetType());
                TraceProvider.UnregisterTraceProvider();
                throw;
            }
        }

        /// <summary>
        /// Called after a Feature is deactivated.
        /// This method will be executed as an Administrator on the Sharepoint Server
        /// </summary>
        /// <param name="properties">An <see cref="SPFeatureReceiverProperties"/> object that represents the properties of the event.</param>
        [SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPSecurity.CodeToRunElevated deploymentTask = null;
            try
            {
                this.SetContext(properties);

                using (Impersonation.Impersonate())
                {
                    if (deploymentTask == null)
                    {
                        deploymentTask = new SPSecurity.CodeToRunElevated(() => this.Uninstall(properties));
                    }

                    SPSecurity.RunWithElevatedPrivileges(deploymentTask);
                }
            }
            catch (Exception ex)
            {
                // Uninstall errors are traced and swallowed; deactivation always completes.
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(ex, this.GetType());
                TraceProvider.UnregisterTraceProvider();
            }
        }

        /// <summary>
        /// Called after a Feature is installed.
        /// </summary>
        /// <param name="properties">An <see cref="SPFeatureReceiverProperties"/> object that represents the properties of the event.</param>
        [SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        /// <summary>
        /// Called when a Feature is being uninstalled.
        /// </summary>
        /// <param name="properties">An <see cref="SPFeatureReceiverProperties"/> object that represents the properties of the event.</param>
        [SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// This method is called during the FeatureActivated event. It runs with elevated privileges.
        /// You should implement this method to deploy all artifacts related to the Feature.
        /// </summary>
        /// <param name="properties">The feature receiver Properties.</param>
        public abstract void Install(SPFeatureReceiverProperties properties);

        /// <summary>
        /// This method is called during the FeatureDeactivating event. It runs with elevated privileges.
        /// You should implement this method to un-deploy all artifacts related to the Feature that were deployed in <see cref="Install"/>.
        /// </summary>
        /// <param name="properties">The feature receiver Properties.</param>
        public abstract void Uninstall(SPFeatureReceiverProperties properties);

        /// <summary>
        /// Computes the context for a given feature.
        /// </summary>
        /// <param name="properties">An <see cref="SPFeatureReceiverProperties"/> object that represents the properties of the event.</param>
        private void SetContext(SPFeatureReceiverProperties properties)
        {
            // Get Context according to the feature scope.
            if (properties.Definition.Scope == SPFeatureScope.Site)
            {
                this.Site = properties.Feature.Parent as SPSite;
                if (this.Site != null)
                {
                    // Site-scoped features act on the root web of the collection.
                    this.Web = this.Site.RootWeb;
                }
            }

            if (properties.Definition.Scope == SPFeatureScope.Web)
            {
                // For any scope other than Site or Web, both Site and Web stay null.
                this.Web = properties.Feature.Parent as SPWeb;

                if (this.Web != null)
                {
                    this.Site = this.Web.Site;
                }
            }
        }
        #endregion
    }
}
