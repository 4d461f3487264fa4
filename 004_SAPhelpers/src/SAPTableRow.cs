/*
 * Wraps one row of a table control so it can be addressed, selected and split into cells. It
 * shares the owning table's window and interop object and names itself by its index. Its id is the
 * table id plus "|Row|" and the index, which SAPTableControl.FromId resolves back into a row.
 * Selection calls check Selectable first, and COM failures are stored in ErrorMessage instead of
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SAPhelpers
{
    public class SAPTableRow : SAPBase, ISAPSelected, ISAPCount
    {
        public SAPTableControl Table = null;

        public SAPFEWSELib.GuiTableRow Row = null;

        /// <summary>
        /// Position in the table's Rows collection, assigned by the creator after construction;
        /// GetId and Name depend on it.
        /// </summary>
        public int Index = 0;

        public SAPTableRow(SAPTableControl table, SAPFEWSELib.GuiTableRow row) : base(table.Window, table.Interop)
        {
            Table = table;
            Row = row;
        }

        public override SAPType IsSAPType
        {
            get
            {
                return SAPType.SAPTableRow;
            }
        }

        public override string Id
        {
            get
            {
                return Index.ToString();
            }
        }

        public override string Name
        {
            get
            {
                return $"Row[{Index}]";
            }
        }

        public override string Type
        {
            get
            {
                return "GuiTableRow";
            }
        }

        public override string Text
        {
            get
            {
                return "";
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
            return Table.GetId() + "|Row|" + Index.ToString();
        }

        public int Count()
        {
            try
            {
                return Row.Count;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return 0;
            }
        }

        public void Select()
        {
            try
            {
                // A row that cannot be selected is left untouched, and no error is recorded.
                if (Row.Selectable)
                {
                    Row.Selected = true;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }
        }

        public bool State()
        {
            try
            {
                if (Row.Selectable)
                {
                    return Row.Selected;
                }

                // A non-selectable row reports unselected rather than an error.
                return false;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return false;
            }
        }

        public void UnSelect()
        {
            try
            {
                if (Row.Selectable)
                {
                    Row.Selected = false;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }
        }

        public List<SAPBase> GetCells()
        {
            List<SAPBase> list = new List<SAPBase>();
            try
            {
                // Each cell is wrapped through SAPBase.New with the table's window; if one fails,
                // the cells gathered so far are returned.
                for (int i = 0; i < Row.Count; i++)
                {
                    SAPBase item = SAPBase.New(Table.Window, Row.ElementAt(i));
                    list.Add(item);
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return list;
            }

            return list;
        }
    }
}
