/*
 * Styles WinForms DataGridView controls: it sets header and row colours and fonts, optionally
 * paints 1-based row numbers into the row headers, toggles column visibility and read-only state,
 * applies display formats and alignment, and exports the grid to a CSV file chosen through a save
 * dialog. configureGridView sets the base look, and the other methods adjust single columns
 * afterwards. The formatting and alignment methods each finish by calling
 * LastColumnFillClientArea, so the last column stretches into any width left over. The instance
 * fonts are shared by configureGridView and the RowPostPaint handler.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Collections;
using System.IO;

namespace MELDARA.CommonUI
{
    public class GridViewUtils
    {
        public void configureGridView(DataGridView view, bool NumberRowHeader = false)
        {
            // Suspending layout groups the style changes below into one re-layout at ResumeLayout.
            view.SuspendLayout();

            view.ColumnHeadersDefaultCellStyle.BackColor = System.Drawing.Color.Blue;
            view.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            view.ColumnHeadersDefaultCellStyle.Font = _fontHeader;
            view.ColumnHeadersDefaultCellStyle.ForeColor = System.Drawing.Color.White;
            // WinForms ignores ColumnHeadersDefaultCellStyle.BackColor while header visual styles
            // are on, so without this the blue header would not show.
            view.EnableHeadersVisualStyles = false;

            if (NumberRowHeader)
            {
                view.RowHeadersVisible = true;
                // Removing with a new delegate later still works, because delegates compare equal
                // on target and method. It only matches when called on the same GridViewUtils
                // instance that added it.
                view.RowPostPaint += new DataGridViewRowPostPaintEventHandler(RowPostPaint);
            }
            else
            {
                view.RowHeadersVisible = false;
                view.RowPostPaint -= new DataGridViewRowPostPaintEventHandler(RowPostPaint);
            }

            view.AlternatingRowsDefaultCellStyle.BackColor = Color.LightSteelBlue;
            view.DefaultCellStyle.Font = _font;
            view.DefaultCellStyle.ForeColor = Color.Black;

            // Columns are sized to their content first, and only then is the leftover width
            // measured, so the last column fills exactly the gap that remains.
            view.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            LastColumnFillClientArea(view);
 
            view.ResumeLayout();
        }

        /// <summary>
        /// Adds up the widths of the visible columns plus the row header width. If the total is
        /// less than the client width, the last column by index is set to Fill. Example: visible
        /// columns of 100 and 150, a header of 40 and a client width of 400 give 290 &lt; 400, so
        /// the last column fills. This method never turns Fill off again.
        /// </summary>
        private void LastColumnFillClientArea(DataGridView view)
        {
            int width = 0;
            for (int i = 0; i < view.ColumnCount; i++)
            {
                if (view.Columns[i].Visible)
                {
                    width += view.Columns[i].Width;
                }
            }
            if (view.RowHeadersVisible)
            {
                width += view.RowHeadersWidth;
            }
            // The count check keeps Columns[Count - 1] from being read on an empty grid.
            if (view.Columns.Count > 0 && width < view.ClientSize.Width)
            {
                view.Columns[view.Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }
 
        }

        public void RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {

            DataGridView dataGridView = sender as DataGridView;
            // RowIndex is 0-based, so the first data row shows "1".
            string rowIndex = (e.RowIndex + 1).ToString();

            StringFormat centerFormat = new StringFormat()
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center
            };
            // The text is centred in a box the width of the row header and the height of the row,
            // placed at the row's left edge, so it lands in the header cell.
            Rectangle headerBounds = new Rectangle(e.RowBounds.Left, e.RowBounds.Top, dataGridView.RowHeadersWidth, e.RowBounds.Height);
            e.Graphics.DrawString(rowIndex, _fontHeader, SystemBrushes.ControlText, headerBounds, centerFormat);
        }

        //
        // Column Visibility
        //
        public void ColumnVisibility(DataGridView grid, string columnName, bool visible)
        {
            // Unknown column names are skipped without any message.
            if (grid.Columns.Contains(columnName))
            {
                setColumnnVisibilty(grid.Columns[columnName], visible);
            }
        }
        public void ColumnVisibility(DataGridView grid, int columnInex, bool visible)
        {
            // Indexes at or past the column count are skipped.
            if (grid.Columns.Count > columnInex)
            {
                setColumnnVisibilty(grid.Columns[columnInex], visible);
            }
        }
        public void ColumnVisibility(DataGridView grid, string[] columns, bool visible)
        {
            foreach (string column in columns)
            {
                ColumnVisibility(grid, column, visible);
            }
        }

        public void ColumnVisibility(DataGridView grid, int[] columns, bool visible)
        {
            foreach (int column in columns)
            {
                ColumnVisibility(grid, column, visible);
            }
        }

        public void ColumnReadOnly(DataGridView grid, int columnInex, bool readOnly)
        {
            if (grid.Columns.Count > columnInex)
            {
                setColumnReadOnly(grid.Columns[columnInex], readOnly);
            }
        }
        public void ColumnReadOnly(DataGridView grid, int[] columns, bool readOnly)
        {
            foreach (int column in columns)
            {
                if (grid.Columns.Count > column) 
                {
                    setColumnReadOnly(grid.Columns[column], readOnly);
                }
            }
        }


        private void setColumnnVisibilty(DataGridViewColumn dc, bool vis)
        {
            dc.Visible = vis;
        }

        private void setColumnReadOnly(DataGridViewColumn dc, bool readOnly)
        {
            dc.ReadOnly = readOnly;
        }
 

        //
        // Formatting
        //
        public void FormatColumn(DataGridView grid, string columnName, string formatString)
        {
            if (grid.Columns.Contains(columnName))
            {
                // The format string only changes how cell values are shown, for example "N2" for
                // two decimals. The bound values stay the same.
                ColumnFormat(grid.Columns[columnName], formatString);
            }
            LastColumnFillClientArea(grid); // ensure no gaps
        }

        public void FormatColumn(DataGridView grid, string[] columns, string format)
        {
            foreach (string column in columns)
            {
                // Each single-name call already re-runs the fill check; the call after the loop
                // runs it once more.
                FormatColumn(grid, column, format);
            }
            LastColumnFillClientArea(grid); // ensure no gaps
        }

        private void ColumnFormat(DataGridViewColumn dc, string format)
        {
            dc.DefaultCellStyle.Format = format;
        }

        //
        // Export contents to CSV
        //
        public void ExportToCsv(DataGridView grid, string title)
        {

            SaveFileDialog sfd = new SaveFileDialog();

            // The date parts are not zero-padded, so month 1 with day 12 and month 11 with day 2
            // both give the digits "112".
            string stime = String.Format("{0}{1}{2}{3}{4}{5}",
                DateTime.Now.Year,
                DateTime.Now.Month,
                DateTime.Now.Day,
                DateTime.Now.Hour,
                DateTime.Now.Minute,
                DateTime.Now.Second);

            sfd.FileName = string.Format("{0}_{1}", title, stime);
            sfd.DefaultExt = "csv";
            sfd.Filter = "CSV | *.csv";
            DialogResult result = sfd.ShowDialog();

            if (result == DialogResult.OK && !string.IsNullOrEmpty(sfd.FileName))
            {
                StreamWriter csv = new StreamWriter(sfd.FileName, false);
                string HeaderText = "";
                // iColCount is the last column index. With no columns it is -1, so the header line
                // stays empty and the loops do not run. Hidden columns are exported too.
                int iColCount = grid.ColumnCount - 1;
                if (iColCount >= 0)
                {
                    HeaderText = CsvField(grid.Columns[0].HeaderText);
                }
                for (int i = 1; i <= iColCount; i++)
                {
                    HeaderText = HeaderText + "," + CsvField(grid.Columns[i].HeaderText);
                }
                csv.WriteLine(HeaderText);
                foreach (DataGridViewRow dr in grid.Rows)
                {
                    // The placeholder row for adding new data is left out of the file.
                    if (!dr.IsNewRow)
                    {
                        string cells = "";
                        // Convert.ToString turns null cell values into an empty string, and
                        // CsvField maps null to "" as well.
                        cells = CsvField(Convert.ToString(dr.Cells[0].Value));
                        for (int i = 1; i <= iColCount; i++)
                        {
                            cells = cells + "," + CsvField(Convert.ToString(dr.Cells[i].Value));
                        }
                        csv.WriteLine(cells);
                    }
                }
                csv.Flush();
                csv.Close();
                MessageBox.Show("Save Complete");
            }
        }


        /// <summary>
        /// Quotes a field when it holds a comma, a quote or a line break, and doubles any inner
        /// quotes. Example: a,"b becomes "a,""b". Other values are written unchanged.
        /// </summary>
        private static string CsvField(string value)
        {
            if (value == null)
            {
                return "";
            }
            if (value.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0)
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }
            return value;
        }

        //
        // Column Alignment
        //
        public void AlignColumns(DataGridView grid, string columnName, DataGridViewContentAlignment alignment)
        {
            if (grid.Columns.Contains(columnName))
            {
                ColumnAlign(grid.Columns[columnName], alignment);
            }
            LastColumnFillClientArea(grid); // ensure no gaps
        }

        public void AlignColumns(DataGridView grid, string[] columnName, DataGridViewContentAlignment alignment)
        {
            // Names the grid does not contain are skipped. The fill check runs once after the
            // loop.
            for (int i = 0; i < columnName.Length; i++)
            {
                if (grid.Columns.Contains(columnName[i]))
                {
                    ColumnAlign(grid.Columns[columnName[i]], alignment);
                }
            }
            LastColumnFillClientArea(grid); // ensure no gaps
        }

        public void AlignAllColumns(DataGridView grid, DataGridViewContentAlignment alignment)
        {
            for (int i = 0; i < grid.ColumnCount; i++)
            {
                ColumnAlign(grid.Columns[i], alignment);
            }
            LastColumnFillClientArea(grid); // ensure no gaps
        }

        private void ColumnAlign(DataGridViewColumn dc, DataGridViewContentAlignment alignment)
        {
            dc.DefaultCellStyle.Alignment = alignment;
        }

        //
        // member variabes
        //
        public Font _font = new Font("Arial Regular", 12, FontStyle.Regular, GraphicsUnit.Point, 0);
        /// <summary>
        /// These fonts are public instance fields, so a caller can replace them before
        /// configureGridView reads them.
        /// </summary>
        public Font _fontItalic = new Font("Arial Regular", 12, FontStyle.Italic, GraphicsUnit.Point, 0);
        /// <summary>
        /// _fontHeader is used for both the column headers and the row numbers painted in
        /// RowPostPaint.
        /// </summary>
        public Font _fontHeader = new Font("Arial Regular", 12, FontStyle.Bold, GraphicsUnit.Point, 0);
        public ArrayList readOnlyColumns = new ArrayList(new string[] { "PARAMETER", "DESCRIPTION", "READING", "UPDATERATE" });
    }

    
}
