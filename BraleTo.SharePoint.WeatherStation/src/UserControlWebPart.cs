/*
 * Serves as a base web part that loads a user control, whose path a subclass supplies, only when
 * one specific site collection feature is active. CreateChildControls, forced from OnLoad, first
 * adds a message literal. It then either writes a not-activated message and stops, or loads the
 * control and calls the subclass's InstantiateFormControls. Render outputs just the literal and
 * the loaded control, and both methods trace and swallow any exception.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Permissions;
using System.Globalization;
using System.Web;
using Microsoft.SharePoint;                                 // used for spcontext
using Microsoft.SharePoint.Security;                        // used for sharepointpermissions
using Microsoft.SharePoint.WebControls;                     // needed for spcontrols
using Microsoft.SharePoint.WebPartPages;                    // needed by the webpart class
using Microsoft.SharePoint.Utilities;
using BraleTo.SharePoint.Diagnostics;
using BraleTo.SharePoint.WeatherStation.Licensing;
using BraleTo.SharePoint.WeatherStation.Properties;


namespace BraleTo.SharePoint.WeatherStation
{
    public abstract class UserControlWebPart : WebPart
    {
        protected System.Web.UI.Control Form;
        protected Literal _litTrialMessage;
        /// <summary>
        /// Set when the feature check fails, and reset to false on each run of CreateChildControls.
        /// </summary>
        protected bool _isError;
        
        protected abstract string UserControlPath { get; }

        /// <summary>
        /// Static, so every instance reads and stores the same product status through
        /// LicensingHelper; only the getter carries the SharePoint permission demands.
        /// </summary>
        public static ProductStatusInformation StatusInformation
        {
            [SharePointPermissionAttribute(SecurityAction.Demand, ObjectModel = true)]
            [SharePointPermission(SecurityAction.Demand, Impersonate = true)]
            get { return LicensingHelper.ReadProductStatus(); }
            set { LicensingHelper.StoreProductStatus(value); }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Builds the child controls during load, so Form and its controls exist before later
            // page stages use them.
            EnsureChildControls();
        }
 
        protected override void CreateChildControls()
        {
            try
            {
                base.CreateChildControls();
                this.EnableViewState = true;
                _isError = false;

                _litTrialMessage = new Literal();
                // Added before the feature check so the not-activated message has a control to
                // appear in.
                this.Controls.Add(_litTrialMessage);

                var isFeatureOn = CheckFeatureActivation();
                if (!isFeatureOn)
                {
                    this._litTrialMessage.Text += Utilities.GetLocalizedString("CcWeatherStationLicensing", "msg_FeatureNotActivated");
                    this._isError = true;
                    return;
                }

                // Form stays null if the check fails or loading throws, and Render then skips it.
                Form = Page.LoadControl(this.UserControlPath);

                Form.ID = Resources.Constant_DefaultUserControlID;

                this.Controls.Add(Form);

                // Runs after Form is in the control tree, so subclasses can find controls inside
                // it.
                InstantiateFormControls();
            }
            catch (Exception ex)
            {
                // The exception is written to the trace and not rethrown; the part keeps whatever
                // controls were added before the failure.
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(ex, GetType());
                TraceProvider.UnregisterTraceProvider();
            }

        }

        protected abstract void InstantiateFormControls();


        protected override void Render(HtmlTextWriter writer)
        {
            try
            {
                if (_litTrialMessage != null)
                {
                    // Renders these two controls directly instead of calling the base render.
                    _litTrialMessage.RenderControl(writer);
                }
                if (Form != null)
                {
                    Form.RenderControl(writer);
                }
            }
            catch (Exception ex)
            {
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(ex, GetType());
                TraceProvider.UnregisterTraceProvider();
            }
        }

        private static bool CheckFeatureActivation()
        {
            var spWeb = Microsoft.SharePoint.WebControls.SPControl.GetContextWeb(HttpContext.Current);
            var pathToSiteCollection = spWeb.Url;
            // Opens a separate SPSite from the current web's URL, walks its site collection
            // features and disposes the site when done.
            using (var site = new Microsoft.SharePoint.SPSite(pathToSiteCollection))
            {
                foreach (SPFeature item in site.Features)
                {
                    if (item != null)
                    {
                        // Both sides are upper-cased with the invariant culture, so the letter
                        // case of the GUID text does not affect the match.
                        if (item.DefinitionId.ToString().ToUpper(CultureInfo.InvariantCulture) ==
                            "B1ECBB1D-984C-40f9-8C82-49BE89495FE2".ToUpper(CultureInfo.InvariantCulture))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
