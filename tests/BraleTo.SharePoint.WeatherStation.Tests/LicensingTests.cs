/*
 * Checks how UserControlWebPart.StatusInformation stores the licence status in the web's property
 * bag and reads it back, refusing changed bytes. It also checks LicensingHelper's status without a
 * licence file, and how the '$'-separated status text is parsed.
 */
namespace BraleTo.SharePoint.WeatherStation.Tests
{
    using System;
    using System.Security;
    using System.Text;
    using BraleTo.SharePoint.WeatherStation.Common;
    using BraleTo.SharePoint.WeatherStation.Licensing;
    using Microsoft.SharePoint;
    using Xunit;

    /// <summary>
    /// The licence status kept in the web's property bag, and its evaluation.
    /// </summary>
    public class LicensingTests
    {
        [Fact]
        public void StatusInformationIsStoredEncryptedAndReadBack()
        {
            // TestFarm provides SPContext.Current.Web, whose property bag holds the status.
            using (new TestFarm())
            {
                var status = new ProductStatusInformation { IsError = true, ErrorMessage = "Trial ended", VerifiedTime = new DateTime(2026, 12, 1, 8, 30, 0), LicenseLastVerifiedTime = new DateTime(2026, 11, 30) };

                UserControlWebPart.StatusInformation = status;

                var stored = SPContext.Current.Web.Properties[Constants.PropertyBagLicenseInfoKey];
                Assert.False(string.IsNullOrEmpty(stored));
                // The base64 decodes to bytes that do not contain the message text, so the status
                // is not stored readable.
                Assert.DoesNotContain("Trial", Encoding.UTF8.GetString(Convert.FromBase64String(stored)));
                Assert.Equal(status.ToString(), UserControlWebPart.StatusInformation.ToString());
            }
        }

        [Fact]
        public void TamperedStoredStatusIsRefused()
        {
            using (new TestFarm())
            {
                UserControlWebPart.StatusInformation = new ProductStatusInformation { VerifiedTime = DateTime.Now };
                var stored = Convert.FromBase64String(SPContext.Current.Web.Properties[Constants.PropertyBagLicenseInfoKey]);

                // The initialisation vector is stored last; changing it changes the first letters.
                stored[stored.Length - 16] ^= 1;
                SPContext.Current.Web.Properties[Constants.PropertyBagLicenseInfoKey] = Convert.ToBase64String(stored);

                Assert.Throws<SecurityException>(() => UserControlWebPart.StatusInformation);
            }
        }

        [Fact]
        public void ProductStatusIsAnErrorWithoutLicenceFileAndKeptWhileFresh()
        {
            using (var farm = new TestFarm())
            {
                farm.InstallResources();

                // With both times at MinValue the status is worked out now, and with no licence
                // file it is an error.
                var status = LicensingHelper.GetProductStatus(DateTime.MinValue, DateTime.MinValue);

                Assert.True(status.IsError);
                Assert.Equal("No licence file was found for Weather Station.", status.ErrorMessage);
                // Null means no new status: with the last check made just now, the existing status
                // is still fresh.
                Assert.Null(LicensingHelper.GetProductStatus(DateTime.Now, status.LicenseLastVerifiedTime));
            }
        }

        [Theory]
        [InlineData("yes$01/31/2010 14:05:00$01/30/2010 09:00:00$")]
        [InlineData("False$never$01/30/2010 09:00:00$")]
        [InlineData("False$01/31/2010 14:05:00$yesterday$")]
        public void StatusWithAnUnreadableFieldIsRefused(string fields)
        {
            // The first field must read as a boolean and the next two as times. 'yes', 'never' and
            // 'yesterday' do not, and each one throws SecurityException.
            Assert.Throws<SecurityException>(() => new ProductStatusInformation(fields));
        }

        [Fact]
        public void StatusWithAnotherNumberOfFieldsIsLeftEmpty()
        {
            // Split on '$', this gives five fields, 'Costs ' and '5' included, instead of four
            // with the trailing empty one. Nothing is read, so IsError stays false despite 'True'.
            var status = new ProductStatusInformation("True$01/31/2010 14:05:00$01/30/2010 09:00:00$Costs $5");

            Assert.False(status.IsError);
            Assert.Equal(DateTime.MinValue, status.VerifiedTime);
        }
    }
}
