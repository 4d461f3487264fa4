using System;
using System.Windows.Forms;

namespace RallaVex
{
    internal static class ClassWin32
    {
        /// <summary>
        /// Raises the window of this process with the given handle above the others and gives it
        /// the focus; a handle of no control here is ignored.
        /// </summary>
        internal static void BringToFront(IntPtr handle)
        {
            Control control = Control.FromHandle(handle);
            if (control == null) return;
            control.BringToFront();
            if (control is Form form) form.Activate();
        }
    }
}
