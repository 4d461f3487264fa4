using System;
using System.Drawing;
using System.Windows.Forms;

namespace AdvancedControl
{
    /// <summary>
    /// Flat progress bar drawn in Paint: a BorderColor frame on BackColor, filled with ForeColor
    /// from 0 to 100 along Orientation, with an optional percentage text in the middle.
    /// </summary>
    public class CProgressBar : Control
    {
        public enum TextStyleType
        {
            None,
            Percentage
        }

        public CProgressBar()
        {
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        private Color _BorderColor = Color.Black;
        public Color BorderColor
        {
            get { return _BorderColor; }
            set { _BorderColor = value; Invalidate(); }
        }

        private Orientation _Orientation = Orientation.Horizontal;
        public Orientation Orientation
        {
            get { return _Orientation; }
            set { _Orientation = value; Invalidate(); }
        }

        private TextStyleType _TextStyle = TextStyleType.Percentage;
        public TextStyleType TextStyle
        {
            get { return _TextStyle; }
            set { _TextStyle = value; Invalidate(); }
        }

        /// <summary>
        /// Values outside 0..100 are clamped.
        /// </summary>
        private int _Value = 0;
        public int Value
        {
            get { return _Value; }
            set { _Value = Math.Max(0, Math.Min(100, value)); Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);

            Rectangle inner = new Rectangle(1, 1, Width - 2, Height - 2);
            Rectangle fill = Orientation == Orientation.Horizontal
                ? new Rectangle(inner.X, inner.Y, inner.Width * Value / 100, inner.Height)
                : new Rectangle(inner.X, inner.Bottom - inner.Height * Value / 100, inner.Width, inner.Height * Value / 100);
            using (Brush brush = new SolidBrush(ForeColor)) g.FillRectangle(brush, fill);
            using (Pen pen = new Pen(BorderColor)) g.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);

            if (TextStyle == TextStyleType.Percentage)
                TextRenderer.DrawText(g, Value + "%", Font, ClientRectangle, BorderColor,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
