/*
 * Static helpers shared across the application: lenient parsers that turn strings into numbers,
 * booleans, dates, points and arrays; joiners that format arrays back into delimited text; Win32
 * calls for checking focus and closing windows; file and directory housekeeping; GDI drawing and
 * text fitting; and encoding conversions. Most parsers share one convention. "true" and "false"
 * map to 1 and 0, a "0x" prefix is read as hex wherever HexToDec is called, and failure yields a
 * fixed value (-1, 0, false or an empty value) instead of an exception. A list joined by a
 * ToString overload can be split back with the matching To...Array parser and the same delimiter.
 */
using RallaVex;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace RallaVex
{
    public static class ClassSystem
    {
        /// <summary>
        /// GetForegroundWindow and GetWindowThreadProcessId serve ApplicationIsActivated;
        /// FindWindow and PostMessage serve CloseWindowByClass.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern Int32 GetWindowThreadProcessId(IntPtr handle, out Int32 processId);

        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(String sClassName, String sAppName);

        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        private static extern int PostMessage(IntPtr hwnd, UInt32 wMsg, int wParam, int lParam);

        /// <summary>
        /// MessageError, MessageWarning, MessageInformation and MessageQuestion show a modal box
        /// with the same fixed caption and differ only in icon and buttons.
        /// </summary>
        internal static void MessageError(string text)
        {
            MessageBox.Show(text, "DalroNo", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Returns the text between the first text1 and the next text2 after it. For example,
        /// "&lt;b&gt;x&lt;/b&gt;" with "&lt;b&gt;" and "&lt;/b&gt;" gives "x". A missing marker, or
        /// any exception such as one from a null argument, gives "".
        /// </summary>
        internal static string GetSubString(string html, string text1, string text2)
        {
            try
            {
                int i1 = html.IndexOf(text1);
                // i1 is moved past text1 so the search for text2 starts after it, which lets both
                // markers be the same string.
                if (i1 < 0) return ""; i1 += text1.Length;
                int i2 = html.IndexOf(text2, i1);
                if (i2 < 0) return "";
                return html.Substring(i1, i2 - i1);
            }
            catch { return ""; }
        }

        /// <summary>
        /// Keeps only Unicode letters and digits, so "a-1 b" becomes "a1b". Characters are removed
        /// anywhere in the string, not just at the ends.
        /// </summary>
        public static string TrimAll(this string str)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                if (char.IsLetterOrDigit(c)) sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Collects the non-overlapping pieces enclosed by v1 and v2. For example, "[a][b]" with
        /// "[" and "]" gives {"a","b"}. An opener with no closer after it ends the scan without
        /// adding a partial piece.
        /// </summary>
        internal static string[] GetSubStrings(string text, string v1, string v2)
        {
            List<string> val = new List<string>();
            int i1 = text.IndexOf(v1);
            while ( i1>=0)
            {
                i1 += v1.Length;
                int i2 = text.IndexOf(v2, i1);
                if (i2 < 0)
                {
                    break;
                }
                val.Add(text.Substring(i1, i2-i1));
                // The next opener is searched for after the closer just consumed, so a closer
                // never becomes part of the next piece.
                i2 += v2.Length;
                i1 = text.IndexOf(v1, i2);
            }
            return val.ToArray();
        }

        /// <summary>
        /// Splits text on the separator v, so "a;b;c" on ";" gives {"a","b","c"}. The part after
        /// the last separator found is always added, so text without the separator yields a
        /// one-element array holding all of it.
        /// </summary>
        internal static string[] GetSubStrings(string text, string v)
        {
            List<string> val = new List<string>();
            int i = text.IndexOf(v);
            int beg = 0;
            while (i >0)
            {
                val.Add(text.Substring(beg, i - beg));
                i += v.Length;
                beg = i;
                i = text.IndexOf(v, beg);
            }
            val.Add(text.Substring(beg, text.Length - beg));
            return val.ToArray();
        }


        /// <summary>
        /// A null object gives -1; any other value is parsed from its ToString() text by the string
        /// overload.
        /// </summary>
        internal static int ToInt32(object value)
        {
            if (value == null) return -1;
            return ToInt32(value.ToString());
        }

        /// <summary>
        /// Worked cases: "true" gives 1, "False" gives 0, "0x1A" gives 26 via HexToDec, and "12"
        /// gives 12. Unparsable text gives -1, so a real -1 can't be told apart from a failure.
        /// value must not be null.
        /// </summary>
        internal static int ToInt32(string value)
        {
            if (value.ToLower() == "false") value = "0";
            if (value.ToLower() == "true") value = "1";
            value = ClassSystem.HexToDec(value);
            int val=0;
            return int.TryParse(value.ToString(), out val) ? val : -1;
        }

        internal static long ToInt64(object value)
        {
            if (value == null) return -1;
            return ToInt64(value.ToString());
        }

        /// <summary>
        /// No HexToDec step runs here, unlike ToInt32 and ToLong, so "0x10" fails and returns -1.
        /// </summary>
        internal static long ToInt64(string value)
        {
            if (value.ToLower() == "false") value = "0";
            if (value.ToLower() == "true") value = "1";
            long val = 0;
            return Int64.TryParse(value, out val) ? val : -1;
        }

        /// <summary>
        /// Same true/false and hex handling as ToInt32. Failure or a value outside 0..255, such as
        /// "300" or "-1", returns 0 instead of -1.
        /// </summary>
        internal static Byte ToByte(string value)
        {
            if (value.ToLower() == "false") value = "0";
            if (value.ToLower() == "true") value = "1";
            value = ClassSystem.HexToDec(value);
            Byte val = 0;
            return Byte.TryParse(value.ToString(), out val) ? val : (Byte) 0;
        }


        /// <summary>
        /// Converts only text that starts with 0x or 0X after trimming, so "0xff" gives "255".
        /// Anything else comes back trimmed and upper-cased but otherwise unchanged. That includes
        /// a bare "0x" and hex with more than eight digits, which int.TryParse rejects.
        /// </summary>
        internal static string HexToDec(string value)
        {
            value = value.ToUpper().Trim();
            if (!value.StartsWith("0X")) return value;
            int number = 0;
            return int.TryParse(value.Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out number) ? number.ToString() : value;
        }

        /// <summary>
        /// Uses a fixed 24-hour year-month-day pattern with zero padding, so the strings sort in
        /// time order.
        /// </summary>
        internal static string ToString(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        internal static void MessageWarning(string text)
        {
            MessageBox.Show(text, "DalroNo", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Parses with the current culture. Any failure returns DateTime(0), the same value as
        /// DateTime.MinValue.
        /// </summary>
        internal static DateTime ToDateTime(string value)
        {
            try
            {
                return DateTime.Parse(value);
            }
            catch
            {
                return new DateTime(0);
            }
        }

        /// <summary>
        /// Deletes the files directly in path and every subdirectory with all its contents.
        /// Subdirectories whose name equals one of the excludepath entries are skipped, compared
        /// case-sensitively. Each item's failure is ignored so the rest are still tried. A missing
        /// path does nothing.
        /// </summary>
        internal static void ClearDirectory(string path, params object[] excludepath)
        {
            if (!Directory.Exists(path)) return;
            string[] files = Directory.GetFiles(path);
            foreach (string fileName in files)
            {
                try { File.Delete(fileName); } catch { }
            }
            string[] dirs = Directory.GetDirectories(path);
            foreach (string directoryName in dirs)
            {
                try
                {
                    bool value = true;
                    if (excludepath != null && excludepath.Length > 0)
                    {
                        // The whole folder name is compared, dots included.
                        string pathname = Path.GetFileName(directoryName);
                        foreach (object obj in excludepath)
                        {
                            if (obj.ToString() == pathname)
                            {
                                value = false;
                                break;
                            }
                        }                           
                    }
                    if (value)
                        Directory.Delete(directoryName, true);
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns true only when the current foreground window belongs to this process. With no
        /// foreground window, the handle is zero and the result is false.
        /// </summary>
        public static bool ApplicationIsActivated()
        {
            var activatedHandle = GetForegroundWindow();
            if (activatedHandle == IntPtr.Zero)
            {
                return false;
            }

            var procId = Process.GetCurrentProcess().Id;
            int activeProcId;
            GetWindowThreadProcessId(activatedHandle, out activeProcId);
            return activeProcId == procId;
        }

        internal static DialogResult MessageQuestion(string text)
        {
            return MessageBox.Show(text, "DalroNo", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        /// <summary>
        /// Commas are turned into dots before a culture-independent parse, so "1.5" and "1,5" both
        /// read as 1.5 in every culture. Failure returns 0.
        /// </summary>
        internal static float ToFloat(string value)
        {
            value = value.Replace(',', '.');
            float val = 0;
            return float.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out val) ? val : 0;
        }

        /// <summary>
        /// Same comma-to-dot, culture-independent rule as ToFloat, returning 0 on failure.
        /// </summary>
        internal static double ToDouble(string value)
        {
            value = value.Replace(',', '.');
            double val = 0;
            return double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out val) ? val : 0;
        }

        /// <summary>
        /// Reads underscore-separated year_month_day and fixes the time at 01:01:01. With fewer
        /// than three parts, or parts that make an invalid date, it falls through to the fixed
        /// fallback. ToInt32 turns a non-numeric part into -1, which the DateTime constructor
        /// rejects.
        /// </summary>
        internal static DateTime ToDate(string value)
        {
            try
            {
                string[] vals = value.Split('_');
                if (vals.Length >= 3)
                    return new DateTime(ClassSystem.ToInt32(vals[0]), ClassSystem.ToInt32(vals[1]), ClassSystem.ToInt32(vals[2]), 1, 1, 1);
            }
            catch { }
            return new DateTime(1, 1, 1, 1, 1, 1);
        }

        /// <summary>
        /// Appends the delimiter after each item and then removes the last character. So {"a","b"}
        /// with ',' gives "a,b", and an empty list gives "". The other array-joining ToString
        /// overloads build their text the same way.
        /// </summary>
        internal static string ToString(string[] list, char delimiter)
        {
            StringBuilder builder = new StringBuilder();
            foreach (string value in list)
                builder.Append(value + delimiter.ToString());
            if (builder.Length > 0)
                builder.Remove(builder.Length - 1, 1);
            return builder.ToString();
        }

        /// <summary>
        /// Starts a background thread and returns at once. Once a second for ten seconds, the
        /// thread looks up a top-level window of the given class and posts it WM_CLOSE (0x0010). A
        /// window that appears during that time is also closed.
        /// </summary>
        internal static void CloseWindowByClass(string classname)
        {
            try
            {
                Thread thr = new Thread(delegate ()
                {
                    Thread.CurrentThread.IsBackground = true;
                    int count = 10;
                    while (count > 0)
                    {
                        IntPtr hwnd = FindWindow(classname, null);
                        // PostMessage queues the message without waiting for the window to handle
                        // it, so the loop keeps its one-second pace.
                        if (hwnd.ToInt32() > 0) PostMessage(hwnd, 0x0010, 0, 0);
                        Thread.Sleep(1000);
                        count--;
                    }
                });
                thr.Start();
            } catch { }
        }

        internal static string ToString(byte[] list, char delimiter)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var value in list)
                builder.Append(value.ToString() + delimiter.ToString());
            if (builder.Length > 0)
                builder.Remove(builder.Length - 1, 1);
            return builder.ToString();
        }

        internal static string ToString(bool[] list, char delimiter)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var value in list)
                builder.Append(value.ToString() + delimiter.ToString());
            if (builder.Length > 0)
                builder.Remove(builder.Length - 1, 1);
            return builder.ToString();
        }
                
        internal static string ToString(float[] list, char delimiter)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var value in list)
                builder.Append(value.ToString() + delimiter.ToString());
            if (builder.Length > 0)
                builder.Remove(builder.Length - 1, 1);
            return builder.ToString();
        }

        /// <summary>
        /// maxcount caps how many items are written, so {1,2,3} with ',' and 2 gives "1,2". A
        /// maxcount of zero or below never equals the running count, so the whole array is written.
        /// </summary>
        internal static string ToString(byte[] list, char delimiter, int maxcount)
        {
            StringBuilder builder = new StringBuilder();
            int count = 0;
            foreach (var value in list)
            {
                builder.Append(value.ToString() + delimiter.ToString());
                count++;
                if (count == maxcount)
                    break;
            }
            if (builder.Length > 0)
                builder.Remove(builder.Length - 1, 1);
            return builder.ToString();
        }

        internal static string ToString(float[] list, char delimiter, int maxcount)
        {
            StringBuilder builder = new StringBuilder();
            int count = 0;
            foreach (var value in list)
            {
                builder.Append(value.ToString() + delimiter.ToString());
                count++;
                if (count == maxcount)
                    break;
            }
            if (builder.Length > 0)
                builder.Remove(builder.Length - 1, 1);
            return builder.ToString();
        }

        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any letter case, with surrounding spaces
        /// allowed. "1", "yes" and any other text give false.
        /// </summary>
        internal static bool ToBoolean(string value)
        {
            bool val = false;
            return bool.TryParse(value.ToString(), out val) ? val : false;
        }
        /// <summary>
        /// A null object is treated as "False" and so gives false.
        /// </summary>
        internal static bool ToBoolean(Object valueobj)
        {
            string value = valueobj != null ? valueobj.ToString() : "False";
            bool val = false;
            return bool.TryParse(value.ToString(), out val) ? val : false;
        }

        internal static void MessageInformation(string text)
        {
            MessageBox.Show(text, "DalroNo", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Behaves like the string overload, except that a null value also lands in the catch and
        /// returns DateTime(0).
        /// </summary>
        internal static DateTime ToDateTime(object value)
        {
            try
            {
                return DateTime.Parse(value.ToString());
            } catch
            {
                return new DateTime(0);
            }
        }

        /// <summary>
        /// Gives the same result as value.Split(delimiter), with empty entries kept, so "a,,b"
        /// gives three items.
        /// </summary>
        internal static string[] ToStringArray(string value, char delimiter)
        {
            List<string> list = new List<string>();
            string[] vals = value.Split(delimiter);
            foreach (string val in vals) list.Add(val);
            return list.ToArray();
        }
        
        /// <summary>
        /// There is no hex step here. Failure, or a value outside the short range, returns -1.
        /// </summary>
        internal static short ToInt16(string value)
        {
            if (value.ToLower() == "false") value = "0";
            if (value.ToLower() == "true") value = "1";
            short val = 0;
            return short.TryParse(value.ToString(), out val) ? val : (short)(-1);
        }

        /// <summary>
        /// Unlike ToFloat, this parses with the current culture and doesn't replace commas, so how
        /// "1.5" or "1,5" is read depends on the culture. Failure gives 0.
        /// </summary>
        internal static float ToSingle(string value)
        {
            float val  = 0;
            return float.TryParse(value, out val) ? val : 0;
        }

        /// <summary>
        /// Shrinks Bounds on every side by the pen width rounded up, fills a path of four corner
        /// arcs and then strokes it, so the outline lies over the fill. CornerRadius is the width
        /// and height of each arc's box, so the visible radius is half of it: 10 gives 5-pixel
        /// corners. The caller's pen is left with round caps.
        /// </summary>
        internal static void DrawRoundedRectangle(Graphics gfx, Rectangle Bounds, int CornerRadius, Pen DrawPen, Color FillColor)
        {
            int strokeOffset = Convert.ToInt32(Math.Ceiling(DrawPen.Width));
            Bounds = Rectangle.Inflate(Bounds, -strokeOffset, -strokeOffset);
            DrawPen.EndCap = DrawPen.StartCap = LineCap.Round;
            using var gfxPath = new System.Drawing.Drawing2D.GraphicsPath();
            // The arcs run clockwise from top-left (180°) through top-right (270°), bottom-right
            // (0°) and bottom-left (90°). CloseAllFigures then joins them with the straight edges.
            gfxPath.AddArc(Bounds.X, Bounds.Y, CornerRadius, CornerRadius, 180, 90);
            gfxPath.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y, CornerRadius, CornerRadius, 270, 90);
            gfxPath.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 0, 90);
            gfxPath.AddArc(Bounds.X, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 90, 90);
            gfxPath.CloseAllFigures();
            using var brush = new SolidBrush(FillColor);
            gfx.FillPath(brush, gfxPath);
            gfx.DrawPath(DrawPen, gfxPath);
        }

        /// <summary>
        /// Greedy word wrap. Words split on single spaces are appended with a space while the
        /// measured text stays narrower than tempwidth; otherwise the word starts after a line
        /// break. A single word wider than tempwidth is never broken.
        /// </summary>
        internal static string CutText(System.Drawing.Font font, string text, int tempwidth)
        {
            if (text == null) return "";
            if (text.Length == 0) return text;
            string ret = "";
            string[] words = text.Split(' ');
            for (int k = 0; k < words.Length; k++)
            {
                // The first word always starts the text, whatever its width.
                if (ret.Length == 0 || TextRenderer.MeasureText(ret + " " + words[k], font).Width < tempwidth)
                {
                    if (ret.Length > 0) ret += " ";
                    ret += words[k];
                }
                else
                {
                    ret = ret + Environment.NewLine + words[k];
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the longest prefix of text whose measured width stays strictly below tempwidth,
        /// with no ellipsis added. When gr is given it measures with Graphics.MeasureString (GDI+),
        /// otherwise with TextRenderer (GDI), and the two can give different widths for the same
        /// font. Each step measures the whole prefix again.
        /// </summary>
        internal static string GetOneLineText(System.Drawing.Font font, string text, int tempwidth, Graphics gr = null)
        {
            if (text == null) return "";
            if (text.Length == 0) return text;
            string ret = "";
            int size;
            for (int i = 0; i < text.Length; i++)
            {
                if (gr == null)
                {
                    size = TextRenderer.MeasureText(ret + text[i].ToString(), font).Width;
                }
                else
                {
                    size = (int)gr.MeasureString(ret + text[i].ToString(), font).Width;
                }
                if (size < tempwidth)
                {
                    ret += text[i].ToString();
                }
                else
                {
                    return ret;
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads "x,y" as written by ToString(Point), so "10, 20" gives (10,20). Hex parts are
        /// accepted and a non-numeric part becomes -1. With fewer than two parts, the index error
        /// is caught and Point.Empty is returned.
        /// </summary>
        internal static Point ToPoint(string value)
        {
            try
            {
                string[] vals = value.Split(',');
                return new Point(ToInt32(vals[0].Trim()), ToInt32(vals[1].Trim()));
            }
            catch
            {
                return Point.Empty;
            }
        }

        /// <summary>
        /// Uses the same format as ToPoint without the explicit Trim, though HexToDec trims each
        /// part, so "10, 20" still works. A missing second part gives Size.Empty.
        /// </summary>
        internal static Size ToSize(string value)
        {
            try
            {
                string[] vals = value.Split(',');
                return new Size(ToInt32(vals[0]), ToInt32(vals[1]));
            }
            catch
            {
                return Size.Empty;
            }
        }

        internal static string ToString(Point value)
        {
            return value.X.ToString() + "," + value.Y.ToString();
        }

        internal static string ToString(Size value)
        {
            return value.Width.ToString() + "," + value.Height.ToString();
        }

        /// <summary>
        /// Removes a fixed punctuation set, the platform's invalid path and file-name characters,
        /// the path-list separator and the alternate directory separator. Repeated entries in the
        /// list do no harm. Null or empty input is returned as is.
        /// </summary>
        public static string RemoveInvalidFilenameCharacters(string filename)
        {
            if (!string.IsNullOrEmpty(filename))
            {
                var invalidFileChars = new List<char>();
                invalidFileChars.AddRange(@"""#%&*/:<>?\{|}~".ToCharArray());
                invalidFileChars.AddRange(Path.GetInvalidPathChars());
                invalidFileChars.AddRange(Path.GetInvalidFileNameChars());
                invalidFileChars.AddRange(new[] { Path.PathSeparator, Path.AltDirectorySeparatorChar });

                for (int i = 0; i < invalidFileChars.Count; i++)
                {
                    filename = filename.Replace(invalidFileChars[i].ToString(), string.Empty);
                }
            }

            return filename;
        }

        /// <summary>
        /// Decodes at most maxcount bytes with Encoding.Default and strips NUL characters. This
        /// undoes the zero padding added by ToByteArray(string, int): "ab" padded to 8 bytes reads
        /// back as "ab".
        /// </summary>
        internal static String ToString(byte[] arraydata, int maxcount)
        {
            int len = arraydata.Length < maxcount ? arraydata.Length : maxcount;
            return System.Text.Encoding.Default.GetString(arraydata, 0, len).Replace("\0", "");
        }

        /// <summary>
        /// Always returns exactly maxcount bytes, zero padded; longer encoded text is cut at
        /// maxcount bytes.
        /// </summary>
        internal static byte[] ToByteArray(string value, int maxcount)
        {
            byte[] data = new byte[maxcount];
            byte[] bytes = System.Text.Encoding.Default.GetBytes(value);
            Array.Copy(bytes, data, Math.Min(bytes.Length, maxcount));
            return data;
        }

        /// <summary>
        /// Skips empty items and parses each other item with ToByte, so "1,,0x10,x" gives {1, 16,
        /// 0}.
        /// </summary>
        internal static byte[] ToByteArray(string value, char delimiter)
        {
            List<byte> list = new List<byte>();
            string[] vals = value.Split(delimiter);
            foreach (var item in vals)
                if (item.Length > 0)
                {
                    list.Add(ToByte(item));
                }                
            return list.ToArray();

        }

        /// <summary>
        /// Skips empty items; text other than true or false becomes false.
        /// </summary>
        internal static bool[] ToBooleanArray(string value, char delimiter)
        {
            List<bool> list = new List<bool>();
            string[] vals = value.Split(delimiter);
            foreach (var item in vals)
                if (item.Length > 0)
                {
                    list.Add(ToBoolean(item));
                }
            return list.ToArray();
        }

        /// <summary>
        /// Skips empty items; each other item goes through ToFloat, so a comma delimiter must not
        /// also appear inside the numbers.
        /// </summary>
        internal static float[] ToFloatArray(string value, char delimiter)
        {
            List<float> list = new List<float>();
            string[] vals = value.Split(delimiter);
            foreach (var item in vals)
                if (item.Length > 0)
                {
                    list.Add(ToFloat(item));
                }
            return list.ToArray();
        }

        /// <summary>
        /// Skips empty items; unparsable items become -1 through ToInt32, and hex items are
        /// accepted.
        /// </summary>
        internal static int[] ToInt32Array(string value, char delimiter)
        {
            List<int> list = new List<int>();
            string[] vals = value.Split(delimiter);
            foreach (var item in vals)
                if (item.Length > 0)
                {
                    list.Add(ToInt32(item));
                }
            return list.ToArray();
        }

        internal static short[] ToInt16Array(string value, char delimiter)
        {
            List<short> list = new List<short>();
            string[] vals = value.Split(delimiter);
            foreach (var item in vals)
                if (item.Length > 0)
                {
                    list.Add(ToInt16(item));
                }
            return list.ToArray();
        }

        /// <summary>
        /// Overwrites every element with "" in place; the array's length is unchanged.
        /// </summary>
        internal static void Initialize(ref string[] array)
        {
            int ArrayRowCount = array.GetLength(0);            
            for (int rowIndex = 0; rowIndex < ArrayRowCount; rowIndex++)
            {
                array[rowIndex] = "";
            }
        }

        /// <summary>
        /// Sets every cell of both dimensions to "".
        /// </summary>
        internal static void Initialize(ref string[,] array)
        {
            int ArrayRowCount = array.GetLength(0);
            int ArrayColumnCount = array.GetLength(1);
            for (int rowIndex = 0; rowIndex < ArrayRowCount; rowIndex++)
            {            
                for (int colIndex = 0; colIndex < ArrayColumnCount; colIndex++)
                {
                    array[rowIndex, colIndex] = "";
                }
            }
        }

        /// <summary>
        /// Narrows each value to float before formatting, so the text carries only float precision,
        /// about seven significant digits.
        /// </summary>
        internal static string ToString(double[] list, char delimiter)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var v in list)
            {
                var value = (float)v;
                builder.Append(value.ToString() + delimiter.ToString());
            }
            if (builder.Length > 0)
                builder.Remove(builder.Length - 1, 1);
            return builder.ToString();
        }

        /// <summary>
        /// Encodes the UTF-8 bytes of the text as Base64, so "ab" gives "YWI=". value must not be
        /// null.
        /// </summary>
        internal static string ToBase64(this string value)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(value);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Reverses ToBase64. Input that isn't valid Base64 returns "" rather than throwing.
        /// </summary>
        internal static string FromBase64(string value)
        {
            try
            {
                var base64EncodedBytes = System.Convert.FromBase64String(value);
                return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
            }
            catch
            {
                return "";
            }
        }

        internal static string ToString(short[] list, char delimiter, int maxcount)
        {
            StringBuilder builder = new StringBuilder();
            int count = 0;
            foreach (var value in list)
            {
                builder.Append(value.ToString() + delimiter.ToString());
                count++;
                if (count == maxcount)
                    break;
            }
            if (builder.Length > 0)
                builder.Remove(builder.Length - 1, 1);
            return builder.ToString();
        }

        internal static string ToString(int[] list, char delimiter, int maxcount)
        {
            StringBuilder builder = new StringBuilder();
            int count = 0;
            foreach (var value in list)
            {
                builder.Append(value.ToString() + delimiter.ToString());
                count++;
                if (count == maxcount)
                    break;
            }
            if (builder.Length > 0)
                builder.Remove(builder.Length - 1, 1);
            return builder.ToString();
        }

        /// <summary>
        /// Maps x linearly from x1..x2 onto y1..y2 without clamping. With x1=0, x2=10, y1=0,
        /// y2=100, x=5 gives 50 and x=20 gives 200. Multiplying before dividing keeps integer
        /// precision, and the division truncates toward zero. A zero-width source range returns y1.
        /// </summary>
        internal static int Proporcien(int x1, int x, int x2, int y1, int y2)
        {
            var span = x2 - x1;
            var offset = x - x1;
            if (span == 0) return y1;
            int result = (y2 - y1) * offset / span;
            result += y1;
            return result;
        }

        /// <summary>
        /// Float form of the same mapping; offset/span is computed first, and nothing is truncated.
        /// </summary>
        internal static float Proporcien(float x1, float x, float x2, float y1, float y2)
        {
            var span = x2 - x1;
            var offset = x - x1;
            if (span == 0) return y1;
            float result = (y2 - y1) * (offset / span);
            result += y1;
            return result;
        }

        /// <summary>
        /// An amount of 0 gives value1 and 1 gives value2; amounts outside 0..1 extrapolate past
        /// them.
        /// </summary>
        internal static float Lerp(float value1, float value2, float amount)
        {
            return value1 + (value2 - value1) * amount;
        }

        internal static string ToString(Object obj)
        {
            if (obj == null)
                return "";
            else
                return obj.ToString();
        }

        /// <summary>
        /// Same as ToInt64 but with the hex step, so "0x10" gives 16.
        /// </summary>
        internal static long ToLong(string value)
        {
            if (value.ToLower() == "false") value = "0";
            if (value.ToLower() == "true") value = "1";
            value = ClassSystem.HexToDec(value);
            long val = 0;
            return long.TryParse(value.ToString(), out val) ? val : -1;
        }

        /// <summary>
        /// Re-decodes the UTF-8 bytes of fileName as Encoding.Default text, and ToUtf8 does the
        /// reverse. Where Encoding.Default is UTF-8, both return the input unchanged.
        /// </summary>
        internal static string ToAnsi(string fileName)
        {
            byte[] utf8 = Encoding.UTF8.GetBytes(fileName);
            return Encoding.Default.GetString(utf8);
        }

        internal static string ToUtf8(string fileName)
        {
            byte[] defaultEncoding = Encoding.Default.GetBytes(fileName);
            return Encoding.UTF8.GetString(defaultEncoding);
        }

        /// <summary>
        /// Takes the first count characters of a new GUID's 32 lowercase hex digits. count must be
        /// between 0 and 32, or Substring throws.
        /// </summary>
        internal static string GetUniqueId(int count)
        {
            return Guid.NewGuid().ToString().ToLower().Replace("-", "").Substring(0, count);
        }

        /// <summary>
        /// Copies the files of sourceDirName into destDirName, overwriting existing files and
        /// skipping any file that fails. With copySubDirs set, it recurses into each subdirectory.
        /// A missing source returns silently. Errors from creating directories or from the
        /// recursion itself are not caught.
        /// </summary>
        internal static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                return;
            }

            // The subdirectory list is taken before the destination is created, so a destination
            // placed inside the source is not copied into itself at this level.
            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the file contents of the directory to copy.
            FileInfo[] files = dir.GetFiles();

            foreach (FileInfo file in files)
            {
                try
                {
                    // Create the path to the new copy of the file.
                    string temppath = Path.Combine(destDirName, file.Name);

                    // Copy the file.
                    file.CopyTo(temppath, true);
                }
                catch { }
            }

            // If copySubDirs is true, copy the subdirectories.
            if (copySubDirs)
            {

                foreach (DirectoryInfo subdir in dirs)
                {
                    // Create the subdirectory.
                    string temppath = Path.Combine(destDirName, subdir.Name);

                    // Copy the subdirectories.
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Deletes recursively and ignores every error, including a missing path.
        /// </summary>
        internal static void DirectoryDelete(string path)
        {
            try
            {
                Directory.Delete(path, true);
            }
            catch { }
        }

        /// <summary>
        /// Finds the first element named result at any depth and returns its text, including the
        /// text of nested elements. A null document, or one with no such element, gives "".
        /// </summary>
        internal static string GetResultDocument(XmlDocument document)
        {
            if (document == null) return "";
            var node = document.SelectSingleNode(".//result");
            if (node == null) return "";
            return node.InnerText;
        }

        internal static string ToString(List<string> list, char delimiter)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var value in list)
                builder.Append(value + delimiter.ToString());
            if (builder.Length > 0)
                builder.Remove(builder.Length - 1, 1);
            return builder.ToString();
        }
      
        /// <summary>
        /// Returns only the host of an absolute URI, without scheme, port or path. Text that Uri
        /// can't parse as absolute gives "!unknown!".
        /// </summary>
        internal static string GetDomain(string url)
        {
            try
            {
                Uri myUri = new Uri(url);
                return myUri.Host;
            }
            catch
            {
                return "!unknown!";
            }
        }

        /// <summary>
        /// Accepts a server certificate only when no SSL policy error is reported.
        /// </summary>
        private static bool RemoteServerCertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Blocks until no process with the file's base name is running, checking every 300 ms,
        /// with no timeout. On each pass, every listed process except the first is killed. The
        /// first is left to exit on its own, or to be killed on a later pass where it isn't listed
        /// first.
        /// </summary>
        internal static void WaitCloseProgram(string filename)
        {
            string name = Path.GetFileNameWithoutExtension(filename);
            while (Process.GetProcessesByName(name).Length > 0)
            {
                var processes = Process.GetProcessesByName(name);
                for (int i = 1; i < processes.Length; i++)
                {
                    processes[i].Kill();
                }
                System.Threading.Thread.Sleep(300);
            }
        }

        /// <summary>
        /// For a URL starting with http or https, keeps the scheme and host, with any port, and
        /// ends before the first slash after the host. The match is case-sensitive, and any run of
        /// colons and slashes after the scheme is accepted. Null, empty or non-matching text comes
        /// back unchanged.
        /// </summary>
        public static string AsDomain(this string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }

            Match match = Regex.Match(url, @"^http[s]?[:/]+[^/]+");
            if (match.Success)
            {
                return match.Captures[0].Value;
            }
            else
            {
                return url;
            }
        }
    }


}
