using System.Drawing;
using System.Windows.Forms;

namespace SAPhelpers
{
    /// <summary>
    /// Asks for a table cell's column, row and, where the action writes, its value.
    /// </summary>
    public class FormCellValue : Form
    {
        public TextBox textColumn;
        public TextBox textRow;
        public TextBox textValue;
        public Button buttonOK;
        public Button buttonCancel;

        public FormCellValue()
        {
            textColumn = new TextBox { Name = "textColumn", Location = new Point(90, 12), Width = 60, Text = "0" };
            textRow = new TextBox { Name = "textRow", Location = new Point(90, 42), Width = 60, Text = "0" };
            textValue = new TextBox { Name = "textValue", Location = new Point(90, 72), Width = 180 };
            buttonOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(90, 108), Width = 85 };
            buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(185, 108), Width = 85 };
            Controls.AddRange(new Control[] {
                new Label { Text = "Column", Location = new Point(12, 15), AutoSize = true }, textColumn,
                new Label { Text = "Row", Location = new Point(12, 45), AutoSize = true }, textRow,
                new Label { Text = "Value", Location = new Point(12, 75), AutoSize = true }, textValue,
                buttonOK, buttonCancel });
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            ClientSize = new Size(290, 145);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
        }
    }
}
