// Stand-in for the DevExpress grid that the log browser's tab (ucLogTabPage) shows a log in; no
// registry serves DevExpress. It declares only the members ucLogTabPage uses, on a WinForms
// DataGridView: the rows of the bound list, unbound columns filled through
// CustomUnboundColumnData, a check column toggled by a click, a memo editor that wraps the text
// and grows the row, row colours from RowStyle, and the context menu from ShowGridMenu.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.Utils
{
    public enum HorzAlignment { Default, Near, Center, Far }

    public class TextOptions { public HorzAlignment HAlignment; }
    public class AppearanceOptions { public bool UseTextOptions; }

    public class AppearanceObject
    {
        public AppearanceOptions Options = new AppearanceOptions();
        public TextOptions TextOptions = new TextOptions();
        public Color BackColor;
        public Color ForeColor;
    }
}

namespace DevExpress.Data
{
    public enum UnboundColumnType { Bound, Object }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum CheckStyles { Standard, Style16 }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem : Component, ISupportInitialize
    {
        public string Name;
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RepositoryItemTextEdit : RepositoryItem { public bool AutoHeight; }
    public class RepositoryItemMemoEdit : RepositoryItemTextEdit { }
    public class RepositoryItemPictureEdit : RepositoryItem { }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        public bool AutoWidth;
        public CheckStyles CheckStyle;
        public Image PictureChecked;
        public Image PictureUnchecked;
        public Image PictureGrayed;
        public event EventHandler EditValueChanged;

