using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using OCRModules;
using ProcessAgent.ClassTools;
using Xunit;
using Cell = ProcessAgent.ClassTools.ClassCollectDataCV.Coordinate<ProcessAgent.CaptureCVRect>;

namespace ProcessAgent.Tests
{
    /// <summary>The "collect data by computer vision" tool, run through the agent's switches against a window on the X display.</summary>
    [Collection("Display")]
    public class CvTests
    {
        /// <summary>The agent as built, with its table detector beside it.</summary>
        private static string Agent
        {
            get
            {
                string tests = Path.GetDirectoryName(new Uri(typeof(CvTests).Assembly.CodeBase).LocalPath);
                return Path.GetFullPath(Path.Combine(tests, "..", "..", "..", "..", "..", "001_ProcessAgent", "bin", Path.GetFileName(Path.GetDirectoryName(tests)), "net48", "ProcessAgent.exe"));
            }
        }

        /// <summary>Shows the test window on a thread of its own until the action is done.</summary>
        private static void WithWindow(bool empty, Action<CvTableWindow> action)
        {
            CvTableWindow window = null;
            var shown = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                window = new CvTableWindow(empty);
                window.Shown += (s, e) => shown.Set();
                Application.Run(window);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(shown.Wait(20000));
            Thread.Sleep(1500);
            try { action(window); }
            finally { window.Invoke(new Action(window.Close)); thread.Join(10000); }
        }

        private static (int code, string output) Run(string arguments, Action whileRunning = null)
        {
            var info = new ProcessStartInfo("mono", $"\"{Agent}\" {arguments}") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                whileRunning?.Invoke();
                Assert.True(process.WaitForExit(120000));
                return (process.ExitCode, output.Result);
            }
        }

        private static void Click(int x, int y)
        {
            Thread.Sleep(3000);
            using (var p = Process.Start(new ProcessStartInfo("xdotool", $"mousemove {x} {y} click 1") { UseShellExecute = false })) p.WaitForExit();
        }

        private static BaseUIBlock Capture(string property, Point screenPoint)
        {
            var (code, output) = Run("-capture " + property, () => Click(screenPoint.X, screenPoint.Y));
            Assert.Equal(0, code);
            return JsonConvert.DeserializeObject<BaseUIBlock>(output);
        }

        private static string[] Expected => CvTableWindow.Pages[0].Concat(CvTableWindow.Pages[1].Skip(1)).Select(r => string.Join("\t", r)).ToArray();

