namespace BraleTo.SharePoint.WeatherStation
{
    using System.Web;

    /// <summary>
    /// Defines a class of some common utilities for user through out the project.
    /// </summary>
    internal static class Utilities
    {
        /// <summary>
        /// Provides a static wrapper for ensuring that the resources are up to date.
        /// </summary>
        /// <param name="resourceKey">The resource key for the content you are looking for.</param>
        /// <returns>Localized string value from the app_globalresource files.</returns>
        internal static string GetLocalizedString(string resourceKey)
        {
            string resourceValue = string.Empty;
            try
            {
                // The class key names a .resx file in App_GlobalResources, so strings resolve only
                // once the timer job has copied the files there. CurrentCulture picks the
                // culture-specific file and falls back to the neutral one.
                resourceValue = (string)HttpContext.GetGlobalResourceObject("WeldeLia", resourceKey, System.Globalization.CultureInfo.CurrentCulture);
            }
            catch
            {
                // Any lookup failure ends in an empty string.
                resourceValue = string.Empty;
            }

            // A missing key returns null, which also becomes an empty string, so callers never get
            // null.
            if (resourceValue != null)
            {
                return resourceValue;
            }

            return string.Empty;
        }

        /// <summary>
        /// Provides a static wrapper for ensuring that the resources are up to date.
        /// </summary>
        /// <param name="classKey">The class we are searching for.</param>
        /// <param name="resourceKey">The resource key for the content you are looking for.</param>
        /// <returns>Localized string value from the app_globalresource files.</returns>
        internal static string GetLocalizedString(string classKey, string resourceKey)
        {
            string resourceValue = string.Empty;
            try
            {
                // Same lookup as above, but the caller chooses which .resx class to read.
                resourceValue = (string)HttpContext.GetGlobalResourceObject(classKey, resourceKey, System.Globalization.CultureInfo.CurrentCulture);
            }
            catch
            {
                // A missing file, a missing key or a thrown error all end in an empty string.
                resourceValue = string.Empty;
            }

            if (resourceValue != null)
            {
                return resourceValue;
            }

            return string.Empty;
        }

        /// <summary>
        /// Extracts the bytes from a section (index) to its length.
        /// </summary>
        /// <param name="source">The source from which bytes are to be extracted.</param>
        /// <param name="startIndex">The start index within the stream (byte array).</param>
        /// <param name="length">The length required to extract from the byte stream (bytearray).</param>
        /// <returns>A byte array of the required length.</returns>
        internal static byte[] ExtractBytes(byte[] source, int startIndex, int length)
        {
            // Example: with startIndex 4 and length 3, source[4..6] is copied into positions 0..2.
            // A length of 0 returns an empty array.
            byte[] _byteChunk = new byte[length];
            for (int i = startIndex; i < startIndex + length; i++)
            {
                // A range that runs past the end of source throws IndexOutOfRangeException.
                _byteChunk[i - startIndex] = source[i];
            }

            return _byteChunk;
        }
    }
}
