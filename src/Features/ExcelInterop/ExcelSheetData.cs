/*
 * Pairs a sheet name with its cell grid, column widths and row heights.
 */
namespace WpfApp1.Features.ExcelInterop;

public class ExcelSheetData
{
    public string SheetName { get; set; } = "";
    public ExcelWorkbookData WorkbookData { get; set; } = new();
}
