/*
 * Configures DevExpress grid views so they share one look and one editing policy, and saves and
 * loads grid tables as XML configuration files. configureGridView sets fonts, layout and options,
 * and attaches the header, row-number, row-style and editor handlers defined below. Those handlers
 * read the shared font fields and the readOnlyColumns list while the grid paints or opens editors.
 * SaveConfigurations writes each grid's table plus a trailing "Hash" table of per-table SHA-1
 * digests and a revision row. LoadConfigurations reads that layout back and rejects a file whose
 * set name, digests or revision do not match.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using System.Data;
using System.Xml;
using System.IO;
using System.Runtime.Serialization;
using System.Reflection;
using System.Security.Cryptography;

namespace MELDARA.CommonUI
{
    public class GridViewHelper
    {
        /// <summary>
        /// These fonts are shared by every view this instance configures. The header, row-number
        /// and row-style handlers also read them while painting.
        /// </summary>
        public Font _font = new Font("Arial Regular", 12, FontStyle.Regular, GraphicsUnit.Point, (byte)(0));
        public Font _fontItalic = new Font("Arial Regular", 12, FontStyle.Italic, GraphicsUnit.Point, (byte)(0));
        public Font _fontHeader = new Font("Arial Regular", 12, FontStyle.Bold, GraphicsUnit.Point, (byte)(0));
        /// <summary>
        /// Names are matched against a focused column's name after "col" is removed and the text is
        /// upper-cased, so "colReading" blocks editing through "READING".
        /// </summary>
        public ArrayList readOnlyColumns = new ArrayList(new String[] { "PARAMETER", "DESCRIPTION", "READING", "UPDATERATE" });

        public void configureGridView(GridView view, bool NumberRowHeader = false, int betfitrowcount = 10)
        {
            view.Appearance.HeaderPanel.TextOptions.HAlignment = HorzAlignment.Center;
            // Header height is the bold header font's line height plus 10 pixels of padding.
            view.ColumnPanelRowHeight = (int)(_fontHeader.GetHeight()) + 10;

            view.CustomDrawColumnHeader += paintColHdr;

            // BestFitColumns sizes each column from at most this many rows, so it must be set
            // before the call.
            view.OptionsView.BestFitMaxRowCount = betfitrowcount;
            view.BestFitColumns();
            view.OptionsMenu.EnableColumnMenu = false;
            view.OptionsFind.AllowFindPanel = false;
            view.OptionsFind.ShowFindButton = false;
            view.OptionsView.ShowGroupPanel = false;
            view.OptionsSelection.MultiSelect = false;
            view.OptionsView.ShowFilterPanelMode = DevExpress.XtraGrid.Views.Base.ShowFilterPanelMode.Never;
            view.IndicatorWidth = 40;

            if (NumberRowHeader)
                view.CustomDrawRowIndicator += new DevExpress.XtraGrid.Views.Grid.RowIndicatorCustomDrawEventHandler(CustomDrawRowIndicator);

            Boolean readonlycolumnshidden = false;
            foreach (GridColumn col in view.Columns)
            {
                col.OptionsColumn.AllowMove = false;
                col.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
                col.OptionsFilter.AllowFilter = false;
                col.AppearanceHeader.Font = _fontHeader;

                // These four columns hold per-row flags that the row-style and editor handlers
                // read. They are hidden rather than removed so their values stay in the bound
                // rows.
                if (col.Name == "colReadOnly" || col.Name == "colIsVisible" || col.Name.Equals("colDuplicate") || col.Name.Equals("colBadAddress"))
                {
                    col.Visible = false;
                    // colIsVisible is hidden but does not switch on custom row styling. Only the
                    // ReadOnly, Duplicate and BadAddress flags drive GenerateRowStyle.
                    if (col.Name == "colReadOnly" || col.Name.Equals("colDuplicate") || col.Name.Equals("colBadAddress"))
                        readonlycolumnshidden = true;
                }

                // Description, Reading and any column whose name contains "Parameter" are
                // left-aligned. Every other column is centred.
                if (!col.Name.Equals("colDescription") && !col.Name.Contains("Parameter") && !col.Name.Equals("colReading"))
                    col.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;
                else
                    col.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Near;
            }

            view.ShowingEditor += ShowingEditor;

            view.Appearance.EvenRow.BackColor = Color.Transparent;
            view.Appearance.EvenRow.BackColor2 = Color.Transparent;
            view.Appearance.EvenRow.Font = _font;
            view.Appearance.OddRow.Font = _font;

            // When flag columns are hidden, GenerateRowStyle paints the alternating rows itself.
            // The built-in even and odd appearances are switched off so they do not compete with
            // it.
            if (readonlycolumnshidden)
            {
                view.RowStyle += new RowStyleEventHandler(GenerateRowStyle);
                view.OptionsView.EnableAppearanceEvenRow = false;
                view.OptionsView.EnableAppearanceOddRow = false;
            }
            else
            {
                view.OptionsView.EnableAppearanceEvenRow = true;
                view.OptionsView.EnableAppearanceOddRow = true;
            }
        }

        void paintColHdr(object sender, ColumnHeaderCustomDrawEventArgs e)
        {
            // A null column is the empty header area beside the columns, so the default drawing is
            // kept for it.
            if (e.Column == null) return;

            Color c1 = Color.Blue;
            Color c2 = Color.Blue;
            Rectangle r = e.Bounds;
            // The 3D border is drawn on the full bounds. The fill is then shrunk by one pixel on
            // each side so the border stays visible.
            ControlPaint.DrawBorder3D(e.Graphics, e.Bounds);
            Brush brush = e.Cache.GetGradientBrush(r, c1, c2, e.Column.AppearanceHeader.GradientMode);
            r.Inflate(-1, -1);
            e.Graphics.FillRectangle(brush, r);
            e.Appearance.ForeColor = Color.White;
            e.Appearance.DrawString(e.Cache, e.Info.Caption, e.Info.CaptionRect);
            e.Appearance.Font = _fontHeader;
            // Inner elements such as sort or filter glyphs are drawn after the caption. Setting
            // Handled then stops the grid from drawing the header a second time.
            foreach (DrawElementInfo elem in e.Info.InnerElements)
            {
                if (!elem.Visible) continue;
                ObjectPainter.DrawObject(e.Cache, elem.ElementPainter, elem.ElementInfo);
            }
            e.Handled = true;
        }

        void CustomDrawRowIndicator(object sender, RowIndicatorCustomDrawEventArgs e)
        {
            // Negative handles keep their default indicator. Data row handle 0 is shown as "1", so
            // the numbers start at 1.
            if (e.RowHandle > -1)
            {
                e.Info.Appearance.Font = _fontHeader;
                e.Info.Appearance.Options.UseFont = true;
                e.Info.DisplayText = (e.RowHandle + 1).ToString();
            }
        }

        //Highlight Duplicate parameters
        public void GenerateRowStyle(object sender, RowStyleEventArgs e)
        {
            // Negative handles are not data rows and get no custom style.
            if (e.RowHandle >= 0)
            {
                GridView view = sender as GridView;
                try
                {
                    DataRowView row = (DataRowView)view.GetRow(e.RowHandle);

                    // The checks run in a fixed priority: ReadOnly first (grey italic), then
                    // Duplicate, then BadAddress (both salmon italic). A row with several flags
                    // set shows only the first one that matches. A flag counts only when its text
                    // is exactly "True".
                    if (row != null && row.Row.Table.Columns.Contains("ReadOnly") && row["ReadOnly"].ToString().Equals("True"))
                    {
                        e.Appearance.BackColor = Color.LightGray; 
                        e.Appearance.BackColor2 = Color.LightGray; 
                        e.Appearance.ForeColor = Color.Gray;
                        e.Appearance.Font = _fontItalic;
                    }
                    else if (row != null && row.Row.Table.Columns.Contains("Duplicate") && row["Duplicate"].ToString().Equals("True"))
                    {
                        e.Appearance.BackColor = Color.LightSalmon;
                        e.Appearance.BackColor2 = Color.LightSalmon;
                        e.Appearance.Font = _fontItalic;
                    } 
                    else if (row != null && row.Row.Table.Columns.Contains("BadAddress") && row["BadAddress"].ToString().Equals("True"))
                    {
                        e.Appearance.BackColor = Color.LightSalmon;
                        e.Appearance.BackColor2 = Color.LightSalmon;
                        e.Appearance.Font = _fontItalic;
                    }
                    else
                    {
                        // Handle 1, the second row, takes the EvenRow paint appearance and handle
                        // 0 takes OddRow, which alternates the rows by their 1-based position.
                        if (e.RowHandle % 2 != 0) //avoid use devexpress function that is not working when readonly column not showed (e.RowHandle % 2 == 0)
                            e.Appearance.Assign(view.PaintAppearance.EvenRow);
                        else
                            e.Appearance.Assign(view.PaintAppearance.OddRow);
                    }
                }
                catch
                {
                    if (e.RowHandle % 2 != 0) //avoid use devexpress function that is not working when readonly column not showed (e.RowHandle % 2 == 0)
                        e.Appearance.Assign(view.PaintAppearance.EvenRow);
                    else
                        e.Appearance.Assign(view.PaintAppearance.OddRow);
                }
            }
        }

        public void ShowingEditor(object sender, CancelEventArgs e)
        {
            GridView view = sender as GridView;
            DataRowView row = (DataRowView)view.GetFocusedRow();

            // The list is upper-cased in place on every call, so names added in any case still
            // match.
            for (int i = 0; i < readOnlyColumns.Count; i++)
            {
                readOnlyColumns[i] = readOnlyColumns[i].ToString().ToUpper();
            }

            // Replace removes every "col" in the name, not only the prefix. For example,
            // "colProtocol" becomes "PROTO".
            if (readOnlyColumns.Contains(view.FocusedColumn.Name.Replace("col", string.Empty).Trim().ToUpper()))
                e.Cancel = true;

            // A null focused row, or a table without a ReadOnly column, throws here. The empty
            // catch then leaves editing allowed.
            try
            {
                if (row["ReadOnly"].ToString().Equals("True"))
                    e.Cancel = true;
            }
            catch { }
        }

        /// <summary>
        /// Scans data rows in display order and returns the first row whose SearchColumn text
        /// contains SearchTerm, ignoring case. It returns null when no row matches or the view has
        /// no data rows. An empty SearchTerm matches the first row.
        /// </summary>
        public DataRowView GetDataRow(GridView dt, int SearchColumn, String SearchTerm)
        {
            DataRowView ret = null;
            for (int i = 0; i < dt.DataRowCount; i++)
            {
                ret = (DataRowView)dt.GetRow(i);
                if (ret[SearchColumn].ToString().ToUpper().Contains(SearchTerm.ToUpper()))
                    return ret;
                else
                    ret = null;
            }
            return ret;
        }

        public void SaveConfigurations(String type, List<GridControl> grids, ref string lastDirectory, ref string msg)
        {
            var s = new SaveFileDialog();

            // The entry assembly's file version provides the Major.Minor revision written into the
            // hash table.
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
            String dir = lastDirectory;
            // A default folder is chosen only when no earlier file path is remembered. The dialog
            // starts in Configs\<type> only if the working directory path contains "DataWorks".
            // The chosen folder is created even when the dialog does not start there.
            if (String.IsNullOrEmpty(dir))
            {
                dir = System.Environment.CurrentDirectory;
                if (dir.Contains("DataWorks"))
                {
                    dir = Path.Combine(dir, "Configs");
                    dir = Path.Combine(dir, type);
                    s.InitialDirectory = dir;
                }

                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
            }

            s.Filter = "DataWorks File (*.dw)|*.dw";
            s.ShowDialog();

            if (!String.IsNullOrEmpty(s.FileName))
            {
                // The full path of the chosen file is stored, not only its folder, and it is
                // passed back through the ref parameter.
                lastDirectory = s.FileName;
                // Copy tables from grids into new data set before writing the xml to disk
                // This allows us to add a parity calculation
                DataSet tempDataSet = new DataSet(String.Format("DataWorks{0}", type));
                DataTable hashTable = new DataTable("Hash");
                hashTable.Columns.Add("Data", typeof(string));
                foreach (GridControl grid in grids)
                {
                    if (grid.DataSource != null)
                        tempDataSet.Tables.Add(((DataTable)grid.DataSource).Copy());
                }

                // Each table gets one hash row, in the same order as the tables.
                // LoadConfigurations relies on this by pairing hash row i with table i.
                foreach (DataTable tbl in tempDataSet.Tables)
                {
                    DataRow row = hashTable.NewRow();
                    row["Data"] = calculatSHA(Serialize(tbl));
                    hashTable.Rows.Add(row);
                }

                // The revision row follows all the hash rows, for example "Revision:2.3".
                DataRow rev = hashTable.NewRow();
                rev["Data"] = String.Format("Revision:{0}.{1}", fileVersion.FileMajorPart, fileVersion.FileMinorPart);
                hashTable.Rows.Add(rev);

                // The hash table is added last, so on load it is Tables[Count - 1]. WriteSchema
                // stores column types so that the tables read back can be hashed the same way.
                tempDataSet.Tables.Add(hashTable);
                tempDataSet.WriteXml(s.FileName, XmlWriteMode.WriteSchema);
                msg = String.Format("File saved sucessfully: {0}", s.FileName);
            }
            else
                msg = "No configuration was saved.";
        }

        public DataSet LoadConfigurations(String type, ref string lastDirectory, ref string msg)
        {
            var s = new OpenFileDialog();
            DataSet tempDataSet = new DataSet();
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetEntryAssembly().Location);

            String dir = lastDirectory;
            if (String.IsNullOrEmpty(dir))
            {
                dir = System.Environment.CurrentDirectory;
                if (dir.Contains("DataWorks"))
                {
                    dir = Path.Combine(dir, "Configs");
                    dir = Path.Combine(dir, type);
                    s.InitialDirectory = dir;
                }
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
            }

            s.Filter = "DataWorks File (*.dw)|*.dw";
            s.ShowDialog();

            if (!String.IsNullOrEmpty(s.FileName))
            {
                lastDirectory = s.FileName;
                XmlReaderSettings settings = new XmlReaderSettings();
                // DTD processing is prohibited and no resolver is set, so the reader does not
                // fetch external entities or DTDs named in the file.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(s.FileName, settings))
                    tempDataSet.ReadXml(reader, XmlReadMode.ReadSchema);

                if (!tempDataSet.DataSetName.Equals(String.Format("DataWorks{0}", type)))
                {
                    msg = String.Format("Configuration file is not for the {0}", type);
                    return null;
                }

                // Rows of the final table are walked in order. Hash row i is compared with a fresh
                // digest of table i, and the revision row is checked against the running version.
                for (int i = 0; i < tempDataSet.Tables[tempDataSet.Tables.Count - 1].Rows.Count; i++)
                {
                    DataRow row = tempDataSet.Tables[tempDataSet.Tables.Count - 1].Rows[i];
                    if (!row["Data"].ToString().Contains("Revision"))
                    {
                        // Both values are Base64 text, and Equals compares the stored string with
                        // the newly computed one.
                        if (!row["Data"].Equals(calculatSHA(Serialize(tempDataSet.Tables[i]))))
                        {
                            msg = "Configuration file is not valid";
                            return null;
                        }
                    }
                    else
                    {
                        Version openedVersion = new Version(row["Data"].ToString().Replace("Revision:", String.Empty).Trim());
                        if (new Version(fileVersion.FileVersion) < openedVersion)
                        {
                            msg = "File version is not compatible with this version of DataWorks";
                            return null;
                        }
                    }
                }
                msg = String.Format("{0}", s.FileName);
                return tempDataSet;
            }
            else
            {
                msg = "No file selected";
                return null;
            }
        }

        /// <summary>
        /// Produces the DataContractSerializer bytes of a table, which SaveConfigurations and
        /// LoadConfigurations hash for the per-table check.
        /// </summary>
        public byte[] Serialize(DataTable table)
        {
            DataContractSerializer ser = new DataContractSerializer(typeof(DataTable));
            var stream = new MemoryStream();
            XmlDictionaryWriter.CreateBinaryWriter(stream);
            ser.WriteObject(stream, table);
            return stream.ToArray();
        }

        /// <summary>
        /// Returns the Base64 text of the 20-byte SHA-1 digest of the data, which is always 28
        /// characters long.
        /// </summary>
        public String calculatSHA(Byte[] data)
        {
            var sha1 = new SHA1CryptoServiceProvider();
            return Convert.ToBase64String(sha1.ComputeHash(data));
        }


    }
}
