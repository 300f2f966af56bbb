/*
 * Reads the fonts used in a folder's Excel workbooks through Excel COM automation and passes each
 * displayed character's font name, bold, italic and size to the shared FontMapManager.
 * AnalyzeFonts chooses the workbook files, and AnalyzeFontFile handles each one in its own Excel
 * instance, going sheet by sheet, then cell by cell, then character by character. Every COM object
 * it obtains is released in a finally block. The static helpers at the end turn unreadable or
 * mixed COM values into null, false, 0 or an empty string.
 */
namespace WpfApp1.Features.Fonts;

using WpfApp1.Features.Common;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Controls;

public class ExcelFontAnalyzer
{
    private readonly FontMapManager fontMapManager;
    private readonly UnitSettings unitSettings;
    public ExcelFontAnalyzer(
        FontMapManager fontMapManager,
        UnitSettings unitSettings)
    {
        this.fontMapManager = fontMapManager;
        this.unitSettings = unitSettings;
    }
    /// <summary>
    /// Only files directly inside inputFolder are read, with no subfolders. It keeps .xlsx, .xlsm
    /// and .xls in any case and skips names starting with ~$. The files are processed in turn, and
    /// nothing here catches exceptions, so a failing file stops the rest.
    /// </summary>
    public void AnalyzeFonts(string inputFolder)
    {
        var excelFiles = Directory
            .GetFiles(inputFolder)
            .Where(f =>
                f.EndsWith(".xlsx",
                    StringComparison.OrdinalIgnoreCase) ||
                f.EndsWith(".xlsm",
                    StringComparison.OrdinalIgnoreCase) ||
                f.EndsWith(".xls",
                    StringComparison.OrdinalIgnoreCase))
            .Where(f =>
                !Path.GetFileName(f)
                    .StartsWith("~$"))
            .ToArray();

        foreach (var path in excelFiles)
        {
            AnalyzeFontFile(path);
        }
    }

