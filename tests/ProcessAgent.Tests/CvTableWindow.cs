using System.Drawing;
using System.Windows.Forms;

namespace ProcessAgent.Tests
{
    /// <summary>
    /// Test data: a window "CV Table" that shows a ruled table of text, two pages of it (the second shows a row twice), and a
    /// "Next" button that turns to the second page (and stays there).
    /// </summary>
    public class CvTableWindow : Form
    {
        internal static readonly string[][][] Pages =
        {
            new[] { new[] { "Name", "City", "Qty" }, new[] { "Alice", "Paris", "12" }, new[] { "Bob", "Rome", "7" }, new[] { "Carol", "Oslo", "30" } },
            new[] { new[] { "Name", "City", "Qty" }, new[] { "Dave", "Lima", "5" }, new[] { "Erin", "Riga", "44" }, new[] { "Dave", "Lima", "5" } },
        };
        internal const int CellWidth = 130, CellHeight = 36;
        private int page;
        internal readonly Panel Table;
        internal readonly Button Next;

        public CvTableWindow(bool empty = false)
        {
            Text = empty ? "CV Empty" : "CV Table";
            StartPosition = FormStartPosition.Manual;
            Location = new Point(60, 60);
            ClientSize = new Size(560, 300);
            BackColor = Color.FromArgb(236, 236, 236);
            Table = new Panel { Location = new Point(20, 20), Size = new Size(3 * CellWidth + 1, 4 * CellHeight + 9), BackColor = Color.White };
            if (!empty) Table.Paint += (s, e) => Draw(e.Graphics);
            Next = new Button { Text = "Next", Location = new Point(440, 240), Size = new Size(90, 30) };
            Next.Click += (s, e) => { page = 1; Table.Invalidate(); };
            Controls.Add(Table);
            Controls.Add(Next);
        }

        private void Draw(Graphics g)
        {
            using (var font = new Font("DejaVu Sans", 15, GraphicsUnit.Pixel))
            {
                var rows = Pages[page];
                for (int r = 0; r < rows.Length; r++)
                    for (int c = 0; c < 3; c++)
                        TextRenderer.DrawText(g, rows[r][c], font, new Rectangle(c * CellWidth + 8, r * CellHeight + 8, CellWidth - 16, CellHeight - 16), Color.Black, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
            }
            for (int i = 0; i <= 4; i++) g.DrawLine(Pens.Black, 0, i * CellHeight, 3 * CellWidth, i * CellHeight);
            for (int i = 0; i <= 3; i++) g.DrawLine(Pens.Black, i * CellWidth, 0, i * CellWidth, 4 * CellHeight);
        }
    }
}
