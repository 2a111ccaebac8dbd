// Заглушка DevExpress (DevExpress.XtraGrid): сетка и её представление на DataGridView из Windows Forms (виртуальный режим)
// над DataTable: сортировка, фокусная строка, панель поиска и строка автофильтра.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraPrinting;

namespace DevExpress.XtraGrid
{
    public class GridControl : UserControl, ISupportInitialize, IPrintable
    {
        internal readonly DataGridView Grid = new DataGridView();
        internal readonly Panel FindPanel = new Panel(), FilterRow = new Panel();
        internal readonly TextBox FindBox = new TextBox();
        public readonly List<RepositoryItem> RepositoryItems = new List<RepositoryItem>();
        public readonly List<BaseView> ViewCollection = new List<BaseView>();
        public BaseView MainView;
        object dataSource;

        public GridControl()
        {
            Grid.Dock = DockStyle.Fill;
            // The grid is always read-only: OptionsBehavior.Editable and the columns' AllowEdit
            // and ReadOnly options are never read, unlike DevExpress, where cells can be edited by
            // default.
            Grid.VirtualMode = Grid.ReadOnly = true;
            Grid.AllowUserToAddRows = Grid.AllowUserToDeleteRows = Grid.AllowUserToResizeRows = Grid.RowHeadersVisible = Grid.MultiSelect = false;
            Grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // Copying is turned off, unlike DevExpress, where Ctrl+C copies the selected rows by
            // default.
            Grid.ClipboardCopyMode = DataGridViewClipboardCopyMode.Disable;
            Grid.BackgroundColor = SystemColors.Window;
            Grid.CellValueNeeded += (s, e) => e.Value = View.CellText(e.RowIndex, (GridColumn)Grid.Columns[e.ColumnIndex].Tag);
            Grid.CellPainting += Grid_CellPainting;
            Grid.CurrentCellChanged += (s, e) => View.OnCurrentCellChanged();
            Grid.MouseDown += (s, e) => OnMouseDown(new MouseEventArgs(e.Button, e.Clicks, e.X + Grid.Left, e.Y + Grid.Top, e.Delta));
            Grid.ColumnWidthChanged += (s, e) => View.OnColumnWidthChanged(e.Column);
            Grid.Scroll += (s, e) => View.PlaceFilterBoxes();
            FindBox.Dock = DockStyle.Fill;
            FindBox.TextChanged += (s, e) => View.RefreshData();
            FindPanel.Padding = new Padding(4);
            FindPanel.Height = FindBox.Height + 8;
            FindPanel.Dock = FilterRow.Dock = DockStyle.Top;
            FindPanel.Visible = FilterRow.Visible = false;
            FindPanel.Controls.Add(FindBox);
            Controls.Add(Grid);
            Controls.Add(FilterRow);
            Controls.Add(FindPanel);
        }

        GridView View { get { return (GridView)MainView; } }

        /// <summary>The DataTable whose rows the main view shows.</summary>
        public object DataSource
        {
            get { return dataSource; }
            // Only a DataTable is shown; any other source, such as a DataView, a list or a
            // BindingSource, leaves the view empty, unlike DevExpress, which binds to any list
            // source.
            set { dataSource = value; View.Attach(value as DataTable); }
        }

        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>Prints the visible columns and rows as the view shows them.</summary>
        public void CreateDetailArea(BrickGraphics graph)
        {
            View.Print(graph);
        }

