#region Usings

using System.Globalization;
using System.Web;

#endregion

namespace BraleTo.SharePoint.WeatherStation
{
    internal static class Utilities
    {
        #region Global resource reader

        internal static string GetLocalizedString(string resourceKey)
        {
            var key = string.Empty;

            try
            {
                key = (string)HttpContext.GetGlobalResourceObject("CcWeatherStation", resourceKey, CultureInfo.CurrentCulture);
            }
            catch
            {
                key = string.Empty;
            }

            return key ?? string.Empty;
        }

        internal static string GetLocalizedString(string resourceKey, CultureInfo cInfo)
        {
            var key = string.Empty;

            try
            {
                key = (string)HttpContext.GetGlobalResourceObject("CcWeatherStation", resourceKey, cInfo);
            }
            catch
            {
                key = string.Empty;
            }

            return key ?? string.Empty;
        }

        internal static string GetLocalizedString(string classKey, string resourceKey)
        {
            var key = string.Empty;

            try
            {
                key = (string)HttpContext.GetGlobalResourceObject(classKey, resourceKey, CultureInfo.CurrentCulture);
            }
            catch
            {
                key = string.Empty;
            }

            return key ?? string.Empty;
        }

        #endregion

        internal static byte[] ExtractBytes(byte[] source, int startIndex, int length)
        {
            var result = new byte[length];

            for (var i = startIndex; i < (startIndex + length); i++)
                result[i - startIndex] = source[i];

            return result;
        }
    }
}
