namespace BraleTo.SharePoint.WeatherStation.Licensing
{
    using System;
    using System.Globalization;
    using System.Security;
    using System.Security.Permissions;
    using System.Text;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Security;
    using BraleTo.SharePoint.Diagnostics;

    /// <summary>
    /// Information about product status information.
    /// </summary>
    [Serializable]
    public class ProductStatusInformation
    {
        /// <summary>
        /// Delmiter.
        /// </summary>
        private const string DELIMITER = "$";

        /// <summary>
        /// Number of fields.
        /// </summary>
        private const int FIELDCOUNT = 4;

        /// <summary>
        /// Error message.
        /// </summary>
        private string _errorMessage;

        /// <summary>
        /// Bool value indicating whether this instance is an error.
        /// </summary>
        private bool _isError;

        /// <summary>
        /// When verification occurred.
        /// </summary>
        private DateTime _verifiedTime;

        /// <summary>
        /// When license last verified.
        /// </summary>
        private DateTime _licenseLastVerifiedTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductStatusInformation"/> class.
        /// </summary>
        public ProductStatusInformation()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductStatusInformation"/> class.
        /// </summary>
        /// <param name="FieldValues">Field values.</param>
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        public ProductStatusInformation(string FieldValues)
        {
            // Null or empty input leaves every field at its default: not an error, MinValue times,
            // null message.
            if (!string.IsNullOrEmpty(FieldValues))
            {
                // Format is isError$verifiedTime$licenseLastVerifiedTime$message, as written by
                // ToString.
                string[] fields = FieldValues.Split(DELIMITER.ToCharArray());

                // Only if the information is in the correct format. 
                if (fields.Length == FIELDCOUNT)
                {
                    // Checking for the Error Field.
                    if (!bool.TryParse(fields[0], out _isError))
                    {
                        TraceProvider.RegisterTraceProvider();
                        TraceProvider.WriteTrace(TraceSeverity.High, "Could not convert isError.", GetType());
                        TraceProvider.UnregisterTraceProvider();
                        // Any unparsable field is treated as tampering and rejected with
                        // SecurityException after tracing.
                        throw new SecurityException();
                    }
        
                    // Checking for the VerifiedTime
                    if (!DateTime.TryParse(fields[1], CultureInfo.InvariantCulture, DateTimeStyles.None, out _verifiedTime))
                    {
                        TraceProvider.RegisterTraceProvider();
                        TraceProvider.WriteTrace(TraceSeverity.High, "Could not convert verified time.", GetType());
                        TraceProvider.UnregisterTraceProvider();
                        throw new SecurityException();
                    }
        
                    // Checking for the LicenseLastVerifiedTime.
                    if (!DateTime.TryParse(fields[2], CultureInfo.InvariantCulture, DateTimeStyles.None, out _licenseLastVerifiedTime))
                    {
                        TraceProvider.RegisterTraceProvider();
                        TraceProvider.WriteTrace(TraceSeverity.High, "Could not convert last license verified time.", GetType());
                        TraceProvider.UnregisterTraceProvider();
                        throw new SecurityException();
                    }

                    // With exactly four fields this loop runs once, so the message is just
                    // fields[3].
                    for (int i = 3; i < fields.Length; i++)
                    {
                        _errorMessage += fields[i];
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets Error message.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }

            set
            {
                _errorMessage = value;
            }
        }

        /// <summary>
        /// Gets or sets when verification occurred.
        /// </summary>
        public DateTime VerifiedTime
        {
            get
            {
                return _verifiedTime;
            }

            set
            {
                _verifiedTime = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is an error.
        /// </summary>
        public bool IsError
        {
            get
            {
                return _isError;
            }

            set
            {
                _isError = value;
            }
        }

        /// <summary>
        /// Gets or sets when license last verified.
        /// </summary>
        public DateTime LicenseLastVerifiedTime
        {
            get
            {
                return _licenseLastVerifiedTime;
            }

            set
            {
                _licenseLastVerifiedTime = value;
            }
        }

        /// <summary>
        /// Converts the value of the current object to its equivalent string representation.
        /// </summary>
        /// <returns>a string that represents the current object.</returns>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();

            // Example: "False$01/31/2010 14:05:00$01/30/2010 09:00:00$" for no error and an empty
            // message.
            stringBuilder.Append(_isError.ToString(CultureInfo.InvariantCulture))
                .Append(DELIMITER)
                .Append(_verifiedTime.ToString(CultureInfo.InvariantCulture))
                .Append(DELIMITER)
                .Append(_licenseLastVerifiedTime.ToString(CultureInfo.InvariantCulture))
                .Append(DELIMITER)
                .Append(_errorMessage);

            return stringBuilder.ToString();
        }
    }
}
