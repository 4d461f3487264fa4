/*
 * Code-behind whose constructor only loads the window's declared layout.
 */
using Avalonia.Controls;

namespace BravaRex
{
    public partial class WindowCenter : Window
    {
        /// <summary>
        /// Точка входа
        /// </summary>
        public WindowCenter()
        {
            InitializeComponent();
        }
    }
}
