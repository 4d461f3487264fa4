using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using FlaUI.Core;
using FlaUI.Core.AutomationElements.Infrastructure;
using MainHelpers;
using Newtonsoft.Json;

namespace ProcessAgent.Helpers
{
    /// <summary>The agent's helpers for UI blocks: find, capture, recognize, click.</summary>
    public class ClassHelpers
    {
        public string ValidateOCRModule(string replace, string module) => string.IsNullOrWhiteSpace(replace) ? module : replace.Trim();

        public string ValidateOCRLanguages(string replace, string languages) => string.IsNullOrWhiteSpace(replace) ? languages : replace.Replace(" ", "");

        public AutomationElement FindElement(BaseUIBlock block) => block.Selector == null ? null : Program.cWork.UIAutomation.Find(block.Selector);

        /// <summary>Looks for the element for up to WaitTime seconds; the element is null when it never showed.</summary>
        public bool WaitFindElement(BaseUIBlock block, FindElementEnum findElementEnum, out AutomationElement element)
        {
            var until = DateTime.Now.AddSeconds(Math.Max(block.WaitTime, 1));
            while ((element = FindElement(block)) == null && DateTime.Now < until) Thread.Sleep(250);
            return true;
        }

        public Bitmap CaptureScreen(Rectangle rect)
        {
            var bitmap = new Bitmap(rect.Width, rect.Height);
            using (var g = Graphics.FromImage(bitmap)) g.CopyFromScreen(rect.Location, Point.Empty, rect.Size);
            return bitmap;
        }

        /// <summary>
        /// How alike two captures are, 0..100: the share of the ink pixels (dark in either image)
        /// that are the same in both, so that a page of other text on the same form counts as
        /// different. 0 when there is no earlier image or the sizes differ.
        /// </summary>
        public double GetSimilarityPercentage(Bitmap previous, Bitmap current)
        {
            if (previous == null || current == null || previous.Size != current.Size) return 0;
            int same = 0, ink = 0;
            for (int y = 0; y < current.Height; y++)
                for (int x = 0; x < current.Width; x++)
                {
                    Color a = previous.GetPixel(x, y), b = current.GetPixel(x, y);
                    if (a.GetBrightness() >= 0.6f && b.GetBrightness() >= 0.6f) continue;
                    ink++;
                    if (a == b) same++;
                }
            return ink == 0 ? 100 : same * 100.0 / ink;
        }

        /// <summary>The vision pass: the table detector's cell rectangles of the image.</summary>
        public void recognizeCV(string imageFile, string jsonFile, ref List<CaptureCVRect> items)
        {
            var info = new ProcessStartInfo(Paths.FileTableDetectorCV, $"--rects \"{imageFile}\" \"{jsonFile}\"") { UseShellExecute = false, CreateNoWindow = true };
            using (var process = Process.Start(info))
            {
                if (!process.WaitForExit(300000) || process.ExitCode != 0) return;
            }
            items.AddRange(JsonConvert.DeserializeObject<List<ClassTools.ClassCollectDataCV.TableDectObject.Cell>>(File.ReadAllText(jsonFile))
                .Select(r => new CaptureCVRect { X = r.X, Y = r.Y, Width = r.Width, Height = r.Height }));
        }

        /// <summary>The OCR pass: each word's box as a label.</summary>
        public void recognizeTesseract(string imageFile, ref List<CaptureCVRect> items)
        {
            var ocr = OCRModules.ClassOCRBase.GetOCR("Tesseract");
            ocr.SetLanguages("eng,rus");
            if (!ocr.ParseTsv(imageFile)) return;
            ocr.Result.TrimItems();
            items.AddRange(ocr.Result.Items.Select(i => new CaptureCVRect { X = i.Rect.X, Y = i.Rect.Y, Width = i.Rect.Width, Height = i.Rect.Height, IsLabel = true, Text = i.Text }));
        }

        public void SimulateClick(Point point) => Xdotool($"mousemove {point.X} {point.Y} click 1");

        public void SimulateMove(Point point) => Xdotool($"mousemove {point.X} {point.Y}");

        private static void Xdotool(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false })) process.WaitForExit();
        }

        public void AddErrorProgramData(BaseUIBlock block, BaseUIBlock data) => Program.cLog.WriteProcessLog("Element not found: " + block.Selector?.GetStringBadBlock());
    }
}
