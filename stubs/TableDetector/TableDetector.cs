// Stand-in for the table-detector program and the vision pass that the agent's computer-vision
// tool runs (outside programs that are not here). It finds ruled tables in a screen image for
// real: long dark horizontal lines grouped by their span make a table, the columns are the x
// positions dark over the table's whole height, and the cells lie between the lines.
//   TableDetector IMAGE.bmp OUT.json          writes {"ImagePath","Tables":[{X,Y,Width,Height,Rows:[{...,Cells}],Columns}]}
//   TableDetector --rects IMAGE.bmp OUT.json  writes the cells of every table as [{X,Y,Width,Height}]
using System.Text.Json;

static class TableDetector
{
    record Box(int X, int Y, int Width, int Height);
    record Row(int X, int Y, int Width, int Height, List<Box> Cells);
    record Table(int X, int Y, int Width, int Height, List<Row> Rows, List<Box> Columns);

    static int Main(string[] args)
    {
        bool rects = args.Length == 3 && args[0] == "--rects";
        if (args.Length != (rects ? 3 : 2)) { Console.Error.WriteLine("TableDetector [--rects] IMAGE.bmp OUT.json"); return 2; }
        string image = args[rects ? 1 : 0], output = args[rects ? 2 : 1];
        var dark = ReadBmp(image);
        var tables = FindTables(dark);
        object result = rects ? tables.SelectMany(t => t.Rows.SelectMany(r => r.Cells)).ToList() : new { ImagePath = image, Tables = tables };
        File.WriteAllText(output, JsonSerializer.Serialize(result));
        return 0;
    }

    /// <summary>The image's dark pixels (luminance under 128), [x, y]; 24- and 32-bit uncompressed BMP.</summary>
    static bool[,] ReadBmp(string file)
    {
        byte[] b = File.ReadAllBytes(file);
        int offset = BitConverter.ToInt32(b, 10), width = BitConverter.ToInt32(b, 18), height = BitConverter.ToInt32(b, 22), bpp = BitConverter.ToInt16(b, 28);
        bool bottomUp = height > 0;
        height = Math.Abs(height);
        int bytes = bpp / 8, stride = (width * bytes + 3) & ~3;
        var dark = new bool[width, height];
        for (int y = 0; y < height; y++)
        {
            int row = offset + (bottomUp ? height - 1 - y : y) * stride;
            for (int x = 0; x < width; x++)
            {
                int p = row + x * bytes;
                dark[x, y] = 0.114 * b[p] + 0.587 * b[p + 1] + 0.299 * b[p + 2] < 128;
            }
        }
        return dark;
    }

    static List<Table> FindTables(bool[,] dark)
    {
        int width = dark.GetLength(0), height = dark.GetLength(1);
        // Horizontal lines: a run of at least 40 dark pixels; runs on touching rows are one line.
        var lines = new List<(int y, int x0, int x1)>();
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width;)
            {
                if (!dark[x, y]) { x++; continue; }
                int start = x;
                while (x < width && dark[x, y]) x++;
                if (x - start < 40) continue;
                if (lines.Count > 0 && lines[^1].y >= y - 1 && Math.Abs(lines[^1].x0 - start) < 3 && Math.Abs(lines[^1].x1 - (x - 1)) < 3)
                    lines[^1] = (y, lines[^1].x0, lines[^1].x1);
                else lines.Add((y, start, x - 1));
            }
        }
        var tables = new List<Table>();
        // Lines with the same span (within 5 pixels at each end) belong to one table.
        foreach (var group in lines.GroupBy(l => (l.x0 / 5, l.x1 / 5)))
        {
            var ys = group.Select(l => l.y).Distinct().OrderBy(y => y).ToList();
            if (ys.Count < 2) continue;
            int x0 = group.Min(l => l.x0), x1 = group.Max(l => l.x1), top = ys[0], bottom = ys[^1];
            // Columns: x positions dark over at least 90 % of the table's height.
            var xs = new List<int>();
            for (int x = x0; x <= x1; x++)
            {
                int count = 0;
                for (int y = top; y <= bottom; y++) if (dark[x, y]) count++;
                if (count >= (bottom - top + 1) * 9 / 10 && (xs.Count == 0 || x - xs[^1] > 2)) xs.Add(x);
                else if (count >= (bottom - top + 1) * 9 / 10) xs[^1] = x;
            }
            if (xs.Count < 2) continue;
            var columns = xs.Zip(xs.Skip(1), (a, c) => new Box(a + 1, top, c - a - 1, bottom - top)).Where(c => c.Width > 2).ToList();
            var rows = ys.Zip(ys.Skip(1), (a, c) => (a, c)).Where(r => r.c - r.a > 3)
                .Select(r => new Row(x0, r.a + 1, x1 - x0, r.c - r.a - 1, columns.Select(c => new Box(c.X, r.a + 1, c.Width, r.c - r.a - 1)).ToList())).ToList();
            tables.Add(new Table(x0, top, x1 - x0 + 1, bottom - top + 1, rows, columns));
        }
        return tables;
    }
}
