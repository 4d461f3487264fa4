using System.Drawing;

namespace ProcessAgent
{
    public static class ClassExtensions
    {
        public static bool IsNotEmpty(UISelector selector) => selector != null && !string.IsNullOrEmpty(selector.WindowName);

        public static string FromBase64(this string value) => ClassSystem.FromBase64(value);

        public static Point Center(this Rectangle rect) => new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
    }
}
