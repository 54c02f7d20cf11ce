/*
 * Computes and caches a license status for the product on a SharePoint web. GetProductStatus
 * compares the caller's last verification time and license timestamp with those the license
 * library reports. Only when a day has passed, or the timestamp has changed, does it read the
 * license and map its status and edition to an error flag, a localized message and a verification
 * time. ReadProductStatus and StoreProductStatus keep that result in the current web's property
 * bag as an encrypted string, so a caller can read the cached status, pass its times to
 * GetProductStatus and store any new result. Both use SPContext.Current, so they need a request
 * context. The store path writes through a site opened with the system account token that
 * GetElevatedSite obtains.
 */
namespace BraleTo.SharePoint.WeatherStation.Licensing
{
    using BraleTo.SharePoint.WeatherStation.Common;
    using BraleTo.SharePoint.Diagnostics;
    using CcLicenseManager;
    using CcLicenseManager.Common;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Security;
    using System;
    using System.Globalization;
    using System.Security.Permissions;
    using System.Web;

    /// <summary>
    /// LicensingHelper class, This class will have all the methods required to carry out licensing related functionalities
    /// </summary>
    internal static class LicensingHelper
    {
        #region Private Methods

        /// <summary>
        /// Returns the SPSite from url with elevated privileges
        /// </summary>
        /// <param name="url">site url</param>
        /// <returns>SPSite.</returns>
        private static SPSite GetElevatedSite(string url)
        {
            // The site opened by URL only supplies its ID and the token, and the using block
            // disposes it. The returned site, opened with the system token, belongs to the caller,
            // which must dispose it.
            using (SPSite site = new SPSite(url))
            {
                SPUserToken token = GetSystemToken(site);

                return new SPSite(site.ID, token);
            }
        }

        /// <summary>
        /// Returns the SPUserToken from SPSite with elevated privileges.
        /// </summary>
        /// <param name="site">The SharePoint site.</param>
        /// <returns>SPUserToken.</returns>
        private static SPUserToken GetSystemToken(SPSite site)
        {
            // With this off, an access denial raises UnauthorizedAccessException instead of being
            // handled by SharePoint's access-denied redirect, and that is what lets the catch
            // below take over.
            site.CatchAccessDeniedException = false;
            try
            {
                // Reading the system account's token succeeds directly when the current user has
                // enough rights; otherwise it throws and the elevated path is used.
                return site.SystemAccount.UserToken;
            }
            catch (System.UnauthorizedAccessException)
            {
                // Declared outside the delegate so that the value assigned inside it can be
                // returned after RunWithElevatedPrivileges completes.
                SPUserToken sysToken = null;

                // Objects created before elevation keep the caller's identity, so a new SPSite is
                // opened inside the delegate from the same site ID, and the token is read as the
                // application pool account.
                SPSecurity.RunWithElevatedPrivileges(delegate
                {
                    using (SPSite site2 = new SPSite(site.ID))
                    {
                        sysToken = site2.SystemAccount.UserToken;
                    }
                });

                return sysToken;
            }
        }

        #endregion

