/*
 * Excel-side options saved by ExcelSettingsManager: whether specified sizes apply, and their
 * length unit.
 */
using System.Text.Json;
using WpfApp1.Features.Common;

namespace WpfApp1.Features.Settings
{
    public class ExcelSettings
    {
        public bool UseSpecifiedSize { get; set; }
        public LengthUnit SizeUnit { get; set; }
    }
}
