/*
 * Provides a web part editor panel where a user picks a SharePoint list and enters a default
 * country and region. A constructor binds List by GUID within a given web. CreateChildControls
 * then builds the list text box with its picker button, the two default text boxes and a logo, and
 * emits client script seeded with the bound list's ID. SyncChanges writes the bound list into the
 * text box as its web's server-relative URL plus its title, and ApplyChanges parses that same form
 * to rebind List by title. Both ApplyChanges and SyncChanges read and write the fields holding the
 * default country and region.
 */
#region Using Directives
using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using BraleTo.SharePoint.WeatherStation.Properties;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
#endregion
namespace BraleTo.SharePoint.WeatherStation.ToolParts
{
    internal class ListChoiceEditorPart<T> : EditorPartBase<T>
    {
        /// <summary>
        /// Holds the list path typed or picked by the user, in the form web-URL/list-title; it is
        /// created in CreateListPicker, so it is null until child controls exist.
        /// </summary>
        TextBox listTextBox;
        /// <summary>
        /// Label shown for the list picker panel in the tool pane.
        /// </summary>
        readonly string title;
        TextBox txtDefaultCountry;
        TextBox txtDefaultRegion;
        /// <summary>
        /// Set by the second constructor or taken from the text boxes in ApplyChanges; while null,
        /// SyncChanges leaves the matching text box as it is.
        /// </summary>
        string defaultCountry;
        string defaultRegion;

        public ListChoiceEditorPart(string webUrl, string listGuid, string title)
        {
            this.title = title;
            // Binds the list by GUID in the given web. If the id is no GUID, or the lookup throws
            // ArgumentException or SPException, List stays null and the part still builds.
            using (var web = SPContext.Current.Site.OpenWeb(webUrl))
            {
                if (web != null)
                {
                    try
                    {
                        List = web.Lists[new Guid(listGuid)];
                    }
                    catch (ArgumentException)
                    {
                        List = null;
                    }
                    catch (SPException)
                    {
                        List = null;
                    }
                    catch (FormatException)
                    {
                        List = null;
                    }
                }
            }
        }

