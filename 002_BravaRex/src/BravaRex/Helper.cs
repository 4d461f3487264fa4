/*
 * Refills an existing DataTable in place with another table's columns and rows, so references the
 * caller already holds see the new content; if either argument is not a table, the source is
 * returned instead.
 */
using System.Data;

namespace BravaRex
{
    public static class Helper
    {
        /// <summary>
        /// Копирование DataTable по ссылкам в область памяти
        /// </summary>
        /// <param name="dtResult"></param>
        /// <param name="dtSource"></param>
        /// <returns></returns>
        public static object CloneDataTable(object dtResult, object dtSource)
        {
            if (dtResult != null)
            {
                var result = dtResult as System.Data.DataTable;
                if (result != null)
                {
                    var source = dtSource as System.Data.DataTable;
                    if (source != null)
                    {
                        result.Rows.Clear();
                        result.Columns.Clear();

                        foreach (System.Data.DataColumn column in source.Columns)
                        {
                            // Only the name and data type are carried over; keys, constraints and
                            // expressions of the source columns are not.
                            result.Columns.Add(column.ColumnName, column.DataType);
                        }

                        foreach (System.Data.DataRow row in source.Rows)
                        {
                            // ImportRow copies the row's values and state into the rebuilt schema,
                            // matching columns by name.
                            result.ImportRow(row);
                        }


                        return result;
                    }
                }
            }

            // Reached when either argument is null or not a DataTable; the result table is then
            // left untouched.
            return dtSource;
        }

    }
}
