// Stand-in of SharePoint's object model (Microsoft.SharePoint), not SharePoint itself: lists, their
// items and files, CAML queries and list templates, kept in memory.
namespace Microsoft.SharePoint
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// The galleries of a web.
    /// </summary>
    public enum SPListTemplateType
    {
        /// <summary>The list template gallery.</summary>
        ListTemplateCatalog = 114
    }

    /// <summary>
    /// Whether an item is a file or a folder.
    /// </summary>
    public enum SPFileSystemObjectType
    {
        /// <summary>A file.</summary>
        File = 0
    }

    /// <summary>
    /// The lists of a web.
    /// </summary>
    public sealed class SPListCollection
    {
        private readonly SPWeb web;

        private readonly List<SPList> lists = new List<SPList>();

        internal SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        /// <summary>
        /// Gets the list with the title; an unknown title throws ArgumentException.
        /// </summary>
        /// <param name="strListName">The title.</param>
        /// <returns>The list.</returns>
        public SPList this[string strListName]
        {
            get
            {
                return this.lists.FirstOrDefault(list => string.Equals(list.Title, strListName, StringComparison.OrdinalIgnoreCase))
                    ?? throw new ArgumentException("There is no list titled '" + strListName + "'.");
            }
        }

        /// <summary>
        /// Gets the list with the id; an unknown id throws SPException.
        /// </summary>
        /// <param name="uniqueID">The id.</param>
        /// <returns>The list.</returns>
        public SPList this[Guid uniqueID]
        {
            get
            {
                return this.lists.FirstOrDefault(list => list.ID == uniqueID) ?? throw new SPException("List does not exist.");
            }
        }

        /// <summary>
        /// Creates a list from a template: the template's fields and rows. A title in use throws
        /// SPException.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="description">The description.</param>
        /// <param name="template">The template.</param>
        /// <returns>The id of the new list.</returns>
        public Guid Add(string title, string description, SPListTemplate template)
        {
            if (this.lists.Any(existing => string.Equals(existing.Title, title, StringComparison.OrdinalIgnoreCase)))
            {
                throw new SPException("A list titled '" + title + "' already exists.");
            }

            var content = XDocument.Load(new MemoryStream(template.Content)).Root;
            var list = new SPList(this.web, title, description, "Lists/" + title, content.Element("Fields").Elements("Field").Select(field => (string)field.Attribute("Name")));
            foreach (var row in content.Element("Rows").Elements("Row"))
            {
                var item = list.AddItem(null);
                foreach (var value in row.Attributes())
                {
                    item[value.Name.LocalName] = value.Value;
                }
            }

            this.lists.Add(list);
            return list.ID;
        }
    }

    /// <summary>
    /// A list.
    /// </summary>
    public sealed class SPList
    {
        private readonly List<SPListItem> items = new List<SPListItem>();

        private int lastItemId;

        internal SPList(SPWeb web, string title, string description, string url, IEnumerable<string> fields)
        {
            this.ID = Guid.NewGuid();
            this.ParentWeb = web;
            this.Title = title;
            this.Description = description;
            this.Fields = fields.ToList();
            this.RootFolder = new SPFolder(this, url);
            this.DefaultView = new SPView();
        }

        /// <summary>
        /// Gets the id.
        /// </summary>
        public Guid ID { get; private set; }

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title { get; private set; }

        internal string Description { get; private set; }

        /// <summary>
        /// Gets the web of the list.
        /// </summary>
        public SPWeb ParentWeb { get; private set; }

        /// <summary>
        /// Gets the root folder.
        /// </summary>
        public SPFolder RootFolder { get; private set; }

        /// <summary>
        /// Gets the default view.
        /// </summary>
        public SPView DefaultView { get; private set; }

        /// <summary>
        /// Gets all items.
        /// </summary>
        public SPListItemCollection Items
        {
            get { return new SPListItemCollection(this.items.ToList(), this.Fields); }
        }

        internal List<string> Fields { get; private set; }

        /// <summary>
        /// Gets the items that the query's Where/Eq conditions select, in the order of its OrderBy,
        /// at most RowLimit of them, with its ViewFields as the fields of GetDataTable.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>The items.</returns>
        public SPListItemCollection GetItems(SPQuery query)
        {
            var caml = XElement.Parse("<Query>" + query.Query + "</Query>");
            IEnumerable<SPListItem> selected = this.items;
            foreach (var condition in caml.Elements("Where").Descendants("Eq"))
            {
                var field = (string)condition.Element("FieldRef").Attribute("Name");
                var value = (string)condition.Element("Value");
                selected = selected.Where(item => string.Equals(Convert.ToString(item[field]), value, StringComparison.OrdinalIgnoreCase));
            }

            foreach (var order in caml.Elements("OrderBy").Elements("FieldRef"))
            {
                var field = (string)order.Attribute("Name");
                selected = "FALSE".Equals((string)order.Attribute("Ascending"), StringComparison.OrdinalIgnoreCase)
                    ? selected.OrderByDescending(item => Convert.ToString(item[field]), StringComparer.CurrentCulture)
                    : selected.OrderBy(item => Convert.ToString(item[field]), StringComparer.CurrentCulture);
            }

            if (query.RowLimit > 0)
            {
                selected = selected.Take((int)query.RowLimit);
            }

            var fields = string.IsNullOrEmpty(query.ViewFields)
                ? this.Fields
                : XElement.Parse("<ViewFields>" + query.ViewFields + "</ViewFields>").Elements("FieldRef").Select(field => (string)field.Attribute("Name")).ToList();
            return new SPListItemCollection(selected.ToList(), fields);
        }

        /// <summary>
        /// Saves the list. The objects in memory are the store, so nothing else is written.
        /// </summary>
        public void Update()
        {
        }

        internal SPListItem AddItem(string url)
        {
            this.lastItemId++;
            var item = new SPListItem(this, url ?? this.RootFolder + "/" + this.lastItemId + "_.000");
            this.items.Add(item);
            return item;
        }

        internal void RemoveItem(SPListItem item)
        {
            this.items.Remove(item);
        }
    }

    /// <summary>
    /// The view of a list.
    /// </summary>
    public sealed class SPView
    {
        internal SPView()
        {
        }
    }

    /// <summary>
    /// A CAML query.
    /// </summary>
    public sealed class SPQuery
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SPQuery"/> class.
        /// </summary>
        public SPQuery()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPQuery"/> class from a view.
        /// </summary>
        /// <param name="view">The view.</param>
        public SPQuery(SPView view)
        {
        }

        /// <summary>
        /// Gets or sets the CAML Where and OrderBy.
        /// </summary>
        public string Query { get; set; }

        /// <summary>
        /// Gets or sets the CAML FieldRef elements of the fields to return.
        /// </summary>
        public string ViewFields { get; set; }

        /// <summary>
        /// Gets or sets the most items to return.
        /// </summary>
        public uint RowLimit { get; set; }
    }

    /// <summary>
    /// Items of a list.
    /// </summary>
    public sealed class SPListItemCollection : IEnumerable
    {
        private readonly List<SPListItem> items;

        private readonly List<string> fields;

        internal SPListItemCollection(List<SPListItem> items, List<string> fields)
        {
            this.items = items;
            this.fields = fields;
        }

        /// <summary>
        /// Gets the number of items.
        /// </summary>
        public int Count
        {
            get { return this.items.Count; }
        }

        /// <summary>
        /// Gets the items as a table with a column per field.
        /// </summary>
        /// <returns>The table.</returns>
        public DataTable GetDataTable()
        {
            var table = new DataTable();
            foreach (var field in this.fields)
            {
                table.Columns.Add(field);
            }

            foreach (var item in this.items)
            {
                table.Rows.Add(this.fields.Select(field => item[field]).ToArray());
            }

            return table;
        }

        /// <summary>
        /// Enumerates the items.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator GetEnumerator()
        {
            return this.items.GetEnumerator();
        }
    }

    /// <summary>
    /// An item of a list.
    /// </summary>
    public sealed class SPListItem
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal SPListItem(SPList list, string url)
        {
            this.ParentList = list;
            this.Url = url;
        }

        /// <summary>
        /// Gets the list.
        /// </summary>
        public SPList ParentList { get; private set; }

        /// <summary>
        /// Gets the site relative URL.
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// Gets whether the item is a file or a folder.
        /// </summary>
        public SPFileSystemObjectType FileSystemObjectType
        {
            get { return SPFileSystemObjectType.File; }
        }

        internal SPFile File { get; set; }

        /// <summary>
        /// Gets or sets the value of a field; a field the list does not have throws ArgumentException.
        /// </summary>
        /// <param name="fieldName">The field.</param>
        /// <returns>The value.</returns>
        public object this[string fieldName]
        {
            get
            {
                object value;
                this.CheckField(fieldName);
                this.values.TryGetValue(fieldName, out value);
                return value;
            }

            set
            {
                this.CheckField(fieldName);
                this.values[fieldName] = value;
            }
        }

        /// <summary>
        /// Saves the item. The objects in memory are the store, so nothing else is written.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// Deletes the item.
        /// </summary>
        public void Delete()
        {
            this.ParentList.RemoveItem(this);
        }

        private void CheckField(string fieldName)
        {
            if (!this.ParentList.Fields.Contains(fieldName))
            {
                throw new ArgumentException("The list has no field " + fieldName + ".");
            }
        }
    }

    /// <summary>
    /// A folder of a list; as a string it is its site relative URL.
    /// </summary>
    public sealed class SPFolder
    {
        internal SPFolder(SPList list, string url)
        {
            this.Url = url;
            this.Files = new SPFileCollection(list, this);
        }

        internal string Url { get; private set; }

        /// <summary>
        /// Gets the files.
        /// </summary>
        public SPFileCollection Files { get; private set; }

        /// <summary>
        /// Returns the site relative URL.
        /// </summary>
        /// <returns>The URL.</returns>
        public override string ToString()
        {
            return this.Url;
        }
    }

    /// <summary>
    /// The files of a folder; each is an item of the list.
    /// </summary>
    public sealed class SPFileCollection
    {
        private readonly SPList list;

        private readonly SPFolder folder;

        internal SPFileCollection(SPList list, SPFolder folder)
        {
            this.list = list;
            this.folder = folder;
        }

        /// <summary>
        /// Gets a file by its name; an unknown name throws ArgumentException.
        /// </summary>
        /// <param name="urlOfFile">The file name.</param>
        /// <returns>The file.</returns>
        public SPFile this[string urlOfFile]
        {
            get
            {
                return this.Find(urlOfFile) ?? throw new ArgumentException("There is no file " + urlOfFile + ".");
            }
        }

        /// <summary>
        /// Adds a file.
        /// </summary>
        /// <param name="urlOfFile">The file name.</param>
        /// <param name="file">The content.</param>
        /// <param name="overwrite">Whether a file of that name is replaced.</param>
        /// <returns>The file.</returns>
        public SPFile Add(string urlOfFile, byte[] file, bool overwrite)
        {
            var existing = this.Find(urlOfFile);
            if (existing != null && !overwrite)
            {
                throw new SPException("A file named " + urlOfFile + " already exists.");
            }

            var item = existing != null ? existing.Item : this.list.AddItem(this.folder + "/" + urlOfFile);
            item.File = new SPFile(item, urlOfFile, file);
            return item.File;
        }

        private SPFile Find(string urlOfFile)
        {
            return this.list.Items.Cast<SPListItem>().Select(item => item.File)
                .FirstOrDefault(file => file != null && string.Equals(file.Name, urlOfFile, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// A file.
    /// </summary>
    public sealed class SPFile
    {
        internal SPFile(SPListItem item, string name, byte[] content)
        {
            this.Item = item;
            this.Name = name;
            this.Content = content;
        }

        /// <summary>
        /// Gets the list item of the file.
        /// </summary>
        public SPListItem Item { get; private set; }

        internal string Name { get; private set; }

        internal byte[] Content { get; private set; }
    }

    /// <summary>
    /// A list template uploaded to the gallery.
    /// </summary>
    public sealed class SPListTemplate
    {
        internal SPListTemplate(string name, byte[] content)
        {
            this.Name = name;
            this.Content = content;
        }

        internal string Name { get; private set; }

        internal byte[] Content { get; private set; }
    }

    /// <summary>
    /// The templates of a list template gallery, by their TemplateTitle.
    /// </summary>
    public sealed class SPListTemplateCollection
    {
        private readonly SPList gallery;

        internal SPListTemplateCollection(SPList gallery)
        {
            this.gallery = gallery;
        }

        /// <summary>
        /// Gets a template by name; an unknown name throws ArgumentException.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The template.</returns>
        public SPListTemplate this[string name]
        {
            get
            {
                var item = this.gallery.Items.Cast<SPListItem>().FirstOrDefault(file => name.Equals(file["TemplateTitle"] as string, StringComparison.OrdinalIgnoreCase));
                if (item == null)
                {
                    throw new ArgumentException("There is no list template named " + name + ".");
                }

                return new SPListTemplate(name, item.File.Content);
            }
        }
    }
}
