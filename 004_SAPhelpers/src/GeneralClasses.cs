/*
 * Error carries a message, a dialog caption and a flag saying whether an error occurred, and can
 * show the message in a Windows Forms error box, optionally ending the process afterwards.
 * ErrorDataTable pairs such an Error with a DataTable, so one value returns either a result table
 * or a failure.
 */
using SimpleLogger;
using System.Windows.Forms;

namespace SAPhelpers
{
    public struct Error
    {
        private bool _YesError;
        public bool YesError { get { return _YesError; } }
        public string Value;
        public string Caption;
        public string Tag;



        public Error(bool error)
        {
            this.Tag = "";
            this.Value = "";
            this.Caption = "ProcessAgent";
            this._YesError = error;

        }

        /// <summary>
        /// The flag follows the text: an empty string gives YesError false, and any other text,
        /// such as "x", gives true.
        /// </summary>
        public Error(string _Value)
        {
            this.Tag = "";
            this.Value = _Value;
            this.Caption = "ProcessAgent";
            this._YesError = _Value.Length != 0;

        }

        // Конструктор
        public Error(System.Exception ex)
        {
            this.Tag = "";
            this.Value = "Ошибка: " + System.Environment.NewLine + ex.ToString();
            this.Caption = "ProcessAgent";
            this._YesError = true;

        }

        /// <summary>
        /// Nothing is shown when Value is empty or only whitespace.
        /// </summary>
        public void Show()
        {
            if (this.Value.Trim().Length > 0)
                System.Windows.Forms.MessageBox.Show(Value, Caption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }

        public void ShowExit()
        {
            if (this.Value.Trim().Length > 0)
                System.Windows.Forms.MessageBox.Show(Value, Caption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);

            // The process ends with exit code 1 even when no message was shown.
            System.Environment.Exit(1);
        }

        // Статические методы
        static internal void Show(System.Exception ex)
        {
            Error err = new Error(ex);
            err.Show();
        }

        static internal void ShowExit(System.Exception ex)
        {
            Error err = new Error(ex);
            err.ShowExit();
        }

    }


    public struct ErrorDataTable
    {
        public Error error;
        public System.Data.DataTable table;

        public ErrorDataTable(string strerror)
        {
            this.error = new Error(strerror);
            this.table = null;
        }

        public ErrorDataTable(System.Exception ex)
        {
            this.error = new Error(ex);
            this.table = null;
        }

        /// <summary>
        /// A table counts as success: YesError is false and Value is empty.
        /// </summary>
        public ErrorDataTable(System.Data.DataTable _table)
        {
            this.error = new Error(false);
            this.table = _table;
        }
    }
}
