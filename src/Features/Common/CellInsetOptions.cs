/*
 * Carries the per-side cell inset settings: an on/off flag, a millimetre value for each side
 * defaulting to 1.0, and for each side an optional source value with source and display unit
 * strings, all null or empty until set.
 */
namespace WpfApp1.Features.Common;

public class CellInsetOptions
{
    public bool Enabled { get; set; } = true;

    public double TopMm { get; set; } = 1.0;
    public double BottomMm { get; set; } = 1.0;
    public double LeftMm { get; set; } = 1.0;
    public double RightMm { get; set; } = 1.0;

    public double? TopSourceValue { get; set; }
    public double? BottomSourceValue { get; set; }
    public double? LeftSourceValue { get; set; }
    public double? RightSourceValue { get; set; }

    public string TopSourceUnit { get; set; } = "";
    public string BottomSourceUnit { get; set; } = "";
    public string LeftSourceUnit { get; set; } = "";
    public string RightSourceUnit { get; set; } = "";

    public string TopDisplayUnit { get; set; } = "";
    public string BottomDisplayUnit { get; set; } = "";
    public string LeftDisplayUnit { get; set; } = "";
    public string RightDisplayUnit { get; set; } = "";
}
