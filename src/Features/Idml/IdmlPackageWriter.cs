// PLACEHOLDER: replaced by the IDML helper.
using WpfApp1.Features.Colors;
using WpfApp1.Features.ExcelInterop;
using WpfApp1.Features.Fonts;
using WpfApp1.Features.Settings;

namespace WpfApp1.Features.Idml
{
    public class IdmlPackageWriter(FontMapManager fontMapManager, ColorManager colorManager, InDesignSettings inDesignSettings)
    {
        public void Write(string excelPath, string outputFolder, CellInfo[,] grid, double[] widths, double[] heights, string? sheetName)
        {
            throw new NotImplementedException();
        }
    }
}
