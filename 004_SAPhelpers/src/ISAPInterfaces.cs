namespace SAPhelpers
{
    // The actions of the wrappers. InvokeAction and ClassSAP.GetActionParams look for an action,
    // and for its "<action>Params" method that asks the user for the parameters, only on these.

    public interface ISAPText
    {
        string GetText();
        void SetText(string value);
    }

    public interface ISAPCount
    {
        int Count();
    }

    public interface ISAPSelected
    {
        void Select();
        bool State();
        void UnSelect();
    }

    public interface ISAPTableCount
    {
        int RowCount();
        int ColumnCount();
    }

    public interface ISAPCell
    {
        string GetCellValue(int column, int row);
        object[] GetCellValueParams();
        void SetCellValue(int column, int row, string value);
        object[] SetCellValueParams();
    }

    public interface ISAPDataTable
    {
        string ExportTable();
        void ImportTable(string binarytable);
        object[] ImportTableParams();
    }

    public interface ISAPSelectRows
    {
        void SelectRows(string Rows);
    }

    public interface ISAPHScroll
    {
        long GetHMaximum();
        long GetHMinimum();
        long GetHPosition();
        long HScrollLeft();
        long HScrollRight();
    }

    public interface ISAPVScroll
    {
        long GetVMaximum();
        long GetVMinimum();
        long GetVPosition();
        long VScrollUp();
        long VScrollDown();
    }

    /// <summary>
    /// Returned by an action after which the element ids must be read again.
    /// </summary>
    public class IsReloadIds
    {
    }
}
