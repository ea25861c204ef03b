// Stands in for DevExpress.XtraGrid: GridControl is a DataGridView, GridView drives it and opens repository-item editors over cells.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid
{
    public class GridControl : DataGridView
    {
        BaseView main;
        ToolTipController tip;

        public GridControl()
        {
            AutoGenerateColumns = false; AllowUserToAddRows = AllowUserToDeleteRows = false;
            ReadOnly = true; MultiSelect = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            BackgroundColor = SystemColors.Window;
            ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;
            ViewCollection = new ViewCollection(this);
        }

        public BaseView MainView { get => main ?? (MainView = new GridView()); set { main = value; if (value != null) value.GridControl = this; } }
        internal BaseView mainView => main;
        public BaseView FocusedView => MainView;
        public ViewCollection ViewCollection { get; }
        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
        public object MenuManager { get; set; }
        /// <summary>
        /// A bare Control that is never added to the grid, so setting it up shows nothing; the
        /// DevExpress grid can show a record navigator along its bottom edge.
        /// </summary>
        public Control EmbeddedNavigator { get; } = new Control();
        public ToolTipController ToolTipController { get => tip; set { tip = value; value?.attach(this); } }
        GridView view => main as GridView;

        public new object DataSource
        {
            get => base.DataSource;
            set { var v = MainView as GridView; v?.HideEditor(); v?.bind(value); base.DataSource = value; v?.bound(); }
        }

        public void RefreshDataSource()
        {
            if (DataSource != null && BindingContext != null) ((CurrencyManager)BindingContext[DataSource]).Refresh();
        }

        internal void rebind() { var ds = base.DataSource; if (ds == null) return; base.DataSource = null; base.DataSource = ds; }

        protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e) { base.OnCellFormatting(e); view?.formatCell(e); }
        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e) { view?.paintHeader(e); if (!e.Handled) base.OnCellPainting(e); }
        protected override void OnRowPostPaint(DataGridViewRowPostPaintEventArgs e) { base.OnRowPostPaint(e); view?.paintIndicator(e); }
        protected override void OnPaint(PaintEventArgs e) { base.OnPaint(e); view?.paintEmpty(e); }
        protected override void OnCellClick(DataGridViewCellEventArgs e) { base.OnCellClick(e); if (e.RowIndex >= 0 && e.ColumnIndex >= 0) view?.ShowEditor(); }
        protected override void OnKeyDown(KeyEventArgs e) { if (e.KeyCode == Keys.F2) view?.ShowEditor(); else base.OnKeyDown(e); }
        protected override void OnScroll(ScrollEventArgs e) { view?.CloseEditor(); base.OnScroll(e); }
        protected override void OnColumnHeaderMouseClick(DataGridViewCellMouseEventArgs e) { base.OnColumnHeaderMouseClick(e); view?.headerClick(e.ColumnIndex); }
        protected override void OnDataBindingComplete(DataGridViewBindingCompleteEventArgs e) { base.OnDataBindingComplete(e); view?.applyRowFilter(); }
        protected override void OnRowValidating(DataGridViewCellCancelEventArgs e) { base.OnRowValidating(e); if (view != null && !view.validateRow(e.RowIndex)) e.Cancel = true; }
    }

    public class ViewCollection : Collection<BaseView>
    {
        readonly GridControl g;
        internal ViewCollection(GridControl g) { this.g = g; }
        public void AddRange(BaseView[] views) { foreach (var v in views) Add(v); }
        protected override void InsertItem(int i, BaseView v) { base.InsertItem(i, v); if (g.mainView == null) g.MainView = v; }
    }

    public class GridFormatRule
    {
        public GridColumn Column { get; set; }
        public FormatConditionRuleValue Rule { get; set; }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    /// <summary>
    /// AllowMove is never read, and headers cannot be dragged in this stub at all; the DevExpress
    /// grid lets users reorder columns by dragging their headers unless AllowMove is false.
    /// </summary>
    public class OptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
        public bool AllowMove { get; set; } = true;
        public bool ReadOnly { get; set; }
        public DefaultBoolean AllowSort { get; set; } = DefaultBoolean.Default;
    }

    /// <summary>
    /// AllowFilter is never read, as this stub offers no filter UI on headers; the DevExpress grid
    /// shows a filter button in a header when filtering is allowed.
    /// </summary>
    public class OptionsColumnFilter { public bool AllowFilter { get; set; } = true; }

    public class GridColumn : Component
    {
        internal readonly DataGridViewTextBoxColumn dc = new DataGridViewTextBoxColumn { SortMode = DataGridViewColumnSortMode.Programmatic };
        internal GridView view;
        internal int vi = -1;
        internal ColumnSortOrder sort;
        string fname = "", caption;

        public GridColumn() { dc.Tag = this; }
        public string Name { get; set; } = "";
        public string FieldName { get => fname; set { fname = value ?? ""; dc.DataPropertyName = fname; dc.HeaderText = GetCaption(); } }
        public string Caption { get => caption ?? ""; set { caption = value; dc.HeaderText = GetCaption(); } }
        // Without a caption the field name is split into words, e.g. "CalculatedPressure" -> "Calculated Pressure".
        public string GetCaption() => !string.IsNullOrEmpty(caption) ? caption : Regex.Replace(fname, "(?<=[a-z0-9])(?=[A-Z])", " ");
        public bool Visible { get => vi >= 0; set { if (value != Visible) VisibleIndex = value ? int.MaxValue : -1; } }
        public int VisibleIndex { get => vi; set { if (view != null) view.setVisibleIndex(this, value); else vi = value; } }
        public RepositoryItem ColumnEdit { get; set; }
        public AppearanceObject AppearanceCell { get; } = new AppearanceObject();
        public AppearanceObject AppearanceHeader { get; } = new AppearanceObject();
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
        public OptionsColumnFilter OptionsFilter { get; } = new OptionsColumnFilter();
        public ColumnSortOrder SortOrder { get => sort; set { sort = value; view?.applySort(this); } }
        public Type ColumnType => view?.prop(fname)?.PropertyType ?? typeof(object);
        public override string ToString() => GetCaption();
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
        readonly GridView v;
        internal GridColumnCollection(GridView v) { this.v = v; }
        public GridColumn this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName);
        public void AddRange(GridColumn[] cols) { foreach (var c in cols) { Items.Add(c); c.view = v; } v.normalize(); }
        protected override void InsertItem(int i, GridColumn c) { base.InsertItem(i, c); c.view = v; v.normalize(); }
        protected override void RemoveItem(int i) { v.drop(this[i]); base.RemoveItem(i); }
        protected override void ClearItems() { foreach (var c in this) v.drop(c); base.ClearItems(); }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public enum ShowFilterPanelMode { Never }

    public abstract class BaseView : Component, ISupportInitialize
    {
        GridControl gc;
        public string Name { get; set; }
        public GridControl GridControl
        {
            get => gc;
            set { if (gc == value) return; gc = value; if (value != null && value.mainView == null) value.MainView = this; attached(); }
        }
        internal virtual void attached() { }
        public virtual void PostEditor() { }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(GridColumn column) { Column = column; }
        public GridColumn Column { get; }
    }

    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
        internal CustomColumnDisplayTextEventArgs(GridColumn c, int row, string text) { Column = c; ListSourceRowIndex = row; DisplayText = text; }
        public GridColumn Column { get; }
        public int ListSourceRowIndex { get; }
        public string DisplayText { get; set; }
    }

    public class RowFilterEventArgs : EventArgs
    {
        internal RowFilterEventArgs(int row) { ListSourceRow = row; }
        public int ListSourceRow { get; }
        public bool Visible { get; set; } = true;
        public bool Handled { get; set; }
    }

    public class ValidateRowEventArgs : EventArgs
    {
        internal ValidateRowEventArgs(int h) { RowHandle = h; }
        public int RowHandle { get; }
        public bool Valid { get; set; } = true;
        public string ErrorText { get; set; } = "Invalid row";
    }

    public class InvalidRowExceptionEventArgs : EventArgs
    {
        internal InvalidRowExceptionEventArgs(string text) { ErrorText = text; }
        public string ErrorText { get; set; }
        public ExceptionMode ExceptionMode { get; set; } = ExceptionMode.DisplayError;
    }

    public class CustomDrawEventArgs : EventArgs
    {
        public CustomDrawEventArgs(GraphicsCache cache, Rectangle bounds, AppearanceObject appearance) { Cache = cache; Bounds = bounds; Appearance = appearance; }
        public GraphicsCache Cache { get; }
        public Graphics Graphics => Cache.Graphics;
        public Rectangle Bounds { get; }
        public AppearanceObject Appearance { get; }
        public bool Handled { get; set; }
    }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);
    public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);
    public delegate void RowFilterEventHandler(object sender, RowFilterEventArgs e);
    public delegate void ValidateRowEventHandler(object sender, ValidateRowEventArgs e);
    public delegate void InvalidRowExceptionEventHandler(object sender, InvalidRowExceptionEventArgs e);
    public delegate void CustomDrawEventHandler(object sender, CustomDrawEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public class GridViewAppearances
    {
        public AppearanceObject HeaderPanel { get; } = new AppearanceObject();
        public AppearanceObject Row { get; } = new AppearanceObject();
        public AppearanceObject EvenRow { get; } = new AppearanceObject();
        public AppearanceObject OddRow { get; } = new AppearanceObject();
    }

    /// <summary>
    /// Only EnableAppearanceEvenRow and EnableAppearanceOddRow are read here: no group panel or
    /// filter panel is ever drawn, though ShowGroupPanel defaults to true as in DevExpress, where
    /// that default shows the group panel above the headers.
    /// </summary>
    public class GridOptionsView
    {
        public bool ShowGroupPanel { get; set; } = true;
        public ShowFilterPanelMode ShowFilterPanelMode { get; set; }
        public int BestFitMaxRowCount { get; set; } = -1;
        public bool EnableAppearanceEvenRow { get; set; }
        public bool EnableAppearanceOddRow { get; set; }
    }

    /// <summary>
    /// These flags are stored but never read: the stub has no column header menu, find panel or
    /// filter UI, all of which the DevExpress GridView offers.
    /// </summary>
    public class GridOptionsMenu { public bool EnableColumnMenu { get; set; } = true; }
    public class ColumnViewOptionsFind { public bool AllowFindPanel { get; set; } = true; public bool ShowFindButton { get; set; } = true; }
    public class GridOptionsCustomization { public bool AllowFilter { get; set; } = true; }

    public class GridOptionsSelection
    {
        internal GridView v;
        bool multi;
        public bool MultiSelect { get => multi; set { multi = value; v.apply(); } }
    }

    public class GridOptionsBehavior
    {
        public bool Editable { get; set; } = true;
        public bool ReadOnly { get; set; }
        public DefaultBoolean AllowAddRows { get; set; }
        public DefaultBoolean AllowDeleteRows { get; set; }
        public DefaultBoolean AllowFixedGroups { get; set; }
        public bool ImmediateUpdateRowPosition { get; set; } = true;
    }

    public class CustomRowCellEditEventArgs : EventArgs
    {
        internal CustomRowCellEditEventArgs(int h, GridColumn c, object v, RepositoryItem r) { RowHandle = h; Column = c; CellValue = v; RepositoryItem = r; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        public object CellValue { get; }
        public RepositoryItem RepositoryItem { get; set; }
    }

    public class RowStyleEventArgs : EventArgs
    {
        internal RowStyleEventArgs(int h, AppearanceObject a) { RowHandle = h; Appearance = a; }
        public int RowHandle { get; }
        public AppearanceObject Appearance { get; }
    }

    public class IndicatorObjectInfoArgs
    {
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public string DisplayText { get; set; }
    }

    public class RowIndicatorCustomDrawEventArgs : CustomDrawEventArgs
    {
        internal RowIndicatorCustomDrawEventArgs(GraphicsCache c, Rectangle r, int h, IndicatorObjectInfoArgs info) : base(c, r, info.Appearance) { RowHandle = h; Info = info; }
        public int RowHandle { get; }
        public IndicatorObjectInfoArgs Info { get; }
    }

    public class GridColumnInfoArgs
    {
        public string Caption { get; set; }
        public Rectangle CaptionRect { get; set; }
        public List<DrawElementInfo> InnerElements { get; } = new List<DrawElementInfo>();
    }

    public class ColumnHeaderCustomDrawEventArgs : CustomDrawEventArgs
    {
        internal ColumnHeaderCustomDrawEventArgs(GraphicsCache c, Rectangle r, GridColumn col, AppearanceObject a, GridColumnInfoArgs info) : base(c, r, a) { Column = col; Info = info; }
        public GridColumn Column { get; }
        public GridColumnInfoArgs Info { get; }
    }

    public delegate void CustomRowCellEditEventHandler(object sender, CustomRowCellEditEventArgs e);
    public delegate void RowStyleEventHandler(object sender, RowStyleEventArgs e);
    public delegate void RowIndicatorCustomDrawEventHandler(object sender, RowIndicatorCustomDrawEventArgs e);
    public delegate void ColumnHeaderCustomDrawEventHandler(object sender, ColumnHeaderCustomDrawEventArgs e);

    // Row handles are positions in the bound list (a DataTable binds its DefaultView), which the grid rows follow.
    public class GridView : BaseView
    {
        string filter;
        int indicator = -1, panelHeight = -1, dirtyRow = -1, edRow;
        Control editor;
        GridColumn edCol;
        readonly Dictionary<GridColumn, string> errors = new Dictionary<GridColumn, string>();

        public GridView() { Columns = new GridColumnCollection(this); OptionsSelection.v = this; }

        public GridColumnCollection Columns { get; }
        public GridViewAppearances Appearance { get; } = new GridViewAppearances();
        public GridViewAppearances PaintAppearance => Appearance;
        public GridOptionsView OptionsView { get; } = new GridOptionsView();
        public GridOptionsMenu OptionsMenu { get; } = new GridOptionsMenu();
        public ColumnViewOptionsFind OptionsFind { get; } = new ColumnViewOptionsFind();
        public GridOptionsSelection OptionsSelection { get; } = new GridOptionsSelection();
        public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();
        public GridOptionsCustomization OptionsCustomization { get; } = new GridOptionsCustomization();
        public List<GridFormatRule> FormatRules { get; } = new List<GridFormatRule>();
        public int IndicatorWidth { get => indicator; set { indicator = value; apply(); } }
        public int ColumnPanelRowHeight { get => panelHeight; set { panelHeight = value; apply(); } }
        /// <summary>
        /// The string goes as it is to the list's Filter (for a DataTable, its DefaultView's
        /// RowFilter syntax) and is dropped for lists that cannot filter; the DevExpress grid
        /// parses its own criteria language and can filter any list.
        /// </summary>
        public string ActiveFilterString { get => filter ?? ""; set { filter = value; applyFilter(); } }

        public event CellValueChangedEventHandler CellValueChanged;
        public event CustomRowCellEditEventHandler CustomRowCellEdit;
        public event CancelEventHandler ShowingEditor;
        public event ValidateRowEventHandler ValidateRow;
        public event InvalidRowExceptionEventHandler InvalidRowException;
        public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;
        public event RowFilterEventHandler CustomRowFilter;
        public event RowStyleEventHandler RowStyle;
        public event CustomDrawEventHandler CustomDrawEmptyForeground;
        public event ColumnHeaderCustomDrawEventHandler CustomDrawColumnHeader;
        public event RowIndicatorCustomDrawEventHandler CustomDrawRowIndicator;

        GridControl gc => GridControl;
        IList list => DataSource as IList;
        public object DataSource => gc?.DataSource is IListSource s ? s.GetList() : gc?.DataSource;
        internal PropertyDescriptor prop(string f) => list == null ? null : ListBindingHelper.GetListItemProperties(list).Find(f, false);

        /// <summary>
        /// Both counts are the bound list's length, so rows hidden by CustomRowFilter still count;
        /// in DevExpress, rows a filter excludes are not counted.
        /// </summary>
        public int DataRowCount => list?.Count ?? 0;
        public int RowCount => DataRowCount;
        public object GetRow(int h) => list != null && h >= 0 && h < list.Count ? list[h] : null;
        public DataRow GetDataRow(int h) => (GetRow(h) as DataRowView)?.Row;
        public object GetFocusedRow() => GetRow(FocusedRowHandle);
        public DataRow GetFocusedDataRow() => GetDataRow(FocusedRowHandle);
        public int GetFocusedDataSourceRowIndex() => GetFocusedRow() is DataRowView v ? v.Row.Table.Rows.IndexOf(v.Row) : FocusedRowHandle;
        public GridColumn FocusedColumn => colOf(gc?.CurrentCell?.ColumnIndex ?? -1);
        internal GridColumn colOf(int i) => gc != null && i >= 0 && i < gc.Columns.Count ? gc.Columns[i].Tag as GridColumn : null;

        public int FocusedRowHandle
        {
            get => gc?.CurrentCell?.RowIndex ?? -1;
            set
            {
                if (gc == null || value < 0 || value >= gc.RowCount) return;
                var c = gc.CurrentCell?.ColumnIndex ?? gc.Columns.GetFirstColumn(DataGridViewElementStates.Visible)?.Index;
                if (c != null) gc.CurrentCell = gc[c.Value, value];
            }
        }

        public void MoveFirst() => FocusedRowHandle = 0;

        public int[] GetSelectedRows()
        {
            if (gc == null) return new int[0];
            var r = gc.SelectedRows.Cast<DataGridViewRow>().Select(x => x.Index).OrderBy(i => i).ToArray();
            return r.Length > 0 || FocusedRowHandle < 0 ? r : new[] { FocusedRowHandle };
        }
        public int SelectedRowsCount => GetSelectedRows().Length;

        public object GetRowCellValue(int h, GridColumn c) => c == null ? null : GetRowCellValue(h, c.FieldName);
        public object GetRowCellValue(int h, string field) { var r = GetRow(h); return r == null ? null : TypeDescriptor.GetProperties(r)[field]?.GetValue(r); }
        public void SetRowCellValue(int h, GridColumn c, object v) => set(h, c.FieldName, c, v);
        public void SetRowCellValue(int h, string field, object v) => set(h, field, Columns[field], v);

        void set(int h, string f, GridColumn c, object v)
        {
            var r = GetRow(h);
            var p = r == null ? null : TypeDescriptor.GetProperties(r)[f];
            if (p == null) return;
            if (v == null || v is DBNull) v = r is DataRowView ? DBNull.Value : null;
            else if (!(r is DataRowView) && !p.PropertyType.IsInstanceOfType(v)) v = Convert.ChangeType(v, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
            p.SetValue(r, v);
            if (h == FocusedRowHandle) dirtyRow = h;
            RefreshRow(h);
            CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(c));
        }

        public void RefreshRow(int h) { if (gc != null && h >= 0 && h < gc.RowCount) gc.InvalidateRow(h); }
        public void RefreshData() { gc?.RefreshDataSource(); applyRowFilter(); gc?.Invalidate(); }
        /// <summary>
        /// Every column is sized to all its cells and its header; BestFitMaxRowCount is not read,
        /// whereas DevExpress measures only that many rows when it is positive.
        /// </summary>
        public void BestFitColumns() => gc?.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);

        public void PopulateColumns() { populate(list); gc?.rebind(); }

        void populate(IList l)
        {
            Columns.Clear();
            if (l == null) return;
            Columns.AddRange(ListBindingHelper.GetListItemProperties(l).Cast<PropertyDescriptor>()
                .Where(p => !typeof(IList).IsAssignableFrom(p.PropertyType))
                .Select(p => new GridColumn { FieldName = p.Name, Name = "col" + p.Name.Replace(" ", ""), Visible = true }).ToArray());
        }

        // Columns are made before binding when the view has none.
        internal void bind(object ds) { if (Columns.Count == 0 && ds != null) populate(ds is IListSource s ? s.GetList() : ds as IList); }
        internal void bound() { applyFilter(); applySort(null); applyRowFilter(); }
        internal override void attached() { apply(); normalize(); }

        internal void apply()
        {
            if (gc == null) return;
            gc.MultiSelect = OptionsSelection.MultiSelect;
            if (indicator > 0) gc.RowHeadersWidth = Math.Max(4, indicator);
            if (panelHeight > 0) { gc.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.EnableResizing; gc.ColumnHeadersHeight = Math.Max(4, panelHeight); }
        }

        List<GridColumn> shown() => Columns.Where(c => c.vi >= 0).OrderBy(c => c.vi).ToList();
        internal void normalize() => renumber(shown());
        internal void setVisibleIndex(GridColumn c, int n) { var s = shown(); s.Remove(c); c.vi = -1; if (n >= 0) s.Insert(Math.Min(n, s.Count), c); renumber(s); }
        internal void drop(GridColumn c) { c.view = null; c.dc.DataGridView?.Columns.Remove(c.dc); }

        void renumber(List<GridColumn> s)
        {
            for (int i = 0; i < s.Count; i++) s[i].vi = i;
            if (gc == null) return;
            foreach (var c in Columns) { if (c.dc.DataGridView == null) gc.Columns.Add(c.dc); c.dc.Visible = c.vi >= 0; }
            foreach (var c in s) c.dc.DisplayIndex = c.vi;
        }

        void applyFilter() { if (list is IBindingListView b && b.SupportsFiltering) b.Filter = filter; }

        /// <summary>
        /// Only one column sorts at a time, and only lists that support sorting (such as a
        /// DataView) are sorted; the DevExpress grid can sort by several columns and sorts any list
        /// itself.
        /// </summary>
        internal void applySort(GridColumn c)
        {
            c = c != null && c.sort != ColumnSortOrder.None ? c : Columns.FirstOrDefault(x => x.sort != ColumnSortOrder.None);
            if (!(list is IBindingList b) || !b.SupportsSorting) return;
            var p = c == null ? null : prop(c.FieldName);
            if (p == null) b.RemoveSort();
            else b.ApplySort(p, c.sort == ColumnSortOrder.Descending ? ListSortDirection.Descending : ListSortDirection.Ascending);
        }

        internal void headerClick(int ci)
        {
            var c = colOf(ci);
            if (c == null || c.OptionsColumn.AllowSort == DefaultBoolean.False) return;
            var o = c.sort == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
            foreach (var x in Columns) x.sort = ColumnSortOrder.None;
            c.SortOrder = o;
        }

        internal void applyRowFilter()
        {
            if (CustomRowFilter == null || gc == null) return;
            var vis = new bool[gc.RowCount];
            for (int i = 0; i < vis.Length; i++) { var a = new RowFilterEventArgs(i); CustomRowFilter(this, a); vis[i] = !a.Handled || a.Visible; }
            int first = Array.IndexOf(vis, true), cur = FocusedRowHandle;
            if (cur >= 0 && cur < vis.Length && !vis[cur] && first >= 0) FocusedRowHandle = first;
            for (int i = 0; i < vis.Length; i++) try { gc.Rows[i].Visible = vis[i]; } catch (InvalidOperationException) { }
        }

        AppearanceObject rowAppearance(int h)
        {
            var a = new AppearanceObject();
            a.combine(Appearance.Row);
            bool even = h % 2 == 1;
            if (even ? OptionsView.EnableAppearanceEvenRow : OptionsView.EnableAppearanceOddRow) a.combine(even ? Appearance.EvenRow : Appearance.OddRow);
            RowStyle?.Invoke(this, new RowStyleEventArgs(h, a));
            return a;
        }

        static DataGridViewContentAlignment align(HorzAlignment h) =>
            h == HorzAlignment.Center ? DataGridViewContentAlignment.MiddleCenter : h == HorzAlignment.Far ? DataGridViewContentAlignment.MiddleRight : DataGridViewContentAlignment.MiddleLeft;

        internal void formatCell(DataGridViewCellFormattingEventArgs e)
        {
            var col = colOf(e.ColumnIndex);
            if (col == null || e.RowIndex < 0) return;
            var a = rowAppearance(e.RowIndex);
            a.combine(col.AppearanceCell);
            foreach (var r in FormatRules) if (r.Column == col && r.Rule != null && r.Rule.fits(e.Value)) a.combine(r.Rule.Appearance);
            var s = e.CellStyle;
            if (a.Font != null) s.Font = a.Font;
            if (a.Font != null && a.Font.Height + 7 > gc.RowTemplate.Height)
            {
                // Rows grow to fit the largest font used, as the real grid's do.
                gc.RowTemplate.Height = a.Font.Height + 7;
                Action grow = () => { foreach (DataGridViewRow r in gc.Rows) r.Height = Math.Max(r.Height, gc.RowTemplate.Height); };
                if (gc.IsHandleCreated) gc.BeginInvoke(grow); else grow();
            }
            if (a.Options.UseForeColor) s.ForeColor = a.ForeColor;
            if (a.Options.UseBackColor && a.BackColor.A == 255) s.BackColor = a.BackColor;
            if (a.TextOptions.HAlignment != HorzAlignment.Default) s.Alignment = align(a.TextOptions.HAlignment);
            var f = col.DisplayFormat;
            object v = e.Value;
            string fs = string.IsNullOrEmpty(f.FormatString) ? "{0}" : f.FormatString.Contains("{") ? f.FormatString : "{0:" + f.FormatString + "}";
            string text = v == null || v is DBNull ? "" : string.Format(f.Format, fs, v);
            if (CustomColumnDisplayText != null) { var d = new CustomColumnDisplayTextEventArgs(col, e.RowIndex, text); CustomColumnDisplayText(this, d); text = d.DisplayText; }
            e.Value = text;
            e.FormattingApplied = true;
        }

        internal void paintHeader(DataGridViewCellPaintingEventArgs e)
        {
            var col = colOf(e.ColumnIndex);
            if (e.RowIndex != -1 || col == null) return;
            var a = new AppearanceObject();
            a.combine(Appearance.HeaderPanel);
            a.combine(col.AppearanceHeader);
            if (a.Font != null) e.CellStyle.Font = a.Font;
            if (a.TextOptions.HAlignment != HorzAlignment.Default) e.CellStyle.Alignment = align(a.TextOptions.HAlignment);
            if (CustomDrawColumnHeader == null) return;
            var d = new ColumnHeaderCustomDrawEventArgs(new GraphicsCache(e.Graphics), e.CellBounds, col, a, new GridColumnInfoArgs { Caption = col.GetCaption(), CaptionRect = e.CellBounds });
            CustomDrawColumnHeader(this, d);
            e.Handled = d.Handled;
        }

        internal void paintIndicator(DataGridViewRowPostPaintEventArgs e)
        {
            if (CustomDrawRowIndicator == null || !gc.RowHeadersVisible) return;
            var r = new Rectangle(e.RowBounds.Left, e.RowBounds.Top, gc.RowHeadersWidth, e.RowBounds.Height);
            var d = new RowIndicatorCustomDrawEventArgs(new GraphicsCache(e.Graphics), r, e.RowIndex, new IndicatorObjectInfoArgs());
            CustomDrawRowIndicator(this, d);
            if (d.Info.DisplayText != null)
                TextRenderer.DrawText(e.Graphics, d.Info.DisplayText, d.Info.Appearance.Font ?? gc.Font, r, SystemColors.ControlText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }

        internal void paintEmpty(PaintEventArgs e)
        {
            if (CustomDrawEmptyForeground == null) return;
            int top = gc.ColumnHeadersVisible ? gc.ColumnHeadersHeight : 0;
            CustomDrawEmptyForeground(this, new CustomDrawEventArgs(new GraphicsCache(e.Graphics), new Rectangle(0, top, gc.Width, gc.Height - top), new AppearanceObject { Font = gc.Font }));
        }

        // In-place editing: the cell's repository item makes an editor control laid over the cell.
        public void ShowEditor()
        {
            var cell = gc?.CurrentCell;
            if (editor != null || cell == null || !OptionsBehavior.Editable || OptionsBehavior.ReadOnly) return;
            var col = colOf(cell.ColumnIndex);
            if (col == null || col.OptionsColumn.ReadOnly || !col.OptionsColumn.AllowEdit) return;
            var ce = new CancelEventArgs();
            ShowingEditor?.Invoke(this, ce);
            if (ce.Cancel) return;
            int h = cell.RowIndex;
            object v = GetRowCellValue(h, col);
            var a = new CustomRowCellEditEventArgs(h, col, v, col.ColumnEdit);
            CustomRowCellEdit?.Invoke(this, a);
            var item = a.RepositoryItem ?? new RepositoryItemTextEdit();
            var ed = item.CreateEditor();
            if (item.ReadOnly || ed == null) return;
            if (!item.Appearance.Options.UseFont) ed.Font = rowAppearance(h).Font ?? gc.Font;
            var ie = (IEdit)ed;
            ie.Quiet = true; ie.EditValue = v is DBNull ? null : v; ie.Quiet = false;
            ed.Bounds = gc.GetCellDisplayRectangle(cell.ColumnIndex, h, false);
            ed.Leave += (s, e) => { if (editor == ed) CloseEditor(); };
            ed.KeyDown += (s, e) =>
            {
                if (editor != ed) return;
                if (e.KeyCode == Keys.Enter) { CloseEditor(); gc.Focus(); }
                else if (e.KeyCode == Keys.Escape) { HideEditor(); gc.Focus(); }
            };
            editor = ed; edRow = h; edCol = col;
            gc.Controls.Add(ed);
            ed.Focus();
        }

        public override void PostEditor()
        {
            if (editor == null) return;
            var v = ((IEdit)editor).EditValue;
            if (Convert.ToString(v) == Convert.ToString(GetRowCellValue(edRow, edCol))) return;
            var cell = edCol.dc.DataGridView == gc && edRow < gc.RowCount ? gc[edCol.dc.Index, edRow] : null;
            try { set(edRow, edCol.FieldName, edCol, v); if (cell != null) cell.ErrorText = ""; }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is InvalidCastException) { if (cell != null) cell.ErrorText = ex.Message; }
        }

        public void CloseEditor() { PostEditor(); HideEditor(); }

        public void HideEditor()
        {
            var ed = editor;
            editor = null;
            if (ed == null) return;
            if (gc.IsHandleCreated) gc.BeginInvoke((Action)(() => gc.Controls.Remove(ed))); else gc.Controls.Remove(ed);
        }

        public void UpdateCurrentRow() => validateRow(dirtyRow);

        internal bool validateRow(int row)
        {
            if (dirtyRow < 0 || row != dirtyRow) return true;
            foreach (var c in errors.Keys.ToList()) SetColumnError(c, null);
            var e = new ValidateRowEventArgs(row);
            ValidateRow?.Invoke(this, e);
            if (!e.Valid)
            {
                var x = new InvalidRowExceptionEventArgs(e.ErrorText);
                InvalidRowException?.Invoke(this, x);
                // DisplayError shows only the error text with an OK button; the DevExpress grid's
                // message also asks whether to correct the value and discards the row's changes if
                // the user answers no.
                if (x.ExceptionMode == ExceptionMode.DisplayError) MessageBox.Show(x.ErrorText, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else if (x.ExceptionMode == ExceptionMode.ThrowException) throw new Exception(x.ErrorText);
                if (x.ExceptionMode != ExceptionMode.Ignore) return false;
            }
            dirtyRow = -1;
            return true;
        }

        public void SetColumnError(GridColumn c, string text)
        {
            if (string.IsNullOrEmpty(text)) errors.Remove(c); else errors[c] = text;
            var r = gc?.CurrentRow;
            if (r != null && c.dc.DataGridView == gc) r.Cells[c.dc.Index].ErrorText = text;
        }
        public bool HasColumnErrors => errors.Count > 0;

        public GridHitInfo CalcHitInfo(Point p)
        {
            var h = gc.HitTest(p.X, p.Y);
            var t = h.Type == DataGridViewHitTestType.Cell ? GridHitTest.RowCell : h.Type == DataGridViewHitTestType.ColumnHeader ? GridHitTest.Column
                : h.Type == DataGridViewHitTestType.RowHeader ? GridHitTest.RowIndicator : GridHitTest.None;
            return new GridHitInfo(t, h.RowIndex, colOf(h.ColumnIndex));
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public enum GridHitTest { None, RowCell, Column, RowIndicator }

    public class GridHitInfo
    {
        internal GridHitInfo(GridHitTest t, int row, GridColumn c) { HitTest = t; RowHandle = row; Column = c; }
        public GridHitTest HitTest { get; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
    }
}

namespace DevExpress.XtraGrid.Views.Card { public class CardView : GridView { } }
namespace DevExpress.XtraGrid.Views.Layout { public class LayoutView : GridView { } }
namespace DevExpress.XtraGrid.Repository { public class RepositoryItemGridLookUpEdit : DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit { } }
