/*
 * Turns an RSS feed into an XmlDocument by running it through an XSLT stylesheet stored as a
 * string resource. The stylesheet is compiled anew on every call, and the output is collected in a
 * StringBuilder and parsed back into a document.
 */
using Properties=BraleTo.SharePoint.WeatherStation.Properties;

namespace BraleTo.SharePoint.WeatherStation.Common
{
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Xsl;

    internal static class MsnWeatherRssHelper
    {
        /// <summary>
        /// Convert RSS to XML.
        /// </summary>
        /// <param name="rss">
        /// The RSS.
        /// </param>
        /// <returns>
        /// The <see cref="XmlDocument"/> .
        /// </returns>
        public static XmlDocument ConvertRssToXml(XmlTextReader rss)
        {
            var xslTrans = new XslCompiledTransform();

            var data = new XmlTextReader(
                new StringReader(
                    Properties.Resources.RawMSNTranslator_XSLFile));

            xslTrans.Load(data);

            var stringBuilder = new StringBuilder();
            var xmlWriter = XmlWriter.Create(stringBuilder);
            xslTrans.Transform(rss, xmlWriter);
            var xmlDocument = new XmlDocument();
            // LoadXml throws an XmlException if the transform output is not a single well-formed
            // document.
            xmlDocument.LoadXml(stringBuilder.ToString());

            return xmlDocument;
        }
    }
}
