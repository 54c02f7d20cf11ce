// Stand-in of SharePoint's object model (Microsoft.SharePoint.WebPartPages), not SharePoint itself:
// the web part base class, and the web part page with its tool pane and web part store.
namespace Microsoft.SharePoint.WebPartPages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;

    /// <summary>
    /// Base of SharePoint's web parts. Mono's System.Web web part has no CreateEditorParts, so it is
    /// declared here, where the tool pane calls it.
    /// </summary>
    public abstract class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        /// <summary>
        /// Creates the editor parts of the tool pane.
        /// </summary>
        /// <returns>The editor parts.</returns>
        public new virtual EditorPartCollection CreateEditorParts()
        {
            return new EditorPartCollection();
        }
    }

    /// <summary>
    /// A page holding web parts in its markup. The public read/write properties that a web part
    /// declares are kept per page and web part ID when its tool pane applies changes, and are given
    /// back to the web part each time the page builds it. The query ?ToolPaneView=2&amp;WebPartID=ID
    /// opens the tool pane of web part ID.
    /// </summary>
    public class WebPartPage : Page
    {
        private static readonly Dictionary<string, Dictionary<string, object>> Store = new Dictionary<string, Dictionary<string, object>>();

        private readonly List<ManualResetEvent> taskEnds = new List<ManualResetEvent>();

        private WebPart editedPart;

        private EditorPartCollection editorParts;

        private Label toolPaneMessage;

        /// <summary>
        /// Gives the kept properties back to the web parts and builds the tool pane.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            var parts = FindWebParts(this).ToList();
            foreach (var part in parts)
            {
                Dictionary<string, object> values;
                lock (Store)
                {
                    if (!Store.TryGetValue(this.StoreKey(part), out values))
                    {
                        continue;
                    }
                }

                foreach (var property in StoredProperties(part))
                {
                    property.SetValue(part, values[property.Name], null);
                }
            }

            if (this.Request.QueryString["ToolPaneView"] == "2")
            {
                this.CreateToolPane(parts.First(part => part.ID == this.Request.QueryString["WebPartID"]));
            }
        }

        /// <summary>
        /// Fills the editor parts from the web part when the tool pane opens.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (this.editorParts != null && !this.IsPostBack)
            {
                foreach (EditorPart editorPart in this.editorParts)
                {
                    editorPart.SyncChanges();
                }
            }
        }

        /// <summary>
        /// Makes each asynchronous task the web parts registered signal when its end (or timeout)
        /// handler has returned. Mono's Page goes on as soon as a task's operation completes, while
        /// the end handler may still run on another thread; the page then waits for the signals
        /// before it renders, as ASP.NET on .NET does.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (this.editorParts != null)
            {
                ClearCachedClientIds(this.Form.FindControl("ToolPane"));
            }

            var registered = typeof(Page).GetField("serialTasks", BindingFlags.NonPublic | BindingFlags.Instance);
            var tasks = (List<PageAsyncTask>)registered.GetValue(this);
            if (tasks != null)
            {
                registered.SetValue(this, tasks.Select(this.SignalEnd).ToList());
            }
        }

        /// <summary>
        /// Waits until the end handlers of the asynchronous tasks have returned.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnPreRenderComplete(EventArgs e)
        {
            foreach (var ended in this.taskEnds)
            {
                ended.WaitOne(this.AsyncTimeout);
            }

            base.OnPreRenderComplete(e);
        }

        private static IEnumerable<WebPart> FindWebParts(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(child => child is WebPart ? new[] { (WebPart)child } : FindWebParts(child));
        }

        /// <summary>
        /// Lets the controls of the tool pane compute their client ids again. Mono keeps the id a
        /// control computed before it was added to its naming container (.NET computes it again), so
        /// an editor part's script would not find its text box.
        /// </summary>
        private static void ClearCachedClientIds(Control control)
        {
            typeof(Control).GetMethod("ClearCachedClientID", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, null);
            foreach (Control child in control.Controls)
            {
                ClearCachedClientIds(child);
            }
        }

        private static IEnumerable<PropertyInfo> StoredProperties(WebPart part)
        {
            for (var type = part.GetType(); type != typeof(WebPart); type = type.BaseType)
            {
                foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(item => item.CanRead && item.CanWrite))
                {
                    yield return property;
                }
            }
        }

        private PageAsyncTask SignalEnd(PageAsyncTask task)
        {
            var ended = new ManualResetEvent(false);
            this.taskEnds.Add(ended);
            Func<EndEventHandler, EndEventHandler> signal = handler => result =>
            {
                try
                {
                    handler(result);
                }
                finally
                {
                    ended.Set();
                }
            };
            return new PageAsyncTask(task.BeginHandler, signal(task.EndHandler), signal(task.TimeoutHandler), task.State, task.ExecuteInParallel);
        }

        private string StoreKey(WebPart part)
        {
            return this.AppRelativeVirtualPath + "|" + part.ID;
        }

        private void CreateToolPane(WebPart part)
        {
            this.editedPart = part;
            this.editorParts = part.CreateEditorParts() ?? new EditorPartCollection();
            var pane = new Panel { ID = "ToolPane" };
            this.Form.Controls.Add(pane);
            foreach (EditorPart editorPart in this.editorParts)
            {
                // EditorPart.WebPartToEdit has no setter; Mono keeps it in a private field.
                typeof(EditorPart).GetField("webPartToEdit", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(editorPart, part);
                pane.Controls.Add(editorPart);
            }

            this.toolPaneMessage = new Label { ID = "ToolPaneMessage", CssClass = "ms-error" };
            var ok = new Button { ID = "OK", Text = "OK" };
            ok.Click += this.OnToolPaneOk;
            var cancel = new Button { ID = "Cancel", Text = "Cancel" };
            cancel.Click += (sender, args) => this.Response.Redirect(this.Request.Path);
            pane.Controls.Add(this.toolPaneMessage);
            pane.Controls.Add(ok);
            pane.Controls.Add(cancel);
        }

        /// <summary>
        /// Applies the editor parts' changes and keeps the web part's properties; an error is shown
        /// in the tool pane and nothing is kept.
        /// </summary>
        private void OnToolPaneOk(object sender, EventArgs e)
        {
            try
            {
                if (this.editorParts.Cast<EditorPart>().Any(editorPart => !editorPart.ApplyChanges()))
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                this.toolPaneMessage.Text = HttpUtility.HtmlEncode(ex.Message);
                return;
            }

            lock (Store)
            {
                Store[this.StoreKey(this.editedPart)] = StoredProperties(this.editedPart).ToDictionary(property => property.Name, property => property.GetValue(this.editedPart, null));
            }

            this.Response.Redirect(this.Request.Path);
        }
    }
}
