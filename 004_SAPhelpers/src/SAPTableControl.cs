/*
 * Drives a SAP GUI table control: it resolves column and row wrappers from id parts, reads and
 * writes single cells, and selects rows from a range text. It also moves both scrollbars by half
 * pages and exports or imports the whole table as a serialized DataTable. The control shows only a
 * window of rows, so export and row selection move the vertical scrollbar, look the control up
 * again by id through the window, and replace Base with the fresh reference. Export reads cells by
 * visible-window offset, while GetCellValue and SetCellValue index the Rows collection directly.
 * Most COM failures are caught, recorded in ErrorMessage and turned into null, zero or empty
 * results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.CSharp.RuntimeBinder;

namespace SAPhelpers
{
    public class SAPTableControl : SAPBase, ISAPTableCount, ISAPDataTable, ISAPCell, ISAPHScroll, ISAPVScroll, ISAPSelectRows
    {
        /// <summary>
        /// Hides the inherited Base with the typed table control. The constructor's cast leaves it
        /// null when the interop object is not a table, and the paging code reassigns it after each
        /// lookup by id.
        /// </summary>
        public new SAPFEWSELib.GuiTableControl Base = null;

        public SAPTableControl(SAPBase _base) : base(_base.Window, _base.Interop)
        {
            Base = _base.Interop as SAPFEWSELib.GuiTableControl;
        }

        public override SAPType IsSAPType
        {
            get
            {
                return SAPType.SAPTableControl;
            }
        }

        public override string Text
        {
            get
            {
                return Base.Text;
            }
        }

        public override string Tooltip
        {
            get
            {
                return "";
            }
        }

        public override string GetId()
        {
            return Base.Id;
        }

        public override Bitmap CaptureThumbImage(string actionname, object[] parameters)
        {
            try
            {
                // Only the cell actions get a thumbnail centred on the cell. The parameters hold
                // the column first and the row second, the order GetCellValueParams and
                // SetCellValueParams produce.
                if (actionname == "GetCellValue" || actionname == "SetCellValue")
                {
                    Rectangle rectangle = Interop.ScreenRectangle(10);
                    if (rectangle.IsEmpty)
                    {
                        return null;
                    }

                    int column = int.Parse($"{parameters[0]}");
                    int rowindex = int.Parse($"{parameters[1]}");
                    SAPFEWSELib.GuiTableRow guiTableRow = (SAPFEWSELib.GuiTableRow)Base.Rows.ElementAt(rowindex);
                    SAPBase cell = SAPBase.New(Window, guiTableRow.ElementAt(column));
                    Rectangle cellRectangle = cell.Interop.ClientRectangle();
                    // The point is the centre of the cell's client rectangle; a cell at X 40 with
                    // width 100 gives X 90.
                    return CaptureThumbImage(rectangle, new Point(cellRectangle.X + cellRectangle.Width / 2, cellRectangle.Y + cellRectangle.Height / 2));
                }

                return base.CaptureThumbImage(actionname, parameters);
            }
            catch
            {
                // Bad parameters, an out-of-range row or column, or a failed capture all yield no
                // image.
                return null;
            }
        }

        /// <summary>
        /// Expects ids[0] to be "Column" or "Row" and ids[1] to be the index, the pair that
        /// SAPTableColumn.GetId and SAPTableRow.GetId append after the table id. Any other kind, or
        /// an element of the wrong type, gives null; a missing or non-numeric index is caught and
        /// recorded.
        /// </summary>
        public override SAPBase FromId(string[] ids)
        {
            try
            {
                int index = int.Parse(ids[1]);
                if (ids[0] == "Column")
                {
                    SAPFEWSELib.GuiTableColumn guiTableColumn = Base.Columns.ElementAt(index) as SAPFEWSELib.GuiTableColumn;
                    if (guiTableColumn != null)
                    {
                        // Index must be set here because the wrappers build their ids from it.
                        return new SAPTableColumn(this, guiTableColumn)
                        {
                            Index = index
                        };
                    }
                }
                else if (ids[0] == "Row")
                {
                    SAPFEWSELib.GuiTableRow guiTableRow = Base.Rows.ElementAt(index) as SAPFEWSELib.GuiTableRow;
                    if (guiTableRow != null)
                    {
                        return new SAPTableRow(this, guiTableRow)
                        {
                            Index = index
                        };
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return null;
            }
        }

        public int ColumnCount()
        {
            try
            {
                return Base.Columns.Count;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return 0;
            }
        }

        /// <summary>
        /// Turns range text into sorted, distinct row indexes. Pieces are comma separated, and each
        /// is a number or a from-to pair in either order: "5, 1-3, 2" gives 1, 2, 3, 5 and "7-4"
        /// gives 4, 5, 6, 7. Pieces that do not parse are dropped. Any piece with a dash is split
        /// as a range, so "-3" becomes an empty bound and a 3, and it is dropped too.
        /// </summary>
        public int[] ParseSapRange(string rangeString)
        {
            if (string.IsNullOrWhiteSpace(rangeString))
            {
                return new int[0];
            }

            HashSet<int> rows = new HashSet<int>();
            string[] pieces = rangeString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string piece in pieces)
            {
                string trimmed = piece.Trim();
                if (trimmed.Contains("-"))
                {
                    string[] bounds = trimmed.Split('-');
                    // The bounds are not trimmed, but int.TryParse accepts surrounding white
                    // space, so "1 - 3" still works; "1-2-3" gives three bounds and is ignored.
                    if (bounds.Length == 2 && int.TryParse(bounds[0], out var first) && int.TryParse(bounds[1], out var second))
                    {
                        int from = Math.Min(first, second);
                        int to = Math.Max(first, second);
                        for (int j = from; j <= to; j++)
                        {
                            rows.Add(j);
                        }
                    }
                }
                else if (int.TryParse(trimmed, out var row))
                {
                    rows.Add(row);
                }
            }

            return rows.OrderBy(x => x).ToArray();
        }

        /// <summary>
        /// Selects each listed absolute row index, scrolling first whenever the row lies outside
        /// the visible window. It sets the row's Selected property, and if that fails it sets
        /// Selected on the row's first cell by reflection. A row where both fail is skipped with no
        /// error recorded.
        /// </summary>
        public void SelectRowsTable(SAPFEWSELib.GuiTableControl tableComponent, int[] rowIndices)
        {
            if (tableComponent == null)
            {
                return;
            }

            int rowCount = RowCount();
            int visibleRowCount = tableComponent.VisibleRowCount;
            string id = tableComponent.Id;
            // Remembered before the loop because tableComponent is replaced after each scroll, so
            // a later comparison with Base would no longer hold.
            bool isBase = tableComponent == Base;
            foreach (int row in rowIndices)
            {
                // The visible window is [Position, Position + VisibleRowCount); with position 0
                // and 10 visible rows, row 25 triggers a scroll.
                if (row < tableComponent.VerticalScrollbar.Position || row >= tableComponent.VerticalScrollbar.Position + tableComponent.VisibleRowCount)
                {
                    tableComponent.VerticalScrollbar.Position = row;
                    // After a scroll the old table reference no longer reflects the new window.
                    // The control is looked up again by id, for Base too when it is this table,
                    // and the pause gives the GUI time to redraw.
                    tableComponent = ResetTableControl(id);
                    if (isBase) Base = tableComponent;
                    Thread.Sleep(100);
                }

                // Rows are addressed relative to the window. Scrolling to 25 normally gives offset
                // 0, but if the scrollbar stops at 20 the offset is 5.
                int offset = row - tableComponent.VerticalScrollbar.Position;
                try
                {
                    dynamic tableRow = tableComponent.Rows.Item(offset);
                    tableRow.Selected = true;
                }
                catch
                {
                    try
                    {
                        object cell = tableComponent.GetCell(offset, 0);
                        cell.GetType().InvokeMember("Selected", BindingFlags.SetProperty, null, cell, new object[1]
                        {
                            true
                        });
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for the row-selection action. Rows is the range text handled by
        /// ParseSapRange, and selection runs against this table's own control, so Base is updated
        /// as it scrolls.
        /// </summary>
        public void SelectRows(string Rows)
        {
            int[] rowIndices = ParseSapRange(Rows);
            SelectRowsTable(Base, rowIndices);
        }


        public int RowCount()
        {
            try
            {
                return Base.RowCount;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return 0;
            }
        }

        /// <summary>
        /// Wraps every element of Columns that is a table column and keeps its collection position
        /// as Index, so skipped elements leave gaps in the indexes. On a COM failure the columns
        /// built so far are returned.
        /// </summary>
        public List<SAPTableColumn> GetColumns()
        {
            List<SAPTableColumn> list = new List<SAPTableColumn>();
            try
            {
                SAPFEWSELib.GuiCollection columns = Base.Columns;
                for (int i = 0; i < columns.Count; i++)
                {
                    if (columns.ElementAt(i) is SAPFEWSELib.GuiTableColumn column)
                    {
                        list.Add(new SAPTableColumn(this, column)
                        {
                            Index = i
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return list;
            }

            return list;
        }

        /// <summary>
        /// Same pattern as GetColumns, over the Rows collection.
        /// </summary>
        public List<SAPTableRow> GetRows()
        {
            List<SAPTableRow> list = new List<SAPTableRow>();
            try
            {
                SAPFEWSELib.GuiCollection rows = Base.Rows;
                for (int i = 0; i < rows.Count; i++)
                {
                    if (rows.ElementAt(i) is SAPFEWSELib.GuiTableRow row)
                    {
                        list.Add(new SAPTableRow(this, row)
                        {
                            Index = i
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return list;
            }

            return list;
        }

        /// <summary>
        /// Keeps the first row of each distinct content and removes later copies. The key joins the
        /// compared columns' text, each followed by '|', with a marker for null or DBNull; when no
        /// columns are given, all columns are compared. Removals are collected first because the
        /// Rows collection cannot change while it is enumerated, and AcceptChanges then commits
        /// them.
        /// </summary>
        private void RemoveDuplicateRows(DataTable table, params int[] comparisonColumns)
        {
            if (table == null || table.Rows.Count <= 1)
            {
                return;
            }

            HashSet<string> keys = new HashSet<string>(table.Rows.Count);
            List<DataRow> duplicates = new List<DataRow>(table.Rows.Count / 10);
            int[] columns = ((comparisonColumns != null && comparisonColumns.Length != 0) ? comparisonColumns : Enumerable.Range(0, table.Columns.Count).ToArray());
            foreach (DataRow row in table.Rows)
            {
                StringBuilder keyBuilder = new StringBuilder(256);
                foreach (int column in columns)
                {
                    object cellValue = row[column];
                    string value = ((cellValue != null && !(cellValue is DBNull)) ? cellValue.ToString() : "‹null›");
                    keyBuilder.Append(value).Append('|');
                }

                string key = keyBuilder.ToString();
                if (!keys.Add(key))
                {
                    duplicates.Add(row);
                }
            }

            foreach (DataRow duplicate in duplicates)
            {
                table.Rows.Remove(duplicate);
            }

            table.AcceptChanges();
        }

        /// <summary>
        /// Reads the whole table page by page into a DataTable of strings and returns it serialized
        /// by BinarySerializer, or null on failure. Column names come from the titles. Each page
        /// scrolls the vertical scrollbar, looks the control up again and waits before reading
        /// cells. Reading stops after two consecutive blank rows, a row identical to the previous
        /// one is skipped, and a final pass removes duplicates anywhere in the table.
        /// </summary>
        public string ExportTable()
        {
            try
            {
                int columnCount = ColumnCount();
                DataTable dataTable = new DataTable();
                for (int i = 0; i < columnCount; i++)
                {
                    // Random fallback name, used when the title cannot be read, so every column
                    // still gets a name.
                    string columnName = Guid.NewGuid().ToString().Replace("-", "");
                    if (TryGetColumnText(i, out var value))
                    {
                        columnName = value;
                    }

                    // DataTable column names must be unique, so a repeated title gets the column
                    // index appended; a second "Name" at index 3 becomes "Name_3".
                    while (dataTable.Columns.Contains(columnName))
                    {
                        columnName = columnName + "_" + i;
                    }

                    dataTable.Columns.Add(columnName, typeof(string));
                }

                int rowCount = RowCount();
                int pageSize = Base.VisibleRowCount;
                // A zero or negative visible count would stop j from advancing, so ten rows per
                // page are assumed.
                if (pageSize <= 0)
                {
                    pageSize = 10;
                }

                int blankRows = 0;
                string id = Base.Id;
                for (int j = 0; j < rowCount; j += pageSize)
                {
                    Base.VerticalScrollbar.Position = j;
                    // Base itself is replaced, so the later cell reads in TryGetCellValue use the
                    // refreshed control.
                    Base = ResetTableControl(id);
                    Thread.Sleep(500);
                    // The scrollbar may clamp the last scroll, so the window can start above row
                    // j; offset is row j's offset in the window.
                    int offset = j - Base.VerticalScrollbar.Position;
                    // With 25 rows and 10 per page, j runs 0, 10, 20 and the last page reads 5
                    // rows. If the scrollbar stops at 15, the offset is 5 and window rows 5 to 9
                    // hold rows 20 to 24.
                    int pageRows = Math.Min(pageSize, rowCount - j);
                    for (int k = 0; k < pageRows; k++)
                    {
                        string[] cells = new string[columnCount];
                        bool isBlank = true;
                        for (int l = 0; l < columnCount; l++)
                        {
                            // offset + k is relative to the visible window, because GetCell
                            // addresses visible rows only.
                            TryGetCellValue(l, offset + k, out var cellText);
                            cells[l] = cellText ?? string.Empty;
                            if (!string.IsNullOrWhiteSpace(cellText))
                            {
                                isBlank = false;
                            }
                        }

                        // The blank counter carries across pages, and any non-blank row resets it.
                        // The first blank row is still stored; the second ends both the page loop
                        // and the outer loop.
                        if (isBlank)
                        {
                            blankRows++;
                            if (blankRows >= 2)
                            {
                                break;
                            }
                        }
                        else
                        {
                            blankRows = 0;
                        }

                        bool isRepeat = false;
                        // Only the last stored row is compared; copies that are not adjacent are
                        // left to RemoveDuplicateRows.
                        if (dataTable.Rows.Count > 0)
                        {
                            DataRow lastRow = dataTable.Rows[dataTable.Rows.Count - 1];
                            bool sameAsLast = true;
                            for (int m = 0; m < columnCount; m++)
                            {
                                if (lastRow[m]?.ToString() != cells[m])
                                {
                                    sameAsLast = false;
                                    break;
                                }
                            }

                            isRepeat = sameAsLast;
                        }

                        if (!isRepeat)
                        {
                            DataRow newRow = dataTable.NewRow();
                            for (int n = 0; n < columnCount; n++)
                            {
                                newRow[n] = cells[n];
                            }

                            dataTable.Rows.Add(newRow);
                        }
                    }

                    if (blankRows >= 2)
                    {
                        break;
                    }
                }

                RemoveDuplicateRows(dataTable);
                return BinarySerializer.Serialize(dataTable);
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Fetches a fresh reference to the table by id from the window. The result is null if the
        /// id no longer names a table control.
        /// </summary>
        private SAPFEWSELib.GuiTableControl ResetTableControl(string id)
        {
            return Window.FindById(id) as SAPFEWSELib.GuiTableControl;
        }

        /// <summary>
        /// Reads a visible cell through Base.GetCell, which takes the row first, trying Text and
        /// then Value when Text is empty. It always returns true: an unreachable cell yields an
        /// empty string, and unreadable properties leave the value empty or null.
        /// </summary>
        private bool TryGetCellValue(int column, int row, out string value)
        {
            value = string.Empty;
            try
            {
                dynamic cell = Base.GetCell(row, column);
                try
                {
                    value = cell.Text?.ToString();
                }
                catch
                {
                }

                if (string.IsNullOrEmpty(value))
                {
                    try
                    {
                        value = cell.Value?.ToString();
                    }
                    catch
                    {
                    }
                }

                return true;
            }
            catch
            {
                value = string.Empty;
                return true;
            }
        }

        /// <summary>
        /// Returns the column title, or the index as text when the title cannot be read, with the
        /// error recorded.
        /// </summary>
        private string GetColumnText(int index)
        {
            try
            {
                SAPFEWSELib.GuiCollection columns = Base.Columns;
                SAPFEWSELib.GuiTableColumn guiTableColumn = (SAPFEWSELib.GuiTableColumn)columns.ElementAt(index);
                return guiTableColumn.Title;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return index.ToString();
            }
        }

        /// <summary>
        /// Like GetColumnText, but it reports failure through the return value instead of
        /// ErrorMessage, so the caller can pick its own fallback name.
        /// </summary>
        private bool TryGetColumnText(int index, out string value)
        {
            value = "";
            try
            {
                SAPFEWSELib.GuiCollection columns = Base.Columns;
                SAPFEWSELib.GuiTableColumn guiTableColumn = (SAPFEWSELib.GuiTableColumn)columns.ElementAt(index);
                value = guiTableColumn.Title;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes a serialized DataTable back cell by cell, row i and column j of the data going to
        /// row i and column j of the Rows collection, without scrolling. SetCellValue records its
        /// own failures and the loop goes on. A deserialization failure is recorded here and
        /// nothing is written, and a null argument does nothing.
        /// </summary>
        public void ImportTable(string binarytable)
        {
            if (binarytable == null)
            {
                return;
            }

            try
            {
                DataTable dataTable = (DataTable)BinarySerializer.Deserialize(binarytable);
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    for (int j = 0; j < dataTable.Columns.Count; j++)
                    {
                        SetCellValue(j, i, dataTable.GetCellValue(j, i));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Supplies a one-slot argument array whose slot is null.
        /// </summary>
        public object[] ImportTableParams()
        {
            return new object[1];
        }

        /// <summary>
        /// Addresses the row through the Rows collection and reads the cell through the ISAPText
        /// wrapper that SAPBase.New builds. A cell whose wrapper is not ISAPText, or a bad index,
        /// gives "" with the error recorded.
        /// </summary>
        public string GetCellValue(int column, int row)
        {
            try
            {
                SAPFEWSELib.GuiTableRow guiTableRow = (SAPFEWSELib.GuiTableRow)Base.Rows.ElementAt(row);
                ISAPText cell = (ISAPText)SAPBase.New(Window, guiTableRow.ElementAt(column));
                return cell.GetText();
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return "";
            }
        }

        public object[] GetCellValueParams()
        {
            FormCellValue formCellValue = new FormCellValue();
            formCellValue.Text = "GetCellValue";
            // A read needs only the column and row, so the value box is disabled.
            formCellValue.textValue.Enabled = false;
            if (formCellValue.ShowDialog() != DialogResult.OK)
            {
                // Cancelling the dialog returns null instead of an argument array.
                return null;
            }

            // The order matches GetCellValue(column, row).
            return new object[2]
            {
                ClassSystem.ToInt32(formCellValue.textColumn.Text),
                ClassSystem.ToInt32(formCellValue.textRow.Text)
            };
        }

        /// <summary>
        /// Same lookup as GetCellValue, writing through ISAPText.SetText; failures are recorded,
        /// not thrown.
        /// </summary>
        public void SetCellValue(int column, int row, string value)
        {
            try
            {
                SAPFEWSELib.GuiTableRow guiTableRow = (SAPFEWSELib.GuiTableRow)Base.Rows.ElementAt(row);
                ISAPText cell = (ISAPText)SAPBase.New(Window, guiTableRow.ElementAt(column));
                cell.SetText(value);
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }
        }

        public object[] SetCellValueParams()
        {
            FormCellValue formCellValue = new FormCellValue();
            formCellValue.Text = "SetCellValue";
            if (formCellValue.ShowDialog() != DialogResult.OK)
            {
                return null;
            }

            // Column, row and value, in the order SetCellValue takes them.
            return new object[3]
            {
                ClassSystem.ToInt32(formCellValue.textColumn.Text),
                ClassSystem.ToInt32(formCellValue.textRow.Text),
                formCellValue.textValue.Text
            };
        }

        /// <summary>
        /// The scrollbar getters return 0 when the scrollbar cannot be read, which looks the same
        /// as a real 0.
        /// </summary>
        public long GetHMaximum()
        {
            try
            {
                return Base.HorizontalScrollbar.Maximum;
            }
            catch
            {
                return 0L;
            }
        }

        public long GetHMinimum()
        {
            try
            {
                return Base.HorizontalScrollbar.Minimum;
            }
            catch
            {
                return 0L;
            }
        }

        public long GetHPosition()
        {
            try
            {
                return Base.HorizontalScrollbar.Position;
            }
            catch
            {
                return 0L;
            }
        }

        /// <summary>
        /// Moves half a page left, at least one step, and clamps at Minimum. With PageSize 10,
        /// Position 3 and Minimum 0, the step is 5 and the result is 0. The new position is
        /// returned, or 0 on failure.
        /// </summary>
        public long HScrollLeft()
        {
            try
            {
                int position = Base.HorizontalScrollbar.Position;
                int step = Base.HorizontalScrollbar.PageSize / 2;
                if (step <= 0)
                {
                    step = 1;
                }

                position -= step;
                if (position < Base.HorizontalScrollbar.Minimum)
                {
                    position = Base.HorizontalScrollbar.Minimum;
                }

                Base.HorizontalScrollbar.Position = position;
                return position;
            }
            catch
            {
                return 0L;
            }
        }

        /// <summary>
        /// Mirror of HScrollLeft: half a page right, at least one step, clamped at Maximum.
        /// </summary>
        public long HScrollRight()
        {
            try
            {
                int position = Base.HorizontalScrollbar.Position;
                int step = Base.HorizontalScrollbar.PageSize / 2;
                if (step <= 0)
                {
                    step = 1;
                }

                position += step;
                if (position > Base.HorizontalScrollbar.Maximum)
                {
                    position = Base.HorizontalScrollbar.Maximum;
                }

                Base.HorizontalScrollbar.Position = position;
                return position;
            }
            catch
            {
                return 0L;
            }
        }

        public long GetVMaximum()
        {
            try
            {
                return Base.VerticalScrollbar.Maximum;
            }
            catch
            {
                return 0L;
            }
        }

        public long GetVMinimum()
        {
            try
            {
                return Base.VerticalScrollbar.Minimum;
            }
            catch
            {
                return 0L;
            }
        }

        public long GetVPosition()
        {
            try
            {
                return Base.VerticalScrollbar.Position;
            }
            catch
            {
                return 0L;
            }
        }

        /// <summary>
        /// Vertical counterpart of HScrollLeft: half a page up, at least one row, clamped at
        /// Minimum, returning the new position.
        /// </summary>
        public long VScrollUp()
        {
            try
            {
                int position = Base.VerticalScrollbar.Position;
                int step = Base.VerticalScrollbar.PageSize / 2;
                if (step <= 0)
                {
                    step = 1;
                }

                position -= step;
                if (position < Base.VerticalScrollbar.Minimum)
                {
                    position = Base.VerticalScrollbar.Minimum;
                }

                Base.VerticalScrollbar.Position = position;
                return position;
            }
            catch
            {
                return 0L;
            }
        }

        /// <summary>
        /// Half a page down, clamped at Maximum; with PageSize 7 the step is 3, since integer
        /// division drops the remainder.
        /// </summary>
        public long VScrollDown()
        {
            try
            {
                int position = Base.VerticalScrollbar.Position;
                int step = Base.VerticalScrollbar.PageSize / 2;
                if (step <= 0)
                {
                    step = 1;
                }

                position += step;
                if (position > Base.VerticalScrollbar.Maximum)
                {
                    position = Base.VerticalScrollbar.Maximum;
                }

                Base.VerticalScrollbar.Position = position;
                return position;
            }
            catch
            {
                return 0L;
            }
        }
    }
}
