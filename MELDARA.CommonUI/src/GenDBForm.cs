/*
 * Shows one database row at a time as a column of label and text box pairs, with a navigator
 * docked below for moving between rows and saving edits. The rows come either from a data set
 * passed to setBindingSource or, on load, from the query set by setSQL run on the connection
 * chosen by setDataConnection. The text boxes and the navigator share one BindingSource. Each time
 * the current row changes, its trimmed values are copied into origValues. The navigator's end-edit
 * button commits the edits and writes back only the columns that differ from that copy, as an
 * UPDATE keyed on keyField.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using MELDARA.Common;
using DataColumn = System.Data.DataColumn;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Card;
using DevExpress.XtraGrid.Views.Layout;

namespace MELDARA.CommonUI {
    public partial class GenDBForm : Form {
        private string sql;
        private DataConnection dc;
        private DCBoundDataSet data;
        private BindingSource bindingSrc;
        /// <summary>
        /// Column used in the UPDATE's WHERE clause. It is never written in the SET list, and its
        /// text box is read-only. It stays empty unless setBindingSource is called.
        /// </summary>
        private string keyField = "";
        private string tableName = "";
        /// <summary>
        /// Trimmed string values of the current row in column order, filled by saveValues.
        /// updateRecord compares against it and takes the key value from it.
        /// </summary>
        private List<string> origValues = new List<string>();

        public GenDBForm() {
            InitializeComponent();
        }

        public void setTitle(string title) {
            this.Text = title;
        }

        public void setSQL(string sql) {
            this.sql = sql;
        }
        public void setDataConnection(string name) {
            this.dc = DataConnections.getConnection(name);
        }

        /// <summary>
        /// The data table's own name is the UPDATE target. When the table has no name, the name the
        /// data set derives from its query is used instead.
        /// </summary>
        public void setBindingSource(string keyField,DCBoundDataSet dcDataSet) {
            if ( String.IsNullOrEmpty(dcDataSet.getDataTable().TableName) ) {
                tableName = dcDataSet.getTableNameFromQuery();
            } else {
                tableName = dcDataSet.getDataTable().TableName;
            }
            this.keyField = keyField;
            data = dcDataSet;
            this.bindingSrc = data.getBindingSource();
        }
        /// <summary>
        /// Writes trimmed text into the first panel text box whose Tag equals colidx, which is the
        /// column index createControls assigns. It does nothing when no box matches.
        /// </summary>
        public void setText(string txt,int colidx ) {
            foreach ( Control c in this.panel1.Controls ) {
                if ( c.Tag != null && ((int)c.Tag) == colidx && (c as TextBox) != null ) {
                    (c as TextBox).Text = (txt.Trim());
                    return;
                }
            }
        }
        /// <summary>
        /// When the position lies outside the rows, for example -1 on an empty table, the list is
        /// left empty. updateRecord then skips the save.
        /// </summary>
        public void saveValues() {
            DataTable dt = data.getDataTable();
            origValues.Clear();
            int pos = bindingSrc.Position;
            int colnum = 0;
            string val;
            if (pos >= 0 && pos < dt.Rows.Count) {
                foreach (DataColumn c in dt.Columns) {
                    val = dt.Rows[pos][colnum].ToString().Trim();
                    origValues.Add(val);
                    ++colnum;
                }
            }
        }
        /// <summary>
        /// Pushes each column of the current row into its text box by index, then takes a fresh
        /// copy so later edits are compared with these values.
        /// </summary>
        public void recordMoved() {
            DataTable dt = data.getDataTable();
            int pos = bindingSrc.Position;
            int colnum = 0;
            string val;
            foreach (DataColumn c in dt.Columns) {
                val = dt.Rows[pos][colnum].ToString().Trim();
                setText(val, colnum);
                ++colnum;
            }
            saveValues();
        }
        /// <summary>
        /// Example: columns Id (key), Name and City, with the copy 7, Ann, Rome and the current row
        /// 7, Ann, O'Hara. These give Update [T] set City='O''Hara' Where Id='7'. Values are
        /// compared as trimmed strings, and single quotes are doubled.
        /// </summary>
        public void updateRecord() {
            StringBuilder sql = new StringBuilder();
            List<string> newValues = new List<string>();
            DataTable dt = data.getDataTable();
            int pos = bindingSrc.Position;
            int colnum = 0;
            string val;
            // Nothing is written when no valid row is current, or when the copy's length differs
            // from the column count, as happens after saveValues found no row.
            if (pos < 0 || pos >= dt.Rows.Count || origValues.Count != dt.Columns.Count) {
                return;
            }
            foreach (DataColumn c in dt.Columns) {
                val = dt.Rows[pos][colnum].ToString().Trim();
                newValues.Add(val);
                ++colnum;
            }

            string keyValue;
            bool changed = false;

            keyValue = "";
            changed = false;
            sql.AppendFormat("Update [{0}] set ", this.tableName);
            int changedCount = 0;
            for (int i = 0; i < dt.Columns.Count; ++i) {
                // The key comes from the copy, not from the edited row, so the WHERE clause
                // matches the row as last loaded or saved.
                if (dt.Columns[i].ColumnName.Equals(this.keyField)) {
                    keyValue = origValues[i];
                    continue;
                }
                if (!newValues[i].Equals(origValues[i])) {
                    if ((++changedCount) > 1)
                        sql.Append(", ");
                    sql.AppendFormat("{0}='{1}'", dt.Columns[i].ColumnName, newValues[i].Replace("'", "''"));
                    changed = true;
                }
            }
            if (!changed) {
                return;
            }
            sql.AppendFormat(" Where {0}='{1}'", this.keyField, keyValue.Replace("'", "''"));
            try {
                dc.execSQL(sql.ToString(), 30);
                // On success the copy becomes the saved values. On failure the copy is kept and
                // the error is shown, so a later end-edit sends the same differences again.
                saveValues();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "SQL Error");
            }
        }
        /// <summary>
        /// Adds one row of controls per column. Labels sit at x 10 and text boxes at x 200, 30
        /// pixels apart starting at y 20, so the third column sits at y 80. Each box is bound to
        /// the shared BindingSource by column name and tagged with its column index.
        /// </summary>
        public void createControls() {
            int x, y;
            Label l;
            TextBox t;
            int height = 20;
            Font f = new System.Drawing.Font("Arial", 12);
            x = 10;
            y = 20;
            int x2 = 200;
            int yinc = 10;
            int labelLen = 140;
            int textWidth = 200;
            DataTable dt = data.getDataTable();
            int pos = bindingSrc.Position;
            int colnum = 0;
            foreach (DataColumn dc in dt.Columns) {
                l = new Label();
                l.Font = f;
                l.Text = dc.ColumnName;
                l.Width = labelLen;
                l.Height = height;
                l.Left = x;
                l.Top = y;
                t = new TextBox();
                t.Font = f;
                t.Width = textWidth;
                t.Height = height;
                t.Left = x2;
                t.Top = y;
                t.DataBindings.Add(new Binding("Text", bindingSrc, dc.ColumnName, true));
                t.Tag = colnum;
                if (dc.ColumnName.Equals(this.keyField))
                    t.ReadOnly = true;
                this.panel1.Controls.Add(l);
                this.panel1.Controls.Add(t);
                y += height + yinc;
                ++colnum;
            }
            if (this.panel1.VerticalScroll != null) {
                panel1.VerticalScroll.Enabled = true;
                panel1.VerticalScroll.Visible = true;
                panel1.VerticalScroll.Value = panel1.VerticalScroll.Maximum;
            }

            // Takes the first copy, so an edit made before any navigation can still be compared.
            this.saveValues();
        }
        public void createNavBar() {
        }

        /// <summary>
        /// When no data set was supplied, one is built from the stored SQL on the stored
        /// connection. If that returns null, a message is shown and no controls are created.
        /// </summary>
        private void GenDBForm_Load(object sender, EventArgs e) {
            if ( data == null ) {
                data = dc.createBoundDataSource(sql);
                if (data != null) {
                    this.bindingSrc = data.getBindingSource();
                } else {
                    MessageBox.Show("Data Not Found");
                    return;
                }
            }
            this.dataNavigator1.DataSource = this.bindingSrc.DataSource;
            this.dataNavigator1.Position = this.bindingSrc.Position;
            this.createControls();
            this.createNavBar();
        }

        /// <summary>
        /// Moves the BindingSource to the navigator's row and copies that row, so edits are always
        /// compared with the row now shown.
        /// </summary>
        private void dataNavigator1_PositionChanged(object sender, EventArgs e) {
            bindingSrc.Position = dataNavigator1.Position;
            this.saveValues();
        }

        /// <summary>
        /// EndEdit pushes the text box edits into the row before updateRecord compares it with the
        /// copy. Setting Handled stops the navigator's own handling of the button.
        /// </summary>
        private void dataNavigator1_ButtonClick(object sender, NavigatorButtonClickEventArgs e) {
            if (e.Button.ButtonType == DevExpress.XtraEditors.NavigatorButtonType.EndEdit) {
                bindingSrc.EndEdit();
                e.Handled = true;
                this.updateRecord();
            }
        }
    }
}
