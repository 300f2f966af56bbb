/*
 * Holds column widths, row heights and the cell grid, all empty until assigned.
 */
namespace WpfApp1.Features.ExcelInterop;

public class ExcelWorkbookData
{
    public double[] Widths { get; set; } = [];
    public double[] Heights { get; set; } = [];
    public CellInfo[,] Grid { get; set; } = new CellInfo[0, 0];
}