        private static (int code, string[] lines) Processed(BaseUIBlock block)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, JsonConvert.SerializeObject(block));
            var (code, output) = Run($"-processed \"{file}\"");
            return (code, output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray());
        }

        [Fact]
        public void CapturesTheTableAndReadsBothPagesInBothModes()
        {
            BaseUIBlock block = null;
            WithWindow(false, window =>
            {
                var origin = (Point)window.Invoke(new Func<Point>(() => window.PointToScreen(Point.Empty)));
                block = Capture("Selector", new Point(origin.X + 200, origin.Y + 100));
                Assert.Equal(("CV Table", "20,20,391,153"), (block.Selector.WindowName, block.Selector.Rect));
                block.Selector2 = Capture("Selector2", new Point(origin.X + 480, origin.Y + 255)).Selector2;
                Assert.Equal("Next", block.Selector2.WindowName);
            });
            block.CountClick = 1;

            foreach (bool computed in new[] { true, false })
            {
                block.AlternateMethod = computed;
                WithWindow(false, window =>
                {
                    var (code, lines) = Processed(block);
                    Assert.Equal(0, code);
                    Assert.Equal(Expected, lines);
                });
            }
        }

        [Fact]
        public void AWindowWithoutATableIsAnErrorInBothModes()
        {
            var block = new BaseUIBlock { Selector = new UISelector { WindowName = "CV Empty", Rect = "20,20,391,153" }, WaitTime = 3 };
            block.Selector.Process.CVData = ClassSystem.ToBase64("{\"labelRect\":\"20,20,391,153\"}");
            WithWindow(true, window =>
            {
                block.AlternateMethod = true;
                var computed = Processed(block);
                Assert.Equal(1, computed.code);
                Assert.Equal("ERROR: ERRORCONST_INTERNALBLOCKERROR: Computer Vision processing error. The initial block was not found", computed.lines.Single());
                block.AlternateMethod = false;
                var (code, lines) = Processed(block);
                Assert.Equal(1, code);
                Assert.StartsWith("ERROR: ERRORCONST_ELEMENTNOTFOUND: No table was found", lines.Single());
            });
            block.Selector.WindowName = "No Such Window";
            Assert.StartsWith("ERROR: ERRORCONST_ELEMENTNOTFOUND: window \"No Such Window\"", Processed(block).lines.Single());
        }

        private static CaptureCVRect R(int x, int y, int w, int h) => new CaptureCVRect { X = x, Y = y, Width = w, Height = h, Rect = new Rectangle(x, y, w, h) };

        [Fact]
        public void GridWalkCorrectionsAndMerging()
        {
            // A 2x2 grid of cells and a label far away.
            var items = new List<CaptureCVRect> { R(10, 10, 100, 30), R(112, 10, 80, 30), R(10, 42, 100, 30), R(112, 42, 80, 28), R(400, 400, 50, 20) };
            Assert.Same(items[1], ClassSystem.GetItem(items, items[0], 1, 0));
            Assert.Same(items[2], ClassSystem.GetItem(items, items[0], 0, 1));
            Assert.Null(ClassSystem.GetItem(items, items[0], -1, 0));
            Assert.Null(ClassSystem.GetItem(items, items[3], 0, 1));

            var vis = new List<Cell> { new Cell(-1, 0) { Item = items[0] }, new Cell(0, 0) { Item = items[1] }, new Cell(-1, 1) { Item = items[2] }, new Cell(0, 1) { Item = items[3] }, new Cell(0, 1) { Item = items[3] } };
            ClassSystem.CorrectionXY(vis);
            ClassSystem.CorrectionCells(vis);
            ClassSystem.CorrectionHeight(vis);
            Assert.Equal((2, 2, 4), (ClassSystem.MaxX(vis), ClassSystem.MaxY(vis), vis.Count));
            Assert.Equal(30, ClassSystem.GetXY(vis, 1, 1).Item.Rect.Height);
            Assert.True(ClassSystem.Contains(vis, new Rectangle(10, 10, 100, 30)));
            ClassSystem.InsertItem(vis, ClassSystem.GetXY(vis, 0, 1), new Rectangle(194, 42, 60, 30));
            Assert.Equal(194, ClassSystem.GetXY(vis, 2, 1).Item.Rect.X);
            vis.Add(new Cell(2, 1) { Item = R(194, 42, 10, 10) });
            vis.Add(new Cell(3, 1) { Item = R(260, 42, 0, 30) });
            ClassSystem.CorrectionEmpty(vis);
            ClassSystem.CorrectionDouble(vis);
            Assert.Equal((3, 60), (ClassSystem.MaxX(vis), ClassSystem.GetXY(vis, 2, 1).Item.Rect.Width));
            Assert.Equal(new Rectangle(1, 2, 3, 4), ClassSystem.ToRectangle(" 1, 2,3 ,4"));
            Assert.True(ClassSystem.ToRectangle("1,2").IsEmpty);

            var result = new DataTable();
            var page = new DataTable();
            page.Columns.Add("A"); page.Columns.Add("B");
            page.Rows.Add("h1", "h2"); page.Rows.Add("a", "");
            Assert.False(ClassSystem.MergeDataTables(ref result, page));
            Assert.True(ClassSystem.MergeDataTables(ref result, page));
            page.Rows.Add("b", ""); page.Rows.Add("b", "");
            Assert.False(ClassSystem.MergeDataTables(ref result, page));
            Assert.Equal(4, result.Rows.Count);
            Assert.True(ClassSystem.IsEmptyColumn(result, 1) == false);
            page.Rows[0][1] = "";
            Assert.True(ClassSystem.IsEmptyColumn(page, 1));
        }

        [Fact]
        public void TesseractTsvAndTheWordsOfARectangle()
        {
            string tsv = "level\tpage_num\tblock_num\tpar_num\tline_num\tword_num\tleft\ttop\twidth\theight\tconf\ttext\n"
                + "4\t1\t1\t1\t1\t0\t10\t10\t200\t20\t-1\t\n"
                + "5\t1\t1\t1\t1\t1\t20\t10\t40\t20\t95\tNew\n"
                + "5\t1\t1\t1\t1\t2\t70\t12\t40\t20\t95\tYork\n"
                + "5\t1\t1\t1\t2\t1\t20\t40\t40\t20\t95\t \n"
                + "5\t1\t1\t1\t3\t1\t20\t80\t60\t20\t95\tCity\n"
                + "5\t1\t1\t1\t1\t3\t300\t10\t40\t20\t95\tFar\n";
            var result = ClassOCRTesseract.Parse(tsv, 2);
            Assert.Equal(5, result.Items.Count);
            Assert.Equal(new Rectangle(10, 5, 20, 10), result.Items[0].Rect);
            result = ClassOCRTesseract.Parse(tsv);
            result.TrimItems();
            result.SortItems(false, false);
            Assert.Equal(new[] { "New", "York", "Far", "City" }, result.Items.Select(i => i.Text));
            Assert.Equal("New York" + Environment.NewLine + "City", result.GetItemsInRectangle(new Rectangle(0, 0, 200, 120)).GetString());
        }
    }
}