        internal void RaiseEditValueChanged()
        {
            if (EditValueChanged != null)
                EditValueChanged(this, EventArgs.Empty);
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn { public bool AllowEdit = true, AllowFocus = true, AllowSize = true, FixedWidth, ShowCaption = true, TabStop = true; }
    public class OptionsFilter { public bool AllowAutoFilter = true, AllowFilter = true; }

    public class GridColumn
    {
        public AppearanceObject AppearanceCell = new AppearanceObject();
        public AppearanceObject AppearanceHeader = new AppearanceObject();
        public OptionsColumn OptionsColumn = new OptionsColumn();
        public OptionsFilter OptionsFilter = new OptionsFilter();
        public string Caption, FieldName, Name;
        public int VisibleIndex;
        public RepositoryItem ColumnEdit;
        public UnboundColumnType UnboundType;
        internal DataGridViewColumn dgvColumn;
        private bool visible;
        private int width = 75;

        public bool Visible
        {
            get { return visible; }
            set { visible = value; if (dgvColumn != null) dgvColumn.Visible = value; }
        }

        /// <summary>
        /// The width on screen, as the user left it.
        /// </summary>
        public int Width
        {
            get { return (dgvColumn != null) ? dgvColumn.Width : width; }
            set { width = value; if (dgvColumn != null) dgvColumn.Width = value; }
        }
    }

    public class GridColumnCollection : List<GridColumn>
    {
        public GridColumn this[string fieldName]
        {
            get { return Find(c => c.FieldName == fieldName); }
        }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public class BaseView : Component
    {
        public string Name;
        public virtual void LayoutChanged() { }
    }

    public class CustomColumnDataEventArgs : EventArgs
    {
        public GridColumn Column;
        public bool IsGetData, IsSetData;
        public int RowHandle, ListSourceRowIndex;
        public object Value;
    }

    public class FocusedRowChangedEventArgs : EventArgs { }

    public delegate void CustomColumnDataEventHandler(object sender, CustomColumnDataEventArgs e);
    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public class GridHitInfo
    {
        public bool InRow;
        public int RowHandle;
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public class CustomRowCellEditEventArgs : EventArgs
    {
        public GridColumn Column;
        public int RowHandle;
        public RepositoryItem RepositoryItem;
    }

    public class GridMenuEventArgs : EventArgs { public Point Point; }

    public class RowStyleEventArgs : EventArgs
    {
        public int RowHandle;
        public AppearanceObject Appearance = new AppearanceObject();
    }

    public delegate void CustomRowCellEditEventHandler(object sender, CustomRowCellEditEventArgs e);
    public delegate void GridMenuEventHandler(object sender, GridMenuEventArgs e);
    public delegate void RowStyleEventHandler(object sender, RowStyleEventArgs e);

    public class OptionsCustomization { public bool AllowColumnMoving, AllowGroup, AllowSort; }
    public class OptionsSelection { public bool EnableAppearanceFocusedCell; }
    public class OptionsView { public bool RowAutoHeight, ShowGroupPanel, ShowIndicator; }

    public class GridView : BaseView, ISupportInitialize
    {
        public GridColumnCollection Columns = new GridColumnCollection();
        public OptionsCustomization OptionsCustomization = new OptionsCustomization();
        public OptionsSelection OptionsSelection = new OptionsSelection();
        public OptionsView OptionsView = new OptionsView();
        public event CustomColumnDataEventHandler CustomUnboundColumnData;
        public event FocusedRowChangedEventHandler FocusedRowChanged;
        public event CustomRowCellEditEventHandler CustomRowCellEdit;
        public event GridMenuEventHandler ShowGridMenu;
        public event RowStyleEventHandler RowStyle;

        private GridControl gridControl;
        private object pendingEditValue;

        public GridControl GridControl
        {
            get { return gridControl; }
            set { gridControl = value; }
        }

        private DataGridView Dgv
        {
            get { return gridControl.dgv; }
        }

        public void BeginInit() { }
        public void EndInit() { Attach(); }

        /// <summary>
        /// Makes a DataGridView column for each grid column, in VisibleIndex order.
        /// </summary>
        private void Attach()
        {
            if (gridControl == null || Columns.Count == 0 || Dgv.Columns.Count > 0)
                return;

            List<GridColumn> ordered = new List<GridColumn>(Columns);
            ordered.Sort((a, b) => a.VisibleIndex.CompareTo(b.VisibleIndex));
            foreach (GridColumn c in ordered)
            {
                DataGridViewColumn dc = (c.ColumnEdit is RepositoryItemPictureEdit || c.ColumnEdit is RepositoryItemCheckEdit)
                    ? (DataGridViewColumn)new DataGridViewImageColumn() : new DataGridViewTextBoxColumn();
                dc.Name = c.FieldName;
                dc.HeaderText = c.OptionsColumn.ShowCaption ? c.Caption : "";
                dc.Width = c.Width;
                dc.Visible = c.Visible;
                dc.SortMode = DataGridViewColumnSortMode.NotSortable;
                dc.Resizable = c.OptionsColumn.AllowSize ? DataGridViewTriState.True : DataGridViewTriState.False;
                if (!c.OptionsColumn.FixedWidth)
                    dc.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                if (c.AppearanceCell.TextOptions.HAlignment == HorzAlignment.Center)
                    dc.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                Dgv.Columns.Add(dc);
                c.dgvColumn = dc;
            }
            Dgv.CurrentCellChanged += delegate { if (FocusedRowChanged != null) FocusedRowChanged(this, new FocusedRowChangedEventArgs()); };
            Dgv.CellClick += new DataGridViewCellEventHandler(Dgv_CellClick);
            Dgv.MouseUp += new MouseEventHandler(Dgv_MouseUp);
        }

        private IList Rows
        {
            get { return (gridControl.DataSource as IList) ?? new object[0]; }
        }

        /// <summary>
        /// Fills every row again from the list: values, unbound cells, editors and colours.
        /// </summary>
        public override void LayoutChanged()
        {
            if (gridControl == null || Dgv.Columns.Count == 0)
                return;
            Dgv.SuspendLayout();
            if (Dgv.Rows.Count != Rows.Count)
            {
                Dgv.Rows.Clear();
                if (Rows.Count > 0)
                    Dgv.Rows.Add(Rows.Count);
            }
            for (int i = 0; i < Rows.Count; i++)
                FillRow(i);
            Dgv.ResumeLayout();
        }

        private void FillRow(int row)
        {
            DataGridViewRow r = Dgv.Rows[row];
            int lines = 1;
            foreach (GridColumn c in Columns)
            {
                DataGridViewCell cell = r.Cells[c.dgvColumn.Index];
                object value = GetRowCellValue(row, c);
                RepositoryItemCheckEdit check = c.ColumnEdit as RepositoryItemCheckEdit;
                if (check != null)
                    value = (value is bool) ? ((bool)value ? check.PictureChecked : check.PictureUnchecked) : check.PictureGrayed;
                CustomRowCellEditEventArgs edit = new CustomRowCellEditEventArgs();
                edit.Column = c;
                edit.RowHandle = row;
                edit.RepositoryItem = c.ColumnEdit;
                if (CustomRowCellEdit != null)
                    CustomRowCellEdit(this, edit);
                bool memo = edit.RepositoryItem is RepositoryItemMemoEdit;
                cell.Style.WrapMode = memo ? DataGridViewTriState.True : DataGridViewTriState.False;
                // A text editor shows one line; the memo editor all of them.
                if (value is string)
                    value = memo ? ((string)value).Replace("\r\n", "\n") : ((string)value).Split('\r', '\n')[0];
                cell.Value = value;
                if (value is string)
                    lines = Math.Max(lines, ((string)cell.Value).Split('\n').Length);
            }
            // With RowAutoHeight a row is as high as its most lines (Mono's own measure of a
            // multi-line cell comes out a line short).
            if (OptionsView.RowAutoHeight)
                r.Height = lines * (Dgv.Font.Height + 4) + 4;
            RowStyleEventArgs style = new RowStyleEventArgs();
            style.RowHandle = row;
            if (RowStyle != null)
                RowStyle(this, style);
            r.DefaultCellStyle.BackColor = style.Appearance.BackColor;
            r.DefaultCellStyle.ForeColor = style.Appearance.ForeColor;
        }

        public object GetRowCellValue(int rowHandle, string fieldName)
        {
            return GetRowCellValue(rowHandle, Columns[fieldName]);
        }

        public object GetRowCellValue(int rowHandle, GridColumn column)
        {
            if (rowHandle < 0 || rowHandle >= Rows.Count)
                return null;
            if (column.UnboundType == UnboundColumnType.Bound)
                return TypeDescriptor.GetProperties(Rows[rowHandle])[column.FieldName].GetValue(Rows[rowHandle]);

            CustomColumnDataEventArgs e = new CustomColumnDataEventArgs();
            e.Column = column;
            e.IsGetData = true;
            e.RowHandle = e.ListSourceRowIndex = rowHandle;
            if (CustomUnboundColumnData != null)
                CustomUnboundColumnData(this, e);
            return e.Value;
        }

        public int[] GetSelectedRows()
        {
            List<int> rows = new List<int>();
            foreach (DataGridViewRow r in Dgv.SelectedRows)
                rows.Add(r.Index);
            rows.Sort();
            return rows.ToArray();
        }

        public int GetRowHandle(int visibleIndex)
        {
            return visibleIndex;
        }

        /// <summary>
        /// The rows are the bound list in its own order (no filter or sort), so a row handle is
        /// the row's index in the list.
        /// </summary>
        public int GetDataSourceRowIndex(int rowHandle)
        {
            return rowHandle;
        }

        public void SelectRow(int rowHandle)
        {
            Dgv.ClearSelection();
            Dgv.Rows[rowHandle].Selected = true;
        }

        public int FocusedRowHandle
        {
            get { return (Dgv.CurrentCell != null) ? Dgv.CurrentCell.RowIndex : -1; }
            set
            {
                foreach (DataGridViewCell cell in Dgv.Rows[value].Cells)
                {
                    if (cell.Visible)
                    {
                        Dgv.CurrentCell = cell;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Hands the value just chosen in a check cell to the unbound column, then shows the row
        /// again.
        /// </summary>
        public void PostEditor()
        {
            int row = FocusedRowHandle;
            if (pendingEditValue == null || row < 0)
                return;
            GridColumn column = Columns.Find(c => c.ColumnEdit is RepositoryItemCheckEdit);
            CustomColumnDataEventArgs e = new CustomColumnDataEventArgs();
            e.Column = column;
            e.IsSetData = true;
            e.RowHandle = e.ListSourceRowIndex = row;
            e.Value = pendingEditValue;
            pendingEditValue = null;
            if (CustomUnboundColumnData != null)
                CustomUnboundColumnData(this, e);
            FillRow(row);
        }

        public GridHitInfo CalcHitInfo(Point pt)
        {
            DataGridView.HitTestInfo hit = Dgv.HitTest(pt.X, pt.Y);
            GridHitInfo info = new GridHitInfo();
            info.InRow = hit.RowIndex >= 0;
            info.RowHandle = hit.RowIndex;
            return info;
        }

        private void Dgv_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
                return;
            GridColumn column = Columns.Find(c => c.dgvColumn.Index == e.ColumnIndex);
            RepositoryItemCheckEdit check = column.ColumnEdit as RepositoryItemCheckEdit;
            object value = GetRowCellValue(e.RowIndex, column);
            if (check != null && value is bool)
            {
                FocusedRowHandle = e.RowIndex;
                pendingEditValue = !(bool)value;
                check.RaiseEditValueChanged();
            }
        }

        private void Dgv_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && ShowGridMenu != null)
            {
                GridMenuEventArgs args = new GridMenuEventArgs();
                args.Point = e.Location;
                ShowGridMenu(this, args);
            }
        }
    }
}

namespace DevExpress.XtraGrid
{
    public class GridControl : UserControl, ISupportInitialize
    {
        internal DataGridView dgv = new DataGridView();
        public List<RepositoryItem> RepositoryItems = new List<RepositoryItem>();
        public List<BaseView> ViewCollection = new List<BaseView>();
        private BaseView mainView;
        private object dataSource;
        private int updating;

        public GridControl()
        {
            dgv.Dock = DockStyle.Fill;
            dgv.ReadOnly = true;
            dgv.AllowUserToAddRows = false;
            dgv.AllowUserToDeleteRows = false;
            dgv.RowHeadersVisible = false;
            dgv.MultiSelect = false;
            dgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            Controls.Add(dgv);
        }

        public BaseView MainView
        {
            get { return mainView; }
            set { mainView = value; }
        }

        public object DataSource
        {
            get { return dataSource; }
            set { dataSource = value; if (updating == 0) mainView.LayoutChanged(); }
        }

        public void BeginUpdate() { updating++; }

        public void EndUpdate()
        {
            if (--updating == 0)
                mainView.LayoutChanged();
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
