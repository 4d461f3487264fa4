/*
 * Wraps one column of a table control as an addressable element. It reuses the owning table's
 * window and interop object and reports the column title as both name and text. Its id is the
 * table id plus "|Column|" and the index, the form SAPTableControl.FromId turns back into a
 * column.
 */
using System;

namespace SAPhelpers
{
    public class SAPTableColumn : SAPBase, ISAPCount
    {
        public SAPTableControl Table = null;

        public SAPFEWSELib.GuiTableColumn Column = null;

        /// <summary>
        /// Position in the table's Columns collection. The creator sets it after construction,
        /// since the constructor leaves it at 0.
        /// </summary>
        public int Index = 0;

        public SAPTableColumn(SAPTableControl table, SAPFEWSELib.GuiTableColumn column) : base(table.Window, table.Interop)
        {
            Table = table;
            Column = column;
        }

        public override SAPType IsSAPType
        {
            get
            {
                return SAPType.SAPTableColumn;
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
                return Column.Title;
            }
        }

        public override string Type
        {
            get
            {
                return "GuiTableColumn";
            }
        }

        public override string Text
        {
            get
            {
                return Column.Title;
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
            return Table.GetId() + "|Column|" + Index.ToString();
        }

        public int Count()
        {
            try
            {
                return Column.Count;
            }
            catch (Exception ex)
            {
                // The failure is recorded in ErrorMessage and reported as an empty column rather
                // than thrown.
                ErrorMessage = ex.Message;
                return 0;
            }
        }
    }
}
