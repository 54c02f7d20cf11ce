// Stand-in of the licence manager CcLicenseManager, not the licence manager itself: it always
// refuses. There is never a licence file, and no key, file, date or setting makes it pass.
namespace CcLicenseManager
{
    using System;
    using System.IO;
    using CcLicenseManager.Common;

    /// <summary>
    /// Reads the licences kept in the hive.
    /// </summary>
    public static class LicenseCollection
    {
        /// <summary>
        /// Gets when the product's licence file was last written; there is none.
        /// </summary>
        /// <param name="productName">The product.</param>
        /// <param name="token">The product's token.</param>
        /// <returns>DateTime.MinValue.</returns>
        public static DateTime GetLicenseLastUpdatedTime(string productName, string token)
        {
            return DateTime.MinValue;
        }

        /// <summary>
        /// Reads the product's licence; it is never found.
        /// </summary>
        /// <param name="productName">The product.</param>
        /// <param name="token">The product's token.</param>
        /// <returns>Never returns.</returns>
        public static License ReadLicenseFromHive(string productName, string token)
        {
            throw new FileNotFoundException("No licence file was found for " + productName + ".");
        }
    }

    /// <summary>
    /// A product's licence.
    /// </summary>
    public class License
    {
        /// <summary>Gets the status.</summary>
        public LicenseStatus Status { get; private set; }

        /// <summary>Gets the edition.</summary>
        public LicenseEdition Edition { get; private set; }

        /// <summary>Gets the expiry date.</summary>
        public DateTime? Expiration { get; private set; }

        /// <summary>Gets when the licence was last verified.</summary>
        public DateTime LastVerifiedTimestamp { get; private set; }

        /// <summary>Gets the grace period in days.</summary>
        public int? TrialPeriod { get; private set; }

        /// <summary>Gets when the key was uploaded.</summary>
        public DateTime? KeyUploadedDate { get; private set; }
    }
}

namespace CcLicenseManager.Common
{
    /// <summary>
    /// The states of a licence.
    /// </summary>
    public enum LicenseStatus
    {
        /// <summary>Valid.</summary>
        LicenseValid,

        /// <summary>Expired.</summary>
        LicenseExpired,

        /// <summary>The farm changed; the licence must be renewed.</summary>
        LicenseIPRenewalRequired,

        /// <summary>Not activated yet.</summary>
        ActivationRequired,

        /// <summary>Key uploaded, not activated yet.</summary>
        KeyUploaded
    }

    /// <summary>
    /// The editions of a licence.
    /// </summary>
    public enum LicenseEdition
    {
        /// <summary>Full.</summary>
        Full,

        /// <summary>Trial.</summary>
        Trial
    }
}
