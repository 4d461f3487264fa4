using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using ProcessAgent.ClassTools;
using Cell = ProcessAgent.ClassTools.ClassCollectDataCV.Coordinate<ProcessAgent.CaptureCVRect>;

namespace ProcessAgent
{
    /// <summary>
    /// The grid of the "collect data by computer vision" tool: rectangles found on a screen image
    /// become cells with a column X and a row Y, which the corrections below put in order.
    /// </summary>
    public static partial class ClassSystem
    {
        /// <summary>Two rectangles of one table lie at most this many pixels apart.</summary>
        private const int CellGap = 10;

        internal static bool IsEmpty(string value) => string.IsNullOrWhiteSpace(value);

        /// <summary>
        /// The item beside origin in the direction (dx, dy): the nearest one within CellGap that
        /// overlaps origin across that direction by at least half of the smaller of the two; null
        /// when there is none.
        /// </summary>
        internal static CaptureCVRect GetItem(List<CaptureCVRect> items, CaptureCVRect origin, int dx, int dy)
        {
            Rectangle r = origin.Rect;
            CaptureCVRect best = null;
            int bestGap = int.MaxValue;
            foreach (var item in items)
            {
                if (ReferenceEquals(item, origin)) continue;
                Rectangle c = item.Rect;
                int gap, overlap, needed;
                if (dx != 0)
                {
                    gap = dx > 0 ? c.Left - r.Right : r.Left - c.Right;
                    overlap = Math.Min(r.Bottom, c.Bottom) - Math.Max(r.Top, c.Top);
                    needed = Math.Min(r.Height, c.Height) / 2;
                }
                else
                {
                    gap = dy > 0 ? c.Top - r.Bottom : r.Top - c.Bottom;
                    overlap = Math.Min(r.Right, c.Right) - Math.Max(r.Left, c.Left);
                    needed = Math.Min(r.Width, c.Width) / 2;
                }
                if (gap < -CellGap / 2 || gap > CellGap || overlap <= needed) continue;
                if (gap < bestGap) { best = item; bestGap = gap; }
            }
            return best;
        }

        /// <summary>Renumbers the grid so that its first column and row are 0.</summary>
        internal static void CorrectionXY(List<Cell> grid)
        {
            if (grid.Count == 0) return;
            int minX = grid.Min(c => c.X), minY = grid.Min(c => c.Y);
            foreach (var c in grid) { c.X -= minX; c.Y -= minY; }
        }

        /// <summary>Gives every cell of a row the row's top and bottom.</summary>
        internal static void CorrectionHeight(List<Cell> grid)
        {
            foreach (var row in grid.GroupBy(c => c.Y))
            {
                int top = row.Min(c => c.Item.Rect.Top), bottom = row.Max(c => c.Item.Rect.Bottom);
                foreach (var c in row) { c.Item.Rect.Y = top; c.Item.Rect.Height = bottom - top; }
            }
        }

        /// <summary>Drops repeats: an item reached twice, or a second cell at the same place.</summary>
        internal static void CorrectionCells(List<Cell> grid)
        {
            var seen = new HashSet<CaptureCVRect>();
            var places = new HashSet<(int, int)>();
            grid.RemoveAll(c => !seen.Add(c.Item) || !places.Add((c.X, c.Y)));
        }

        /// <summary>True when a cell of the grid has exactly this rectangle.</summary>
        internal static bool Contains(List<Cell> grid, Rectangle rect) => grid.Any(c => c.Item.Rect == rect);

        /// <summary>
        /// Adds a rectangle to the row of rowCell: in the column whose left edge it shares (within
        /// 5 pixels), else in the column after the row's last cell to its left.
        /// </summary>
        internal static void InsertItem(List<Cell> grid, Cell rowCell, Rectangle rect)
        {
            var column = grid.FirstOrDefault(c => Math.Abs(c.Item.Rect.Left - rect.Left) < 5);
            int x = column?.X ?? (grid.Where(c => c.Y == rowCell.Y && c.Item.Rect.Left < rect.Left).Select(c => c.X).DefaultIfEmpty(rowCell.X - 1).Max() + 1);
            grid.Add(new Cell(x, rowCell.Y) { Item = new CaptureCVRect { X = rect.X, Y = rect.Y, Width = rect.Width, Height = rect.Height, Rect = rect } });
        }

