using System.Drawing;
using System.IO;
using System.Reflection;

namespace RallaVex
{
    /// <summary>
    /// The installer's art, licence text and payload, embedded from 003_RallaVex/Resources and the
    /// payload zip that the build makes from 003_RallaVex/payload.
    /// </summary>
    internal static class Resources
    {
        private static Stream Open(string name) => Assembly.GetExecutingAssembly().GetManifestResourceStream("RallaVex.Resources." + name);

        private static Bitmap Image(string name) => new Bitmap(Open(name + ".png"));

        internal static Bitmap background => Image("background");
        internal static Bitmap but_close => Image("but_close");
        internal static Bitmap button1 => Image("button1");
        internal static Bitmap button2 => Image("button2");
        internal static Bitmap button2_disable => Image("button2_disable");
        internal static Bitmap button3 => Image("button3");
        internal static Bitmap button4 => Image("button4");
        internal static Bitmap button4_disable => Image("button4_disable");
        internal static Bitmap button6 => Image("button6");
        internal static Bitmap button7 => Image("button7");
        internal static Bitmap radio_on => Image("radio_on");
        internal static Bitmap radio_off => Image("radio_off");

        internal static string filelicense
        {
            get { using (StreamReader reader = new StreamReader(Open("license.txt"))) return reader.ReadToEnd(); }
        }

        private static byte[] data;

        /// <summary>
        /// Copied out of the assembly once; later reads give the same array.
        /// </summary>
        internal static byte[] Data
        {
            get
            {
                if (data != null) return data;
                using (Stream stream = Open("Data.zip"))
                using (MemoryStream memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return data = memory.ToArray();
                }
            }
        }
    }
}
