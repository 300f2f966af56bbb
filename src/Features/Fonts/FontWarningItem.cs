namespace WpfApp1.Features.Fonts;

/// <summary>
/// One font and style written to IDML that was not found among the installed fonts, as
/// FontWarningWriter reports it.
/// </summary>
public class FontWarningItem
{
    public string ExcelFontName { get; set; } = "";
    public string ExcelFontStyle { get; set; } = "";
    public string IdmlFontName { get; set; } = "";
    public string IdmlFontStyle { get; set; } = "";
    public string Reason { get; set; } = "";
}
