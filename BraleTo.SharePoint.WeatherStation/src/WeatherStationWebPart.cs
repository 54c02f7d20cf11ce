/*
 * Shows a three-day weather forecast for a location picked from two linked drop-down lists, one of
 * countries and one of that country's locations, both read from a SharePoint list whose rows carry
 * a Country column, a display-text column and an RSSLink feed URL. OnLoad calls BindData, which
 * fills the countries, then the locations, then applies the configured defaults, and calls
 * BindResultsTable once a location is chosen. The chosen feed URL is kept in session state and in
 * a cookie as CurrentLocation. BindResultsTable either binds a cached forecast document or
 * registers an asynchronous web request; when that request completes, the feed is converted,
 * cached for 30 minutes and bound. Failures along the way go through ReportError, which hides the
 * forecast table and shows a localized message.
 */
namespace BraleTo.SharePoint.WeatherStation
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Xml;
    using BraleTo.SharePoint.Diagnostics;
    using BraleTo.SharePoint.WeatherStation.Common;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebPartPages;
    using Properties;
    using System.Data;
    using System.Net;
    using System.Collections;
    using System.Web.Caching;
    using System.Globalization;
    using Microsoft.SharePoint.Security;

    /// <summary>
    /// Web part that hosts a user control found at UserControlPath and takes references to its
    /// controls in InstantiateFormControls; the control fields stay null until that method has run,
    /// so every binding method depends on it having succeeded.
    /// </summary>
    [Guid("359cefa9-b4f7-42e4-8327-c0c547aea1c8")]
    public class WeatherStationWebPart : UserControlWebPart
    {
        /// <summary>
        /// Shared between BeginRequest, which creates it for CurrentLocation, and
        /// OnRequestCompleted, which ends it, so an instance has one request in flight at a time.
        /// </summary>
        WebRequest request;

        /// <summary>
        /// The country list drives the location list. Once items are bound, each list's first item
        /// is a placeholder with an empty value, so index 0 means nothing is chosen and the checks
        /// use SelectedIndex &gt; 0.
        /// </summary>
        protected DropDownList ddlRegionSelection;
        protected DropDownList ddlCountrySelection;

        /// <summary>
        /// Display controls found in the user control by InstantiateFormControls. Each day has a
        /// condition image with a fallback literal, a name, Celsius and Fahrenheit highs and lows,
        /// and a precipitation chance.
        /// </summary>
        protected Image imgDayOneConditionSymbol;
        protected Image imgDayThreeConditionSymbol;
        protected Image imgDayTwoConditionSymbol;
        protected Literal lblDayOneMaxTemperatureC;
        protected Literal lblDayOneMaxTemperatureF;
        protected Literal lblDayOneMinTemperatureC;
        protected Literal lblDayOneMinTemperatureF;
        protected Literal lblDayOneName;
        protected Literal lblDayOnePrecipChance;
        protected Literal lblDayThreeMaxTemperatureC;
        protected Literal lblDayThreeMaxTemperatureF;
        protected Literal lblDayThreeMinTemperatureC;
        protected Literal lblDayThreeMinTemperatureF;
        protected Literal lblDayThreeName;
        protected Literal lblDayThreePrecipChance;
        protected Literal lblDayTwoMaxTemperatureC;
        protected Literal lblDayTwoMaxTemperatureF;
        protected Literal lblDayTwoMinTemperatureC;
        protected Literal lblDayTwoMinTemperatureF;
        protected Literal lblDayTwoName;
        protected Literal lblDayTwoPrecipChance;
        protected Literal lblRegionSelection;
        protected Literal litDayOneConditionSymbol;
        protected Literal litDayThreeConditionSymbol;
        protected Literal litDayTwoConditionSymbol;
        /// <summary>
        /// Rows grouping the maximum, minimum and precipitation values. SetDisplayState toggles all
        /// three together, and InstantiateFormControls searches for the labels inside them.
        /// </summary>
        protected HtmlTableRow MaxTempContainer;
        protected HtmlTableRow MinTempContainer;
        protected HtmlTableRow PrecipContainer;
        /// <summary>
        /// Receives the HTML built by ReportError; it is visible only while the table is hidden.
        /// </summary>
        protected Literal Message;
        protected HtmlTableCell TitleCell;
        protected HtmlTableCell ListCell;

        /// <summary>
        /// Web holding the locations list. A null value is turned into an empty string before
        /// OpenWeb, and CreateEditorParts sets this to the root web's URL when no list has been
        /// chosen.
        /// </summary>
        public string WebUrl { get; set; }
        /// <summary>
        /// Id of the locations list as a string. When it is empty, the list is looked up by its
        /// localized title; otherwise it must parse as a Guid, or the lookup throws and is reported
        /// as LocationNotFound.
        /// </summary>
        public string ListGuid { get; set; }

        private string defaultCountry;
        private string defaultRegion;

        /// <summary>
        /// Country selected in the drop-down while none is chosen; a value that is not in the list
        /// is ignored.
        /// </summary>
        [DisplayName(":Default Country")]
        [Description("Country for Weather Station Web Part")]
        [Category("Weather Station")]
        [Browsable(true)]
        public string DefaultCountrySelection { get { return defaultCountry; } set { defaultCountry = value; } }

        /// <summary>
        /// Location text selected while no location is chosen, compared trimmed and
        /// case-insensitively. BindData calls Trim on it, so when the list has items a null value
        /// throws inside BindData's guarded block and no default location is applied.
        /// </summary>
        [DisplayName("Default City")]
        [Description("City for Weather Station Web Part")]
        [Category("Weather Station")]
        [Browsable(true)]
        public string DefaultRegionSelection { get { return defaultRegion; } set { defaultRegion = value; } }

        /// <summary>
        /// Gets/Sets the currently stored location
        /// </summary>
        private string CurrentLocation
        {
            // Session takes priority over the cookie, so a value set in this session wins over a
            // cookie from an earlier one. The key includes the control ID, so several instances on
            // one page keep separate locations; an empty string means no location has been chosen.
            get
            {
                string stateKey = "Location_" + ID;
                
                if (this.Page.Session[stateKey] != null)
                {
                    return (string)this.Page.Session[stateKey];
                }
                else if (this.Page.Request.Cookies[stateKey] != null)
                {
                    return this.Page.Request.Cookies[stateKey].Value;
                }
                else
                {
                    return string.Empty;
                }
            }
            // Writes both stores: the session entry for this visit and a cookie expiring at
            // DateTime.MaxValue, so the choice outlives the session. Removing before adding
            // replaces any value already written in this request.
            set
            {
                string stateKey = "Location_" + ID;

                this.Page.Session.Remove(stateKey);
                this.Page.Session.Add(stateKey, value);

                this.Page.Response.Cookies.Remove(stateKey);
                this.Page.Response.Cookies.Add(new HttpCookie(stateKey, value)
                                                                        {
                                                                            Expires = DateTime.MaxValue
                                                                        });
            }
        }

        /// <summary>
        /// Captured at the start of OnLoad and used by ParseTemp to look up its localized labels;
        /// while it is null, ParseTemp uses the lookup without a culture.
        /// </summary>
        CultureInfo currentCulture= null;

        #region Event Handlers
            
        /// <summary>
        /// Binds data on the first request and on postbacks in non-display form modes. On
        /// display-mode postbacks it returns early and leaves the drop-down change handlers to
        /// update the lists and the forecast.
        /// </summary>
        protected override void OnLoad (EventArgs e)
        {
            try
            {
                currentCulture = CultureInfo.CurrentCulture;
                base.OnLoad(e);

                if (this.Page.IsPostBack && SPContext.Current.FormContext.FormMode == Microsoft.SharePoint.WebControls.SPControlMode.Display)
                {
                    return;
                }

                if (!_isError)
                {
                    BindData();
                }
            }
            catch (Exception x)
            {
                // Any failure, including one thrown from binding, is only written to the trace
                // log, and the part renders whatever state its controls had reached.
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(x, this.GetType());
                TraceProvider.UnregisterTraceProvider();
            }
        }

        /// <summary>
        /// The selected feed URL is stored first because BindResultsTable and BeginRequest both
        /// read the location from CurrentLocation rather than from the drop-down.
        /// </summary>
        private void OnRegionSelectionChanged(object sender, EventArgs e)
        {
            try
            {
                CurrentLocation = this.ddlRegionSelection.SelectedValue;
                BindResultsTable();
            }
            catch (Exception x)
            {
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(x, this.GetType());
                TraceProvider.UnregisterTraceProvider();
            }
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Binds the configuration data
        /// </summary>
        private void BindData()
        {
            // Countries load only while the list is empty, so a list that already holds items
            // keeps them together with the user's choice.
            BindDropDownCountries();

            string country = string.Empty;

            // SelectedIndex is -1 for an empty list and 0 for the placeholder, so both count as no
            // country. Assigning a default that is not in the list throws; the exception is
            // swallowed and country stays empty.
            if (ddlCountrySelection.SelectedIndex <= 0)
            {
                try
                {
                    ddlCountrySelection.SelectedValue = this.DefaultCountrySelection;
                    country = ddlCountrySelection.SelectedValue;
                }
                catch
                {}
            }
            else
            {
                country = ddlCountrySelection.SelectedValue;
            }

            // Locations load only for a real country; otherwise the list is emptied so it cannot
            // show another country's locations. Passing false keeps any location items already
            // present.
            if (ddlCountrySelection.SelectedIndex > 0)
            {
                BindDropDown(false, country);
            }
            else
            {
                ddlRegionSelection.Items.Clear();
            }


            try
            {
                // The default location applies only while none is selected, matching item text;
                // for example ' paris ' matches 'PARIS'. The first match is selected and stored as
                // CurrentLocation so BindResultsTable can find it.
                if (ddlRegionSelection.SelectedIndex <= 0)
                {
                    foreach (ListItem item in ddlRegionSelection.Items)
                    {
                        if (item.Text.Trim().ToUpperInvariant().Equals(this.DefaultRegionSelection.Trim().ToUpperInvariant()))
                        {
                            try
                            {
                                this.ddlRegionSelection.SelectedValue = item.Value;
                                this.CurrentLocation = this.ddlRegionSelection.SelectedValue;
                                break;
                            }
                            catch
                            { }

                        }
                    }
                }

                // A selected location binds or fetches the forecast; with no selection the table
                // is hidden.
                if (ddlRegionSelection.SelectedIndex > 0)
                {
                    BindResultsTable();
                }
                else
                {
                    SetDisplayState(false);
                }
            }
            catch
            {}

            // Returns when a stored location exists, is still in the list and is not the
            // placeholder. Otherwise the no-selection message is shown, and ReportError also hides
            // the table; on an empty list FindByValue returns null, so this branch is taken.
            if (!string.IsNullOrEmpty(CurrentLocation) && ddlRegionSelection.Items.FindByValue(CurrentLocation) != null && 
                ddlRegionSelection.SelectedIndex != 0)
            {
                return;
            }
            else
            {
                ReportError(null, Utilities.GetLocalizedString("WebPart_msg_NoSelection"));
            }
        }

        /// <summary>
        /// Fills the country list with distinct Country values from the locations list and then
        /// adds the placeholder.
        /// </summary>
        private void BindDropDownCountries()
        {
            if (this.ddlCountrySelection.Items.Count > 0)
            {
                return;
            }

            // Combines WebUrl and ListGuid so that different list configurations get separate
            // cache entries.
            string cacheKeyCountries = "Country selection items: " + this.WebUrl + this.ListGuid;
            SPListItemCollection items = null;
            try
            {
                

                this.WebUrl = string.IsNullOrEmpty(this.WebUrl) ? "" : this.WebUrl;
                using (SPWeb web = SPContext.Current.Site.OpenWeb(this.WebUrl))
                {
                    
                    // The query is built from the default view of the list found by its localized
                    // title, then run against the ListGuid list if one is set. If the title lookup
                    // fails, the outer catch reports LocationNotFound.
                    SPList list = web.Lists[Utilities.GetLocalizedString("List_Title")];
                    SPView view = list.DefaultView;
                    SPQuery query = new SPQuery(view);
                    
                    // Up to 10000 rows, sorted by Country and carrying only the Country field,
                    // which is all the distinct step needs.
                    query.RowLimit = 10000;
                    query.Query = "<OrderBy><FieldRef Name='Country' /></OrderBy>";
                    query.ViewFields = "<FieldRef Name='Country'/>";

                    if (string.IsNullOrEmpty(this.ListGuid))
                    {
                        items  = list.GetItems(query);
                    }
                    else
                    {
                        items = web.Lists[new Guid(this.ListGuid)].GetItems(query);
                    }

                    // With no rows the method returns before the placeholder step, leaving the
                    // country list empty, so BindData clears the location list.
                    if (items == null || items.Count == 0)
                    {
                        return;
                    }

                    try
                    {
                        DataTable dataTable = items.GetDataTable();

                        // ToTable with distinct set to true keeps one row per Country value; for
                        // example, rows France, France, Spain give France and Spain.
                        DataTable uniqueValues =
                                        dataTable.DefaultView.ToTable("CountryValues", true, new String[] { "Country" });

                        this.ddlCountrySelection.DataSource = uniqueValues;
                        this.ddlCountrySelection.DataTextField = "Country";

                        // The value equals the text, so SelectedValue is the country name that
                        // BindDropDown uses in its query.
                        this.ddlCountrySelection.DataValueField = "Country";

                        this.ddlCountrySelection.DataBind();

                        this.Page.Cache.Insert(cacheKeyCountries, items);
                    }
                    catch (Exception x)
                    {
                        ReportError(x, Utilities.GetLocalizedString("WebPart_msg_LocationsInvalidData"));
                    }
                }

            }
            catch (Exception ex)
            {
                ReportError(ex, Utilities.GetLocalizedString("WebPart_msg_LocationNotFound"));
            }

            // The placeholder goes in after binding, with an empty value, and only when some
            // countries were bound.
            if (ddlCountrySelection.Items.Count > 0)
            {
                ddlCountrySelection.Items.Insert(0, new ListItem(Utilities.GetLocalizedString("Webpart_Ddl_Country_DefaultItem"), string.Empty));
            }
        }

        /// <summary>
        /// Binds the drop down
        /// </summary>
        private void BindDropDown(bool rebind, string country)
        {
            // Without rebind, existing items are kept; the country change handler passes true to
            // replace them.
            if (ddlRegionSelection.Items.Count > 0 && !rebind)
            {
                return;
            }

           
            if (!string.IsNullOrEmpty(country))
            {
                string cacheKeyItems = "Weather feed list items: " + this.WebUrl + this.ListGuid;
                SPListItemCollection locations = null;

                try
                {
                    this.WebUrl = string.IsNullOrEmpty(this.WebUrl) ? "" : this.WebUrl;
                    // Escape turns XML-special characters into entities, so a name such as 'A & B'
                    // becomes 'A &amp; B' and the CAML stays well formed.
                    string caml =
                    string.Format(
                    @"
                                          <Where>
                                           <Eq>
                                            <FieldRef Name='Country'/>
                                            <Value Type='Text'>{0}</Value>
                                           </Eq>
                                          </Where>
                                         ", System.Security.SecurityElement.Escape(country));


                    var query = new SPQuery();
                    query.Query = caml;

                    
                    
                    using (SPWeb web = SPContext.Current.Site.OpenWeb(this.WebUrl))
                    {
                        // Uses the list with the localized title when no ListGuid is set, and
                        // otherwise the list with that id.
                        if (string.IsNullOrEmpty(this.ListGuid))
                        {
                            if (!string.IsNullOrEmpty(country))
                            {
                                locations = web.Lists[Utilities.GetLocalizedString("List_Title")].GetItems(query);
                            }
                            else
                            {
                                locations = web.Lists[Utilities.GetLocalizedString("List_Title")].Items;
                            }


                        }
                        else if (!string.IsNullOrEmpty(country))
                        {
                            locations = web.Lists[new Guid(this.ListGuid)].GetItems(query);
                        }
                        else
                        { 
                            locations = web.Lists[new Guid(this.ListGuid)].Items;
                        }

                        // With no matching rows the method returns before clearing, so the
                        // location list is left as it was and no placeholder is inserted.
                        if (locations == null || locations.Count == 0)
                        {
                            return;
                        }

                        try
                        {

                            // Cleared only once the query has returned rows, then refilled.
                            ddlRegionSelection.Items.Clear();
                    
                            foreach (SPListItem item in locations)
                            {

                                // The column name comes from the resources for LCID 1033 whatever
                                // the page culture. Each item's text is that column and its value
                                // is the RSSLink URL, which later becomes CurrentLocation and the
                                // request URL; a null column value throws on ToString and is
                                // reported as LocationsInvalidData.
                                var culture = new System.Globalization.CultureInfo(1033);

                                string displayText = item[Utilities.GetLocalizedString("WebPart_ListCol_DisplayText", culture)].ToString();
                        
                                ddlRegionSelection.Items.Add(new ListItem(displayText, (string)item["RSSLink"]));
                    
                            
                            }

                            this.Page.Cache.Insert(cacheKeyItems, locations);
                    
                        }
                        catch (Exception ex)
                        {
                            ReportError(ex, Utilities.GetLocalizedString("WebPart_msg_LocationsInvalidData"));
                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    ReportError(ex, Utilities.GetLocalizedString("WebPart_msg_LocationNotFound"));
                }
            }

            // Whenever items remain after the load, the placeholder is inserted at index 0 with an
            // empty value.
            if (ddlRegionSelection.Items.Count > 0)
            {
                ddlRegionSelection.Items.Insert(0, new ListItem(Utilities.GetLocalizedString("Webpart_Ddl_DefaultItem"), string.Empty));
            }
        }

        /// <summary>
        /// Fills in data for the content tables
        /// </summary>
        private void BindResultsTable()
        {
            // A stored location is fetched only if it is also among the current location items, so
            // a cookie value from another country's list is not used.
            if (string.IsNullOrEmpty(CurrentLocation))
            {
                return;
            }

            if (this.ddlRegionSelection.Items.FindByValue(CurrentLocation) == null)
            {
                return;
            }

            // Forecasts are cached per feed URL, so instances showing the same location share one
            // entry.
            string cacheKey = "RSS: " + CurrentLocation;

            if (this.Page.Cache[cacheKey] != null)
            {
                // The as cast yields null for any other cached type, and Bind3DayForecast ignores
                // a null document.
                Bind3DayForecast(this.Page.Cache[cacheKey] as XmlDocument);
            }
            else
            {
                // Otherwise an async task is registered that the page runs later in its lifecycle.
                // It calls OnRequestCompleted with the response, or OnRequestTimeout when the
                // page's async timeout passes, and the last argument lets it run in parallel with
                // other registered tasks.
                this.Page.RegisterAsyncTask(new PageAsyncTask(new BeginEventHandler(this.BeginRequest), new EndEventHandler(this.OnRequestCompleted), new EndEventHandler(this.OnRequestTimeout), true));
            }
        }

        /// <summary>
        /// Reports the error.
        /// </summary>
        /// <param name="ex">The x.</param>
        /// <param name="friendlyError">The friendly error.</param>
        private void ReportError(Exception ex, string friendlyError)
        {
            // Hides the forecast first, so every reported error replaces the table with the
            // message.
            SetDisplayState(false);

            StringBuilder message = new StringBuilder();
            message.Append("<p>").Append(friendlyError).Append("</p>");

            // Exception details go inside an HTML comment, where they appear in the page source
            // but not on screen.
            if (ex != null)
            {
                message.Append("<!--").AppendLine(friendlyError).
                        
                        Append("Exception: ").AppendLine(ex.Message).
                        Append("Stack trace: ").AppendLine(ex.StackTrace).
                        Append("Source: ").AppendLine(ex.Source).
                    Append("-->");
            }

            this.Message.Text = message.ToString();
        }

        /// <summary>
        /// Sets the display state.
        /// </summary>
        /// <param name="showTable">if set to <c>true</c> [show table].</param>
        private void SetDisplayState(bool showTable)
        {
            this.MaxTempContainer.Visible 
                = this.MinTempContainer.Visible 
                    = this.PrecipContainer.Visible 
                        = showTable;

            this.lblDayOneName.Visible 
                = this.lblDayTwoName.Visible
                    = this.lblDayThreeName.Visible = showTable;

            this.imgDayOneConditionSymbol.Visible 
                = this.imgDayTwoConditionSymbol.Visible 
                    = this.imgDayThreeConditionSymbol.Visible = showTable;

            this.litDayOneConditionSymbol.Visible 
                = this.litDayTwoConditionSymbol.Visible 
                    = this.litDayThreeConditionSymbol.Visible = showTable;

            // Message takes the opposite state of the table, so exactly one of the two is shown.
            this.Message.Visible = !showTable;

            // With the table hidden, the right borders of the title and list cells are removed; an
            // empty style restores the stylesheet's appearance.
            this.TitleCell.Attributes["style"] = showTable ? "" : "border-right:0;";
            this.ListCell.Attributes["style"] = showTable ? "" : "border-right:0;";
        }

        /// <summary>
        /// Sets the properties for the images in the headers
        /// </summary>
        /// <param name="img">The img.</param>
        /// <param name="lit"></param>
        /// <param name="node">The node.</param>
        private void BindDayHeader(Image img, Literal lit, XmlNode node)
        {
            // The img/src, img/alt and img/title elements must all exist; otherwise
            // SelectSingleNode returns null, InnerText throws, and the exception reaches
            // Bind3DayForecast's caller.
            img.ImageUrl = node.SelectSingleNode("img/src").InnerText;
            img.AlternateText = node.SelectSingleNode("img/alt").InnerText;
            img.ToolTip = node.SelectSingleNode("img/title").InnerText;
            // With an empty src the image hides and its title text shows in the literal instead,
            // so after this call exactly one of the two is visible.
            img.Visible = !string.IsNullOrEmpty(img.ImageUrl);
            lit.Text = img.ToolTip;
            lit.Visible = !img.Visible;
        }

        /// <summary>
        /// Parses the temp.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="high">The high.</param>
        /// <param name="low">The low.</param>
        /// <param name="precipitation">The precipitation.</param>
        private void ParseTemp(string data, out double high, out double low, out double precipitation)
        {
            // Zero is returned for any value whose label does not occur in data.
            high = 0d;
            low  = 0d;
            precipitation = 0d;

            
            // Labels come from the localized resources for the culture captured in OnLoad, and a
            // colon is appended to each. They match only when the feed uses the same wording,
            // compared case-insensitively.
            string low_Key = (currentCulture == null) ? Utilities.GetLocalizedString("Webpart_Lo") : Utilities.GetLocalizedString("Webpart_Lo", currentCulture);

            string hi_Key = (currentCulture == null) ? Utilities.GetLocalizedString("Webpart_Hi") : Utilities.GetLocalizedString("Webpart_Hi", currentCulture);
            string precip_Key = (currentCulture == null) ? Utilities.GetLocalizedString("Webpart_Chanceofprecipitation") : Utilities.GetLocalizedString("Webpart_Chanceofprecipitation", currentCulture);

            


            string Lo = low_Key + ":";
            string Hi = hi_Key + ":";
            string POP = precip_Key + ":";


            int start = data.IndexOf(Hi, StringComparison.InvariantCultureIgnoreCase);
            if (start >= 0)
            {
                high = Convert.ToDouble(data.Substring(start + Hi.Length + 1, data.IndexOf('&', start + Hi.Length + 1) - (start + Hi.Length + 1)));
            }

            start = data.IndexOf(Lo, StringComparison.InvariantCultureIgnoreCase);
            if (start >= 0)
            {
                low = Convert.ToDouble(data.Substring(start + Lo.Length + 1, data.IndexOf("&", start + Lo.Length + 1) - (start + Lo.Length + 1)));
            }

            // Precipitation ends at '%'; for example, a label followed by ' 30%' gives 30.
            start = data.IndexOf(POP, StringComparison.InvariantCultureIgnoreCase);
            if (start >= 0)
            {
                precipitation = Convert.ToDouble(data.Substring(start + POP.Length + 1, data.IndexOf("%", start + POP.Length + 1) - (start + POP.Length + 1)));
            }
        }

        /// <summary>
        /// Bind3s the day forecast.
        /// </summary>
        /// <param name="doc">The doc.</param>
        private void Bind3DayForecast(XmlDocument doc)
        {
            // A null or empty document leaves the display as it was.
            if (doc == null || !doc.HasChildNodes)
            {
                return;
            }

            // The table is shown before any day is bound, so a day whose forecast element is
            // missing keeps its earlier label text.
            SetDisplayState(true);

            // XPath positions are 1-based, so forecast[1] is the first forecast element.
            XmlNode dayOneNode = doc.SelectSingleNode("/weatherFeed/forecasts/forecast[1]");
            XmlNode dayTwoNode = doc.SelectSingleNode("/weatherFeed/forecasts/forecast[2]");
            XmlNode dayThreeNode = doc.SelectSingleNode("/weatherFeed/forecasts/forecast[3]");


            double high,
                low,
                chanceOfPrecipitation;

            // &#176; is the degree-sign entity, which the Literals render as °.
            string celsiusTemplate = "{0}&#176;C";
            string fahrenheitTemplate = "{0}&#176;F";


            if (dayOneNode != null)
            {
                string data = dayOneNode.SelectSingleNode("temp").InnerText;
                BindDayHeader(this.imgDayOneConditionSymbol, this.litDayOneConditionSymbol, dayOneNode);

                ParseTemp(data, out high, out low, out chanceOfPrecipitation);

                // The source is treated as Celsius only when the text has the Celsius marker and
                // lacks the Fahrenheit one; any other text, including text with neither marker, is
                // treated as Fahrenheit. Celsius values show as parsed and Fahrenheit through
                // ConvertToFahrenheit, so 20 °C also displays as 68 °F.
                if (data.Contains("&#176;C") && !data.Contains("&#176;F"))
                {
                    // data is as celsius
                    this.lblDayOneMaxTemperatureC.Text = string.Format(celsiusTemplate, high);
                    this.lblDayOneMinTemperatureC.Text = string.Format(celsiusTemplate, low);
                    this.lblDayOneMaxTemperatureF.Text = string.Format(fahrenheitTemplate, ConvertToFahrenheit(high));
                    this.lblDayOneMinTemperatureF.Text = string.Format(fahrenheitTemplate, ConvertToFahrenheit(low));
                }
                else
                {
                    // For Fahrenheit input, Fahrenheit shows as parsed and Celsius is rounded to a
                    // whole number by ConvertToCelsius; for example, 70 °F shows as 21 °C.
                    this.lblDayOneMaxTemperatureC.Text = string.Format(celsiusTemplate, ConvertToCelsius(high));
                    this.lblDayOneMinTemperatureC.Text = string.Format(celsiusTemplate, ConvertToCelsius(low));
                    this.lblDayOneMaxTemperatureF.Text = string.Format(fahrenheitTemplate, high);
                    this.lblDayOneMinTemperatureF.Text = string.Format(fahrenheitTemplate, low);
                }
                // The default ToString is used, so 30 is shown as '30%'.
                this.lblDayOnePrecipChance.Text = chanceOfPrecipitation.ToString() + "%";
                this.lblDayOneName.Text = dayOneNode.SelectSingleNode("day").InnerText;
            }

            // Same steps as for day one, applied to the second forecast element and the day-two
            // controls.
            if (dayTwoNode != null)
            {
                string data = dayTwoNode.SelectSingleNode("temp").InnerText;
                BindDayHeader(this.imgDayTwoConditionSymbol, this.litDayTwoConditionSymbol, dayTwoNode);

                ParseTemp(data, out high, out low, out chanceOfPrecipitation);

                if (data.Contains("&#176;C") && !data.Contains("&#176;F"))
                {
                    // data is as celsius
                    this.lblDayTwoMaxTemperatureC.Text = string.Format(celsiusTemplate, high);
                    this.lblDayTwoMinTemperatureC.Text = string.Format(celsiusTemplate, low);
                    this.lblDayTwoMaxTemperatureF.Text = string.Format(fahrenheitTemplate, ConvertToFahrenheit(high));
                    this.lblDayTwoMinTemperatureF.Text = string.Format(fahrenheitTemplate, ConvertToFahrenheit(low));
                }
                else
                {
                    this.lblDayTwoMaxTemperatureC.Text = string.Format(celsiusTemplate, ConvertToCelsius(high));
                    this.lblDayTwoMinTemperatureC.Text = string.Format(celsiusTemplate, ConvertToCelsius(low));
                    this.lblDayTwoMaxTemperatureF.Text = string.Format(fahrenheitTemplate, high);
                    this.lblDayTwoMinTemperatureF.Text = string.Format(fahrenheitTemplate, low);
                }
                this.lblDayTwoPrecipChance.Text = chanceOfPrecipitation.ToString() + "%";
                this.lblDayTwoName.Text = dayTwoNode.SelectSingleNode("day").InnerText;
            }

            // Same steps as for day one, applied to the third forecast element and the day-three
            // controls.
            if (dayThreeNode != null)
            {
                string data = dayThreeNode.SelectSingleNode("temp").InnerText;
                BindDayHeader(this.imgDayThreeConditionSymbol, this.litDayThreeConditionSymbol, dayThreeNode);

                ParseTemp(data, out high, out low, out chanceOfPrecipitation);


                if (data.Contains("&#176;C") && !data.Contains("&#176;F"))
                {
                    // data is as celsius
                    this.lblDayThreeMaxTemperatureC.Text = string.Format(celsiusTemplate, high);
                    this.lblDayThreeMinTemperatureC.Text = string.Format(celsiusTemplate, low);
                    this.lblDayThreeMaxTemperatureF.Text = string.Format(fahrenheitTemplate, ConvertToFahrenheit(high));
                    this.lblDayThreeMinTemperatureF.Text = string.Format(fahrenheitTemplate, ConvertToFahrenheit(low));
                }
                else
                {
                    this.lblDayThreeMaxTemperatureC.Text = string.Format(celsiusTemplate, ConvertToCelsius(high));
                    this.lblDayThreeMinTemperatureC.Text = string.Format(celsiusTemplate, ConvertToCelsius(low));
                    this.lblDayThreeMaxTemperatureF.Text = string.Format(fahrenheitTemplate, high);
                    this.lblDayThreeMinTemperatureF.Text = string.Format(fahrenheitTemplate, low);    }
                this.lblDayThreePrecipChance.Text = chanceOfPrecipitation.ToString() + "%";
                this.lblDayThreeName.Text = dayThreeNode.SelectSingleNode("day").InnerText;
            }
        }

        /// <summary>
        /// Converts celsius temps to fahrenheit
        /// </summary>
        /// <param name="celsius">Celsius temp</param>
        /// <returns>Fahrenheit temp</returns>
        private static double ConvertToFahrenheit(double celsius)
        {
            // 1.8 is 9/5, so 20 gives 68 and -40 gives -40. The result stays a double, so 21.5
            // gives 70.7.
            return (1.8 * celsius) + 32;
        }
        /// <summary>
        /// Converts fahrenheit temps to celsius
        /// </summary>
        /// <param name="fahrenheit">Fahrenheit temp</param>
        /// <returns>Celsius temp</returns>
        private static int ConvertToCelsius(double fahrenheit)
        {
            // 0.5555555555555556 is 5/9, and Convert.ToInt32 rounds to the nearest integer. For
            // example, 70 gives 21.11, which becomes 21, and 33 gives 0.56, which becomes 1.
            return Convert.ToInt32(0.5555555555555556 * (fahrenheit - 32));
        }

        #endregion



        #region Async Data Request

        private IAsyncResult BeginRequest(object sender, EventArgs e, AsyncCallback cb, object data)
        {
            // The request is kept in the field so OnRequestCompleted can end the same one. A
            // stored value that is not a valid URI makes WebRequest.Create throw.
            request = WebRequest.Create(CurrentLocation);
            request.Timeout = 20000; // 20 seconds

            return request.BeginGetResponse(cb, data);
        }

        private void OnRequestCompleted(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                return;
            }
            

            try
            {
                XmlDocument doc;
                // The reader is built on the response stream and conversion finishes inside the
                // using block, before the response is disposed.
                using (WebResponse response = request.EndGetResponse(asyncResult))
                {
                    System.IO.Stream responseStream = response.GetResponseStream();
                    XmlTextReader reader = new XmlTextReader(responseStream);
                    // A null XmlResolver stops the reader from resolving external entities or DTDs
                    // that the feed references.
                    reader.XmlResolver = null;
                    // Bind3DayForecast reads the returned document by its
                    // weatherFeed/forecasts/forecast paths.
                    doc = MsnWeatherRssHelper.ConvertRssToXml(reader);
                }

                // Cached for 30 minutes from now with no sliding renewal, under the same 'RSS: '
                // key that BindResultsTable checks, so requests in that window skip the web call.
                this.Page.Cache.Insert("RSS: " + CurrentLocation, doc, null, DateTime.Now.AddMinutes(30), Cache.NoSlidingExpiration);
                Bind3DayForecast(doc);
            }
            catch (Exception ex)
            {
                // Any failure, including a parse error from ParseTemp or a missing element, is
                // shown as the web-service message.
                ReportError(ex, Utilities.GetLocalizedString("WebPart_msg_IssueWithWebService"));
            }
        }

        private void OnRequestTimeout(IAsyncResult asyncResult)
        {
            // Shows the timeout message in place of the table.
            ReportError(null, Utilities.GetLocalizedString("WebPart_msg_IssueWithWebServiceTimeOut"));
        }

        #endregion




        /// <summary>
        /// ASCX user control path
        /// </summary>
        protected override string UserControlPath
        {
            get
            {
                // Path of the .ascx that the base class loads: the layouts folder constant
                // followed by the control's file name, both taken from resources.
                return Resources.Constant_LayoutsFolder + Resources.WeatherStationWebPart_WebPartASCXName;
            }
        }

        /// <summary>
        /// This method instantiates all of the Form UI and adds them to the Control Collection of the WebPart.
        /// IMPORTANT: It is assumed that the UserControl (This object) is initialized and available to get references to controls from within the UserControl.FindControl() method. 
        /// If the UserControl is not instantiated, all UserControl methods and FindControl will fail.
        /// Controls must be added to the WebPart in this method!
        /// </summary>
        protected override void InstantiateFormControls()
        {
            // Adds the stylesheet link to the page head, then resolves the control references. On
            // any failure the remaining fields stay null and only a trace entry is written.
            try
            {
                // Page.Header is null unless the page has a server-side head element, in which
                // case this add throws into the catch.
                this.Page.Header.Controls.Add(new Literal()
                                                                {
                                                                    Text =
                                                                        @"<link href=""" +
                                                                        Resources.Constant_LayoutsFolder +
                                                                        @"WeatherStationWebPart.css"" type=""text/css"" rel=""stylesheet""/>"
                                                                });

                this.TitleCell = this.Form.FindControl("TitleCell") as HtmlTableCell;
                this.lblDayOneName = this.Form.FindControl("lblDayOneName") as Literal;
                this.lblDayTwoName = this.Form.FindControl("lblDayTwoName") as Literal;
                this.lblDayThreeName = this.Form.FindControl("lblDayThreeName") as Literal;
                this.imgDayOneConditionSymbol = this.Form.FindControl("imgDayOneConditionSymbol") as Image;
                this.imgDayTwoConditionSymbol = this.Form.FindControl("imgDayTwoConditionSymbol") as Image;
                this.imgDayThreeConditionSymbol = this.Form.FindControl("imgDayThreeConditionSymbol") as Image;
                this.litDayOneConditionSymbol = this.Form.FindControl("litDayOneConditionSymbol") as Literal;
                this.litDayTwoConditionSymbol = this.Form.FindControl("litDayTwoConditionSymbol") as Literal;
                this.litDayThreeConditionSymbol = this.Form.FindControl("litDayThreeConditionSymbol") as Literal;

                this.MaxTempContainer = this.Form.FindControl("MaxTempContainer") as HtmlTableRow;
                // Temperature labels are looked up inside their row, so if the row is missing,
                // FindControl on null throws.
                this.lblDayOneMaxTemperatureC = this.MaxTempContainer.FindControl("lblDayOneMaxTemperatureC") as Literal;
                this.lblDayOneMaxTemperatureF = this.MaxTempContainer.FindControl("lblDayOneMaxTemperatureF") as Literal;
                this.lblDayTwoMaxTemperatureC = this.MaxTempContainer.FindControl("lblDayTwoMaxTemperatureC") as Literal;
                this.lblDayTwoMaxTemperatureF = this.MaxTempContainer.FindControl("lblDayTwoMaxTemperatureF") as Literal;
                this.lblDayThreeMaxTemperatureC = this.MaxTempContainer.FindControl("lblDayThreeMaxTemperatureC") as Literal;
                this.lblDayThreeMaxTemperatureF = this.MaxTempContainer.FindControl("lblDayThreeMaxTemperatureF") as Literal;

                this.MinTempContainer = this.Form.FindControl("MinTempContainer") as HtmlTableRow;
                this.lblDayOneMinTemperatureC = this.MinTempContainer.FindControl("lblDayOneMinTemperatureC") as Literal;
                this.lblDayOneMinTemperatureF = this.MinTempContainer.FindControl("lblDayOneMinTemperatureF") as Literal;
                this.lblDayTwoMinTemperatureC = this.MinTempContainer.FindControl("lblDayTwoMinTemperatureC") as Literal;
                this.lblDayTwoMinTemperatureF = this.MinTempContainer.FindControl("lblDayTwoMinTemperatureF") as Literal;
                this.lblDayThreeMinTemperatureC = this.MinTempContainer.FindControl("lblDayThreeMinTemperatureC") as Literal;
                this.lblDayThreeMinTemperatureF = this.MinTempContainer.FindControl("lblDayThreeMinTemperatureF") as Literal;

                this.PrecipContainer = this.Form.FindControl("PrecipContainer") as HtmlTableRow;
                this.lblDayOnePrecipChance = this.PrecipContainer.FindControl("lblDayOnePrecipChance") as Literal;
                this.lblDayTwoPrecipChance = this.PrecipContainer.FindControl("lblDayTwoPrecipChance") as Literal;
                this.lblDayThreePrecipChance = this.PrecipContainer.FindControl("lblDayThreePrecipChance") as Literal;

                this.ListCell = this.Form.FindControl("ListCell") as HtmlTableCell;
                // Both drop-downs and Message are found inside ListCell.
                this.ddlRegionSelection = this.ListCell.FindControl("ddlRegionSelection") as DropDownList;
                this.ddlCountrySelection = this.ListCell.FindControl("ddlCountrySelection") as DropDownList;
                this.Message = this.ListCell.FindControl("Message") as Literal;

                // Handlers are attached only to the drop-downs that were found.
                if (ddlCountrySelection != null)
                {
                    ddlCountrySelection.SelectedIndexChanged += new EventHandler(ddlCountrySelection_SelectedIndexChanged);
                }
                if (ddlRegionSelection != null)
                {
                    this.ddlRegionSelection.SelectedIndexChanged += new EventHandler(this.OnRegionSelectionChanged);
                }
            }
            catch (Exception)
            {
                TraceProvider.RegisterTraceProvider();
                // The exception itself is not written; only a fixed high-severity message is
                // traced.
                TraceProvider.WriteTrace(TraceSeverity.High, "Could not convert verified time.", this.GetType());
                TraceProvider.UnregisterTraceProvider();
            }
        }

        void ddlCountrySelection_SelectedIndexChanged(object sender, EventArgs e)
        {

            // A real country reloads its locations with rebind set to true, replacing the old
            // items; choosing the placeholder clears the location list.
            if (ddlCountrySelection.SelectedIndex > 0)
            {
                BindDropDown(true, ddlCountrySelection.SelectedValue);
            }
            else
            {
                ddlRegionSelection.Items.Clear();
            }

            
            // After a country change no location is selected, so the table is hidden and the
            // no-selection message appears. CurrentLocation keeps its old value until a location
            // is picked.
            SetDisplayState(false);
            ReportError(null, Utilities.GetLocalizedString("WebPart_msg_NoSelection"));
            
        }

        /// <summary>
        /// Supplies the tool part that edits WebUrl, ListGuid and the two default selections.
        /// </summary>
        public override EditorPartCollection CreateEditorParts()
        {


            try 
            {
                // With no list chosen, defaults to the list with the localized title in the site's
                // root web and records that web's URL; a missing list throws and falls to the
                // catch.
                if(string.IsNullOrEmpty(ListGuid)) 
                {
                    SPList list = SPContext.Current.Site.RootWeb.Lists[Utilities.GetLocalizedString("List_Title")];
                    ListGuid = list.ID.ToString();    
                    WebUrl = SPContext.Current.Site.RootWeb.ServerRelativeUrl;
                }

                // The current values are passed to the tool part, which gets a fixed ID.
                return new EditorPartCollection(new EditorPart[] { new BraleTo.SharePoint.WeatherStation.ToolParts.WeatherStationToolPart(WebUrl, ListGuid, DefaultCountrySelection, DefaultRegionSelection) { ID = "WeatherStationToolPart" }});
                
            }
            catch (Exception)
            {
                TraceProvider.RegisterTraceProvider();
                TraceProvider.WriteTrace(TraceSeverity.High, "Could not convert verified time.", this.GetType());
                TraceProvider.UnregisterTraceProvider();
                // On failure the base class's editor parts are returned, so the editor still
                // opens.
                return base.CreateEditorParts();
            }
         

        }
    }
}
