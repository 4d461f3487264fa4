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
    /// <summary>
    /// Wraps an SAP GUI table control for cell access, range row selection, scrolling and
    /// whole-table export and import. The live control is held in Base and is replaced whenever a
    /// scroll makes the old reference unusable.
    /// </summary>
    public class SAPTableControl : SAPBase, ISAPTableCount, ISAPDataTable, ISAPCell, ISAPHScroll, ISAPVScroll, ISAPSelectRows
    {
        /// <summary>
        /// Hides the base member so table-specific members can be reached without a cast. It is
        /// null when the wrapped object is not a GuiTableControl, and nearly every member then
        /// fails into its catch.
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

        /// <summary>
        /// For cell actions the thumbnail is centred on the target cell rather than on the whole
        /// table. parameters[0] is the column and parameters[1] is the row, the same order
        /// GetCellValueParams and SetCellValueParams return. Any parse or lookup failure yields
        /// null.
        /// </summary>
        public override Bitmap CaptureThumbImage(string actionname, object[] parameters)
        {
            try
            {
                if (actionname == "GetCellValue" || actionname == "SetCellValue")
                {
                    Rectangle rectangle = Interop.ScreenRectangle(10);
                    if (rectangle.IsEmpty)
                    {
                        return null;
                    }

                    int num = int.Parse($"{parameters[0]}");
                    int rowindex = int.Parse($"{parameters[1]}");
                    SAPFEWSELib.GuiTableRow guiTableRow = (SAPFEWSELib.GuiTableRow)Base.Rows.ElementAt(rowindex);
                    SAPBase sAPBase = SAPBase.New(Window, guiTableRow.ElementAt(num));
                    Rectangle rectangle2 = sAPBase.Interop.ClientRectangle();
                    return CaptureThumbImage(rectangle, new Point(rectangle2.X + rectangle2.Width / 2, rectangle2.Y + rectangle2.Height / 2));
                }

                return base.CaptureThumbImage(actionname, parameters);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// ids is a kind and an index pair such as {"Column", "2"} or {"Row", "5"}, matching the
        /// suffix built by SAPTableColumn.GetId and SAPTableRow.GetId. An unknown kind or a
        /// non-table element returns null.
        /// </summary>
        public override SAPBase FromId(string[] ids)
        {
            try
            {
                int num = int.Parse(ids[1]);
                if (ids[0] == "Column")
                {
                    SAPFEWSELib.GuiTableColumn guiTableColumn = Base.Columns.ElementAt(num) as SAPFEWSELib.GuiTableColumn;
                    if (guiTableColumn != null)
                    {
                        return new SAPTableColumn(this, guiTableColumn)
                        {
                            Index = num
                        };
                    }
                }
                else if (ids[0] == "Row")
                {
                    SAPFEWSELib.GuiTableRow guiTableRow = Base.Rows.ElementAt(num) as SAPFEWSELib.GuiTableRow;
                    if (guiTableRow != null)
                    {
                        return new SAPTableRow(this, guiTableRow)
                        {
                            Index = num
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
        /// Turns range text into sorted, distinct row indices. For example, "7, 1-3, 2" gives
        /// [1,2,3,7] and "5-3" gives [3,4,5]. Malformed pieces such as "a", "1-2-3" or "-4" are
        /// skipped silently. Null or blank input gives an empty array.
        /// </summary>
        public int[] ParseSapRange(string rangeString)
        {
            if (string.IsNullOrWhiteSpace(rangeString))
            {
                return new int[0];
            }

            HashSet<int> hashSet = new HashSet<int>();
            string[] array = rangeString.Split(new char[1]
            {
                ','
            }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string text in array)
            {
                string text2 = text.Trim();
                if (text2.Contains("-"))
                {
                    // A leading minus also reaches this branch, so "-4" splits into three parts
                    // and is dropped rather than read as a negative number.
                    string[] array2 = text2.Split('-');
                    if (array2.Length == 2 && int.TryParse(array2[0], out var result) && int.TryParse(array2[1], out var result2))
                    {
                        int num = Math.Min(result, result2);
                        int num2 = Math.Max(result, result2);
                        for (int j = num; j <= num2; j++)
                        {
                            hashSet.Add(j);
                        }
                    }
                }
                else if (int.TryParse(text2, out var result3))
                {
                    hashSet.Add(result3);
                }
            }

            return hashSet.OrderBy((int x) => x).ToArray();
        }

        /// <summary>
        /// rowIndices are absolute table rows, but Rows and GetCell address only the visible
        /// window. Each index is therefore scrolled into view first and then converted to a
        /// window-relative offset.
        /// </summary>
        public void SelectRowsTable(SAPFEWSELib.GuiTableControl tableComponent, int[] rowIndices)
        {
            if (tableComponent == null)
            {
                return;
            }

            int num = RowCount();
            int visibleRowCount = tableComponent.VisibleRowCount;
            string id = tableComponent.Id;
            bool isBase = tableComponent == Base;
            foreach (int num2 in rowIndices)
            {
                // Scrolling moves the requested row to the top of the window. For example, with
                // Position 0 and 8 visible rows, row 12 sets Position to 12 and its offset becomes
                // 0.
                if (num2 < tableComponent.VerticalScrollbar.Position || num2 >= tableComponent.VerticalScrollbar.Position + tableComponent.VisibleRowCount)
                {
                    tableComponent.VerticalScrollbar.Position = num2;
                    // After a scroll the old table reference no longer reflects the new window.
                    // The control is looked up again by id, for Base too when it is this table,
                    // and the pause gives the GUI time to redraw.
                    tableComponent = ResetTblCntrol(id);
                    if (isBase) Base = tableComponent;
                    Thread.Sleep(100);
                }

                int num3 = num2 - tableComponent.VerticalScrollbar.Position;
                try
                {
                    // Row selection goes through late binding first. If that fails, it falls back
                    // to setting Selected by reflection on the cell in column 0, and any failure
                    // there is ignored.
                    dynamic val = tableComponent.Rows.Item(num3);
                    val.Selected = true;
                }
                catch
                {
                    try
                    {
                        object cell = tableComponent.GetCell(num3, 0);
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
        /// Removes every row whose key over the given columns matches an earlier row, so the first
        /// occurrence is kept. With no columns given, all columns are compared. Tables with fewer
        /// than two rows are left untouched.
        /// </summary>
        private void RemoveDuplicateRows(DataTable table, params int[] comparisonColumns)
        {
            if (table == null || table.Rows.Count <= 1)
            {
                return;
            }

            HashSet<string> hashSet = new HashSet<string>(table.Rows.Count);
            List<DataRow> list = new List<DataRow>(table.Rows.Count / 10);
            int[] array = ((comparisonColumns != null && comparisonColumns.Length != 0) ? comparisonColumns : Enumerable.Range(0, table.Columns.Count).ToArray());
            foreach (DataRow row in table.Rows)
            {
                StringBuilder stringBuilder = new StringBuilder(256);
                int[] array2 = array;
                foreach (int num in array2)
                {
                    object obj = row[num];
                    // Null and DBNull share one marker so that both compare equal to each other.
                    // The '|' separator keeps values from running into one another, so "a","bc"
                    // and "ab","c" give different keys.
                    string value = ((obj != null && !(obj is DBNull)) ? obj.ToString() : "‹null›");
                    stringBuilder.Append(value).Append('|');
                }

                string item = stringBuilder.ToString();
                if (!hashSet.Add(item))
                {
                    list.Add(row);
                }
            }

            foreach (DataRow item2 in list)
            {
                table.Rows.Remove(item2);
            }

            // Rows are collected first and removed after the loop because the row collection
            // cannot change while it is being enumerated. AcceptChanges then commits the removals.
            table.AcceptChanges();
        }

        /// <summary>
        /// Reads the whole table one visible page at a time by scrolling, and returns it serialized
        /// with every column typed as string. It returns null on failure and records the message.
        /// </summary>
        public string ExportTable()
        {
            try
            {
                int num = ColumnCount();
                DataTable dataTable = new DataTable();
                for (int i = 0; i < num; i++)
                {
                    // A random name is used when a title cannot be read. A repeated title gets "_"
                    // and the column index appended until it is unique, because DataTable rejects
                    // duplicate column names.
                    string text = Guid.NewGuid().ToString().Replace("-", "");
                    if (TryGetColumnText(i, out var value))
                    {
                        text = value;
                    }

                    while (dataTable.Columns.Contains(text))
                    {
                        text = text + "_" + i;
                    }

                    dataTable.Columns.Add(text, typeof(string));
                }

                int num2 = RowCount();
                int num3 = Base.VisibleRowCount;
                // Falls back to a page of 10 when the control reports no visible rows, so the
                // outer loop still advances.
                if (num3 <= 0)
                {
                    num3 = 10;
                }

                int num4 = 0;
                string id = Base.Id;
                for (int j = 0; j < num2; j += num3)
                {
                    Base.VerticalScrollbar.Position = j;
                    // The control is looked up again after every scroll so that cell reads see the
                    // new page. The half-second pause gives the page time to load.
                    Base = ResetTblCntrol(id);
                    Thread.Sleep(500);
                    // The scrollbar may clamp the last scroll, so the window can start above row
                    // j; num6 is row j's offset in the window.
                    int num6 = j - Base.VerticalScrollbar.Position;
                    int num5 = Math.Min(num3, num2 - j);
                    for (int k = 0; k < num5; k++)
                    {
                        string[] array = new string[num];
                        bool flag = true;
                        for (int l = 0; l < num; l++)
                        {
                            // num6 + k is relative to the visible window, because GetCell
                            // addresses visible rows only.
                            TryGetCellValue(l, num6 + k, out var value2);
                            array[l] = value2 ?? string.Empty;
                            if (!string.IsNullOrWhiteSpace(value2))
                            {
                                flag = false;
                            }
                        }

                        // Two blank rows in a row are taken as the end of the data and stop the
                        // export, even mid-page. A single blank row is kept, and any non-blank row
                        // resets the count.
                        if (flag)
                        {
                            num4++;
                            if (num4 >= 2)
                            {
                                break;
                            }
                        }
                        else
                        {
                            num4 = 0;
                        }

                        // A row identical to the row just appended is skipped. RemoveDuplicateRows
                        // then also removes non-adjacent repeats.
                        bool flag2 = false;
                        if (dataTable.Rows.Count > 0)
                        {
                            DataRow dataRow = dataTable.Rows[dataTable.Rows.Count - 1];
                            bool flag3 = true;
                            for (int m = 0; m < num; m++)
                            {
                                if (dataRow[m]?.ToString() != array[m])
                                {
                                    flag3 = false;
                                    break;
                                }
                            }

                            flag2 = flag3;
                        }

                        if (!flag2)
                        {
                            DataRow dataRow2 = dataTable.NewRow();
                            for (int n = 0; n < num; n++)
                            {
                                dataRow2[n] = array[n];
                            }

                            dataTable.Rows.Add(dataRow2);
                        }
                    }

                    if (num4 >= 2)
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

        private SAPFEWSELib.GuiTableControl ResetTblCntrol(string id)
        {
            object obj = Window.FindById(id);
            return obj as SAPFEWSELib.GuiTableControl;
        }

        /// <summary>
        /// Always returns true. A cell that cannot be read yields an empty string, or null if Text
        /// and Value both come back null. Text is tried first, and Value only when Text is null or
        /// empty.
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
        /// Writes each cell of the deserialized table into the control at the same column and row
        /// index. Rows are addressed without scrolling, and a failed cell write is only recorded by
        /// SetCellValue.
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

        public object[] ImportTableParams()
        {
            return new object[1];
        }

        /// <summary>
        /// row and column address the currently visible window, because no scrolling happens here.
        /// A cell that does not implement ISAPText ends up in the catch and returns "".
        /// </summary>
        public string GetCellValue(int column, int row)
        {
            try
            {
                SAPFEWSELib.GuiTableRow guiTableRow = (SAPFEWSELib.GuiTableRow)Base.Rows.ElementAt(row);
                SAPBase sAPBase = SAPBase.New(Window, guiTableRow.ElementAt(column));
                ISAPText iSAPText = (ISAPText)sAPBase;
                return iSAPText.GetText();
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
            formCellValue.textValue.Enabled = false;
            // Returns null when the dialog is cancelled, which callers must treat as no
            // parameters.
            if (formCellValue.ShowDialog() != DialogResult.OK)
            {
                return null;
            }

            return new object[2]
            {
                ClassSystem.ToInt32(formCellValue.textColumn.Text),
                ClassSystem.ToInt32(formCellValue.textRow.Text)
            };
        }

        public void SetCellValue(int column, int row, string value)
        {
            try
            {
                SAPFEWSELib.GuiTableRow guiTableRow = (SAPFEWSELib.GuiTableRow)Base.Rows.ElementAt(row);
                SAPBase sAPBase = SAPBase.New(Window, guiTableRow.ElementAt(column));
                ISAPText iSAPText = (ISAPText)sAPBase;
                iSAPText.SetText(value);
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

            return new object[3]
            {
                ClassSystem.ToInt32(formCellValue.textColumn.Text),
                ClassSystem.ToInt32(formCellValue.textRow.Text),
                formCellValue.textValue.Text
            };
        }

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
        /// Scrolls by half a page, at least one unit, and clamps to the scrollbar minimum. For
        /// example, position 10 with page size 6 becomes 7. The other scroll methods work the same
        /// way in their own direction and clamp to their own bound. Each returns the new position,
        /// or 0 on failure.
        /// </summary>
        public long HScrollLeft()
        {
            try
            {
                int num = Base.HorizontalScrollbar.Position;
                int num2 = Base.HorizontalScrollbar.PageSize / 2;
                if (num2 <= 0)
                {
                    num2 = 1;
                }

                num -= num2;
                if (num < Base.HorizontalScrollbar.Minimum)
                {
                    num = Base.HorizontalScrollbar.Minimum;
                }

                Base.HorizontalScrollbar.Position = num;
                return num;
            }
            catch
            {
                return 0L;
            }
        }

        public long HScrollRight()
        {
            try
            {
                int num = Base.HorizontalScrollbar.Position;
                int num2 = Base.HorizontalScrollbar.PageSize / 2;
                if (num2 <= 0)
                {
                    num2 = 1;
                }

                num += num2;
                if (num > Base.HorizontalScrollbar.Maximum)
                {
                    num = Base.HorizontalScrollbar.Maximum;
                }

                Base.HorizontalScrollbar.Position = num;
                return num;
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

        public long VScrollUp()
        {
            try
            {
                int num = Base.VerticalScrollbar.Position;
                int num2 = Base.VerticalScrollbar.PageSize / 2;
                if (num2 <= 0)
                {
                    num2 = 1;
                }

                num -= num2;
                if (num < Base.VerticalScrollbar.Minimum)
                {
                    num = Base.VerticalScrollbar.Minimum;
                }

                Base.VerticalScrollbar.Position = num;
                return num;
            }
            catch
            {
                return 0L;
            }
        }

        public long VScrollDown()
        {
            try
            {
                int num = Base.VerticalScrollbar.Position;
                int num2 = Base.VerticalScrollbar.PageSize / 2;
                if (num2 <= 0)
                {
                    num2 = 1;
                }

                num += num2;
                if (num > Base.VerticalScrollbar.Maximum)
                {
                    num = Base.VerticalScrollbar.Maximum;
                }

                Base.VerticalScrollbar.Position = num;
                return num;
            }
            catch
            {
                return 0L;
            }
        }
    }
}
