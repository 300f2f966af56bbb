/*
 * Opens an Excel workbook through COM automation and turns worksheet contents into
 * ExcelWorkbookData: a grid of CellInfo from TableDataReader plus column widths and row heights
 * from ExcelTableSizeReader. Read handles only the first sheet, while ReadAllSheets handles every
 * worksheet and keeps its name. Both methods start a fresh Excel instance and register it with
 * ExcelProcessManager. In finally, they close the workbook without saving, quit, release COM
 * references, force a garbage collection and then call KillExcelProcesses. ExcelReadOptions
 * decides whether row 1 and column 1 are skipped rather than read as data.
 */
using System.Runtime.InteropServices;

using WpfApp1.Features.Common;
using WpfApp1.Features.Tables;

namespace WpfApp1.Features.ExcelInterop;

public class ExcelWorkbookReader
{
    private readonly TableDataReader tableDataReader;
    private readonly ExcelTableSizeReader tableSizeReader;
    private readonly ExcelProcessManager excelProcessManager;
    private readonly ExcelReadOptions options;

    public ExcelWorkbookReader(
        TableDataReader tableDataReader,
        ExcelTableSizeReader tableSizeReader,
        ExcelProcessManager excelProcessManager,
        ExcelReadOptions options)
    {
        this.tableDataReader = tableDataReader;
        this.tableSizeReader = tableSizeReader;
        this.excelProcessManager = excelProcessManager;
        this.options = options;
    }

    public ExcelWorkbookData Read(string path)
    {
        Microsoft.Office.Interop.Excel.Application? excel = null;
        Microsoft.Office.Interop.Excel.Workbook? workbook = null;
        Microsoft.Office.Interop.Excel.Worksheet? sheet = null;
        Microsoft.Office.Interop.Excel.Range? used = null;

        try
        {
            // Creates the COM class registered under this CLSID late-bound and casts it to the
            // Excel Application interface.
            var excelType =
                Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046"))!;

            excel = (Microsoft.Office.Interop.Excel.Application)
                Activator.CreateInstance(excelType)!;

            // The instance is registered before the workbook opens, so the process manager already
            // knows it even if Open throws.
            excelProcessManager.Add(excel);

            // Only the path is supplied; Type.Missing leaves each remaining optional Open argument
            // at Excel's default.
            workbook = excel.Workbooks.Open(
                path,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing);

            // Sheets is 1-based, so index 1 is the first sheet in the workbook.
            sheet = (Microsoft.Office.Interop.Excel.Worksheet)workbook.Sheets[1];

            // Unless the options say to ignore images and graphics, reading stops here with a
            // localized NotSupportedException; the finally block still closes and releases Excel.
            if (!options.IgnoreImagesAndGraphics)
            {
                throw new NotSupportedException(
                    App.LanguageManager["Error.ImagesAndGraphicsUnsupported"]);
            }

            used = sheet.UsedRange;

            // UsedRange need not start at A1, so the last row is its first row plus its row count
            // minus one. For example, a used range of B3:D7 gives lastRow 7 and lastColumn 4.
            int lastRow =
                used.Row + used.Rows.Count - 1;

            int lastColumn =
                used.Column + used.Columns.Count - 1;

            // Data starts at row and column 2 unless the size row and column are ignored, in which
            // case it starts at 1. The start is absolute, not taken from UsedRange, so with B3:D7
            // and sizes in use the grid spans rows 2 to 7 and columns 2 to 4.
            int firstTableDataRow =
                options.IgnoreSizeRowAndColumn
                    ? 1
                    : 2;

            int firstTableDataColumn =
                options.IgnoreSizeRowAndColumn
                    ? 1
                    : 2;

            CellInfo?[,] grid =
                tableDataReader.Read(
                    sheet,
                    firstTableDataRow,
                    firstTableDataColumn,
                    lastRow,
                    lastColumn);

            bool useRowAndColumnHeaders =
                !options.IgnoreSizeRowAndColumn;

            // Widths and heights are read over the same column and row spans as the grid, and
            // receive the header flag and options.SizeUnit unchanged.
            double[] widths =
                tableSizeReader.ReadWidths(
                    sheet,
                    firstTableDataColumn,
                    lastColumn,
                    useRowAndColumnHeaders,
                    options.SizeUnit);

            double[] heights =
                tableSizeReader.ReadHeights(
                    sheet,
                    firstTableDataRow,
                    lastRow,
                    useRowAndColumnHeaders,
                    options.SizeUnit);

            return new ExcelWorkbookData
            {
                Grid = grid,
                Widths = widths,
                Heights = heights
            };
        }
        finally
        {
            if (workbook != null)
            {
                // Close(false) discards any changes, and Quit comes before the references are
                // released, so Excel is asked to exit while its objects are still reachable.
                workbook.Close(false);
            }

            if (excel != null)
            {
                excel.Quit();
            }

            if (used != null)
            {
                Marshal.ReleaseComObject(used);
            }

            if (sheet != null)
            {
                Marshal.ReleaseComObject(sheet);
            }

            if (workbook != null)
            {
                Marshal.ReleaseComObject(workbook);
            }

            if (excel != null)
            {
                Marshal.ReleaseComObject(excel);
            }

            // Collecting and waiting for finalizers lets wrappers never stored in a variable, such
            // as excel.Workbooks, used.Rows and workbook.Sheets, drop their COM references before
            // KillExcelProcesses runs.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            excelProcessManager.KillExcelProcesses();
        }
    }