        #region Internal Methods
        /// <summary>
        /// Returns the LicenseStatus for the current production.
        /// </summary>
        /// <param name="LastVerifiedTime">DateTime Value when the status got verified.</param>
        /// <param name="LicenseLastUpdatedTime">LicenseLastUpdatedTime DateTime Value when the License file is Updated</param>
        public static ProductStatusInformation GetProductStatus(DateTime LastVerifiedTime, DateTime LicenseLastUpdatedTime)
        {
            // Stays null when no re-check is needed, and the method then returns that null at the
            // end, so callers treat null as meaning their cached status is still current.
            ProductStatusInformation productStatusObj = null;

            // This is the license library's last-updated time for the product, and a value that
            // differs from the caller's stored time forces a re-check even within the day.
            // Example: a check 23 hours after verification with an unchanged time returns null,
            // while a check 25 hours after, or one with a changed time, builds a new status.
            DateTime dtLicenseLastUpdated = LicenseCollection.GetLicenseLastUpdatedTime(Constants.ProductName, Constants.Token);
            //Checking if last verified time is greater than 1 day or license has been updated after last verification
            if (((DateTime.Now - LastVerifiedTime) > TimeSpan.FromDays(1)) || (dtLicenseLastUpdated != LicenseLastUpdatedTime))
            {
                productStatusObj = new ProductStatusInformation();
                // The new status records the library's update time, which is the value the
                // comparison above checks against LicenseLastUpdatedTime.
                productStatusObj.LicenseLastVerifiedTime = dtLicenseLastUpdated;

                License licenseObj = null;

                try
                {
                    // A missing license file is reported with a localized message and any other
                    // failure with the exception's own message. Both are traced and returned at
                    // once with IsError set.
                    licenseObj = LicenseCollection.ReadLicenseFromHive(Constants.ProductName, Constants.Token);

                }
                catch (System.IO.FileNotFoundException exObj)
                {
                    productStatusObj.IsError = true;
                    productStatusObj.ErrorMessage = Utilities.GetLocalizedString("CcWeatherStationLicensing", "msg_LicenceFileNotFound");
                    productStatusObj.VerifiedTime = DateTime.Now;
                    // Each single trace write is wrapped in its own registration and
                    // unregistration of the trace provider.
                    TraceProvider.RegisterTraceProvider();
                    TraceProvider.WriteTrace(exObj,typeof(LicensingHelper));
                    TraceProvider.UnregisterTraceProvider();
                    return productStatusObj;
                    
                }
                catch (Exception exobj)
                {
                    productStatusObj.IsError = true;
                    productStatusObj.ErrorMessage = exobj.Message;
                    productStatusObj.VerifiedTime = DateTime.Now;
                    TraceProvider.RegisterTraceProvider();
                    TraceProvider.WriteTrace(exobj, typeof(LicensingHelper));
                    TraceProvider.UnregisterTraceProvider();
                    return productStatusObj;

                }

                // A null license from the reader skips the status mapping and falls through to the
                // corrupted-license result at the end of this block.
                if (licenseObj != null)
                {
                                        
                    // The staleness check is skipped for expired licenses, so they report their
                    // expiry message instead. Example: a valid license whose LastVerifiedTimestamp
                    // is 30 hours old returns the timer-stopped message before the status switch
                    // is reached.
                    if (licenseObj.Status != LicenseStatus.LicenseExpired)
                    {
                        //Check if Timer Job Stopped
                        if (DateTime.Now - licenseObj.LastVerifiedTimestamp > TimeSpan.FromDays(1))
                        {
                            productStatusObj.ErrorMessage = Utilities.GetLocalizedString("CcWeatherStationLicensing", "msg_TimerService_Stopped");
                            productStatusObj.IsError = true;
                            productStatusObj.VerifiedTime = DateTime.Now;
                            return productStatusObj;
                        }
                    }
                    TimeSpan? totalDays;
                    string message;
                    TimeSpan? totalpendingDays;
                    int trialPeriod;
                    string loc_message;
                    TimeSpan? totalTrialDays;
                    int trialPeriod1;
                    string loc_message1;
                    TimeSpan? totalpendingDays1;
                    int trialPeriod2;
                    string loc_message2;
                    TimeSpan? totalpendingDays2;
                    int trialPeriod3;
                    string loc_message3;
                    // Each status and edition pair returns from inside its case. A status not
                    // listed here, or an edition other than Full or Trial, reaches a break and
                    // ends at the corrupted-license result below.
                    switch (licenseObj.Status)
                    {
                        
                        case LicenseStatus.LicenseValid:
                            productStatusObj.IsError = false;
                            switch (licenseObj.Edition)
                            {
                                // A valid full license is the one case that returns with no
                                // message and no error.
                                case LicenseEdition.Full:
                                    productStatusObj.ErrorMessage = string.Empty;
                                    productStatusObj.VerifiedTime = DateTime.Now;
                                    return productStatusObj;
                                    
                                case LicenseEdition.Trial:

                                    // A trial without an expiration is treated like a full
                                    // license: it returns no error and an empty message.
                                    if (licenseObj.Expiration == null)
                                    {
                                        productStatusObj.ErrorMessage = string.Empty;
                                        productStatusObj.VerifiedTime = DateTime.Now;
                                        return productStatusObj;
                                    }

                                    // TimeSpan.Days truncates toward zero. An expiration 10.5 days
                                    // ahead therefore shows 10, and one less than a day in the
                                    // past gives 0 and is still reported as a running trial. Days
                                    // becomes negative only once a full day has passed.
                                    totalDays = licenseObj.Expiration - DateTime.Now;
                                    if (totalDays.Value.Days < 0)
                                    {
                                        productStatusObj.IsError = true;
                                        productStatusObj.ErrorMessage = Utilities.GetLocalizedString("CcWeatherStationLicensing", "msg_TrialExpired_Message");
                                        productStatusObj.VerifiedTime = DateTime.Now;
                                        return productStatusObj;
                                    }

                                    message = Utilities.GetLocalizedString("CcWeatherStationLicensing", "msg_Trial_Message");
                                    // The localized text carries an XX placeholder, which is
                                    // replaced with the day count. The count is formatted with the
                                    // invariant culture, so the digits do not depend on the server
                                    // locale.
                                    productStatusObj.ErrorMessage =message.Replace("XX", Convert.ToString(totalDays.Value.Days, CultureInfo.InvariantCulture));
                                    productStatusObj.VerifiedTime = DateTime.Now;
                                    return productStatusObj;
                                    
                            }
                            break;
                        case LicenseStatus.LicenseExpired:
                            productStatusObj.IsError = true;
                            switch (licenseObj.Edition)
                            {
                                case LicenseEdition.Full:
                                    productStatusObj.ErrorMessage = Utilities.GetLocalizedString("CcWeatherStationLicensing", "msg_FullExpired_Message");
                                    productStatusObj.VerifiedTime = DateTime.Now;
                                    return productStatusObj;
                                    
                                case LicenseEdition.Trial:
                                    productStatusObj.ErrorMessage = Utilities.GetLocalizedString("CcWeatherStationLicensing", "msg_TrialExpired_Message");
                                    productStatusObj.VerifiedTime = DateTime.Now;
                                    return productStatusObj;
                                    
                            }
                            break;
                        // Both editions flag an error here and differ only in which localized
                        // farm-configuration message they use.
                        case LicenseStatus.LicenseIPRenewalRequired:
                            productStatusObj.IsError = true;
                            switch (licenseObj.Edition)
                            {
                                case LicenseEdition.Full:
                                    productStatusObj.ErrorMessage = Utilities.GetLocalizedString("CcWeatherStationLicensing", "msg_Full_FarmConfiguraionChanged");
                                    productStatusObj.VerifiedTime = DateTime.Now;
                                    return productStatusObj;
                                   
                                case LicenseEdition.Trial:
                                    productStatusObj.ErrorMessage = Utilities.GetLocalizedString("CcWeatherStationLicensing", "msg_Trial_FarmConfiguraionChanged");
                                    productStatusObj.VerifiedTime = DateTime.Now;
                                    return productStatusObj;
                                  
                            }
                            break;
                        // IsError starts false because a key awaiting activation is still usable
                        // within its trial period, and only running past that period sets the
                        // flag.
                        case LicenseStatus.ActivationRequired:
                            productStatusObj.IsError = false;
                            switch (licenseObj.Edition)
                            {
                                case LicenseEdition.Full:
                                    // Whole days elapsed since the key upload are measured against
                                    // TrialPeriod, which must have a value here because .Value on
                                    // a null throws InvalidOperationException. Example: a key
                                    // uploaded 20.7 days ago with a 30-day period gives 20 elapsed
                                    // and 10 remaining, and 30 or more elapsed days give the
                                    // expired message.
                                    totalpendingDays = DateTime.Now - licenseObj.KeyUploadedDate;
                                    if (totalpendingDays.Value.Days >= licenseObj.TrialPeriod.Value)
                                    {
                                        productStatusObj.IsError = true;
                                        productStatusObj.ErrorMessage = Utilities.GetLocalizedString("CcWeatherStationLicensing", "msg_FullExpired_Message");
                                        productStatusObj.VerifiedTime = DateTime.Now;
                                        return productStatusObj;
                                    }
                                    trialPeriod = licenseObj.TrialPeriod.Value - totalpendingDays.Value.Days;
                                    loc_message = Utilities.GetLocalizedString("CcWeatherStationLicensing", "msg_Licence_Full_NotActivated");
                                    productStatusObj.ErrorMessage = loc_message.Replace("XX", Convert.ToString(trialPeriod, CultureInfo.InvariantCulture));
                                    productStatusObj.VerifiedTime = DateTime.Now;
                                    return productStatusObj;
                                    
                                case LicenseEdition.Trial:

                                    // Same countdown as the full edition, but the result uses the
                                    // trial wording for both the expired message and the
                                    // remaining-days message.
                                    totalTrialDays = DateTime.Now - licenseObj.KeyUploadedDate;
                                    if (totalTrialDays.Value.Days >= licenseObj.TrialPeriod.Value)
                                    {
                                        productStatusObj.IsError = true;
                                        productStatusObj.ErrorMessage = Utilities.GetLocalizedString("CcWeatherStationLicensing", "msg_TrialExpired_Message");
                                        productStatusObj.VerifiedTime = DateTime.Now;
                                        return productStatusObj;
                                    }
                                    trialPeriod1 = licenseObj.TrialPeriod.Value - totalTrialDays.Value.Days;

                                    loc_message1 = Utilities.GetLocalizedString("CcWeatherStationLicensing", "msg_Trial_Message");

                                    productStatusObj.ErrorMessage = loc_message1.Replace("XX", Convert.ToString(trialPeriod1, CultureInfo.InvariantCulture));
                                    productStatusObj.VerifiedTime = DateTime.Now;
                                    return productStatusObj;
                                  
                            }
                            break;
                        // An uploaded key follows the same arithmetic and messages as
                        // ActivationRequired, edition by edition.
                        case LicenseStatus.KeyUploaded:
                            productStatusObj.IsError = false;
                            switch (licenseObj.Edition)
                            {
                                case LicenseEdition.Full:
                                    totalpendingDays1 = DateTime.Now - licenseObj.KeyUploadedDate;
                                    if (totalpendingDays1.Value.Days >= licenseObj.TrialPeriod.Value)
                                    {
                                        productStatusObj.IsError = true;
                                        productStatusObj.ErrorMessage = Utilities.GetLocalizedString("CcWeatherStationLicensing", "msg_FullExpired_Message");
                                        productStatusObj.VerifiedTime = DateTime.Now;
                                        return productStatusObj;
                                    }
                                    trialPeriod2 = licenseObj.TrialPeriod.Value - totalpendingDays1.Value.Days;
                                    loc_message2 = Utilities.GetLocalizedString("CcWeatherStationLicensing", "msg_Licence_Full_NotActivated");
                                    productStatusObj.ErrorMessage = loc_message2.Replace("XX", Convert.ToString(trialPeriod2, CultureInfo.InvariantCulture));
                                    productStatusObj.VerifiedTime = DateTime.Now;
                                    return productStatusObj;
                                  
                                case LicenseEdition.Trial:

                                    totalpendingDays2 = DateTime.Now - licenseObj.KeyUploadedDate;
                                    if (totalpendingDays2.Value.Days >= licenseObj.TrialPeriod.Value)
                                    {
                                        productStatusObj.IsError = true;
                                        productStatusObj.ErrorMessage = Utilities.GetLocalizedString("CcWeatherStationLicensing", "msg_TrialExpired_Message");
                                        productStatusObj.VerifiedTime = DateTime.Now;
                                        return productStatusObj;
                                    }
                                    trialPeriod3 = licenseObj.TrialPeriod.Value - totalpendingDays2.Value.Days;
                                    loc_message3 = Utilities.GetLocalizedString("CcWeatherStationLicensing", "msg_Trial_Message");
                                    productStatusObj.ErrorMessage =loc_message3.Replace("XX", Convert.ToString(trialPeriod3, CultureInfo.InvariantCulture));
                                    productStatusObj.VerifiedTime = DateTime.Now;
                                    return productStatusObj;
                                                                       
                            }
                            break;
                        default:
                            break;

                    }
                    
                    // Reached for a license whose status or edition matched no returning case
                    // above.
                    productStatusObj.IsError = true;
                    productStatusObj.ErrorMessage = Utilities.GetLocalizedString("CcWeatherStationLicensing", "msg_Error_License_Corrupted");
                    productStatusObj.VerifiedTime = DateTime.Now;
                    return productStatusObj;
                }
                productStatusObj.IsError = true;
                productStatusObj.ErrorMessage = Utilities.GetLocalizedString("CcWeatherStationLicensing", "msg_Error_License_Corrupted");
                productStatusObj.VerifiedTime = DateTime.Now;
                return productStatusObj;

            }
            // Null here means that less than a day has passed since the last verification and the
            // license time has not changed.
            return productStatusObj;
        }

