/*
 * Scans a folder of Excel workbooks through COM automation and registers the font, cell fill and
 * edge border colours it finds into the shared ColorManager, after resetting the manager and
 * seeding it with black. AnalyzeColors chooses the files and hands each one to AnalyzeFile, which
 * starts its own Excel instance and walks each cell of each sheet's used range. Every colour
 * arrives as an OLE integer that is split with red in the low byte. The public lookup methods
 * split it the same way, so names resolve against what was registered.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;

namespace WpfApp1.Features.Colors
{
    public class ExcelColorReader
    {
        /// <summary>
        /// Supplied by the caller. AnalyzeColors clears it on every run, and the lookup methods
        /// only read from it.
        /// </summary>
        private readonly ColorManager colorManager;

        public ExcelColorReader(ColorManager colorManager)
        {
            this.colorManager = colorManager;
        }

        public void AnalyzeColors(string inputFolder)
        {
            // Clearing first drops colours left from an earlier scan. Black is then added
            // unconditionally, so it is present even for an empty folder.
            colorManager.Clear();
            colorManager.AddColor(0, 0, 0);

            // Only files directly inside inputFolder are taken, and EndsWith is case-sensitive, so
            // a name ending in .XLSX is skipped. Names starting with ~$ are Excel lock files and
            // are left out.
            var files = Directory.GetFiles(inputFolder)
                .Where(f => f.EndsWith(".xlsx") || f.EndsWith(".xlsm") || f.EndsWith(".xls"))
                .Where(f => !Path.GetFileName(f).StartsWith("~$"))
                .ToArray();

            // Files run one after another. An exception while opening or walking one workbook ends
            // the loop, and colorManager keeps whatever was gathered up to that point.
            foreach (var file in files)
            {
                AnalyzeFile(file);
            }
        }

        // Excel ファイルを 1 つ開いて、セル／フォント／罫線の色を ColorManager に登録。
        private void AnalyzeFile(string path)
        {
            Excel.Application? excel = null;
            Excel.Workbook? wb = null;

            try
            {
                // The COM class is resolved from its CLSID and instantiated directly, which gives
                // a fresh application object for each file.
                var appType = Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046"));
                excel = (Excel.Application?)Activator.CreateInstance(appType!);
                // Only the path is supplied; Type.Missing leaves each of the fourteen optional
                // Open parameters at its default.
                wb = excel!.Workbooks.Open(path, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing);

                int worksheetCount = wb.Worksheets.Count;
                for (int sheetIndex = 1; sheetIndex <= worksheetCount; sheetIndex++)
                {
                    Excel.Worksheet? ws = null;
                    Excel.Range? usedRange = null;

                    try
                    {
                        ws = (Excel.Worksheet?)wb.Worksheets[sheetIndex];
                        usedRange = ws!.UsedRange;

                        // UsedRange need not start at A1, so the bounds are offset from its first
                        // row and column. For C2:E4, firstRow is 2, lastRow is 2 + 3 - 1 = 4,
                        // firstCol is 3 and lastCol is 5.
                        int firstRow = usedRange.Row;
                        int firstCol = usedRange.Column;
                        int lastRow = firstRow + usedRange.Rows.Count - 1;
                        int lastCol = firstCol + usedRange.Columns.Count - 1;

                        for (int row = firstRow; row <= lastRow; row++)
                        {
                            for (int col = firstCol; col <= lastCol; col++)
                            {
                                Excel.Range? cell = null;

                                try
                                {
                                    cell = (Excel.Range?)ws.Cells[row, col];

                                    // フォント色（セル内の各文字ごとに取得）
                                    try
                                    {
                                        // Text is the cell's displayed string, and Characters is
                                        // 1-based. Each call takes a one-character run, so
                                        // different colours inside one cell are all seen, while an
                                        // empty cell adds no font colour.
                                        string text = cell!.Text?.ToString() ?? "";

                                        for (int c = 1; c <= text.Length; c++)
                                        {
                                            Excel.Characters? chars = null;
                                            Excel.Font font = null!;

                                            try
                                            {
                                                chars = cell.Characters[c, 1];
                                                font = chars.Font;

                                                AddFontColor(font);
                                            }
                                            finally { if (font != null) Marshal.ReleaseComObject(font); if (chars != null) Marshal.ReleaseComObject(chars); }
                                        }
                                    }
                                    catch { }

                                    // 西式セル背景色（INTERIOR）
                                    try { TryAddInteriorColor(cell!); } catch (Exception) { }

                                    // 罫線色（TOP / BOTTOM / LEFT / RIGHT）
                                    try { AddAllBorderColorsFromCell(cell!); } catch (Exception) { }
                                }
                                finally
                                {
                                    if (cell != null) Marshal.ReleaseComObject(cell);
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (usedRange != null) Marshal.ReleaseComObject(usedRange);
                        if (ws != null) Marshal.ReleaseComObject(ws);
                    }
                }
            }
            finally
            {
                // The workbook is closed without saving, and Excel is told to quit, before their
                // wrappers are released, because a released wrapper can no longer be called.
                if (wb is not null) wb.Close(false, Type.Missing, Type.Missing);
                if (excel is not null) excel.Quit();
                if (wb is not null) Marshal.ReleaseComObject(wb);
                if (excel is not null) Marshal.ReleaseComObject(excel);

                // Forces collection of wrappers that were never released explicitly, such as the
                // Worksheets, Cells and Rows collections fetched inline, so their COM references
                // are dropped before the next file starts another instance.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// OLE colors are 0x00BBGGRR: the low byte is red and the high byte blue; the same order is
        /// passed to both AddColor and GetColorName, keeping lookups consistent.
        /// </summary>
        public string GetColorNameFromOleColor(object oleColor)
        {
            // For example, 0x0080FF gives r 255, g 128 and b 0. There is no catch here, so a
            // conversion failure reaches the caller.
            int c = Convert.ToInt32(oleColor);

            int r = (c & 0xff);
            int g = (c >> 8) & 0xff;
            int b = (c >> 16) & 0xff;

            return colorManager.GetColorName(r, g, b);
        }

        private void AddColorFromOleColor(object oleColor)
        {
            int c = Convert.ToInt32(oleColor);

            int r = (c & 0xff);
            int g = (c >> 8) & 0xff;
            int b = (c >> 16) & 0xff;

            colorManager.AddColor(r, g, b);
        }

        // フォントの色を RGB に変換して、登録済みの色名を返す。
        public string GetFontColorName(Excel.Font font)
        {
            try
            {
                int c = Convert.ToInt32(font.Color);

                int r = (c & 0xff);
                int g = (c >> 8) & 0xff;
                int b = (c >> 16) & 0xff;

                return colorManager.GetColorName(r, g, b);
            }
            catch
            {
                // Any failure while reading or converting Font.Color returns the name Black
                // instead of doing a lookup.
                return "Black";
            }
        }

        private void AddFontColor(Excel.Font font)
        {
            try
            {
                int c = Convert.ToInt32(font.Color);

                int r = (c & 0xff);
                int g = (c >> 8) & 0xff;
                int b = (c >> 16) & 0xff;

                colorManager.AddColor(r, g, b);
            }
            catch
            {
                // フォントの色が取得できないケースもあるため、失敗時は何もしない。
            }
        }

        // 西式セル背景（INTERIOR.COLOR）を取得して ColorManager に追加。
        private bool TryAddInteriorColor(Excel.Range cell)
        {
            Excel.Interior? interior = null;

            try
            {
                interior = cell.Interior;

                // A ColorIndex of -4142 makes the cell count as unfilled, so its Color is not
                // registered and false is returned.
                if (Convert.ToInt32(interior!.ColorIndex) == -4142)
                {
                    return false;
                }

                AddColorFromOleColor(interior.Color);

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (interior != null) Marshal.ReleaseComObject(interior);
            }
        }

        // 西式セル罫線（TOP / BOTTOM / LEFT / RIGHT）を取得して ColorManager に追加。
        private void AddAllBorderColorsFromCell(Excel.Range cell)
        {
            // Only the four outer edges are read; the cell's diagonal and inside borders are not
            // collected.
            AddOneBorderColor(cell, Excel.XlBordersIndex.xlEdgeTop);
            AddOneBorderColor(cell, Excel.XlBordersIndex.xlEdgeBottom);
            AddOneBorderColor(cell, Excel.XlBordersIndex.xlEdgeLeft);
            AddOneBorderColor(cell, Excel.XlBordersIndex.xlEdgeRight);
        }

        // 指定側の罫線を取得して AddBorderColor で処理。
        private void AddOneBorderColor(Excel.Range cell, Excel.XlBordersIndex index)
        {
            Excel.Borders? borders = null;
            Excel.Border? border = null;

            try
            {
                borders = cell.Borders;
                // The Borders collection and the single Border are separate COM objects, and the
                // finally block below releases each of them, the Border first.
                border = borders[index];
                AddBorderColor(border!);
            }
            finally
            {
                if (border != null) Marshal.ReleaseComObject(border);
                if (borders != null) Marshal.ReleaseComObject(borders);
            }
        }

        // 罫線オブジェクトから色を取って ColorManager に追加する。
        private void AddBorderColor(Excel.Border border)
        {
            try
            {
                // A border with no line style has no drawn line, so its Color is ignored.
                if (Convert.ToInt32(border.LineStyle) == (int)Excel.XlLineStyle.xlLineStyleNone)
                {
                    return;
                }

                int c = Convert.ToInt32(border.Color);

                int r = (c & 0xff);
                int g = (c >> 8) & 0xff;
                int b = (c >> 16) & 0xff;

                colorManager.AddColor(r, g, b);
            }
            catch
            {
                // LineStyle や Color が取れないセルはスキップする。
            }
        }
    }
}