        /// <summary>Drops cells without area.</summary>
        internal static void CorrectionEmpty(List<Cell> grid) => grid.RemoveAll(c => c.Item.Rect.Width <= 0 || c.Item.Rect.Height <= 0);

        /// <summary>Gives every cell of a column the column's left and right edge.</summary>
        internal static void CorrectionWidth(List<Cell> grid)
        {
            foreach (var column in grid.GroupBy(c => c.X))
            {
                int left = column.Min(c => c.Item.Rect.Left), right = column.Max(c => c.Item.Rect.Right);
                foreach (var c in column) { c.Item.Rect.X = left; c.Item.Rect.Width = right - left; }
            }
        }

        /// <summary>Where two cells share a place, keeps the larger.</summary>
        internal static void CorrectionDouble(List<Cell> grid)
        {
            foreach (var place in grid.GroupBy(c => (c.X, c.Y)).Where(g => g.Count() > 1).ToList())
            {
                var keep = place.OrderByDescending(c => c.Item.Rect.Width * c.Item.Rect.Height).First();
                grid.RemoveAll(c => c.X == keep.X && c.Y == keep.Y && !ReferenceEquals(c, keep));
            }
        }

        internal static Cell GetXY(List<Cell> grid, int x, int y) => grid.FirstOrDefault(c => c.X == x && c.Y == y);

        /// <summary>The cell of column x in the reference row, whose edges the others follow.</summary>
        internal static Cell GetSimilarY(List<Cell> grid, int x, int y, int referenceRow) => GetXY(grid, x, referenceRow);

        /// <summary>The number of columns (the highest X + 1).</summary>
        internal static int MaxX(List<Cell> grid) => grid.Count == 0 ? 0 : grid.Max(c => c.X) + 1;

        /// <summary>The number of rows (the highest Y + 1).</summary>
        internal static int MaxY(List<Cell> grid) => grid.Count == 0 ? 0 : grid.Max(c => c.Y) + 1;

        internal static bool IsEmptyColumn(DataTable table, int column) =>
            table.Rows.Cast<DataRow>().All(r => string.IsNullOrWhiteSpace(Convert.ToString(r[column])));

        /// <summary>
        /// Adds the page's rows that the result did not hold before this page (and any new columns),
        /// so a row repeated on the page stays; true when the page adds nothing, meaning paging has
        /// reached its end.
        /// </summary>
        internal static bool MergeDataTables(ref DataTable result, DataTable page)
        {
            while (result.Columns.Count < page.Columns.Count) result.Columns.Add(page.Columns[result.Columns.Count].ColumnName);
            var known = new HashSet<string>(result.Rows.Cast<DataRow>().Select(Key));
            bool added = false;
            foreach (DataRow row in page.Rows)
            {
                if (known.Contains(Key(row))) continue;
                var copy = result.NewRow();
                for (int i = 0; i < page.Columns.Count; i++) copy[i] = row[i];
                result.Rows.Add(copy);
                added = true;
            }
            return !added;
        }

        private static string Key(DataRow row) => string.Join("\u0001", row.ItemArray.Select(v => Convert.ToString(v)));

        /// <summary>"X,Y,Width,Height" as a rectangle; empty when it does not parse.</summary>
        internal static Rectangle ToRectangle(string value)
        {
            var parts = (value ?? "").Split(',').Select(p => int.TryParse(p.Trim(), out int n) ? n : (int?)null).ToArray();
            return parts.Length == 4 && parts.All(p => p.HasValue) ? new Rectangle(parts[0].Value, parts[1].Value, parts[2].Value, parts[3].Value) : Rectangle.Empty;
        }
    }
}