        /// <summary>
        /// Reads the status of the product and save it to local object.
        /// </summary>
        [SharePointPermission(SecurityAction.Demand, ObjectModel = true), SharePointPermission(SecurityAction.Demand, Impersonate = true)]
        internal static ProductStatusInformation ReadProductStatus()
        {
            ProductStatusInformation objStatus = null;
            // The site URL and web ID come from the current request and are reopened in a new
            // SPSite. It runs under the current user, unlike the elevated store path.
            string siteUrl = SPContext.Current.Site.Url;
            Guid webId = SPContext.Current.Web.ID;

                        
            using (SPSite site = new SPSite(siteUrl))
            using (SPWeb web = site.OpenWeb(webId))
            {
                objStatus = new ProductStatusInformation();
                string value = Constants.PropertyBagLicenseInfoKey;
                string key = string.Empty;

                // When there is no stored entry, or the entry is empty, a default status object is
                // returned rather than null.
                if (web.Properties.ContainsKey(value))
                {
                    key = web.Properties[value];
                }

                if (!string.IsNullOrEmpty(key))
                {
                    // The stored text is decrypted and passed to the string constructor, which
                    // must accept the format that ToString produces in StoreProductStatus.
                    key = Cryptography.Decrypt(key);
                    objStatus = new ProductStatusInformation(key);
                }
                else
                {
                    objStatus = new ProductStatusInformation();
                }
            }
            return objStatus;
        }