    public List<ExcelSheetData> ReadAllSheets(string path)
    {
        Microsoft.Office.Interop.Excel.Application? excel = null;
        Microsoft.Office.Interop.Excel.Workbook? workbook = null;

        var result = new List<ExcelSheetData>();

        try
        {
            var excelType =
                Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046"))!;

            excel = (Microsoft.Office.Interop.Excel.Application)
                Activator.CreateInstance(excelType)!;

            excelProcessManager.Add(excel);

            workbook = excel.Workbooks.Open(
                path,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing);

            // Iterates the Worksheets collection, so each item is a Worksheet; its name is kept
            // alongside its data.
            foreach (Microsoft.Office.Interop.Excel.Worksheet sheet in workbook.Worksheets)
            {
                Microsoft.Office.Interop.Excel.Range? used = null;

                // Each sheet's UsedRange and wrapper are released at the end of its own iteration,
                // even when reading it throws, so references do not pile up across sheets.
                try
                {
                    used = sheet.UsedRange;

                    int lastRow = used.Row + used.Rows.Count - 1;
                    int lastColumn = used.Column + used.Columns.Count - 1;

                    int firstTableDataRow =
                        options.IgnoreSizeRowAndColumn
                            ? 1
                            : 2;

                    int firstTableDataColumn =
                        options.IgnoreSizeRowAndColumn
                            ? 1
                            : 2;

                    CellInfo?[,] grid = tableDataReader.Read(
                        sheet,
                        firstTableDataRow,
                        firstTableDataColumn,
                        lastRow,
                        lastColumn);

                    bool useRowAndColumnHeaders =
                        !options.IgnoreSizeRowAndColumn;

                    double[] widths =
                        tableSizeReader.ReadWidths(
                            sheet,
                            firstTableDataColumn,
                            lastColumn,
                            useRowAndColumnHeaders,
                            options.SizeUnit);

                    double[] heights =
                        tableSizeReader.ReadHeights(
                            sheet,
                            firstTableDataRow,
                            lastRow,
                            useRowAndColumnHeaders,
                            options.SizeUnit);

                    result.Add(new ExcelSheetData
                    {
                        SheetName = sheet.Name,
                        WorkbookData = new ExcelWorkbookData
                        {
                            Grid = grid,
                            Widths = widths,
                            Heights = heights
                        }
                    });
                }
                finally
                {
                    if (used != null)
                    {
                        Marshal.ReleaseComObject(used);
                    }

                    Marshal.ReleaseComObject(sheet);
                }
            }

            return result;
        }
        finally
        {
            // Uses the same shutdown order as Read; the sheet and range wrappers were already
            // released inside the loop.
            if (workbook != null)
            {
                workbook.Close(false);
            }

            if (excel != null)
            {
                excel.Quit();
            }

            if (workbook != null)
            {
                Marshal.ReleaseComObject(workbook);
            }

            if (excel != null)
            {
                Marshal.ReleaseComObject(excel);
            }

            GC.Collect();
            GC.WaitForPendingFinalizers();

            excelProcessManager.KillExcelProcesses();
        }
    }
}