        /// <summary>An image combo box cell shows the image and description of the item whose value it stores.</summary>
        void Grid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            GridColumn column = (GridColumn)Grid.Columns[e.ColumnIndex].Tag;
            RepositoryItemImageComboBox edit = column.ColumnEdit as RepositoryItemImageComboBox;
            if (edit == null) return;
            e.Paint(e.CellBounds, DataGridViewPaintParts.All & ~DataGridViewPaintParts.ContentForeground);
            var item = edit.Find(View.Value(e.RowIndex, column));
            if (item != null)
            {
                Rectangle r = e.CellBounds;
                Image image = edit.GetImage(item.ImageIndex);
                if (image != null) e.Graphics.DrawImage(image, r.X + 2, r.Y + (r.Height - 16) / 2, 16, 16);
                bool selected = (e.State & DataGridViewElementStates.Selected) != 0;
                TextRenderer.DrawText(e.Graphics, item.Description, e.CellStyle.Font, new Rectangle(r.X + 20, r.Y, r.Width - 20, r.Height),
                    selected ? e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
            e.Handled = true;
        }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public class BaseView : Component, ISupportInitialize
    {
        public string Name;
        public GridControl GridControl;
        public virtual void BeginInit() { }
        public virtual void EndInit() { }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public enum GridHitTest { None, Column, RowCell }

    public class GridHitInfo
    {
        public GridHitTest HitTest;
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum DrawFocusRectStyle { None, CellFocus, RowFocus, RowFullFocus }
    public class GridOptionsBehavior { public bool Editable = true, FocusLeaveOnTab; }
    public class GridOptionsCustomization { public bool AllowGroup = true; }
    public class OptionsColumnLayout { public bool AddNewColumns = true; }
    public class OptionsLayoutGrid { public readonly OptionsColumnLayout Columns = new OptionsColumnLayout(); }
    public class GridOptionsSelection { public bool EnableAppearanceFocusedCell = true; }

    public class GridOptionsView
    {
        internal Action Changed = delegate { };
        public int BestFitMaxRowCount = -1;
        /// <summary>
        /// ShowGroupPanel is never read, so no group panel appears, unlike DevExpress, which shows
        /// one by default; OptionsCustomization.AllowGroup is ignored as well, and rows are never
        /// grouped.
        /// </summary>
        public bool RowAutoHeight, ShowGroupPanel = true;
        bool showAutoFilterRow;

        /// <summary>Shows a row of text boxes above the grid, one per visible column, whose texts filter the rows.</summary>
        public bool ShowAutoFilterRow
        {
            get { return showAutoFilterRow; }
            set { showAutoFilterRow = value; Changed(); }
        }
    }

    /// <summary>
    /// Keeps the rows of its grid's DataTable that pass the find panel and the auto-filter row, sorted by SortInfo
    /// (ties keep table order). Row handles are indexes into that list; the focused row follows its record when
    /// the list is rebuilt. Table changes are gathered and applied once, on the next read or UI idle.
    /// </summary>
    public class GridView : BaseView
    {
        public readonly GridColumnCollection Columns;
        public readonly GridColumnSortInfoCollection SortInfo = new GridColumnSortInfoCollection();
        public readonly GridOptionsBehavior OptionsBehavior = new GridOptionsBehavior();
        public readonly GridOptionsCustomization OptionsCustomization = new GridOptionsCustomization();
        public readonly OptionsLayoutGrid OptionsLayout = new OptionsLayoutGrid();
        /// <summary>
        /// EnableAppearanceFocusedCell is never read and the whole focused row is drawn as
        /// selected, unlike DevExpress, which by default highlights the focused cell apart from the
        /// rest of its row.
        /// </summary>
        public readonly GridOptionsSelection OptionsSelection = new GridOptionsSelection();
        public readonly GridOptionsView OptionsView = new GridOptionsView();
        public int FixedLineWidth;
        /// <summary>
        /// FixedLineWidth, FocusRectStyle and PaintStyleName are never read, unlike DevExpress,
        /// where they change how the grid is drawn.
        /// </summary>
        public DrawFocusRectStyle FocusRectStyle;
        public string PaintStyleName;

        List<DataRow> rows = new List<DataRow>();
        readonly Dictionary<GridColumn, TextBox> filterBoxes = new Dictionary<GridColumn, TextBox>();
        DataTable table;
        DataRow focusedRow;
        int focusedIndex = -1;
        GridColumn focusedColumn;
        bool dirty, syncing, findVisible;

        public GridView()
        {
            Columns = new GridColumnCollection(this);
            SortInfo.Changed = () => { if (GridControl != null) RefreshData(); };
            OptionsView.Changed = () => { if (GridControl != null) UpdateFilterRow(); };
        }

        DataGridView Grid { get { return GridControl.Grid; } }

        IEnumerable<GridColumn> VisibleColumns
        {
            get { return Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex); }
        }

        public override void EndInit()
        {
            Grid.Columns.Clear();
            foreach (GridColumn c in VisibleColumns)
            {
                var column = new DataGridViewTextBoxColumn
                {
                    HeaderText = c.GetCaption(), Width = c.Width, MinimumWidth = Math.Max(2, c.MinWidth), ToolTipText = c.ToolTip,
                    SortMode = DataGridViewColumnSortMode.Programmatic, Tag = c, FillWeight = c.Width,
                    AutoSizeMode = c.OptionsColumn.FixedWidth ? DataGridViewAutoSizeColumnMode.None : DataGridViewAutoSizeColumnMode.Fill
                };
                if (c.ColumnEdit is RepositoryItemMemoEdit) column.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                Grid.Columns.Add(column);
            }
            Grid.AutoSizeRowsMode = OptionsView.RowAutoHeight ? DataGridViewAutoSizeRowsMode.DisplayedCells : DataGridViewAutoSizeRowsMode.None;
            UpdateFilterRow();
        }

        public int DataRowCount
        {
            get { EnsureData(); return rows.Count; }
        }

        /// <summary>Index of the focused row in the shown order, -1 when none.</summary>
        public int FocusedRowHandle
        {
            // Here -1 means that no row has focus, unlike DevExpress, where -1 is a group row
            // handle and the absence of focus is GridControl.InvalidRowHandle.
            get { EnsureData(); return focusedRow == null ? -1 : focusedIndex; }
            set
            {
                EnsureData();
                focusedIndex = value >= 0 && value < rows.Count ? value : -1;
                focusedRow = focusedIndex < 0 ? null : rows[focusedIndex];
                SyncCurrentCell();
            }
        }

        /// <summary>The column of the focused cell; the first visible column until another is focused.</summary>
        public GridColumn FocusedColumn
        {
            get { return focusedColumn ?? VisibleColumns.FirstOrDefault(); }
            set { focusedColumn = value; SyncCurrentCell(); }
        }

        public string GetFocusedDisplayText()
        {
            GridColumn column = FocusedColumn;
            return column == null ? null : column.GetDisplayText(Value(FocusedRowHandle, column));
        }

        /// <summary>
        /// The invalidate argument is ignored, unlike DevExpress, where passing true repaints the
        /// row.
        /// </summary>
        public void MakeRowVisible(int rowHandle, bool invalidate)
        {
            EnsureData();
            if (rowHandle < 0 || rowHandle >= Grid.RowCount || !Grid.IsHandleCreated) return;
            int first = Grid.FirstDisplayedScrollingRowIndex, shown = Math.Max(1, Grid.DisplayedRowCount(false));
            if (rowHandle < first) first = rowHandle;
            else if (rowHandle >= first + shown) first = rowHandle - shown + 1;
            Grid.FirstDisplayedScrollingRowIndex = Math.Max(0, first);
        }

        public GridHitInfo CalcHitInfo(Point pt)
        {
            var info = new GridHitInfo();
            if (!Grid.Bounds.Contains(pt)) return info;
            DataGridViewHitTestType type = Grid.HitTest(pt.X - Grid.Left, pt.Y - Grid.Top).Type;
            // Only column headers and cells are told apart; any other spot, including the empty
            // space below the rows, gives None, and unlike DevExpress the result carries no row
            // handle or column.
            info.HitTest = type == DataGridViewHitTestType.ColumnHeader ? GridHitTest.Column
                : type == DataGridViewHitTestType.Cell ? GridHitTest.RowCell : GridHitTest.None;
            return info;
        }

        public bool IsFindPanelVisible
        {
            get { return findVisible; }
        }

        /// <summary>Shows a text box above the grid; only rows with its text in a visible column's shown text stay.</summary>
        public void ShowFindPanel()
        {
            findVisible = GridControl.FindPanel.Visible = true;
            GridControl.FindBox.Focus();
        }

        /// <summary>Hides the find panel and clears its text, so every row shows again.</summary>
        public void HideFindPanel()
        {
            findVisible = GridControl.FindPanel.Visible = false;
            GridControl.FindBox.Text = "";
        }

        internal void Attach(DataTable value)
        {
            if (table != null)
            {
                table.RowChanged -= OnTableChanged;
                table.RowDeleted -= OnTableChanged;
                table.TableCleared -= OnTableChanged;
            }
            table = value;
            if (table != null)
            {
                table.RowChanged += OnTableChanged;
                table.RowDeleted += OnTableChanged;
                table.TableCleared += OnTableChanged;
            }
            focusedRow = null;
            RefreshData();
        }

        void OnTableChanged(object sender, EventArgs e)
        {
            if (dirty) return;
            dirty = true;
            if (Grid.IsHandleCreated) Grid.BeginInvoke((Action)EnsureData);
        }

        void EnsureData()
        {
            if (dirty) RefreshData();
        }

        internal void RefreshData()
        {
            dirty = false;
            IEnumerable<DataRow> shown = table == null ? new DataRow[0] : table.Rows.Cast<DataRow>().Where(Matches);
            IOrderedEnumerable<DataRow> sorted = null;
            Comparer<object> comparer = Comparer<object>.Create(CompareValues);
            foreach (GridColumnSortInfo s in SortInfo)
            {
                string field = s.Column.FieldName;
                Func<DataRow, object> key = r => r[field];
                bool down = s.SortOrder == ColumnSortOrder.Descending;
                sorted = sorted == null ? (down ? shown.OrderByDescending(key, comparer) : shown.OrderBy(key, comparer))
                    : (down ? sorted.ThenByDescending(key, comparer) : sorted.ThenBy(key, comparer));
            }
            List<DataRow> list = (sorted ?? shown).ToList();
            int index = focusedRow == null ? -1 : list.IndexOf(focusedRow);
            if (index < 0 && focusedRow != null && list.Count > 0) index = Math.Min(focusedIndex, list.Count - 1);
            rows = list;
            focusedIndex = index;
            focusedRow = index < 0 ? null : list[index];
            if (Grid.IsDisposed || Grid.ColumnCount == 0) return;
            int first = Grid.RowCount > 0 ? Grid.FirstDisplayedScrollingRowIndex : -1;
            syncing = true;
            // Mono keeps a stale scroll position when the row count drops, so the rows are recreated.
            if (rows.Count < Grid.RowCount) Grid.RowCount = 0;
            Grid.RowCount = rows.Count;
            if (first >= 0 && rows.Count > 0 && Grid.IsHandleCreated) Grid.FirstDisplayedScrollingRowIndex = Math.Min(first, Math.Max(0, rows.Count - Grid.DisplayedRowCount(false)));
            syncing = false;
            foreach (DataGridViewColumn c in Grid.Columns)
            {
                ColumnSortOrder order = ((GridColumn)c.Tag).SortOrder;
                c.HeaderCell.SortGlyphDirection = order == ColumnSortOrder.Ascending ? SortOrder.Ascending
                    : order == ColumnSortOrder.Descending ? SortOrder.Descending : SortOrder.None;
            }
            Grid.Invalidate();
            SyncCurrentCell();
        }

        static int CompareValues(object a, object b)
        {
            bool noA = a == null || a is DBNull, noB = b == null || b is DBNull;
            if (noA || noB) return noA == noB ? 0 : noA ? -1 : 1;
            return System.Collections.Comparer.Default.Compare(a, b);
        }

        bool Matches(DataRow row)
        {
            string find = GridControl.FindBox.Text.Trim();
            if (find != "" && !VisibleColumns.Any(c => Contains(c.GetDisplayText(row[c.FieldName]), find))) return false;
            foreach (var pair in filterBoxes)
            {
                string filter = pair.Value.Text, text = pair.Key.GetDisplayText(row[pair.Key.FieldName]);
                if (filter == "") continue;
                switch (pair.Key.OptionsFilter.AutoFilterCondition)
                {
                    case AutoFilterCondition.Equals:
                        if (!string.Equals(text, filter, StringComparison.CurrentCultureIgnoreCase)) return false;
                        break;
                    case AutoFilterCondition.Contains:
                        if (!Contains(text, filter)) return false;
                        break;
                    default:
                        if (!text.StartsWith(filter, StringComparison.CurrentCultureIgnoreCase)) return false;
                        break;
                }
            }
            return true;
        }

        static bool Contains(string text, string part)
        {
            return text.IndexOf(part, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        internal object Value(int rowHandle, GridColumn column)
        {
            if (rowHandle < 0 || rowHandle >= rows.Count) return null;
            DataRow row = rows[rowHandle];
            return row.RowState == DataRowState.Detached || row.RowState == DataRowState.Deleted ? null : row[column.FieldName];
        }

        internal string CellText(int rowHandle, GridColumn column)
        {
            return column.GetDisplayText(Value(rowHandle, column));
        }

        void SyncCurrentCell()
        {
            if (Grid.ColumnCount == 0 || Grid.IsDisposed) return;
            syncing = true;
            try
            {
                DataGridViewColumn column = Grid.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.Tag == FocusedColumn) ?? Grid.Columns[0];
                Grid.CurrentCell = focusedRow == null ? null : Grid[column.Index, focusedIndex];
            }
            finally
            {
                syncing = false;
            }
        }

        internal void OnCurrentCellChanged()
        {
            if (syncing) return;
            DataGridViewCell cell = Grid.CurrentCell;
            focusedIndex = cell == null || cell.RowIndex >= rows.Count ? -1 : cell.RowIndex;
            focusedRow = focusedIndex < 0 ? null : rows[focusedIndex];
            if (cell != null) focusedColumn = (GridColumn)Grid.Columns[cell.ColumnIndex].Tag;
        }

        internal void OnColumnWidthChanged(DataGridViewColumn column)
        {
            int max = ((GridColumn)column.Tag).MaxWidth;
            if (max > 0 && column.Width > max) column.Width = max;
            PlaceFilterBoxes();
        }

        void UpdateFilterRow()
        {
            Panel panel = GridControl.FilterRow;
            panel.Controls.Clear();
            filterBoxes.Clear();
            panel.Visible = OptionsView.ShowAutoFilterRow;
            if (panel.Visible)
                foreach (DataGridViewColumn c in Grid.Columns)
                {
                    var box = new TextBox();
                    box.TextChanged += (s, e) => RefreshData();
                    filterBoxes[(GridColumn)c.Tag] = box;
                    panel.Controls.Add(box);
                    panel.Height = box.Height;
                }
            PlaceFilterBoxes();
            RefreshData();
        }

        internal void PlaceFilterBoxes()
        {
            int x = -Grid.HorizontalScrollingOffset;
            TextBox box;
            foreach (DataGridViewColumn c in Grid.Columns)
            {
                if (filterBoxes.TryGetValue((GridColumn)c.Tag, out box)) box.SetBounds(x, 0, c.Width, box.Height);
                x += c.Width;
            }
        }

        /// <summary>
        /// Prints a header row of captions and then each shown row, widths scaled to the page; a memo cell wraps,
        /// an image combo box cell prints its image and description on one line.
        /// </summary>
        internal void Print(BrickGraphics graph)
        {
            EnsureData();
            List<GridColumn> columns = VisibleColumns.ToList();
            float scale = graph.ClientPageSize.Width / columns.Sum(c => c.Width), y = 0;
            Font font = GridControl.Font;
            y += PrintRow(graph, columns, columns.Select(c => c.GetCaption()).ToList(), null, scale, y, new Font(font, FontStyle.Bold), Color.LightGray);
            for (int i = 0; i < rows.Count; i++)
                y += PrintRow(graph, columns, columns.Select(c => CellText(i, c)).ToList(), i, scale, y, font, Color.White);
        }

        float PrintRow(BrickGraphics graph, List<GridColumn> columns, List<string> texts, int? rowHandle, float scale, float y, Font font, Color back)
        {
            graph.Font = font;
            graph.BackColor = back;
            float height = 0, x = 0;
            var images = new Image[columns.Count];
            for (int i = 0; i < columns.Count; i++)
            {
                var edit = columns[i].ColumnEdit as RepositoryItemImageComboBox;
                var item = edit == null || rowHandle == null ? null : edit.Find(Value(rowHandle.Value, columns[i]));
                images[i] = item == null ? null : edit.GetImage(item.ImageIndex);
                height = Math.Max(height, edit != null ? Math.Max(18, font.Height + 2) : graph.MeasureString(texts[i], (int)(columns[i].Width * scale)).Height);
            }
            for (int i = 0; i < columns.Count; i++)
            {
                float width = columns[i].Width * scale;
                graph.DrawString(texts[i], Color.Black, new RectangleF(x, y, width, height), BorderSide.All).Image = images[i];
                x += width;
            }
            return height;
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public enum AutoFilterCondition { Default, Like, Equals, Contains }
    public enum FilterPopupMode { Default, List, CheckedList }
    public class OptionsColumn { public bool AllowEdit = true, FixedWidth, ReadOnly, ShowCaption = true; }
    /// <summary>
    /// FilterPopupMode is never read and column headers have no filter button, unlike DevExpress,
    /// which shows one by default.
    /// </summary>
    public class OptionsColumnFilter { public AutoFilterCondition AutoFilterCondition; public FilterPopupMode FilterPopupMode; }

    public class GridColumn
    {
        public string FieldName = "", Caption = "", Name = "", ToolTip = "";
        public int Width = 75, MinWidth = 20, MaxWidth, VisibleIndex = -1;
        public bool Visible;
        public RepositoryItem ColumnEdit;
        public readonly FormatInfo DisplayFormat = new FormatInfo();
        public readonly OptionsColumn OptionsColumn = new OptionsColumn();
        public readonly OptionsColumnFilter OptionsFilter = new OptionsColumnFilter();
        internal GridView View;

        /// <summary>Position of this column among the view's sort keys, -1 when it does not sort.</summary>
        public int SortIndex
        {
            get { return View == null ? -1 : View.SortInfo.IndexOf(this); }
        }

        /// <summary>
        /// SortIndex and SortOrder can only be read here, so sorting goes through SortInfo, unlike
        /// DevExpress, where setting either on a column sorts the view.
        /// </summary>
        public ColumnSortOrder SortOrder
        {
            get { int i = SortIndex; return i < 0 ? ColumnSortOrder.None : View.SortInfo[i].SortOrder; }
        }

        internal string GetCaption()
        {
            return !OptionsColumn.ShowCaption ? "" : Caption != "" ? Caption : FieldName;
        }

        /// <summary>The text a cell of this column shows for a value.</summary>
        internal string GetDisplayText(object value)
        {
            var edit = ColumnEdit as RepositoryItemImageComboBox;
            if (edit == null) return DisplayFormat.GetDisplayText(value);
            var item = edit.Find(value);
            return item == null ? "" : item.Description;
        }
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
        readonly GridView view;

        internal GridColumnCollection(GridView view) { this.view = view; }

        public void AddRange(GridColumn[] columns)
        {
            foreach (GridColumn c in columns) Add(c);
        }

        protected override void InsertItem(int index, GridColumn item)
        {
            item.View = view;
            base.InsertItem(index, item);
        }
    }

    public class GridColumnSortInfo
    {
        public readonly GridColumn Column;
        public readonly ColumnSortOrder SortOrder;

        public GridColumnSortInfo(GridColumn column, ColumnSortOrder sortOrder)
        {
            Column = column;
            SortOrder = sortOrder;
        }
    }

    public class GridColumnSortInfoCollection : Collection<GridColumnSortInfo>
    {
        internal Action Changed = delegate { };

        public void Add(GridColumn column, ColumnSortOrder sortOrder)
        {
            Add(new GridColumnSortInfo(column, sortOrder));
        }

        public void AddRange(GridColumnSortInfo[] sortInfos)
        {
            foreach (GridColumnSortInfo s in sortInfos) Add(s);
        }

        internal int IndexOf(GridColumn column)
        {
            for (int i = 0; i < Count; i++)
                if (this[i].Column == column) return i;
            return -1;
        }

        protected override void InsertItem(int index, GridColumnSortInfo item) { base.InsertItem(index, item); Changed(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Changed(); }
        protected override void ClearItems() { base.ClearItems(); Changed(); }
    }
}
