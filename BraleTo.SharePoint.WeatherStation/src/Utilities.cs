/*
 * Shared helpers. Three overloads read a string from ASP.NET global resources, defaulting to the
 * CcWeatherStation class and the current culture. One method copies a range out of a byte array,
 * which Cryptography uses to split its combined buffer.
 */
#region Usings

using System.Globalization;
using System.Web;

#endregion

namespace BraleTo.SharePoint.WeatherStation
{
    internal static class Utilities
    {
        #region Global resource reader

        /// <summary>
        /// Any exception during the lookup, including a non-string value failing the cast, and any
        /// null result all yield an empty string, so callers such as the tool part title never
        /// receive null.
        /// </summary>
        internal static string GetLocalizedString(string resourceKey)
        {
            var resourceValue = string.Empty;

            try
            {
                resourceValue = (string)HttpContext.GetGlobalResourceObject("CcWeatherStation", resourceKey, CultureInfo.CurrentCulture);
            }
            catch
            {
                resourceValue = string.Empty;
            }

            return resourceValue ?? string.Empty;
        }

        internal static string GetLocalizedString(string resourceKey, CultureInfo cInfo)
        {
            var resourceValue = string.Empty;

            try
            {
                resourceValue = (string)HttpContext.GetGlobalResourceObject("CcWeatherStation", resourceKey, cInfo);
            }
            catch
            {
                resourceValue = string.Empty;
            }

            return resourceValue ?? string.Empty;
        }

        /// <summary>
        /// Behaves like the other overloads but lets the caller choose the resource class instead
        /// of CcWeatherStation.
        /// </summary>
        internal static string GetLocalizedString(string classKey, string resourceKey)
        {
            var resourceValue = string.Empty;

            try
            {
                resourceValue = (string)HttpContext.GetGlobalResourceObject(classKey, resourceKey, CultureInfo.CurrentCulture);
            }
            catch
            {
                resourceValue = string.Empty;
            }

            return resourceValue ?? string.Empty;
        }

        #endregion

        /// <summary>
        /// Copies length bytes from startIndex into a new array; for example, with a 64-byte
        /// source, startIndex 48 and length 16, it returns bytes 48 through 63. A range past the
        /// end of source throws IndexOutOfRangeException, and length 0 returns an empty array.
        /// </summary>
        internal static byte[] ExtractBytes(byte[] source, int startIndex, int length)
        {
            var result = new byte[length];

            for (var i = startIndex; i < (startIndex + length); i++)
                result[i - startIndex] = source[i];

            return result;
        }
    }
}
