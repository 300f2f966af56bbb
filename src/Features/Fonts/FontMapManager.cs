using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using WpfApp1.Features.Common;

namespace WpfApp1.Features.Fonts;

/// <summary>
/// Maps each Excel font, keyed by name, bold, italic and size in points, to an IDML font, style,
/// size, leading and skew.
/// </summary>
public class FontMapManager
{
    public List<FontMapItem> Items { get; } = new();

    public void Clear()
    {
        Items.Clear();
    }

    /// <summary>
    /// A missing file or a JSON null leaves the current list; otherwise the file's list replaces
    /// it.
    /// </summary>
    public void Load(string path)
    {
        if (!File.Exists(path))
            return;

        var loaded = JsonSerializer.Deserialize<List<FontMapItem>>(File.ReadAllText(path));

        if (loaded == null)
            return;

        Items.Clear();
        Items.AddRange(loaded);
    }

    public void Save(string path)
    {
        var json = JsonSerializer.Serialize(
            Items,
            new JsonSerializerOptions
            {
                WriteIndented = true
            });

        File.WriteAllText(path, json);
    }

    /// <summary>
    /// Updates only the items already in the list; preset entries with no matching key are
    /// ignored.
    /// </summary>
    public void ApplyPreset(string path)
    {
        if (!File.Exists(path))
            return;

        var presets = JsonSerializer.Deserialize<List<FontMapItem>>(File.ReadAllText(path))
                      ?? new List<FontMapItem>();

        foreach (var item in Items)
        {
            var preset = presets.FirstOrDefault(x =>
                IsMatch(x, item.ExcelFontName, item.ExcelBold, item.ExcelItalic, item.ExcelFontSize));

            if (preset == null)
                continue;

            item.IdmlFontName = preset.IdmlFontName;
            item.IdmlFontStyle = preset.IdmlFontStyle;
            item.SkewAngle = preset.SkewAngle;
            item.SizeValue = preset.SizeValue;
            item.SizeUnit = preset.SizeUnit;
            item.SizeDisplayUnit = preset.SizeDisplayUnit;
            item.LeadingValue = preset.LeadingValue;
            item.LeadingUnit = preset.LeadingUnit;
            item.LeadingDisplayUnit = preset.LeadingDisplayUnit;
        }
    }

    /// <summary>
    /// An existing item is left as it is. A new one maps the font to the same name, with the size
    /// converted from points into the unit settings' font size unit and a leading of 0 (automatic).
    /// </summary>
    public void AddIfMissing(
        string fontName,
        bool bold,
        bool italic,
        double fontSize,
        UnitSettings unitSettings)
    {
        if (Find(fontName, bold, italic, fontSize) != null)
            return;

        string style = GetStyleName(bold, italic);
        string sizeUnit = unitSettings.FontSizeUnit == FontSizeUnit.Q ? "Q" : "pt";

        Items.Add(new FontMapItem
        {
            ExcelFontName = fontName,
            ExcelBold = bold,
            ExcelItalic = italic,
            ExcelFontSize = fontSize,
            ExcelFontStyle = style,
            IdmlFontName = fontName,
            IdmlFontStyle = style,
            SizeUnit = sizeUnit,
            SizeValue = UnitConverter.RoundForUnit(
                UnitConverter.Convert(fontSize, "pt", sizeUnit),
                sizeUnit),
            LeadingUnit = GetLeadingUnitKey(unitSettings.LeadingUnit),
            LeadingValue = 0
        });
    }

    public FontMapItem? Find(string fontName, bool bold, bool italic, double fontSize)
    {
        return Items.FirstOrDefault(x => IsMatch(x, fontName, bold, italic, fontSize));
    }

    /// <summary>
    /// The item's IDML style, "Regular" when blank, with its skew angle.
    /// </summary>
    public IdmlFontStyleResolution GetStyleResolution(FontMapItem item)
    {
        return new IdmlFontStyleResolution
        {
            FontStyle = string.IsNullOrWhiteSpace(item.IdmlFontStyle) ? "Regular" : item.IdmlFontStyle,
            SkewAngle = item.SkewAngle
        };
    }

    private static bool IsMatch(FontMapItem item, string fontName, bool bold, bool italic, double fontSize)
    {
        return item.ExcelFontName == fontName &&
               item.ExcelBold == bold &&
               item.ExcelItalic == italic &&
               item.ExcelFontSize == fontSize;
    }

    /// <summary>
    /// "Regular", "Bold", "Italic" or "Bold Italic".
    /// </summary>
    internal static string GetStyleName(bool bold, bool italic)
    {
        if (bold && italic)
            return "Bold Italic";

        if (bold)
            return "Bold";

        return italic ? "Italic" : "Regular";
    }

    private static string GetLeadingUnitKey(LeadingUnit unit)
    {
        return unit switch
        {
            LeadingUnit.Q => "Q",
            LeadingUnit.H => "H",
            LeadingUnit.Millimeter => "mm",
            LeadingUnit.Inch => "in",
            _ => "pt"
        };
    }
}
