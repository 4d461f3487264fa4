/*
 * Reads a table of text from an on-screen region and returns it as a DataTable, paging through the
 * region when told to. Capture lets the user pick an element. The selector of that element is
 * stored on a BaseUIBlock and handed to OnToolsSuccess. At run time, Processed sends the block to
 * one of two loops, chosen by AlternateMethod: ProcessedCalculate builds a cell grid from
 * recognized rectangles, and ProcessedAI asks an external table-detector process for table, row
 * and cell boxes. Each pass captures the rectangle, stops once the capture is over 97% similar to
 * the previous one, OCRs it, merges the page into one accumulated table, then clicks the Selector2
 * element CountClick times to reach the next page.
 */
using FlaUI.Core.AutomationElements.Infrastructure;
using MainHelpers;
using Newtonsoft.Json;
using OCRModules;
using ProcessAgent.Helpers;
using ProcessAgent.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using static ProcessAgent.ClassSystem;

namespace ProcessAgent.ClassTools
{
    /// <summary>
    /// Tool for selecting and running the computer-vision data collection block; selection state
    /// such as CurrentSelectedElement, BlockID and PropertyName comes from ClassBase.
    /// </summary>
    public class ClassCollectDataCV : ClassBase
    {
        public override void Dispose()
        {
            base.Dispose();
        }
        /// <summary>
        /// Starts interactive selection. The desktop root is the selected element until the user
        /// picks something. The highlighter calls OnCollectDataCV when an element is chosen and
        /// OnToolsCancel when selection is cancelled.
        /// </summary>
        public override void Capture()
        {
            base.Capture();

            CurrentSelectedElement = Program.cWork.UIAutomation.GetDesktop();

            Program.ShowTextOverlay.Show(Resources.HighlightCtrl, false);
            cHighlightElement.Start(OnCollectDataCV, OnToolsCancel, ControlHighlightElement.HighlightType.Basic);
        }
        void OnCollectDataCV(AutomationElement element, string methodClick)
        {
            // The picked element replaces the desktop default, so GenerateToolsSuccess reads its
            // selector.
            CurrentSelectedElement = element;
            GenerateToolsSuccess(methodClick);
        }

        /// <summary>
        /// Builds the result block of the selection. Only the selector property named by
        /// PropertyName is filled.
        /// </summary>
        void GenerateToolsSuccess(string methodClick)
        {
            BaseUIBlock block = new BaseUIBlock();
            block.ID = BlockID;
            block.InternalName = CurrentInternalName;
            block.InternalType = CurrentInternalType;

            // An empty PropertyName is treated like "Selector". Any value other than "Selector" or
            // "Selector2" leaves both selectors unset on the new block.
            if (PropertyName == "Selector" || IsEmpty(PropertyName))
            {
                block.Selector = CurrentSelectedElement.Selector;
            }
            else if (PropertyName == "Selector2")
            {
                block.Selector2 = CurrentSelectedElement.Selector;
            }

            IsPanelGenerateNameType(ref block);

            OnToolsSuccess(block);
        }

