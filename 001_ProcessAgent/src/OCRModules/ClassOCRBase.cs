using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace OCRModules
{
    /// <summary>A word that OCR found, with its box in image pixels.</summary>
    public class OCRItem
    {
        public string Text { get; set; } = "";
        public Rectangle Rect { get; set; }
    }

    /// <summary>The words of one recognition.</summary>
    public class OCRResult
    {
        public List<OCRItem> Items { get; set; } = new List<OCRItem>();

        /// <summary>Trims each word and drops the empty ones.</summary>
        public void TrimItems()
        {
            foreach (var item in Items) item.Text = item.Text.Trim();
            Items.RemoveAll(i => i.Text.Length == 0);
        }

        /// <summary>Reading order: by line (top) and then left to right; byColumn sorts by left first; descending reverses.</summary>
        public void SortItems(bool byColumn, bool descending)
        {
            var sorted = byColumn ? Items.OrderBy(i => i.Rect.X).ThenBy(i => i.Rect.Y) : Items.OrderBy(i => i.Rect.Y / 10).ThenBy(i => i.Rect.X);
            Items = (descending ? sorted.Reverse() : sorted).ToList();
        }

        /// <summary>The words whose centre lies in the rectangle.</summary>
        public OCRResult GetItemsInRectangle(Rectangle rect) => new OCRResult
        {
            Items = Items.Where(i => rect.Contains(i.Rect.X + i.Rect.Width / 2, i.Rect.Y + i.Rect.Height / 2)).ToList()
        };

        /// <summary>The words joined by spaces, a line break between lines.</summary>
        public string GetString()
        {
            var lines = new List<string>();
            int lastTop = int.MinValue;
            foreach (var item in Items)
            {
                if (lines.Count == 0 || Math.Abs(item.Rect.Y - lastTop) > item.Rect.Height / 2) lines.Add(item.Text);
                else lines[lines.Count - 1] += " " + item.Text;
                lastTop = item.Rect.Y;
            }
            return string.Join(Environment.NewLine, lines);
        }
    }

    /// <summary>An OCR module: the image goes in, Result holds the words.</summary>
    public abstract class ClassOCRBase
    {
        public int Timeout { get; set; } = 30;
        public float Resize { get; protected set; } = 1;
        public OCRResult Result { get; protected set; } = new OCRResult();
        protected string Languages = "eng";

        public static ClassOCRBase GetOCR(string module, float resize = 1)
        {
            switch (module)
            {
                case "Tesseract": return new ClassOCRTesseract { Resize = resize };
                default: throw new NotSupportedException("OCR module " + module);
            }
        }

        public virtual void Initialize() { }

        /// <summary>Languages as "eng,rus".</summary>
        public void SetLanguages(string languages) => Languages = languages;

        /// <summary>Recognizes the image into Result; false when recognition failed.</summary>
        public abstract bool ParseTsv(string imageFile);
    }

    /// <summary>Tesseract (Debian's tesseract-ocr): its TSV output, word level, back to image pixels.</summary>
    public class ClassOCRTesseract : ClassOCRBase
    {
        public override bool ParseTsv(string imageFile)
        {
            string input = imageFile;
            try
            {
                if (Resize != 1)
                {
                    input = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
                    using (var source = new Bitmap(imageFile))
                    using (var scaled = new Bitmap(source, (int)(source.Width * Resize), (int)(source.Height * Resize)))
                        scaled.Save(input, System.Drawing.Imaging.ImageFormat.Png);
                }
                var info = new ProcessStartInfo("tesseract", $"\"{input}\" stdout -l {Languages.Replace(',', '+')} tsv")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                string tsv;
                using (var process = Process.Start(info))
                {
                    tsv = process.StandardOutput.ReadToEnd();
                    if (!process.WaitForExit(Timeout * 1000) || process.ExitCode != 0) return false;
                }
                Result = Parse(tsv, Resize);
                return true;
            }
            catch (Exception ex)
            {
                SimpleLogger.Logger.Log(ex);
                return false;
            }
            finally
            {
                if (input != imageFile) File.Delete(input);
            }
        }

        /// <summary>The word rows (level 5) of tesseract's TSV, boxes divided by the scale.</summary>
        public static OCRResult Parse(string tsv, float scale = 1)
        {
            var result = new OCRResult();
            foreach (string line in tsv.Split('\n').Skip(1))
            {
                var f = line.TrimEnd('\r').Split('\t');
                if (f.Length < 12 || f[0] != "5") continue;
                int Px(int i) => (int)Math.Round(int.Parse(f[i], CultureInfo.InvariantCulture) / scale);
                result.Items.Add(new OCRItem { Text = f[11], Rect = new Rectangle(Px(6), Px(7), Px(8), Px(9)) });
            }
            return result;
        }
    }
}