        /// <summary>
        /// Does the same GUID lookup as the three-argument constructor, and also seeds the defaults
        /// that SyncChanges later copies into the text boxes.
        /// </summary>
        public ListChoiceEditorPart(string webUrl, string listGuid, string title, string defaultCountry, string defaultRegion)
        {
            this.title = title;
            this.defaultCountry = defaultCountry;
            this.defaultRegion = defaultRegion;
            using (var web = SPContext.Current.Site.OpenWeb(webUrl))
            {
                if (web != null)
                {
                    try
                    {
                        List = web.Lists[new Guid(listGuid)];
                    }
                    catch (ArgumentException)
                    {
                        List = null;
                    }
                    catch (SPException)
                    {
                        List = null;
                    }
                    catch (FormatException)
                    {
                        List = null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the SP list the property has been bound to.
        /// </summary>
        /// <value>The list.</value>
        public SPList List { get; private set; }

        /// <summary>
        /// Gets or sets the default country.
        /// </summary>
        /// <value>The default country.</value>
        public string DefaultCountry
        {
            get { return defaultCountry; }
            private set { defaultCountry = value; }
        }

        /// <summary>
        /// Gets or sets the default region.
        /// </summary>
        /// <value>The default region.</value>
        public string DefaultRegion
        {
            get { return defaultRegion; }
            private set { defaultRegion = value; }
        }

        /// <summary>
        /// When overridden in a derived class, applies changes made in the editor part to the editor part's source.
        /// </summary>
        /// <returns>true if all changes are successful; otherwise, false.</returns>
        public override bool ApplyChanges()
        {
            // set shared property
            defaultCountry = txtDefaultCountry.Text.Trim();
            // Reads the text boxes directly, so child controls must already exist; the trimmed
            // values replace the stored defaults even when they are empty.
            defaultRegion = txtDefaultRegion.Text.Trim();

            // Splits the text at its last slash: the part before is the web's server-relative URL
            // and the part after is the list title. For "/sites/news/Tasks" the slash is at index
            // 11, giving web "/sites/news" and title "Tasks". "/Tasks" keeps web "/". Text with no
            // slash, or ending in a slash such as "Tasks/", is taken whole as the title in web
            // "/".
            var serverRelativeUrl = "/";
            var listTitle = listTextBox.Text;
            var listNameSeperatorIndex = listTextBox.Text.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
            // a forward seperator was found and it is not the last character in this line
            if (listNameSeperatorIndex >= 0 && (listNameSeperatorIndex + 1) < listTextBox.Text.Length)
            {
                // a seperator at the first position denotes a root level list
                if (listNameSeperatorIndex != 0)
                {
                    serverRelativeUrl = listTextBox.Text.Substring(0, listNameSeperatorIndex);
                }
                listTitle = listTextBox.Text.Substring(listNameSeperatorIndex + 1);
            }

            // If the web or list lookup throws ArgumentException or SPException, List becomes
            // null; the method still returns true either way.
            try
            {
                using (var web = SPContext.Current.Site.OpenWeb(serverRelativeUrl))
                {
                    if (web != null)
                    {
                        List = web.Lists[listTitle];
                    }
                }
            }
            catch (ArgumentException)
            {
                List = null;
            }
            catch (SPException)
            {
                List = null;
            }
            return true;
        }

        /// <summary>
        /// Used by custom editor parts that need to refresh their UI state that may have changed while the view part was acquiring its data and syncing the view state.
        /// </summary>
        public override void SyncChanges()
        {
            // Creates the text boxes first, since the copying below writes into them.
            EnsureChildControls();

            // sync default 
            if (defaultCountry != null)
            {
                txtDefaultCountry.Text = defaultCountry;
            }
            if (defaultRegion != null)
            {
                txtDefaultRegion.Text = defaultRegion;
            }

            // sync list
            if (List != null)
            {
                // Rebuilds the path that ApplyChanges parses: web "/sites/news" with title "Tasks"
                // gives "/sites/news/Tasks", while root web "/" gives "/Tasks" without a doubled
                // slash.
                listTextBox.Text = List.ParentWeb.ServerRelativeUrl;
                if (listTextBox.Text != "/")
                {
                    listTextBox.Text += "/";
                }
                listTextBox.Text += List.Title;
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            // No chrome is drawn around this part.
            ChromeType = PartChromeType.None;

            CreateListPicker();
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Adds the picker script include to the page head each time this part pre-renders.
            this.Page.Header.Controls.Add(new Literal { Text = Resources.ResourcePickerJsInclude });
        }


        private void CreateListPicker()
        {
            listTextBox = new TextBox { Width = new Unit(80, UnitType.Percentage), ID = "ListTextBox" };
            listTextBox.Attributes.Add("style", "margin-top: -10px;");
            var listButtonImg = new System.Web.UI.HtmlControls.HtmlGenericControl("img");
            listButtonImg.Attributes.Add("src", Resources.ToolPickerButtonSrc);
            listButtonImg.Attributes.Add("alt", Utilities.GetLocalizedString("ToolPickerButtonAlt"));
            // Slot 0 of the format gets the part's and text box's client IDs joined by an
            // underscore, and slot 1 gets the current web's server-relative URL; each is encoded
            // as an ECMAScript string literal so it can sit inside the script.
            listButtonImg.Attributes.Add("onclick", string.Format(CultureInfo.InvariantCulture, Resources.ToolPickerButtonOnClick
                                                                  , SPHttpUtility.EcmaScriptStringLiteralEncode(this.ClientID + "_" + listTextBox.ClientID)
                                                                  , SPHttpUtility.EcmaScriptStringLiteralEncode(SPContext.Current.Web.ServerRelativeUrl)));
            listButtonImg.Attributes.Add("style", Resources.ToolPickerButtonStyle);

            txtDefaultCountry = new TextBox { Width = Unit.Percentage(80), ID = "txtDefaultCountry" };
            txtDefaultRegion = new TextBox { Width = Unit.Percentage(80), ID = "txtDefaultRegion" };
            var mainPanel = new Panel();
            mainPanel.Controls.Add(listTextBox);
            mainPanel.Controls.Add(listButtonImg);

            var panel = new Panel();
            panel.Controls.Add(new LiteralControl(Utilities.GetLocalizedString(string.Empty)));
            panel.Controls.Add(mainPanel);
            // The list picker panel is labelled with the title passed to the constructor.
            AddToolPaneControl(title, panel);
            AddToolPaneControl(Utilities.GetLocalizedString("WeatherStationToolPart_DefaultCountry"), txtDefaultCountry);
            AddToolPaneControl(Utilities.GetLocalizedString("WeatherStationToolPart_DefaultRegion"), txtDefaultRegion);

            var img = new Image { ImageUrl = Utilities.GetLocalizedString("WeatherStationToolPart_LogoImageUrl") };
            AddToolPaneControl(string.Empty, img);

            // Runs after a constructor has set List, so the script carries the ID of the list
            // bound at construction.
            AddListControlClientScript();
        }

        private void AddListControlClientScript()
        {
            // A list that failed to bind yields an empty string in place of an ID.
            var encodedDefaultList = List != null ? SPHttpUtility.EcmaScriptStringLiteralEncode(List.ID.ToString()) : string.Empty;

            // Slot 0 gets the encoded list ID and slot 1 the picker script text from the
            // resources.
            this.Controls.Add(new Literal { Text = string.Format(CultureInfo.InvariantCulture, Resources.ResourcePickerStringInitialisation, encodedDefaultList, Resources.OpenPickerJavaScript) });
        }

    }
}
