/*
 * Tests the colour, border-weight, settings and language managers against data in the test data
 * folder. Colour names come from CMYK values, and border-weight items are keyed by style and
 * weight. Settings must come back unchanged after a save and load. The language manager must
 * switch texts and show an unknown key as itself.
 */
using WpfApp1.Features.Borders;
using WpfApp1.Features.Colors;
using WpfApp1.Features.Common;
using WpfApp1.Features.Settings;
using Xunit;

namespace WpfApp1.Tests;

public class MapAndSettingsTests
{
    [Fact]
    public void ColorMapNamesRegisteredColoursByCmyk_OleColoursAreBgr()
    {
        var manager = new ColorManager();
        manager.AddColor(255, 0, 0);
        // Adding the same RGB twice keeps one entry.
        manager.AddColor(255, 0, 0);
        // The name is built from the CMYK fields, so changing them after adding changes what the
        // red entry is called.
        manager.Colors[0].M = 100;
        manager.Colors[0].Y = 100;

        Assert.Single(manager.Colors);
        // OLE colour 0x0000FF is red.
        Assert.Equal("C=0 M=100 Y=100 K=0", new ExcelColorReader(manager).GetColorNameFromOleColor(0x0000FF));
        // 0, 0, 255 does not match the registered red and gets the K=100 name.
        Assert.Equal("C=0 M=0 Y=0 K=100", manager.GetColorName(0, 0, 255));
    }

    [Fact]
    public void BorderWeightMapKeepsOneItemPerStyleAndWeight_AndAppliesPresetWidths()
    {
        var path = Path.Combine(TestEnvironment.DataHome, "borderWeightMap-preset.json");
        var preset = new BorderWeightMapManager(path);
        preset.AddIfMissing("DashDot", "Thick", "一点鎖線（太）");
        preset.AddIfMissing("Dotted", "Thin", "点線（細）");
        preset.Items[0].Mm = 0.8;
        preset.Items[1].Mm = 0.3;
        // The preset file holds 0.8 mm for thick dash-dot and 0.3 mm for thin dotted.
        preset.Save(path);

        var manager = new BorderWeightMapManager(path);
        manager.AddIfMissing("DashDot", "Thick", "一点鎖線（太）");
        manager.AddIfMissing("DashDot", "Thick", "一点鎖線（太）");
        manager.AddIfMissing("Solid", "Thin", "実線（細）");
        // Passing the preset items lets the new thin dotted entry take 0.3 mm from them; the items
        // added without them get 0.1 mm.
        manager.AddIfMissing("Dotted", "Thin", "点線（細）", preset.Items);

        // The repeated DashDot Thick call adds nothing, so three items remain.
        Assert.Equal(3, manager.Items.Count);
        Assert.Equal(0.3, manager.GetMm("Dotted", "Thin"));
        // The line type is the given name without its bracketed weight suffix.
        Assert.Equal("一点鎖線", manager.Items[0].LineType);
        Assert.Equal(0.1, manager.GetMm("DashDot", "Thick"));
        // ApplyPreset reads the file and updates matching items. DashDot Thick becomes 0.8, while
        // Solid Thin, absent from the preset, keeps 0.1.
        manager.ApplyPreset(path);
        Assert.Equal(0.8, manager.GetMm("DashDot", "Thick"));
        Assert.Equal(0.1, manager.GetMm("Solid", "Thin"));
        Assert.Equal(0.5, BorderWeightDefaults.GetValue(BorderWeightDefaults.FromWeightKey("Medium"), LengthUnit.Millimeter));
    }

    [Fact]
    public void SettingsAreKeptBetweenRuns()
    {
        // The English defaults use inches, which the load must keep.
        var settings = AppSettings.CreateDefault(AppLanguage.English);
        settings.InputFolder = "in";
        settings.LastPresetName = "Magazine";
        settings.IgnoreRowColumnSize = true;
        new AppSettingsManager().Save(settings);

        var loaded = new AppSettingsManager().Load();

        Assert.Equal(("in", "Magazine", true, AppLanguage.English, LengthUnit.Inch),
            (loaded.InputFolder, loaded.LastPresetName, loaded.IgnoreRowColumnSize, loaded.Language, loaded.Units.LengthUnit));

        var path = Path.Combine(TestEnvironment.DataHome, "inDesignSettings.json");
        var manager = new InDesignSettingsManager();
        // Saves to an explicit path in the test data folder and reads the same file back.
        manager.Save(InDesignSettings.Create("2", "x", "1", "1", true, true, false), path);
        var inDesign = manager.Load(path);

        // The insets, the minimum row-height mode and the ignore-underline flag set through Create
        // must survive the file.
        Assert.Equal((2, 0.5), (inDesign.CellInset.TopMm, inDesign.CellInset.BottomMm));
        Assert.Equal(RowHeightMode.Minimum, inDesign.RowHeight.Mode);
        Assert.True(inDesign.Decoration.IgnoreUnderline);
    }

    [Fact]
    public void LanguageSwitchLoadsTheOtherTexts_AndAMissingKeyShowsItself()
    {
        var language = new LanguageManager();

        language.Load(AppLanguage.English);
        Assert.Equal("Back", language["License.Back"]);
        language.Load(AppLanguage.Japanese);
        Assert.Equal(AppLanguage.Japanese, language.CurrentLanguage);
        Assert.Equal("戻る", language["License.Back"]);
        // A key missing from the texts comes back as itself.
        Assert.Equal("No.Such.Key", language["No.Such.Key"]);
    }
}
