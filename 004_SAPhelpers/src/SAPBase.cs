using System;
using System.Collections.Generic;
using System.Drawing;

namespace SAPhelpers
{
    public enum SAPType
    {
        SAPElement,
        SAPTableControl,
        SAPTableRow,
        SAPTableColumn
    }

    /// <summary>
    /// Wraps one SAP GUI scripting component of a frame window. Actions are the methods of the
    /// ISAP* interfaces that a wrapper implements; a failed action leaves its message in
    /// ErrorMessage.
    /// </summary>
    public abstract class SAPBase
    {
        public SAPFEWSELib.GuiFrameWindow Window = null;
        public SAPFEWSELib.GuiComponent Interop = null;
        public string ErrorMessage = "";

        protected SAPBase(SAPFEWSELib.GuiFrameWindow window, SAPFEWSELib.GuiComponent component)
        {
            Window = window;
            Interop = component;
        }

        /// <summary>
        /// Chooses the wrapper by the component's GUI type: a table control, or the plain element.
        /// </summary>
        public static SAPBase New(SAPFEWSELib.GuiFrameWindow window, SAPFEWSELib.GuiComponent component)
        {
            SAPBase element = new SAPElement(window, component);
            if (component is SAPFEWSELib.GuiTableControl) return new SAPTableControl(element);
            return element;
        }

        public abstract SAPType IsSAPType { get; }

        public virtual string Id => Interop.Id;

        public virtual string Name => Interop.Name;

        public virtual string Type => Interop.Type;

        public virtual string Text => (Interop as SAPFEWSELib.GuiVComponent)?.Text ?? "";

        public virtual string Tooltip => (Interop as SAPFEWSELib.GuiVComponent)?.Tooltip ?? "";

        /// <summary>
        /// The id that a block records and SAPConnection.InvokeBlock finds the element by.
        /// </summary>
        public virtual string GetId() => Interop.Id;

        /// <summary>
        /// The element for the parts of an id after the component's own (e.g. "Row", "3"); none
        /// for a plain element.
        /// </summary>
        public virtual SAPBase FromId(string[] ids) => null;

        /// <summary>
        /// The wrapped children of the component with that id in this window; empty when it has none.
        /// </summary>
        public List<SAPBase> GetChildrens(string id, string type)
        {
            List<SAPBase> list = new List<SAPBase>();
            try
            {
                dynamic component = Window.FindById(id);
                SAPFEWSELib.GuiComponentCollection children = component.Children;
                for (int i = 0; i < children.Count; i++) list.Add(New(Window, children.ElementAt(i)));
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }
            return list;
        }

        /// <summary>
        /// A picture of the element on the screen with a margin, marked at its centre; null when it
        /// has no place on the screen.
        /// </summary>
        public virtual Bitmap CaptureThumbImage(string actionname, object[] parameters)
        {
            Rectangle rectangle = Interop.ScreenRectangle(ClassExtensions.ThumbImageOffset);
            if (rectangle.IsEmpty) return null;
            return CaptureThumbImage(rectangle, new Point(rectangle.Width / 2 - ClassExtensions.ThumbImageOffset, rectangle.Height / 2 - ClassExtensions.ThumbImageOffset));
        }

        /// <summary>
        /// Copies the screen rectangle and frames the point, given relative to the element (inside
        /// the margin), in red. A screen that can't be read leaves the picture blank.
        /// </summary>
        protected Bitmap CaptureThumbImage(Rectangle rectangle, Point point)
        {
            Bitmap bitmap = new Bitmap(rectangle.Width, rectangle.Height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                try { graphics.CopyFromScreen(rectangle.Location, Point.Empty, rectangle.Size); }
                catch { graphics.Clear(Color.White); }
                int x = point.X + ClassExtensions.ThumbImageOffset, y = point.Y + ClassExtensions.ThumbImageOffset;
                using (Pen pen = new Pen(Color.Red, 2)) graphics.DrawRectangle(pen, x - 8, y - 8, 16, 16);
            }
            return bitmap;
        }
    }
}
