using System;
using System.Drawing;
using System.Windows.Forms;
using FlaUI.Core.AutomationElements.Infrastructure;

namespace ProcessAgent
{
    /// <summary>
    /// Lets the user pick an element: a full-screen picture of the screen, framed in red, takes the
    /// next click and gives the element under it; Esc cancels.
    /// </summary>
    public class ControlHighlightElement
    {
        public enum HighlightType { Basic }

        public void Start(Action<AutomationElement, string> onSelect, Action onCancel, HighlightType type)
        {
            var bounds = Screen.PrimaryScreen.Bounds;
            var picture = Program.helpers.CaptureScreen(bounds);
            using (var g = Graphics.FromImage(picture))
            using (var pen = new Pen(Color.Red, 4))
                g.DrawRectangle(pen, 2, 2, bounds.Width - 4, bounds.Height - 4);
            Point? clicked = null;
            using (var overlay = new Form
            {
                Text = "Highlight",
                FormBorderStyle = FormBorderStyle.None,
                StartPosition = FormStartPosition.Manual,
                Bounds = bounds,
                TopMost = true,
                BackgroundImage = picture,
                KeyPreview = true,
            })
            {
                overlay.MouseDown += (s, e) => { clicked = overlay.PointToScreen(e.Location); overlay.Close(); };
                overlay.KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) overlay.Close(); };
                Application.Run(overlay);
            }
            picture.Dispose();
            Application.DoEvents();
            System.Threading.Thread.Sleep(300);
            var element = clicked.HasValue ? Program.cWork.UIAutomation.FromPoint(clicked.Value) : null;
            if (element == null) onCancel();
            else onSelect(element, "Click");
        }
    }
}