        /// <summary>
        /// Runs a saved block and always leaves its outcome in block.Result. Exceptions are caught
        /// and turned into an error result rather than thrown to the caller.
        /// </summary>
        internal override void Processed(BaseUIBlock block)
        {
            try
            {
                // The result is preset to an error so that any path that returns without assigning
                // one still reports failure. For example, when WaitFindElement returns false in
                // either processing method, nothing else assigns Result and this error remains.
                block.Result = PSResult.Error("ERRORCONST_INTERNALBLOCKERROR: Test mode");
                // When ProcessedRemoteType reports that it handled the block, local processing is
                // skipped entirely.
                if (ProcessedRemoteType(Program.cData.ThisCommand, block))
                    return;

                // Both processing methods rely on computer-vision data in the selector, so any
                // other selector kind is rejected before any element search.
                if (!block.Selector.IsCV())
                {
                    block.Result = PSResult.InternalError("Selector is not Computer Vision");
                    return;
                }

                if (Program.IsDebugMode)
                {
                    Program.StopGlobalHook();
                }

                // AlternateMethod set to true selects the geometric grid method; null or false
                // selects the table-detector method.
                if (block.AlternateMethod.HasValue && block.AlternateMethod.Value)
                {
                    ProcessedCalculate(ref block);
                }
                else
                {
                    ProcessedAI(ref block);
                }
            }
            catch (Exception ex)
            {
                block.Result = PSResult.Error("ERRORCONST_INTERNALBLOCKERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Grid method. It finds the element, takes its center relative to the captured rectangle
        /// as the start cell, and grows a grid of cells outward from it. It adds extra columns
        /// found between cells, OCRs each cell and merges pages until a stop condition is met. Each
        /// error exit disposes both bitmaps before setting Result.
        /// </summary>
        void ProcessedCalculate(ref BaseUIBlock block)
        {
            AutomationElement element;
            AutomationElement element2 = null;

            if (Program.helpers.WaitFindElement(block, FlaUI.Core.FindElementEnum.IsForeground, out element))
            {
                if (element == null)
                {
                    block.Result = PSResult.Error("ERRORCONST_ELEMENTNOTFOUND: " + block.Selector.GetStringBadBlock());
                    Program.helpers.AddErrorProgramData(block, block);
                    return;
                }

                // CountClick missing means zero clicks, so only one page is read.
                int countClick = 0;

                if (block.CountClick != null)
                    countClick = block.CountClick.Value;

                // The screenshot covers windowRect, so the element rectangle is shifted into the
                // screenshot's own pixel coordinates. For example, an element at (300,200) inside
                // a rectangle at (100,50) becomes (200,150), and its center is then comparable
                // with recognized item rectangles.
                Rectangle windowRect = element.GetLastBoundingRectangle();
                Rectangle boundingRectangle = element.BoundingRectangle;
                boundingRectangle.X -= windowRect.X;
                boundingRectangle.Y -= windowRect.Y;

                Point rectcenter = boundingRectangle.Center();

                // This check comes after the offset and center have been computed, but those
                // values are only used later, so an empty rectangle still stops processing before
                // any capture.
                if (windowRect.IsEmpty)
                {
                    block.Result = PSResult.InternalError("It is impossible to define the Bounding Rectangle in the element");
                    return;
                }

                ClassOCRBase ocr = null;

                // Defaults are the Tesseract module at scale 1 with "eng,rus". The block's
                // Replace* values override them through the helpers' validation.
                string module = "Tesseract";
                float resize = 1;
                string languages = "eng,rus";

                module = Program.helpers.ValidateOCRModule(block.ReplaceModule, module);

                if (block.ReplaceScale != null)
                    resize = block.ReplaceScale.Value;

                // A zero or negative scale, for example ReplaceScale = 0, falls back to 1.
                if (resize <= 0) resize = 1;

                languages = Program.helpers.ValidateOCRLanguages(block.ReplaceLanguages, languages);

                // The timeout is set before Initialize, and languages are set after it. The same
                // OCR instance is reused for every page.
                ocr = ClassOCRBase.GetOCR(module, resize: resize);
                ocr.Timeout = 30;
                ocr.Initialize();
                ocr.SetLanguages(languages);

                // Accumulates the rows of all pages; each page table is merged into it and it
                // becomes the success result.
                DataTable dt = new DataTable();

                // One temporary bitmap path is reused for every page and overwritten on each pass.
                string imageFilePath = Paths.GetTempFile(".bmp");
                Bitmap lastImage = null;
                Bitmap currentImage = null;

                while (true)
                {
                    // The paging element is looked up again on every pass, because clicking may
                    // rebuild the UI. With an empty Selector2, element2 stays null and the loop
                    // ends after the first page.
                    if (ClassExtensions.IsNotEmpty(block.Selector2))
                    {
                        BaseUIBlock block2 = new BaseUIBlock()
                        {
                            ProcessID = block.ProcessID,
                            WaitTime = block.WaitTime,
                            Selector = block.Selector2.Copy(),
                        };

                        element2 = Program.helpers.FindElement(block2);
                    }

                    // File.Delete does not throw for a missing file, so the first pass needs no
                    // existence check.
                    File.Delete(imageFilePath);

                    currentImage?.Dispose();
                    currentImage = Program.helpers.CaptureScreen(windowRect);

                    // Compares this capture with the one kept from the previous pass. Above 97%
                    // similarity, the click did not change the region, so the loop stops without
                    // processing this capture again.
                    var ratio = Program.helpers.GetSimilarityPercentage(lastImage, currentImage);

                    if (ratio > 97)
                    {
                        break;
                    }

                    currentImage.Save(imageFilePath, ImageFormat.Bmp);

                    // Two recognizers fill the same list: recognizeCV through a temporary JSON
                    // file, then recognizeTesseract. The JSON file is deleted at once, and a
                    // failed delete is ignored.
                    var items = new List<CaptureCVRect>();
                    var tempjson = Paths.GetTempFile(".json");
                    Program.helpers.recognizeCV(imageFilePath, tempjson, ref items);
                    try
                    {
                        File.Delete(tempjson);
                    }
                    catch { }

                    Program.helpers.recognizeTesseract(imageFilePath, ref items);

                    // Rect is rebuilt from X, Y, Width and Height, because all geometry below
                    // reads Rect only.
                    foreach (CaptureCVRect item in items)
                    {
                        item.Rect = new Rectangle(item.X, item.Y, item.Width, item.Height);
                    }

                    // Removes each label that lies wholly inside a non-label item, so only labels
                    // no cell encloses remain as candidates. The index steps back after RemoveAt
                    // so the item that shifted into slot i is checked too.
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (!items[i].IsLabel)
                            continue;

                        CaptureCVRect label = items[i];
                        bool insideLabel = false;
                        for (int j = 0; j < items.Count; j++)
                        {
                            if (items[j].IsLabel)
                                continue;

                            CaptureCVRect cell = items[j];

                            if (cell.Rect.Contains(label.Rect))
                            {
                                insideLabel = true;
                                break;
                            }
                        }
                        if (insideLabel)
                        {
                            items.RemoveAt(i);
                            i--;
                        }
                    }

                    // The start cell is the first item, in list order, whose rectangle holds the
                    // element center. If several overlap, the earliest one wins.
                    CaptureCVRect firstItem = null;

                    foreach (CaptureCVRect item in items)
                    {
                        if (item.Rect.Contains(rectcenter))
                        {
                            firstItem = item;
                            break;
                        }
                    }

                    // Without a start cell no grid can be anchored, so processing stops with an
                    // error after the bitmaps are released.
                    if (firstItem == null)
                    {
                        lastImage?.Dispose();
                        currentImage.Dispose();
                        block.Result = PSResult.InternalError("Computer Vision processing error. The initial block was not found");
                        return;
                    }

                    // Grid positions are relative to the start cell at (0,0). Walking left gives
                    // negative X. For example, two cells to the left become (-1,0) and (-2,0), and
                    // three to the right become (1,0) to (3,0).
                    var grid = new List<Coordinate<CaptureCVRect>>();
                    int x = 0;
                    int y = 0;

                    grid.Add(new Coordinate<CaptureCVRect>(x, y) { Item = firstItem });

                    int xx = x;
                    var current = firstItem;
                    // Steps with direction (-1,0) from the last cell found until GetItem returns
                    // null, which ends that direction.
                    while (true)
                    {
                        xx--;
                        current = GetItem(items, current, -1, 0);
                        if (current == null)
                            break;
                        grid.Add(new Coordinate<CaptureCVRect>(xx, y) { Item = current });
                    }
                    xx = x;
                    current = firstItem;
                    while (true)
                    {
                        xx++;
                        current = GetItem(items, current, 1, 0);
                        if (current == null)
                            break;
                        grid.Add(new Coordinate<CaptureCVRect>(xx, y) { Item = current });
                    }

                    // The loop bound is the size of the start row only, taken before columns are
                    // added; each cell of that row is then walked up and down, and cells found
                    // that way are appended to grid but never used as starting points.
                    int startRowCount = grid.Count;

                    // Each start-row cell is walked up (Y decreasing) and then down. The cells
                    // found keep that start-row cell's X, so every column is anchored to the start
                    // row.
                    for (int i = 0; i < startRowCount; i++)
                    {
                        int yy = grid[i].Y;

                        current = grid[i].Item;
                        while (true)
                        {
                            yy--;
                            current = GetItem(items, current, 0, -1);
                            if (current == null)
                                break;
                            grid.Add(new Coordinate<CaptureCVRect>(grid[i].X, yy) { Item = current });
                        }
                        yy = grid[i].Y;

                        current = grid[i].Item;
                        while (true)
                        {
                            yy++;
                            current = GetItem(items, current, 0, 1);
                            if (current == null)
                                break;
                            grid.Add(new Coordinate<CaptureCVRect>(grid[i].X, yy) { Item = current });
                        }
                    }

                    // The grid is adjusted by these ClassSystem routines before its outer bounds
                    // are measured.
                    CorrectionXY(grid);
                    CorrectionHeight(grid);
                    CorrectionCells(grid);
                    #region Добавление watershed

                    // The grid always holds at least the start cell, so these minimum and maximum
                    // values are always replaced by real edges.
                    int min_x = int.MaxValue;
                    int min_y = int.MaxValue;
                    int max_x = int.MinValue;
                    int max_y = int.MinValue;
                    foreach (Coordinate<CaptureCVRect> item in grid)
                    {
                        if (item.Item.Rect.Left < min_x)
                            min_x = item.Item.Rect.Left;
                        if (item.Item.Rect.Top < min_y)
                            min_y = item.Item.Rect.Top;
                        if (item.Item.Rect.Right > max_x)
                            max_x = item.Item.Rect.Right;
                        if (item.Item.Rect.Bottom > max_y)
                            max_y = item.Item.Rect.Bottom;
                    }

                    Rectangle borders = new Rectangle(min_x, min_y, max_x - min_x, max_y - min_y);

                    // Определяем координаты линий, отсутствующих в данных OCR
                    var watershedCoverages = new List<Rectangle>();
                    // Candidates are recognized items that are not yet in the grid and lie wholly
                    // inside the grid's bounding box.
                    foreach (CaptureCVRect watershedCoverage in items)
                    {
                        if (!Contains(grid, watershedCoverage.Rect))
                        {
                            if (borders.Contains(watershedCoverage.Rect))
                            {
                                watershedCoverages.Add(watershedCoverage.Rect);
                            }
                        }
                    }

                    // Шаг 1: Подсчет линий для каждой координаты
                    var lineCounts = new Dictionary<Rectangle, int>();
                    // For each candidate, counts the candidates whose X is within 4 pixels, itself
                    // included, so every count is at least 1. Identical rectangles share one
                    // dictionary key, so their counts add: two equal rectangles each counting 2
                    // give that key 4.
                    for (int i = 0; i < watershedCoverages.Count; i++)
                    {
                        var rect1 = watershedCoverages[i];
                        int lineCount = 0;
                        for (int j = 0; j < watershedCoverages.Count; j++)
                        {
                            var rect2 = watershedCoverages[j];
                            if (Math.Abs(rect1.X - rect2.X) < 5)
                                lineCount++;
                        }

                        if (lineCounts.ContainsKey(rect1))
                            lineCounts[rect1] += lineCount;
                        else
                            lineCounts[rect1] = lineCount;
                    }

                    // Шаг 2: Удаление некорректных координат
                    for (int i = 0; i < lineCounts.Count; i++)
                    {
                        var kvp = lineCounts.ElementAt(i);
                        if (kvp.Value == 1)
                        {
                            watershedCoverages.Remove(kvp.Key);
                        }
                    }

                    // A remaining candidate is placed with InsertItem next to the first grid cell
                    // whose top and bottom are both within 4 pixels of its own, that is, in the
                    // same row. Candidates that match no row are skipped.
                    foreach (var coordinate in watershedCoverages)
                    {
                        Coordinate<CaptureCVRect> rowCell = null;

                        foreach (Coordinate<CaptureCVRect> item in grid)
                        {
                            if (Math.Abs(item.Item.Rect.Top - coordinate.Top) < 5 && Math.Abs(item.Item.Rect.Bottom - coordinate.Bottom) < 5)
                            {
                                rowCell = item;
                                break;
                            }
                        }

                        if (rowCell == null)
                            continue;

                        InsertItem(grid, rowCell, coordinate);
                    }
                    #endregion
                    ClassSystem.CorrectionEmpty(grid);
                    ClassSystem.CorrectionWidth(grid);
                    ClassSystem.CorrectionDouble(grid);
                    #region
                    // Grid bounds from MaxX and MaxY serve as loop limits starting at 0.
                    int countx = ClassSystem.MaxX(grid);
                    int county = ClassSystem.MaxY(grid);

                    for (int i = 0; i < county; i++)
                    {
                        for (int j = 0; j < countx; j++)
                        {
                            // Cells in column-wise alignment with their reference cell are trimmed
                            // so that they do not overlap their neighbors in the row, with a
                            // 5-pixel gap.
                            var cell = ClassSystem.GetXY(grid, j, i);
                            if (cell != null)
                            {
                                var reference = ClassSystem.GetSimilarY(grid, j, i, 0);
                                if (reference != null)
                                {
                                    // The left edge is aligned, so the right edge is pulled back
                                    // to 5 pixels before the next cell. For example, X = 100 and
                                    // next Left = 300 give Width = 300 - 5 - 100 = 195.
                                    if (Math.Abs(cell.Item.Rect.Left - reference.Item.Rect.Left) < 5)
                                    {
                                        var next = ClassSystem.GetXY(grid, j + 1, i);
                                        if (next != null)
                                        {
                                            cell.Item.Rect.Width = next.Item.Rect.Left - 5 - cell.Item.Rect.X;
                                        }
                                    }
                                    // The right edge is aligned, so the left edge moves to 5
                                    // pixels after the previous cell and the width shrinks by the
                                    // same amount, keeping the right edge fixed. For example,
                                    // previous Right = 90, X = 80 and Width = 100 give a shift of
                                    // 15, so X = 95, Width = 85, and Right is still 180.
                                    if (Math.Abs(cell.Item.Rect.Right - reference.Item.Rect.Right) < 5)
                                    {
                                        var previous = ClassSystem.GetXY(grid, j - 1, i);
                                        if (previous != null)
                                        {
                                            int widthToRight = previous.Item.Rect.Right + 5 - cell.Item.Rect.X;
                                            cell.Item.Rect.X = previous.Item.Rect.Right + 5;
                                            cell.Item.Rect.Width -= widthToRight;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                    // In CV test mode, the image path and the final grid are written to the
                    // process log.
                    if (Paths.IsCVTest)
                    {
                        Program.cLog.WriteProcessLog(imageFilePath, grid);
                    }

                    // ParseTsv is tried at most three times. The counter goes 3 to 2 (retry), 2 to
                    // 1 (retry), and 1 to 0, which fails the block.
                    int errorCount = 3;

                    while (!ocr.ParseTsv(imageFilePath))
                    {
                        errorCount = errorCount - 1;

                        if (errorCount > 0)
                            continue;

                        lastImage?.Dispose();
                        currentImage.Dispose();
                        block.Result = PSResult.InternalError("Text recognition error by the current module");
                        return;
                    }

                    // OCR items are trimmed and sorted before being collected per cell, so each
                    // cell's text is built from that order.
                    ocr.Result.TrimItems();
                    ocr.Result.SortItems(false, false);

                    // Each cell's text is made of the OCR items that GetItemsInRectangle returns
                    // for the cell rectangle.
                    foreach (Coordinate<CaptureCVRect> item in grid)
                    {
                        item.Item.Text = ocr.Result.GetItemsInRectangle(item.Item.Rect).GetString();
                    }

                    countx = ClassSystem.MaxX(grid);
                    county = ClassSystem.MaxY(grid);

                    DataTable table = new DataTable();

                    int rowi = 0;

                    // Grid rows with no cell are skipped, so output rows are compact, while
                    // columns keep the grid X index. For example, if grid row 1 is empty, grid
                    // rows 0 and 2 become table rows 0 and 1.
                    for (int i = 0; i < county; i++)
                    {
                        bool rowHasCells = false;

                        for (int j = 0; j < countx; j++)
                        {
                            var cell = ClassSystem.GetXY(grid, j, i);

                            if (cell != null)
                            {
                                // Columns are added on demand up to index j. A new row is filled
                                // with empty strings for every current column before the cell is
                                // set.
                                while (table.Columns.Count <= j)
                                {
                                    table.Columns.Add(string.Format("Column{0}", j));
                                }

                                while (table.Rows.Count <= rowi)
                                {
                                    string[] emptyRow = new string[table.Columns.Count];
                                    for (int k = 0; k < emptyRow.Length; k++) emptyRow[k] = "";
                                    table.Rows.Add(emptyRow);
                                }

                                table.Rows[rowi].SetField<string>(j, cell.Item.Text);
                                rowHasCells = true;
                            }
                        }

                        if (rowHasCells)
                            rowi++;
                    }

                    // Both branches break, so this runs once: only the first column is removed,
                    // and only if it is empty. The loop below does the same for the last column.
                    int ic = 0;

                    while (ic < table.Columns.Count)
                    {
                        if (ClassSystem.IsEmptyColumn(table, ic))
                        {
                            table.Columns.RemoveAt(ic);
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }

                    ic = table.Columns.Count - 1;

                    while (ic >= 0)
                    {
                        if (ClassSystem.IsEmptyColumn(table, ic))
                        {
                            table.Columns.RemoveAt(ic);
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }

                    // Merges this page into the accumulated table. A true result ends paging.
                    bool pagingEnded = ClassSystem.MergeDataTables(ref dt, table);

                    if (pagingEnded)
                        break;

                    if (countClick == 0)
                        break;

                    if (element2 == null)
                        break;

                    // Clicks the paging element CountClick times, 1 second apart. Any exception
                    // ends paging and keeps the rows collected so far.
                    if (countClick > 0 && element2 != null)
                    {
                        try
                        {
                            var point = element2.GetClickablePoint();

                            for (int i = 0; i < countClick; i++)
                            {
                                Program.helpers.SimulateClick(point);
                                System.Threading.Thread.Sleep(1000);
                            }
                        }
                        catch
                        {
                            break;
                        }
                    }

                    // A copy of this capture is kept for the similarity check on the next pass.
                    // Breaking out of the loop before this point leaves the previous copy in
                    // place.
                    lastImage?.Dispose();
                    lastImage = (Bitmap)currentImage.Clone();
                }

                lastImage?.Dispose();
                currentImage?.Dispose();

                // Reached after any break, so a stopped loop still returns the merged rows.
                block.Result = PSResult.Success(dt);
            }
        }

        /// <summary>
        /// Detector method. It reads a label rectangle from the selector's computer-vision data and
        /// runs the external table detector on each capture. It OCRs the capture and turns every
        /// detected table that has more than one column and holds the label center into rows merged
        /// across pages.
        /// </summary>
        void ProcessedAI(ref BaseUIBlock block)
        {
            string selectorData = block.Selector.Process.CVData;

            AutomationElement element;
            AutomationElement element2 = null;

            if (Program.helpers.WaitFindElement(block, FlaUI.Core.FindElementEnum.IsForeground, out element))
            {
                if (element == null)
                {
                    block.Result = PSResult.Error("ERRORCONST_ELEMENTNOTFOUND: " + block.Selector.GetStringBadBlock());
                    Program.helpers.AddErrorProgramData(block, block);
                    return;
                }

                int countClick = 0;

                if (block.CountClick != null)
                    countClick = block.CountClick.Value;

                Rectangle windowRect = element.GetLastBoundingRectangle();

                // CVData is base64-encoded JSON. Its labelRect string is parsed with ToRectangle.
                dynamic selectorDataObj = JsonConvert.DeserializeObject(selectorData.FromBase64());

                Rectangle labelRect = ClassSystem.ToRectangle((string)selectorDataObj["labelRect"]);

                // The center is compared directly with table rectangles from the detector, so
                // labelRect must be in the same pixel coordinates as the captured image.
                Point rectcenter = labelRect.Center();

                ClassOCRBase ocr = null;

                string module = "Tesseract";
                float resize = 1;
                string languages = "eng,rus";

                module = Program.helpers.ValidateOCRModule(block.ReplaceModule, module);

                if (block.ReplaceScale != null)
                    resize = block.ReplaceScale.Value;

                if (resize <= 0) resize = 1;

                languages = Program.helpers.ValidateOCRLanguages(block.ReplaceLanguages, languages);

                ocr = ClassOCRBase.GetOCR(module, resize: resize);
                ocr.Timeout = 30;
                ocr.Initialize();
                ocr.SetLanguages(languages);

                DataTable dataTable = new DataTable();

                // tablesCount adds up every table the detector reported on all pages and is only
                // used in the error message when nothing was collected.
                int iterationCount = 0;

                int tablesCount = 0;

                string imageFilePath = Paths.GetTempFile(".bmp");
                Bitmap lastImage = null;
                Bitmap currentImage = null;

                while (true)
                {
                    if (ClassExtensions.IsNotEmpty(block.Selector2))
                    {
                        BaseUIBlock block2 = new BaseUIBlock()
                        {
                            ProcessID = block.ProcessID,
                            WaitTime = block.WaitTime,
                            Selector = block.Selector2.Copy(),
                        };

                        element2 = Program.helpers.FindElement(block2);
                    }

                    File.Delete(imageFilePath);

                    currentImage?.Dispose();
                    currentImage = Program.helpers.CaptureScreen(windowRect);

                    var ratio = Program.helpers.GetSimilarityPercentage(lastImage, currentImage);

                    // Like the grid method, a capture over 97% similar to the previous one means
                    // paging stopped changing the region. In that test mode this is logged.
                    if (ratio > 97)
                    {
                        if (Paths.IsLorrotixTest)
                            Program.cLog.WriteProcessLog("CollectDataCV: SimilarityPercentage");
                        break;
                    }

                    currentImage.Save(imageFilePath, ImageFormat.Bmp);

                    TableDectObject.Root root = null;

                    try
                    {
                        var tempjson = Paths.GetTempFile(".json");

                        ProcessStartInfo processStartInfo = new ProcessStartInfo();
                        processStartInfo.WorkingDirectory = Path.GetDirectoryName(Paths.FileTableDetectorCV);
                        processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        processStartInfo.UseShellExecute = false;
                        processStartInfo.CreateNoWindow = true;
                        processStartInfo.FileName = Paths.FileTableDetectorCV;
                        processStartInfo.Arguments = " \"" + imageFilePath + "\" \"" + tempjson + "\"";

                        // The table detector runs as a separate hidden process, given the image
                        // path and the JSON output path. A wait of up to 300 seconds that times
                        // out (the detector is then stopped), a nonzero exit code, or any
                        // exception fails the whole step.
                        using Process pr = Process.Start(processStartInfo);

                        // The wait is given in milliseconds: 300000 is 300 seconds. The JSON file
                        // is read and deleted only after a clean exit.
                        if (pr.WaitForExit(300000) && pr.ExitCode == 0)
                        {
                            string tableDectResult = File.ReadAllText(tempjson);

                            root = JsonConvert.DeserializeObject<TableDectObject.Root>(tableDectResult);

                            File.Delete(tempjson);
                        }
                        else
                        {
                            if (!pr.HasExited) pr.Kill();
                            block.Result = PSResult.InternalError("Table definition error");
                            return;
                        }
                    }
                    catch
                    {
                        block.Result = PSResult.InternalError("Table definition error");
                        return;
                    }

                    // Same three-attempt OCR retry as in the grid method.
                    int errorCount = 3;

                    while (!ocr.ParseTsv(imageFilePath))
                    {
                        errorCount = errorCount - 1;

                        if (errorCount > 0)
                            continue;

                        lastImage?.Dispose();
                        currentImage.Dispose();
                        block.Result = PSResult.InternalError("Text recognition error by the current module");
                        return;
                    }

                    ocr.Result.TrimItems();
                    ocr.Result.SortItems(false, false);

                    // A null root or a null Tables list counts as zero tables.
                    tablesCount = tablesCount + (root?.Tables?.Count ?? 0);

                    foreach (var item in root?.Tables ?? new List<TableDectObject.Table>())
                    {
                        // Tables with at most one column are skipped, and so are tables whose
                        // rectangle does not hold the label center.
                        if (item.Columns.Count <= 1)
                            continue;

                        if (!item.Rect.Contains(rectcenter))
                        {
                            continue;
                        }

                        DataTable table = new DataTable();

                        try
                        {
                            int rowi = 0;

                            // Cells fill columns by their position in the row. A row with no cells
                            // does not advance the output row index.
                            foreach (var row in item.Rows)
                            {
                                int i = 0;
                                bool rowHasCells = false;

                                foreach (var cell in row.Cells)
                                {
                                    while (table.Columns.Count <= i)
                                    {
                                        table.Columns.Add(string.Format("Column{0}", i));
                                    }

                                    while (table.Rows.Count <= rowi)
                                    {
                                        string[] emptyRow = new string[table.Columns.Count];
                                        for (int k = 0; k < emptyRow.Length; k++) emptyRow[k] = "";
                                        table.Rows.Add(emptyRow);
                                    }

                                    // Cell text comes from the OCR items inside the cell rectangle
                                    // as given by the detector, in screenshot pixels.
                                    table.Rows[rowi].SetField<string>(i, ocr.Result.GetItemsInRectangle(new Rectangle(cell.X, cell.Y, cell.Width, cell.Height)).GetString());
                                    rowHasCells = true;

                                    i++;
                                }

                                if (rowHasCells)
                                    rowi++;
                            }

                            // As in the grid method, at most one leading and one trailing empty
                            // column are removed.
                            int ic = 0;

                            while (ic < table.Columns.Count)
                            {
                                if (ClassSystem.IsEmptyColumn(table, ic))
                                {
                                    table.Columns.RemoveAt(ic);
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            }

                            ic = table.Columns.Count - 1;

                            while (ic >= 0)
                            {
                                if (ClassSystem.IsEmptyColumn(table, ic))
                                {
                                    table.Columns.RemoveAt(ic);
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            }

                            bool pagingEnded = ClassSystem.MergeDataTables(ref dataTable, table);

                            // This break leaves only the loop over tables. The outer page loop
                            // still goes on to the click checks below.
                            if (pagingEnded)
                            {
                                if (Paths.IsLorrotixTest)
                                    Program.cLog.WriteProcessLog("CollectDataCV: fullequals");
                                break;
                            }
                        }
                        finally
                        {
                            // The page table is disposed after each merge, whether or not the
                            // merge succeeded.
                            table?.Dispose();
                        }
                    }

                    if (countClick == 0)
                    {
                        break;
                    }

                    if (element2 == null)
                    {
                        break;
                    }

                    if (countClick > 0 && element2 != null)
                    {
                        try
                        {
                            var point = element2.GetClickablePoint();

                            for (int i = 0; i < countClick; i++)
                            {
                                Program.helpers.SimulateClick(point);
                                System.Threading.Thread.Sleep(1000);

                                // With MoveCursor set, the cursor is moved 50 pixels up and left
                                // of the click point after each click, with one more second of
                                // waiting. For example, (400,300) becomes (350,250).
                                if (block.MoveCursor != null && block.MoveCursor.Value)
                                {
                                    Program.helpers.SimulateMove(new Point(point.X - 50, point.Y - 50));
                                    System.Threading.Thread.Sleep(1000);
                                }
                            }
                        }
                        catch
                        {
                            break;
                        }
                    }

                    lastImage?.Dispose();
                    lastImage = (Bitmap)currentImage.Clone();

                    iterationCount = iterationCount + 1;
                }

                lastImage?.Dispose();
                currentImage?.Dispose();

                // If no matching table produced any row, the error names how many tables were
                // detected. For example, a value of 2 means tables were seen but none had more
                // than one column and held the label.
                if (dataTable.Rows.Count == 0)
                {
                    block.Result = PSResult.Error("ERRORCONST_ELEMENTNOTFOUND: " + string.Format(Resources.CVNoTableWasFound, tablesCount));
                }
                else
                    block.Result = PSResult.Success(dataTable);
            }
        }

        /// <summary>
        /// A grid cell: its column and row relative to the start cell, plus the recognized
        /// rectangle.
        /// </summary>
        public class Coordinate<T>
        {
            public Coordinate(int x, int y)
            {
                X = x;
                Y = y;
            }
            public int X { get; set; }
            public int Y { get; set; }
            public T Item { get; set; }
            /// <summary>
            /// Equality depends on Item only; X and Y are ignored. This is an overload, not an
            /// override of object.Equals, so it is reached only by calls typed as
            /// Coordinate&lt;T&gt;.
            /// </summary>
            public bool Equals(Coordinate<T> other)
            {
                return Item.Equals(other.Item);
            }
        }
        /// <summary>
        /// Shape of the table detector's JSON output, deserialized by Newtonsoft. All coordinates
        /// are pixels of the captured image.
        /// </summary>
        public class TableDectObject
        {
            public class Cell
            {
                public int X { get; set; }
                public int Y { get; set; }
                public int Width { get; set; }
                public int Height { get; set; }
            }
            public class Column
            {
                public int X { get; set; }
                public int Y { get; set; }
                public int Width { get; set; }
                public int Height { get; set; }
            }
            public class Root
            {
                public string ImagePath { get; set; }
                public List<Table> Tables { get; set; }
            }
            public class Row
            {
                public int X { get; set; }
                public int Y { get; set; }
                public int Width { get; set; }
                public int Height { get; set; }
                public List<Cell> Cells { get; set; }
            }
            /// <summary>
            /// One detected table. In this file, only the count of Columns is read.
            /// </summary>
            public class Table
            {
                public int X { get; set; }
                public int Y { get; set; }
                public int Width { get; set; }
                public int Height { get; set; }
                public List<Row> Rows { get; set; }
                public List<Column> Columns { get; set; }
                /// <summary>
                /// Built on each read from X, Y, Width and Height; used to test whether the table
                /// holds the label center.
                /// </summary>
                public Rectangle Rect { get { return new Rectangle(X, Y, Width, Height); } }
            }
        }
    }
}
