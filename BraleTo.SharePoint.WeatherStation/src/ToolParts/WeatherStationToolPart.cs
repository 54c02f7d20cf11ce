/*
 * Editor part for WeatherStationWebPart that builds on a generic list-choice editor and passes it
 * a localized title. Once the base editor accepts the changes, it copies four values onto the web
 * part: the selected list's parent web server-relative URL, the list ID, the default country and
 * the default region.
 */
#region Usings

using BraleTo.SharePoint.WeatherStation.ToolParts;
using Microsoft.SharePoint.WebPartPages;

#endregion

namespace BraleTo.SharePoint.WeatherStation.ToolParts
{    
    internal class WeatherStationToolPart : ListChoiceEditorPart<WeatherStationWebPart>
    {
        public WeatherStationToolPart(string webUrl, string listGuid) : base(webUrl, listGuid, Utilities.GetLocalizedString("WeatherToolPart_Title"))
        {
        }

        public WeatherStationToolPart(string webUrl, string listGuid, string defaultCountry, string defaultRegion) : base(webUrl, listGuid, Utilities.GetLocalizedString("WeatherToolPart_Title"), defaultCountry, defaultRegion)
        {
        }

        public override bool ApplyChanges()
        {
            // Values are copied only when the base reports success; otherwise the web part is left
            // as it was and false is returned.
            if (base.ApplyChanges())
            {
                AssociatedWebPart.WebUrl = List.ParentWeb.ServerRelativeUrl;
                AssociatedWebPart.ListGuid = List.ID.ToString();
                AssociatedWebPart.DefaultCountrySelection = this.DefaultCountry;
                AssociatedWebPart.DefaultRegionSelection = this.DefaultRegion;
                return true;
            }

            return false;
        }
    }
}
