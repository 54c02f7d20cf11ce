namespace BraleTo.SharePoint.WeatherStation.ToolParts
{
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;

    /// <summary>
    /// Base class for editor tool parts.
    /// </summary>
    /// <typeparam name="T">The associated web part type.</typeparam>
    internal abstract class EditorPartBase<T> : EditorPart
    {
        /// <summary>
        /// The table.
        /// </summary>
        protected Table toolPaneTable;

        /// <summary>
        /// Gets the associated web part.
        /// </summary>
        protected T AssociatedWebPart
        {
            get { 
                // The cast through object lets T be any type; a mismatched web part type throws
                // InvalidCastException on access.
                return (T)(object)WebPartToEdit; 
            }
        }

        /// <summary>
        /// Applies the changes in tool.
        /// </summary>
        /// <returns> <strong>true</strong> if successful. </returns>
        public abstract override bool ApplyChanges();

        /// <summary>
        /// Synchronizes the tool changes.
        /// </summary>
        public abstract override void SyncChanges();

        /// <summary>
        /// Adds the tool pane control.
        /// </summary>
        /// <param name="label">
        /// The label.
        /// </param>
        /// <param name="newControl">
        /// The new control.
        /// </param>
        protected void AddToolPaneControl(string label, Control newControl)
        {
            // Each control gets its own row with a header, body and dotted divider styled by the
            // page CSS classes.
            var tr = new TableRow();
            var tc = new TableCell();

            // Section Header
            tc.Controls.Add(new LiteralControl("<div class=\"UserSectionHead\">"));
            var lblControlName = new Label { Text = label };
            tc.Controls.Add(lblControlName);
            tc.Controls.Add(new LiteralControl("</div>"));

            // Section Body
            tc.Controls.Add(new LiteralControl("<div class=\"UserSectionBody\"><div class=\"UserControlGroup\">"));
            tc.Controls.Add(newControl);
            tc.Controls.Add(new LiteralControl("</div></div>"));
            tc.Controls.Add(new LiteralControl("<div style='width:100%' class='UserDottedLine'></div>"));

            tr.Cells.Add(tc);
            // toolPaneTable exists only after CreateChildControls, so calling this earlier throws
            // NullReferenceException.
            toolPaneTable.Rows.Add(tr);
        }

        /// <summary>
        /// Create the child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            // No chrome, so the editor renders only the table built here.
            ChromeType = PartChromeType.None;

            toolPaneTable = new Table { CellSpacing = 0 };
            toolPaneTable.Attributes.Add("style", "border-width:0px;width:100%;border-collapse:collapse;");
            Controls.Add(toolPaneTable);
        }
    }
}
