// Stand-in for SAP GUI for Windows with its scripting API (SAPFEWSELib) and the Running Object
// Table wrapper (SapROTWr), which are a host program and COM parts that can't be had here: a plain
// in-memory SAP GUI with connections, sessions, frame windows, text fields and table controls.
// The example and tests fill it through its own Add* calls and publish it with
// CSapROTWrapper.Register("SAPGUI", application); FindById resolves real ids; state changes for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SAPFEWSELib
{
    public class GuiComponent
    {
        internal string Segment = "";
        public GuiComponent Parent { get; internal set; }
        public string Id => Parent == null ? "/app" : Parent.Id + "/" + Segment;
        public string Name { get; set; } = "";
        public string Type => GetType().Name;
        /// <summary>The child named by one id segment, e.g. "usr", "ses[0]" or "txtNAME[1,3]".</summary>
        internal virtual GuiComponent Child(string segment) => null;
    }

    /// <summary>Components of a list; ElementAt and Item give the one at an index.</summary>
    public class GuiCollection : GuiComponent
    {
        private readonly Func<List<GuiComponent>> items;
        public GuiCollection(Func<List<GuiComponent>> items) { this.items = items; }
        public int Count => items().Count;
        public int Length => Count;
        public GuiComponent ElementAt(int index) => items()[index];
        public GuiComponent Item(object index) => ElementAt(Convert.ToInt32(index));
    }

    public class GuiComponentCollection : GuiCollection
    {
        public GuiComponentCollection(Func<List<GuiComponent>> items) : base(items) { }
    }

    /// <summary>A container whose children are found by their id segment.</summary>
    public class GuiContainer : GuiComponent
    {
        internal readonly List<GuiComponent> Items = new List<GuiComponent>();
        public GuiComponentCollection Children => new GuiComponentCollection(() => Items.ToList());
        internal override GuiComponent Child(string segment) => Items.FirstOrDefault(c => string.Equals(c.Segment, segment, StringComparison.OrdinalIgnoreCase));
        internal T Add<T>(T child, string segment) where T : GuiComponent
        {
            child.Segment = segment;
            child.Parent = this;
            Items.Add(child);
            return child;
        }
    }

    public class GuiVComponent : GuiContainer
    {
        public virtual string Text { get; set; } = "";
        public string Tooltip { get; set; } = "";
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; } = 100;
        public int Height { get; set; } = 20;
        public int ScreenLeft => Left + ((Parent as GuiVComponent)?.ScreenLeft ?? 0);
        public int ScreenTop => Top + ((Parent as GuiVComponent)?.ScreenTop ?? 0);
    }

    public class GuiApplication : GuiContainer
    {
        public GuiComponentCollection Connections => Children;

        /// <summary>Opens a connection, as SAP Logon does for a system entry.</summary>
        public GuiConnection AddConnection(string connectionString)
        {
            var connection = new GuiConnection { ConnectionString = connectionString, Name = "con" };
            return Add(connection, "con[" + Items.Count + "]");
        }

        /// <summary>Finds a component by its full id, "/app/con[0]/ses[0]/wnd[0]/...".</summary>
        public GuiComponent FindById(string id) => Resolve(this, id.Substring("/app".Length));

        internal static GuiComponent Resolve(GuiComponent from, string path)
        {
            foreach (var segment in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                from = from?.Child(segment);
            }
            return from;
        }
    }

    public class GuiConnection : GuiContainer
    {
        public string ConnectionString { get; set; } = "";
        public GuiComponentCollection Sessions => Children;

        public GuiSession AddSession(GuiSessionInfo info)
        {
            var session = new GuiSession { Info = info, Name = "ses" };
            return Add(session, "ses[" + Items.Count + "]");
        }

        public void CloseConnection() => ((GuiApplication)Parent).Items.Remove(this);
    }

    public class GuiSessionInfo
    {
        public string SystemName { get; set; } = "";
        public string Client { get; set; } = "";
        public string User { get; set; } = "";
        public string Transaction { get; set; } = "";
        public string ApplicationServer { get; set; } = "";
        public string SystemSessionId { get; set; } = "";
        public int SessionNumber { get; set; }
        public string Language { get; set; } = "";
        public string Program { get; set; } = "";
        public int ScreenNumber { get; set; }
    }

    public class GuiSession : GuiContainer
    {
        public GuiSessionInfo Info { get; internal set; }
        public bool Busy { get; set; }

        public GuiFrameWindow AddWindow(string title)
        {
            var window = new GuiFrameWindow { Text = title, Name = "wnd", Width = 800, Height = 600 };
            return Add(window, "wnd[" + Items.Count + "]");
        }
    }

    public class GuiFrameWindow : GuiVComponent
    {
        /// <summary>
        /// Finds a component by a full id ("/app/..."), an id from the session ("wnd[0]/usr/...")
        /// or one relative to this window ("usr/..."); null when none has it.
        /// </summary>
        public GuiComponent FindById(string id, object raise = null)
        {
            id = id.Trim();
            GuiComponent found;
            if (id.StartsWith("/app", StringComparison.OrdinalIgnoreCase))
            {
                GuiComponent root = this;
                while (root.Parent != null) root = root.Parent;
                found = ((GuiApplication)root).FindById(id);
            }
            else if (id.StartsWith("wnd[", StringComparison.OrdinalIgnoreCase)) found = GuiApplication.Resolve(Parent, id);
            else found = GuiApplication.Resolve(this, id);
            return found;
        }

        /// <summary>Adds a text field under a container path such as "usr"; segment "txtNAME".</summary>
        public GuiTextField AddTextField(string container, string segment, string text, int left, int top)
        {
            var field = new GuiTextField { Text = text, Name = segment.Substring(3), Left = left, Top = top };
            return Container(container).Add(field, segment);
        }

        /// <summary>Adds a table control; its cells hold rows[i][column], visibleRows at a time.</summary>
        public GuiTableControl AddTable(string container, string segment, string[] columnTitles, List<string[]> rows, int visibleRows, int left, int top)
        {
            var table = new GuiTableControl(columnTitles, rows, visibleRows) { Name = segment.Substring(3), Left = left, Top = top };
            return Container(container).Add(table, segment);
        }

        private GuiVComponent Container(string path)
        {
            GuiVComponent container = this;
            foreach (var segment in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                container = (GuiVComponent)(container.Child(segment) ?? container.Add(new GuiVComponent { Name = segment, Width = Width, Height = Height }, segment));
            }
            return container;
        }
    }

    public class GuiTextField : GuiVComponent { }

    public class GuiScrollbar
    {
        private int position;
        internal Action Moved;
        public int Minimum { get; set; }
        public int Maximum { get; set; }
        public int PageSize { get; set; }
        public int Position
        {
            get => position;
            set { position = Math.Max(Minimum, Math.Min(Maximum, value)); Moved?.Invoke(); }
        }
    }

    /// <summary>
    /// A table control over a list of rows: Rows, Columns, GetCell and Children address the
    /// visible rows from VerticalScrollbar.Position on; a cell reads and writes its data row.
    /// </summary>
    public class GuiTableControl : GuiVComponent
    {
        internal readonly string[] Titles;
        internal readonly List<string[]> Data;
        internal readonly HashSet<int> SelectedRows = new HashSet<int>();

        public GuiTableControl(string[] columnTitles, List<string[]> rows, int visibleRows)
        {
            Titles = columnTitles;
            Data = rows;
            VisibleRowCount = visibleRows;
            Height = 20 * (visibleRows + 1);
            Width = 120 * columnTitles.Length;
            VerticalScrollbar = new GuiScrollbar { Maximum = Math.Max(0, rows.Count - 1), PageSize = visibleRows };
            HorizontalScrollbar = new GuiScrollbar { Maximum = Math.Max(0, columnTitles.Length - 1), PageSize = columnTitles.Length };
        }

        public int RowCount => Data.Count;
        public int VisibleRowCount { get; }
        public GuiScrollbar VerticalScrollbar { get; }
        public GuiScrollbar HorizontalScrollbar { get; }
        public override string Text { get => Name; set { } }

        private int Visible => Math.Max(0, Math.Min(VisibleRowCount, Data.Count - VerticalScrollbar.Position));

        public GuiCollection Columns => new GuiCollection(() => Enumerable.Range(0, Titles.Length)
            .Select(c => (GuiComponent)new GuiTableColumn(Titles[c], () => Enumerable.Range(0, Visible).Select(r => (GuiComponent)GetCell(r, c)).ToList()) { Parent = this }).ToList());

        public GuiCollection Rows => new GuiCollection(() => Enumerable.Range(0, Visible)
            .Select(r => (GuiComponent)new GuiTableRow(this, VerticalScrollbar.Position + r, () => Enumerable.Range(0, Titles.Length).Select(c => (GuiComponent)GetCell(r, c)).ToList()) { Parent = this }).ToList());

        /// <summary>The cell of the visible row and column; the row counts from the scroll position.</summary>
        public GuiTableCell GetCell(int row, int column)
        {
            if (row < 0 || row >= Visible || column < 0 || column >= Titles.Length) throw new ArgumentOutOfRangeException(nameof(row));
            return new GuiTableCell(this, column, row);
        }

        private List<GuiComponent> VisibleCells() =>
            Enumerable.Range(0, Visible).SelectMany(r => Enumerable.Range(0, Titles.Length).Select(c => (GuiComponent)GetCell(r, c))).ToList();

        internal override GuiComponent Child(string segment) =>
            VisibleCells().FirstOrDefault(c => string.Equals(c.Segment, segment, StringComparison.OrdinalIgnoreCase));

        public new GuiComponentCollection Children => new GuiComponentCollection(VisibleCells);
    }

    public class GuiTableCell : GuiTextField
    {
        private readonly GuiTableControl table;
        private readonly int column;
        private readonly int row;

        internal GuiTableCell(GuiTableControl table, int column, int row)
        {
            this.table = table;
            this.column = column;
            this.row = row;
            Parent = table;
            Name = table.Titles[column];
            Segment = "txt" + Name + "[" + column + "," + row + "]";
            Width = 120;
            Left = 120 * column;
            Top = 20 * (row + 1);
        }

        private string[] DataRow => table.Data[table.VerticalScrollbar.Position + row];

        public override string Text
        {
            get => DataRow[column] ?? "";
            set => DataRow[column] = value;
        }

        public string Value { get => Text; set => Text = value; }

        public bool Selected
        {
            get => table.SelectedRows.Contains(table.VerticalScrollbar.Position + row);
            set { if (value) table.SelectedRows.Add(table.VerticalScrollbar.Position + row); else table.SelectedRows.Remove(table.VerticalScrollbar.Position + row); }
        }
    }

    public class GuiTableRow : GuiCollection
    {
        private readonly GuiTableControl table;
        private readonly int dataRow;

        internal GuiTableRow(GuiTableControl table, int dataRow, Func<List<GuiComponent>> cells) : base(cells)
        {
            this.table = table;
            this.dataRow = dataRow;
        }

        public bool Selectable => true;

        public bool Selected
        {
            get => table.SelectedRows.Contains(dataRow);
            set { if (value) table.SelectedRows.Add(dataRow); else table.SelectedRows.Remove(dataRow); }
        }
    }

    public class GuiTableColumn : GuiCollection
    {
        internal GuiTableColumn(string title, Func<List<GuiComponent>> cells) : base(cells) { Title = title; Name = title; }
        public string Title { get; }
    }
}

namespace SapROTWr
{
    /// <summary>The Running Object Table of this process: entries published by Register.</summary>
    public class CSapROTWrapper
    {
        private static readonly Dictionary<string, object> entries = new Dictionary<string, object>();

        /// <summary>Publishes an SAP GUI under a name; a null application removes it.</summary>
        public static void Register(string name, SAPFEWSELib.GuiApplication application)
        {
            lock (entries)
            {
                if (application == null) entries.Remove(name);
                else entries[name] = new RotEntry(application);
            }
        }

        public object GetROTEntry(string name)
        {
            lock (entries) return entries.TryGetValue(name, out var entry) ? entry : null;
        }

        /// <summary>What the ROT holds for SAP GUI: GetScriptingEngine gives the application.</summary>
        public class RotEntry
        {
            private readonly SAPFEWSELib.GuiApplication application;
            internal RotEntry(SAPFEWSELib.GuiApplication application) { this.application = application; }
            public object GetScriptingEngine() => application;
        }
    }
}
