/*
 * Tests IdmlPackageWriter on the 2x2 grid from SmallGrid, using a writer built by Writer around
 * one font-map entry and a given colour manager and settings. Two tests parse the XML from
 * BuildTableXml. They check sizes converted from millimetres to points, which cells are written,
 * the edge strokes, the mapped font and the colours. The third test writes a whole package to a
 * fresh folder and reads the zip back, both as raw bytes and entry by entry. SmallGrid builds new
 * objects on each call, so a test may change its grid without touching the others.
 */
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using WpfApp1.Features.Colors;
using WpfApp1.Features.Common;
using WpfApp1.Features.ExcelInterop;
using WpfApp1.Features.Fonts;
using WpfApp1.Features.Idml;
using WpfApp1.Features.Settings;
using WpfApp1.Features.Tables;
using Xunit;

namespace WpfApp1.Tests;

public class IdmlPackageWriterTests
{
    /// <summary>
    /// A 2x2 grid: the first row one merged cell with a dotted top border, a chain-line bottom
    /// border and an underlined mapped run over two lines; the second row two empty cells.
    /// </summary>
    private static CellInfo[,] SmallGrid()
    {
        // Only the top border names a colour. The bottom border has a type and weight but no
        // colour, and LeftBorderWeight is set while LeftBorder stays false, which the first test
        // expects to come out as a zero weight.
        var merged = new CellInfo
        {
            ColSpan = 2,
            TopBorder = true,
            TopBorderWeight = 1.5,
            TopBorderType = "Canned Dotted",
            TopBorderColorName = "C=10 M=0 Y=0 K=0",
            BottomBorder = true,
            BottomBorderWeight = 0.5,
            BottomBorderType = "一点鎖線",
            LeftBorderWeight = 2,
            BackgroundColorName = "C=0 M=50 Y=0 K=0",
            Runs =
            {
                new CharacterRun
                {
                    // The ampersand must come back as written after XML escaping, and the newline
                    // splits the run into two Content elements with a Br between them.
                    Text = "a&b\nc",
                    FontName = "Arial",
                    FontSize = 11,
                    Bold = true,
                    Underline = true,
                    FillColorName = "C=0 M=0 Y=0 K=100"
                }
            }
        };

        // The cell right of the merged one is flagged IsMerged, so the writer leaves it out; row 1
        // holds two plain cells with no runs.
        return new CellInfo[,]
        {
            { merged, new CellInfo { IsMerged = true } },
            { new CellInfo(), new CellInfo() }
        };
    }

    private static IdmlPackageWriter Writer(InDesignSettings settings, ColorManager? colors = null)
    {
        var fonts = new FontMapManager();
        // Maps bold Arial at 11 pt to Helvetica Bold at 13 Q. A Q is a quarter millimetre, so 13 Q
        // is 3.25 mm, which the first test expects as 3.25 / 25.4 × 72 = 9.2126 pt.
        fonts.Items.Add(new FontMapItem
        {
            ExcelFontName = "Arial",
            ExcelBold = true,
            ExcelFontSize = 11,
            IdmlFontName = "Helvetica",
            IdmlFontStyle = "Bold",
            SizeValue = 13,
            SizeUnit = "Q"
        });

        return new IdmlPackageWriter(fonts, colors ?? new ColorManager(), settings);
    }

    [Fact]
    public void TableXml_WritesMergedCellOnceWithBordersAndMappedFont()
    {
        // IgnoreUnderline must drop the underline that the grid sets on the run.
        var settings = new InDesignSettings { Decoration = { IgnoreUnderline = true } };
        var fontsUsed = new List<FontWarningItem>();

        // Column widths 30 and 0 mm and row heights 5 and 0 mm; the zeros show what the writer
        // puts in for an unset size.
        var table = XElement.Parse(Writer(settings).BuildTableXml(SmallGrid(), [30, 0], [5, 0], fontsUsed));

        // 5 mm is 5 / 25.4 × 72 = 14.1732 pt; the zero row height comes out as 11.3386 pt, which
        // is 4 mm.
        Assert.Equal(["14.1732", "11.3386"], table.Elements("Row").Select(r => (string)r.Attribute("SingleRowHeight")!));
        // The zero column width comes out as 56.6929 pt, which is 20 mm.
        Assert.Equal("56.6929", (string)table.Elements("Column").Last().Attribute("SingleColumnWidth")!);
        // Names are column:row. Row 0 yields only 0:0 because the IsMerged cell in column 1 is
        // skipped, and row 1 yields both of its cells.
        Assert.Equal(["0:0", "0:1", "1:1"], table.Elements("Cell").Select(c => (string)c.Attribute("Name")!));

        var cell = table.Elements("Cell").First();
        Assert.Equal("2", (string)cell.Attribute("ColumnSpan")!);
        Assert.Equal("1.5", (string)cell.Attribute("TopEdgeStrokeWeight")!);
        Assert.Equal("StrokeStyle/$ID/Canned Dotted", (string)cell.Attribute("TopEdgeStrokeType")!);
        Assert.Equal("Color/C=10 M=0 Y=0 K=0", (string)cell.Attribute("TopEdgeStrokeColor")!);
        Assert.Equal("DashedStrokeStyle/一点鎖線", (string)cell.Attribute("BottomEdgeStrokeType")!);
        Assert.Equal("0", (string)cell.Attribute("LeftEdgeStrokeWeight")!);

        var run = cell.Descendants("CharacterStyleRange").Single();
        Assert.Equal("Helvetica", run.Element("Properties")!.Element("AppliedFont")!.Value);
        Assert.Equal("Bold", (string)run.Attribute("FontStyle")!);
        Assert.Equal("9.2126", (string)run.Attribute("PointSize")!);
        // The K=100 fill name is written as the Black swatch.
        Assert.Equal("Color/Black", (string)run.Attribute("FillColor")!);
        Assert.Null(run.Attribute("Underline"));
        Assert.Equal(["a&b", "c"], run.Elements("Content").Select(c => c.Value));
        Assert.Single(run.Elements("Br"));

        // The writer adds each font it used to fontsUsed; here that is the one mapped pair.
        var font = Assert.Single(fontsUsed);
        Assert.Equal(("Arial", "Bold", "Helvetica", "Bold"), (font.ExcelFontName, font.ExcelFontStyle, font.IdmlFontName, font.IdmlFontStyle));
    }