    /// <summary>
    /// This method has only finally blocks and no catch, so a COM failure on a sheet, cell or
    /// character runs the cleanup and then passes the exception to the caller.
    /// </summary>
    private void AnalyzeFontFile(string path)
    {
        Microsoft.Office.Interop.Excel.Application? excel = null;
        Microsoft.Office.Interop.Excel.Workbook? workbook = null;
        try
        {
            excel =
                new Microsoft.Office.Interop.Excel.Application()
                {
                    DisplayAlerts = false
                };
            // The third argument is ReadOnly, so the workbook is opened read-only, and UpdateLinks
            // keeps its default.
            workbook =
                excel.Workbooks.Open(
                    path,
                    Type.Missing,
                    true);
            var sheetCount = workbook.Worksheets.Count;
            // Excel COM collections are 1-based, so the loop runs from 1 to Count inclusive.
            for (int i = 1; i <= sheetCount; i++)
            {
                Microsoft.Office.Interop.Excel.Worksheet? sheet = null;
                Microsoft.Office.Interop.Excel.Range? used = null;
                try
                {
                    sheet =
                        (Microsoft.Office.Interop.Excel.Worksheet)
                        workbook.Worksheets[i];

                    used = sheet.UsedRange;
                    int firstRow = used.Row;
                    int firstColumn = used.Column;
                    // UsedRange need not start at A1, so the last row is its first row plus its
                    // row count minus one. For example, C3:F10 gives Row 3 and 8 rows, so lastRow
                    // is 10, and Column 3 and 4 columns, so lastColumn is 6.
                    int lastRow =
                        firstRow +
                        used.Rows.Count - 1;
                    int lastColumn =
                        firstColumn +
                        used.Columns.Count - 1;
                    // Row 1 and column A are always skipped. A used range that starts at A1 is
                    // scanned from B2, and one that starts at C3 is scanned from C3.
                    int startRow =
                        Math.Max(2, firstRow);
                    int startColumn =
                        Math.Max(2, firstColumn);
                    for (int row = startRow;
                        row <= lastRow;
                        row++)
                    {
                        for (int col = startColumn;
                            col <= lastColumn;
                            col++)
                        {
                            Microsoft.Office.Interop.Excel.Range? cell = null;
                            Microsoft.Office.Interop.Excel.Font? rangeFont = null;
                            try
                            {
                                cell =
                                    (Microsoft.Office.Interop.Excel.Range)
                                    sheet.Cells[row, col];

                                // Text is the cell's displayed string. A cell that displays
                                // nothing adds no fonts, and the length of this string sets how
                                // many characters are read.
                                string text =
                                    cell.Text?.ToString() ?? "";

                                if (string.IsNullOrEmpty(text))
                                    continue;

                                // For a cell with mixed italic formatting, Excel gives no single
                                // boolean, so the cell value ends up as null here. A failed read
                                // also leaves null.
                                bool? rangeItalic = null;

                                try
                                {
                                    rangeFont = cell.Font;

                                    rangeItalic =
                                        GetNullableBoolean(
                                            rangeFont.Italic);
                                }
                                catch
                                {
                                    rangeItalic = null;
                                }

                                // Characters takes a 1-based start and a length, so each pass
                                // reads exactly one character.
                                for (int charIndex = 1; charIndex <= text.Length; charIndex++)
                                {
                                    Microsoft.Office.Interop.Excel.Characters? characters = null;
                                    Microsoft.Office.Interop.Excel.Font? charFont = null;
                                    try
                                    {
                                        characters = cell.Characters[charIndex, 1];
                                        charFont = characters.Font;

                                        string fontName =
                                            GetExcelFontName(charFont);

                                        bool isBold =
                                            GetBooleanSafe(
                                                charFont.Bold);

                                        // If the whole cell is italic, every character counts as
                                        // italic; otherwise each character's own Italic setting
                                        // decides.
                                        bool isItalic =
                                            (rangeItalic ?? false) ||
                                            GetBooleanSafe(
                                                charFont.Italic);

                                        double fontSize =
                                            GetDoubleSafe(
                                                charFont.Size);

                                        fontMapManager.AddIfMissing(
                                            fontName,
                                            isBold,
                                            isItalic,
                                            fontSize,
                                            unitSettings);
                                    }
                                    finally
                                    {
                                        // Release happens in the reverse of the order the objects
                                        // were taken: the font before its Characters, the cell
                                        // font before the cell, and UsedRange before the sheet.
                                        if (charFont != null)
                                            Marshal.ReleaseComObject(charFont);

                                        if (characters != null)
                                            Marshal.ReleaseComObject(characters);
                                    }
                                }
                            }
                            finally
                            {
                                if (rangeFont != null)
                                    Marshal.ReleaseComObject(rangeFont);

                                if (cell != null)
                                    Marshal.ReleaseComObject(cell);
                            }
                        }
                    }
                }
                finally
                {
                    if (used != null)
                        Marshal.ReleaseComObject(used);

                    if (sheet != null)
                        Marshal.ReleaseComObject(sheet);
                }
            }
        }

        finally
        {
            if (workbook != null)
            {
                // Close(false) discards changes without asking to save. Each shutdown step has its
                // own empty catch, so the releases after it still run.
                try
                {
                    workbook.Close(false);
                }
                catch { }
            }

            if (excel != null)
            {
                try
                {
                    excel.Quit();
                }
                catch { }
            }

            if (workbook != null)
                Marshal.ReleaseComObject(workbook);

            if (excel != null)
                Marshal.ReleaseComObject(excel);

            // Two collect-and-wait passes finalize the COM wrappers that were obtained implicitly
            // and never released by hand, such as excel.Workbooks, workbook.Worksheets and
            // used.Rows.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }

    /// <summary>
    /// It returns an empty string when the name is null or reading it throws.
    /// </summary>
    private static string GetExcelFontName(Microsoft.Office.Interop.Excel.Font font)
    {
        try
        {
            return font.Name?.ToString() ?? "";
        }
        catch
        {
            return "";
        }
    }

    /// <summary>
    /// This keeps "unknown" apart from false: null, DBNull and values that Convert.ToBoolean
    /// rejects all give null, while a nonzero number gives true.
    /// </summary>
    private static bool? GetNullableBoolean(object? value)
    {
        if (value == null || value == DBNull.Value)
            return null;
        try
        {
            return Convert.ToBoolean(value);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// It converts the same way as GetNullableBoolean, but every unreadable case becomes false.
    /// </summary>
    private static bool GetBooleanSafe(object? value)
    {
        if (value == null || value == DBNull.Value)
            return false;

        try
        {
            return Convert.ToBoolean(value);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// A null, DBNull or unconvertible size is recorded as 0.
    /// </summary>
    private static double GetDoubleSafe(object? value)
    {
        if (value == null || value == DBNull.Value)
            return 0;

        try
        {
            return Convert.ToDouble(value);
        }
        catch
        {
            return 0;
        }
    }
}
