/*
 * Holds one font mapping: an Excel font's name, bold, italic, size and style, matched to an IDML
 * font name and style, with skew, size and leading values, their units, and the styles offered for
 * that font.
 */
using System.Collections.Generic;

namespace WpfApp1.Features.Fonts;

public class FontMapItem
{
    public string ExcelFontName { get; set; } = "";

    public string IdmlFontName { get; set; } = "";

    public string IdmlFontStyle { get; set; } = "Regular";

    public bool ExcelBold { get; set; }

    public bool ExcelItalic { get; set; }

    public double SkewAngle { get; set; }

    public double SizeValue { get; set; }
    public string SizeUnit { get; set; } = "Q";
    public string SizeDisplayUnit { get; set; } = "";
    public double LeadingValue { get; set; }
    public string LeadingUnit { get; set; } = "H";
    public string LeadingDisplayUnit { get; set; } = "";
    public double ExcelFontSize { get; set; }

    public List<string> AvailableFontStyles { get; set; }
        = new();
    public string ExcelFontStyle { get; set; } = "";
}