        /// <summary>
        /// Stores the status of the product 
        /// </summary>
        [SharePointPermission(SecurityAction.Demand, ObjectModel = true), SharePointPermission(SecurityAction.Demand, Impersonate = true)]
        internal static void StoreProductStatus(ProductStatusInformation value)
        {

            // The elevated site lets the property bag write succeed for users who cannot update
            // the web themselves. It is opened on the current web's URL and ID, and the using
            // blocks dispose both the site and the web.
            using (SPSite site = GetElevatedSite(SPContext.Current.Web.Url))
            using (SPWeb web = site.OpenWeb(SPContext.Current.Web.ID))
            {
                // The whole status is serialized with ToString and encrypted before storage, the
                // reverse of the steps in ReadProductStatus.
                string key = Cryptography.Encrypt(value.ToString());
                // Unsafe updates are allowed so that the write can be made during a GET request,
                // and they are turned off again after the web is saved.
                web.AllowUnsafeUpdates = true;
                if (web.Properties.ContainsKey(Constants.PropertyBagLicenseInfoKey))
                {
                    web.Properties[Constants.PropertyBagLicenseInfoKey] = key;
                }
                else
                {
                    web.Properties.Add(Constants.PropertyBagLicenseInfoKey, key);
                }
                // Properties.Update persists the property bag and web.Update saves the web, and
                // both run before unsafe updates are switched off.
                web.Properties.Update();
                web.Update();
                web.AllowUnsafeUpdates = false;
            }
        }
        #endregion
    }
}
