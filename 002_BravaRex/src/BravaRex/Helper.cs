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
            // Fills dtResult in place with dtSource's columns and rows, so existing references to
            // dtResult see the new data. When either argument is not a DataTable, dtSource is
            // returned untouched.
            if (dtResult != null)
            {
                var fromdt = dtResult as System.Data.DataTable;
                if (fromdt != null)
                {
                    var np = dtSource as System.Data.DataTable;
                    if (np != null)
                    {
                        fromdt.Rows.Clear();
                        fromdt.Columns.Clear();

                        foreach (System.Data.DataColumn column in np.Columns)
                        {
                            // Only the name and type of each column are copied, so keys, defaults
                            // and expressions are not carried over.
                            fromdt.Columns.Add(column.ColumnName, column.DataType);
                        }

                        foreach (System.Data.DataRow row in np.Rows)
                        {
                            fromdt.ImportRow(row);
                        }


                        return fromdt;
                    }
                }
            }

            return dtSource;
        }

    }
}
