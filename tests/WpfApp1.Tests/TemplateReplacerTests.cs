/*
 * Tests TemplateReplacer on a fresh copy of the template folder for each test, because the
 * replacer rewrites files in place. The tests check that every template XML file loads and that
 * the first story is u100. New colour swatches and dash stroke styles must be added only once,
 * however often the replacement runs. The text frame on the spread must keep its top-left corner
 * while taking the table's size.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using WpfApp1.Features.Colors;
using WpfApp1.Features.Common;
using WpfApp1.Features.ExcelInterop;
using WpfApp1.Features.Idml;
using Xunit;

namespace WpfApp1.Tests;

/// <summary>
/// TemplateReplacer on a copy of the shipped template.
/// </summary>
public class TemplateReplacerTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so this replacer is not shared between tests.
    /// </summary>
    private readonly TemplateReplacer replacer = new();

    private static string CopyTemplate()
    {
        string target = Path.Combine(TestEnvironment.DataHome, "template-" + Guid.NewGuid().ToString("N"));

        foreach (var file in Directory.GetFiles(AppPaths.Template, "*", SearchOption.AllDirectories))
        {
            // Keeps the template's folder layout under the new root.
            string copy = Path.Combine(target, Path.GetRelativePath(AppPaths.Template, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
            File.Copy(file, copy);
        }

        return target;
    }

    [Fact]
    public void ShippedTemplate_IsWellFormed_AndItsStoryIsFound()
    {
        string dir = CopyTemplate();

        foreach (var file in Directory.GetFiles(dir, "*.xml", SearchOption.AllDirectories))
            XDocument.Load(file);

        Assert.Equal("u100", replacer.GetStorySelf(replacer.GetFirstStoryPath(dir)));
    }

    [Fact]
    public void ReplaceGraphicColors_AddsNewSwatchBeforeCyanAndDashStylesOnce_WhenRunTwice()
    {
        string dir = CopyTemplate();
        var colors = new List<ColorDefinition>
        {
            new() { C = 10, M = 20, Y = 30, K = 0 },
            new() { C = 0, M = 0, Y = 0, K = 100 }
        };

        // The second run must find the first run's additions and add nothing.
        replacer.ReplaceGraphicColors(dir, colors, true);
        replacer.ReplaceGraphicColors(dir, colors, true);

        string xml = File.ReadAllText(Path.Combine(dir, "Resources", "Graphic.xml"));
        XDocument.Parse(xml);
        Assert.Single(Regex.Matches(xml, "Self=\"Color/C=10 M=20 Y=30 K=0\""));
        Assert.True(xml.IndexOf("Color/C=10 M=20 Y=30 K=0") < xml.IndexOf("Ink/$ID/Process Cyan"));
        // The K=100 colour is not added as a swatch of its own.
        Assert.DoesNotContain("Color/C=0 M=0 Y=0 K=100", xml);
        Assert.Single(Regex.Matches(xml, "Self=\"DashedStrokeStyle/一点鎖線\""));
        Assert.Single(Regex.Matches(xml, "Self=\"DashedStrokeStyle/二点鎖線\""));
    }

    [Fact]
    public void ResizeTextFrameToTable_KeepsTopLeftAndSizesFrameToTable()
    {
        string dir = CopyTemplate();
        // One row of two cells; only the right cell has a border, 2 pt on its right edge.
        var grid = new CellInfo[,] { { new CellInfo(), new CellInfo { RightBorder = true, RightBorderWeight = 2 } } };

        // Widths 10 and 0 mm and height 5 mm; the zero width becomes 20 mm.
        replacer.ResizeTextFrameToTable(dir, [10, 0], [5], grid, "u100");

        var spread = XDocument.Load(Path.Combine(dir, "Spreads", "Spread_u103.xml"));
        var anchors = spread.Descendants("PathPointType")
            .Select(p => ((string)p.Attribute("Anchor")!).Split(' ').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray())
            .ToList();
        Assert.Equal(4, anchors.Count);
        // The left edge of 56.69 pt and top of -364.25 pt are the template frame's corner, kept by
        // the resize.
        Assert.Equal(56.69291338582677, anchors.Min(a => a[0]), 6);
        Assert.Equal(-364.25196850393697, anchors.Min(a => a[1]), 6);
        // 10 mm + 20 mm for the zero width, half the 2 pt right border, and 10 pt.
        Assert.Equal(28.34646 + 56.69291 + 1 + 10, anchors.Max(a => a[0]) - anchors.Min(a => a[0]), 4);
        // The height is 5 mm, 14.17323 pt, plus the same 10 pt.
        Assert.Equal(14.17323 + 10, anchors.Max(a => a[1]) - anchors.Min(a => a[1]), 4);
        Assert.Equal("HeightAndWidth", (string)spread.Descendants("TextFramePreference").Single().Attribute("AutoSizingType")!);
    }
}