    [Fact]
    public void TableXml_InBlackAndWhite_FillsPaperAndStrokesBlack()
    {
        var settings = new InDesignSettings { ConvertToBlackAndWhite = true };

        var cell = XElement.Parse(Writer(settings).BuildTableXml(SmallGrid(), [30, 30], [5, 5], [])).Elements("Cell").First();

        // In black and white the background fill becomes Paper and the cyan top stroke becomes
        // Black.
        Assert.Equal("Color/Paper", (string)cell.Attribute("FillColor")!);
        Assert.Equal("Color/Black", (string)cell.Attribute("TopEdgeStrokeColor")!);
    }

    [Fact]
    public void WritePackage_ReplacesOlderFile_MimetypeFirstAndStored_DeletesWorkFolder_NamesOnlyDefinedSwatches()
    {
        // Each run writes to its own new folder, so only the file made below can be there before
        // writing.
        string output = Path.Combine(TestEnvironment.DataHome, "out-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(output);
        // This is the name the writer derives from the workbook and sheet names, so the returned
        // path must be this same file, now replaced.
        string older = Path.Combine(output, "Book_Sheet1.idml");
        File.WriteAllText(older, "older");

        var grid = SmallGrid();
        // All four inks at 100 make the story refer to Color/Registration, which a later assertion
        // looks for.
        grid[0, 0].Runs[0].FillColorName = "C=100 M=100 Y=100 K=100";
        var colors = new ColorManager();
        // Registers swatches for the cyan top border, the magenta background and the four-ink
        // fill, so every colour the grid uses has a definition.
        colors.Colors.AddRange([new() { C = 10 }, new() { M = 50 }, new() { C = 100, M = 100, Y = 100, K = 100 }]);

        string path = Writer(new InDesignSettings(), colors).WritePackage(
            Path.Combine("in", "Book.xlsx"), output, grid, [30, 30], [5, 5], "Sheet1", []);

        Assert.Equal(older, path);
        byte[] bytes = File.ReadAllBytes(path);
        // Local header of the first entry: compression method 0 at offset 8, name at offset 30.
        Assert.Equal(0, BitConverter.ToUInt16(bytes, 8));
        // The 51 bytes are the 8-byte name followed at once by the 43 bytes of content, which
        // holds only when the entry is stored uncompressed and has no extra field.
        Assert.Equal("mimetypeapplication/vnd.adobe.indesign-idml-package", Encoding.ASCII.GetString(bytes, 30, 51));

        using (var zip = ZipFile.OpenRead(path))
        {
            // The table goes into the story u100 taken from the template.
            using var story = new StreamReader(zip.GetEntry("Stories/Story_u100.xml")!.Open());
            string storyXml = story.ReadToEnd();
            Assert.Contains("<Table Self=\"uTable\"", storyXml);

            using var graphic = zip.GetEntry("Resources/Graphic.xml")!.Open();
            var defined = XDocument.Load(graphic).Descendants("Color").Select(c => (string)c.Attribute("Self")!).ToHashSet();
            Assert.Contains("Color/Registration", storyXml);
            // Every quoted Color/ reference in the story must match a Color Self in Graphic.xml,
            // so the package points to no undefined swatch.
            Assert.All(Regex.Matches(storyXml, "\"(Color/[^\"]+)\"").Select(m => m.Groups[1].Value), name => Assert.Contains(name, defined));
        }

        // The writer's work folder under AppPaths.Temp must be removed, leaving that folder empty.
        Assert.Empty(Directory.GetFileSystemEntries(AppPaths.Temp));
    }
}
