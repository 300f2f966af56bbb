/*
 * Checks FontMapManager. Repeated AddIfMissing calls for one font, bold, italic and size keep a
 * single item. Japanese unit settings give sizes in Q and leading in H. Applying a saved preset
 * copies its settings onto matching items without adding the preset's other fonts.
 */
using WpfApp1.Features.Common;
using WpfApp1.Features.Fonts;
using Xunit;

namespace WpfApp1.Tests;

public class FontMapManagerTests
{
    [Fact]
    public void AnalysisGivesOneItemPerFontBoldItalicAndSize_InQForJapaneseUnits()
    {
        var manager = new FontMapManager();
        var units = UnitSettings.CreateJapaneseDefault();

        // ExcelFontAnalyzer calls AddIfMissing once per character.
        foreach (var _ in "表の文字")
            manager.AddIfMissing("MS Gothic", false, false, 10.5, units);
        // Bold, bold italic and a new size each differ from the regular item in one key part, so
        // each adds its own item.
        manager.AddIfMissing("MS Gothic", true, false, 10.5, units);
        manager.AddIfMissing("MS Gothic", true, true, 10.5, units);
        manager.AddIfMissing("MS Gothic", false, false, 12, units);

        // The four characters collapse into one item, and the three other calls add one each,
        // giving four.
        Assert.Equal(4, manager.Items.Count);
        var regular = manager.Find("MS Gothic", false, false, 10.5)!;
        Assert.Equal("MS Gothic", regular.IdmlFontName);
        Assert.Equal("Regular", regular.IdmlFontStyle);
        Assert.Equal("Q", regular.SizeUnit);
        // 10.5 pt × 0.3528 mm ÷ 0.25 mm per Q ≈ 14.82.
        Assert.Equal(14.82, regular.SizeValue);
        Assert.Equal("H", regular.LeadingUnit);
        Assert.Equal(0, regular.LeadingValue);
        Assert.Equal("Bold Italic", manager.Find("MS Gothic", true, true, 10.5)!.ExcelFontStyle);
        Assert.Null(manager.Find("Arial", false, false, 10.5));
    }

    [Fact]
    public void ApplyPresetFillsMatchingItemsAndAddsNone()
    {
        var path = Path.Combine(TestEnvironment.DataHome, "fontMap-preset.json");
        var preset = new FontMapManager();
        preset.AddIfMissing("Arial", false, false, 10, UnitSettings.CreateEnglishDefault());
        // Meiryo has no match in the target manager, so ApplyPreset is expected not to add it.
        preset.AddIfMissing("Meiryo", false, false, 9, UnitSettings.CreateEnglishDefault());
        preset.Items[0].IdmlFontName = "Helvetica";
        // Left empty so that GetStyleResolution is shown resolving the style to Regular below.
        preset.Items[0].IdmlFontStyle = "";
        preset.Items[0].SkewAngle = 12;
        preset.Items[0].LeadingValue = 14;
        preset.Save(path);

        var manager = new FontMapManager();
        manager.AddIfMissing("Arial", false, false, 10, UnitSettings.CreateEnglishDefault());
        manager.ApplyPreset(path);

        var item = Assert.Single(manager.Items);
        Assert.Equal("Helvetica", item.IdmlFontName);
        Assert.Equal(14, item.LeadingValue);
        var style = manager.GetStyleResolution(item);
        Assert.Equal("Regular", style.FontStyle);
        Assert.Equal(12, style.SkewAngle);
    }
}
