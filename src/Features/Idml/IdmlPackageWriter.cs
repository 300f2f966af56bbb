/*
 * Builds the InDesign table for one sheet's grid of CellInfo and reports the fonts it uses that
 * are not installed. Write calls WritePackage, which builds the table text through BuildTableXml,
 * AppendCell, AppendStroke and AppendRun, has TemplateReplacer put it into the copied template,
 * then zips the result. The font map, colour manager and InDesign settings given to the
 * constructor are read for every cell and run, so they must be filled before Write is called. The
 * fontsUsed list is filled while the table is built and checked only after the package exists. The
 * package is therefore written even when fonts are missing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;
using WpfApp1.Features.Colors;
using WpfApp1.Features.Common;
using WpfApp1.Features.ExcelInterop;
using WpfApp1.Features.Fonts;
using WpfApp1.Features.Settings;
using WpfApp1.Features.Tables;

namespace WpfApp1.Features.Idml
{
    /// <summary>
    /// Writes one sheet as an IDML package: the template is copied to a work folder, its story
    /// replaced by the sheet's table, its swatches and text frame updated, and the folder zipped
    /// into the output folder.
    /// </summary>
    public class IdmlPackageWriter(FontMapManager fontMapManager, ColorManager colorManager, InDesignSettings inDesignSettings)
    {
        /// <summary>
        /// The grid is indexed row then column, and widths and heights are in millimetres. A null
        /// sheetName gives a file name with no sheet suffix.
        /// </summary>
        public void Write(string excelPath, string outputFolder, CellInfo[,] grid, double[] widths, double[] heights, string? sheetName)
        {
            // Filled with one entry for each distinct IDML font and style pair, so each missing
            // pair is reported once.
            var fontsUsed = new List<FontWarningItem>();
            // The package is complete before the font check, so missing fonts never stop the
            // output.
            string idmlPath = WritePackage(excelPath, outputFolder, grid, widths, heights, sheetName, fontsUsed);

            // The font catalog reads the installed fonts through WPF, so it is asked only here.
            var warnings = fontsUsed
                .Where(f => !FontCatalog.Instance.ExistsFontStyle(f.IdmlFontName, f.IdmlFontStyle))
                .ToList();

            // The reason is set only on pairs the catalog does not know.
            foreach (var warning in warnings)
                warning.Reason = "This font name and style were not found among the installed fonts.";

            // No warning file is written when every pair is installed.
            if (warnings.Count > 0)
                FontWarningWriter.Write(outputFolder, excelPath, idmlPath, warnings);
        }

        /// <summary>
        /// Writes the package and returns its path; fontsUsed receives each font and style pair the
        /// table uses. The work folder under AppPaths.Temp is deleted whether or not this succeeds.
        /// </summary>
        internal string WritePackage(string excelPath, string outputFolder, CellInfo[,] grid, double[] widths, double[] heights, string? sheetName, List<FontWarningItem> fontsUsed)
        {
            // A new GUID per call, with "N" giving 32 hex digits without hyphens, gives each write
            // its own work folder.
            string workDir = Path.Combine(AppPaths.Temp, Guid.NewGuid().ToString("N"));

            try
            {
                // The template must hold a mimetype file, since the zip step below adds it by
                // name.
                CopyDirectory(AppPaths.Template, workDir);

                var replacer = new TemplateReplacer();
                // The first story's Self id is read from the copy and passed to both the story
                // builder and the frame resize, so both refer to the same story.
                string storySelf = replacer.GetStorySelf(replacer.GetFirstStoryPath(workDir));
                string tableXml = BuildTableXml(grid, widths, heights, fontsUsed);

                replacer.ReplaceStory(workDir, new StoryXmlBuilder().Build(tableXml, storySelf));
                replacer.ReplaceGraphicColors(workDir, colorManager.Colors, true);
                replacer.ResizeTextFrameToTable(workDir, widths, heights, grid, storySelf);

                // For example, "C:\in\report.xlsx" with sheet "Sheet1" gives "report_Sheet1.idml"
                // in the output folder, and with no sheet name gives "report.idml".
                string idmlPath = Path.Combine(
                    outputFolder,
                    Path.GetFileNameWithoutExtension(excelPath) + (sheetName == null ? "" : "_" + sheetName) + ".idml");

                // File.Create replaces an older package of the same name.
                using (var zip = new ZipArchive(File.Create(idmlPath), ZipArchiveMode.Create))
                {
                    // An IDML package starts with its "mimetype" entry, stored uncompressed.
                    zip.CreateEntryFromFile(Path.Combine(workDir, "mimetype"), "mimetype", CompressionLevel.NoCompression);

                    // All files are enumerated, mimetype included, so the check below keeps it
                    // from being added a second time.
                    foreach (var file in Directory.GetFiles(workDir, "*", SearchOption.AllDirectories))
                    {
                        // Zip entry names need forward slashes, so "a\b.xml" becomes "a/b.xml".
                        string entryName = Path.GetRelativePath(workDir, file).Replace('\\', '/');

                        if (entryName != "mimetype")
                            zip.CreateEntryFromFile(file, entryName, CompressionLevel.Optimal);
                    }
                }

                // The using block has already closed the zip. The finally block still runs after
                // this return.
                return idmlPath;
            }
            finally
            {
                // The work folder exists only once a file was copied into it, so this check also
                // covers a copy that failed or found no files.
                if (Directory.Exists(workDir))
                    Directory.Delete(workDir, true);
            }
        }

        /// <summary>
        /// The IDML Table of the grid, sizes in points. Cells covered by a merge are left out; the
        /// merge's top-left cell carries the spans.
        /// </summary>
        internal string BuildTableXml(CellInfo[,] grid, double[] widths, double[] heights, List<FontWarningItem> fontsUsed)
        {
            // Rows and columns are counted from heights and widths, while cells come from the
            // grid. The two arrays are expected to match the grid's dimensions.
            var sb = new StringBuilder();
            // In minimum mode rows may grow with their content; in exact mode they keep the given
            // height.
            string autoGrow = inDesignSettings.RowHeight.Mode == RowHeightMode.Minimum ? "true" : "false";

            sb.Append($"<Table Self=\"uTable\" HeaderRowCount=\"0\" FooterRowCount=\"0\" BodyRowCount=\"{heights.Length}\" ColumnCount=\"{widths.Length}\" AppliedTableStyle=\"TableStyle/$ID/[Basic Table]\" TableDirection=\"LeftToRightDirection\">");

            // Zero or negative sizes count as 20 mm wide and 4 mm high, as ResizeTextFrameToTable
            // counts them.
            for (int row = 0; row < heights.Length; row++)
            {
                // For example, 5 mm gives "14.1732" pt, and a height of 0 becomes 4 mm, "11.3386"
                // pt. Both SingleRowHeight and MinimumHeight receive this value.
                string height = Num(UnitConverter.MmToPt(heights[row] <= 0 ? 4.0 : heights[row]));
                sb.Append($"<Row Self=\"uTableRow{row}\" Name=\"{row}\" SingleRowHeight=\"{height}\" MinimumHeight=\"{height}\" AutoGrow=\"{autoGrow}\" />");
            }

            for (int col = 0; col < widths.Length; col++)
            {
                // For example, a width of 0 becomes 20 mm, "56.6929" pt.
                string width = Num(UnitConverter.MmToPt(widths[col] <= 0 ? 20.0 : widths[col]));
                sb.Append($"<Column Self=\"uTableColumn{col}\" Name=\"{col}\" SingleColumnWidth=\"{width}\" />");
            }

            // Cells are written row by row, left to right.
            for (int row = 0; row < grid.GetLength(0); row++)
            {
                for (int col = 0; col < grid.GetLength(1); col++)
                {
                    var cell = grid[row, col];

                    if (!cell.IsMerged)
                        AppendCell(sb, cell, row, col, fontsUsed);
                }
            }

            sb.Append("</Table>");
            return sb.ToString();
        }

        private void AppendCell(StringBuilder sb, CellInfo cell, int row, int col, List<FontWarningItem> fontsUsed)
        {
            // Self and Name put the column first. Row 2, column 3 gives "uTableCell3_2" and "3:2".
            sb.Append($"<Cell Self=\"uTableCell{col}_{row}\" Name=\"{col}:{row}\" RowSpan=\"{cell.RowSpan}\" ColumnSpan=\"{cell.ColSpan}\" CellType=\"TextTypeCell\" AppliedCellStyle=\"CellStyle/$ID/[None]\"");

            var inset = inDesignSettings.CellInset;
            // Insets are converted from millimetres only when enabled. Otherwise no inset
            // attributes are written.
            if (inset.Enabled)
            {
                sb.Append($" TextTopInset=\"{Num(UnitConverter.MmToPt(inset.TopMm))}\" TextLeftInset=\"{Num(UnitConverter.MmToPt(inset.LeftMm))}\"");
                sb.Append($" TextBottomInset=\"{Num(UnitConverter.MmToPt(inset.BottomMm))}\" TextRightInset=\"{Num(UnitConverter.MmToPt(inset.RightMm))}\"");
            }

            // Black and white fills every cell with Paper, in place of its own background. An
            // empty name writes no FillColor.
            string fill = inDesignSettings.ConvertToBlackAndWhite ? "Paper" : cell.BackgroundColorName;
            if (fill != "")
                sb.Append($" FillColor=\"{Swatch(fill)}\"");

            // Any value other than "TOP" or "CENTER", blank included, aligns to the bottom.
            string vertical = cell.VerticalAlignment switch
            {
                "TOP" => "TopAlign",
                "CENTER" => "CenterAlign",
                _ => "BottomAlign"
            };

            // Excel gives degrees counterclockwise, or xlUpward (-4171) and xlDownward (-4170);
            // InDesign turns cell text by quarter turns only.
            int rotation = cell.TextRotation switch
            {
                -4171 or (>= 45 and <= 90) => 90,
                -4170 or (>= -90 and <= -45) => 270,
                _ => 0
            };

            // Angles between -45 and 45 stay at 0. For example, 30 gives 0, 60 gives 90 and -60
            // gives 270.
            sb.Append($" VerticalJustification=\"{vertical}\" RotationAngle=\"{rotation}\"");

            // All four edges are always written. An edge with no border gets weight 0 but still
            // carries its colour and type.
            AppendStroke(sb, "TopEdge", cell.TopBorder, cell.TopBorderWeight, cell.TopBorderColorName, cell.TopBorderType);
            AppendStroke(sb, "LeftEdge", cell.LeftBorder, cell.LeftBorderWeight, cell.LeftBorderColorName, cell.LeftBorderType);
            AppendStroke(sb, "BottomEdge", cell.BottomBorder, cell.BottomBorderWeight, cell.BottomBorderColorName, cell.BottomBorderType);
            AppendStroke(sb, "RightEdge", cell.RightBorder, cell.RightBorderWeight, cell.RightBorderColorName, cell.RightBorderType);

            // IDML has one stroke for both diagonals: the down diagonal's when it is drawn, else
            // the up diagonal's.
            if (cell.DiagonalDownBorder || cell.DiagonalUpBorder)
            {
                // When only the up diagonal is drawn, down is false and the up diagonal's weight,
                // colour and type are used.
                bool down = cell.DiagonalDownBorder;
                sb.Append($" TopLeftDiagonalLine=\"{Bool(down)}\" TopRightDiagonalLine=\"{Bool(cell.DiagonalUpBorder)}\"");
                AppendStroke(
                    sb,
                    "DiagonalLine",
                    true,
                    down ? cell.DiagonalDownBorderWeight : cell.DiagonalUpBorderWeight,
                    down ? cell.DiagonalDownBorderColorName : cell.DiagonalUpBorderColorName,
                    down ? cell.DiagonalDownBorderType : cell.DiagonalUpBorderType);
            }

            // Closes the Cell start tag, so every cell attribute must be appended before this
            // point.
            sb.Append('>');

            string justification = cell.HorizontalAlignment switch
            {
                "CENTER" => "CenterAlign",
                "RIGHT" => "RightAlign",
                _ => "LeftAlign"
            };

            sb.Append($"<ParagraphStyleRange AppliedParagraphStyle=\"ParagraphStyle/$ID/NormalParagraphStyle\" Justification=\"{justification}\" {CellInfoReader.GetParagraphIndentAttributes(cell)}>");

            // A cell with no rich-text runs becomes a single run holding its whole value in the
            // cell's font, size, bold and italic.
            var runs = cell.Runs.Count > 0
                ? cell.Runs
                : [new CharacterRun { Text = cell.Value, FontName = cell.FontName, FontSize = cell.FontSize, Bold = cell.Bold, Italic = cell.Italic }];

            foreach (var run in runs)
                AppendRun(sb, run, fontsUsed);

            sb.Append("</ParagraphStyleRange></Cell>");
        }

        private void AppendStroke(StringBuilder sb, string prefix, bool exists, double weightPt, string colorName, string type)
        {
            string color = inDesignSettings.ConvertToBlackAndWhite ? "Black" : colorName;

            // "" is a solid line; the two chain lines are the DashedStrokeStyles that
            // ReplaceGraphicColors adds; other labels are InDesign's own stroke styles.
            string strokeType = type switch
            {
                "" => "StrokeStyle/$ID/Solid",
                "一点鎖線" or "二点鎖線" => "DashedStrokeStyle/" + type,
                _ => "StrokeStyle/$ID/" + type
            };

            sb.Append($" {prefix}StrokeWeight=\"{Num(exists ? weightPt : 0)}\" {prefix}StrokeColor=\"{Swatch(color)}\" {prefix}StrokeType=\"{strokeType}\"");
        }

        private void AppendRun(StringBuilder sb, CharacterRun run, List<FontWarningItem> fontsUsed)
        {
            // This style is written to IDML when no map entry matches.
            string excelStyle = FontMapManager.GetStyleName(run.Bold, run.Italic);
            string font = run.FontName;
            string style = excelStyle;
            double size = run.FontSize;
            double leading = 0;
            double skew = 0;

            // A match needs the same name, bold, italic and size. For example, a 10.5 pt run
            // matches no entry saved for 10 pt.
            var item = fontMapManager.Find(run.FontName, run.Bold, run.Italic, run.FontSize);
            if (item != null)
            {
                var resolution = fontMapManager.GetStyleResolution(item);
                font = item.IdmlFontName;
                style = resolution.FontStyle;
                skew = resolution.SkewAngle;

                // A size of 0 or less in the map keeps the run's own size.
                if (item.SizeValue > 0)
                    size = UnitConverter.Convert(item.SizeValue, item.SizeUnit, "pt");

                // A leading of 0 means automatic, so no Leading element is written below.
                if (item.LeadingValue > 0)
                    leading = UnitConverter.Convert(item.LeadingValue, item.LeadingUnit, "pt");
            }

            // The Excel name recorded is that of the first run using the pair. An empty font name
            // is not recorded.
            if (font != "" && !fontsUsed.Any(f => f.IdmlFontName == font && f.IdmlFontStyle == style))
            {
                fontsUsed.Add(new FontWarningItem
                {
                    ExcelFontName = run.FontName,
                    ExcelFontStyle = excelStyle,
                    IdmlFontName = font,
                    IdmlFontStyle = style
                });
            }

            // Escape turns characters such as &, <, > and quotes into entities, because the style
            // goes inside an attribute value.
            sb.Append($"<CharacterStyleRange AppliedCharacterStyle=\"CharacterStyle/$ID/[No character style]\" FontStyle=\"{SecurityElement.Escape(style)}\"");

            // With no positive size, no PointSize is written and the paragraph's size applies.
            if (size > 0)
                sb.Append($" PointSize=\"{Num(size)}\"");

            if (skew != 0)
                sb.Append($" Skew=\"{Num(skew)}\"");

            // Black and white sets all text to Black. An empty colour name writes no FillColor.
            string fill = inDesignSettings.ConvertToBlackAndWhite ? "Black" : run.FillColorName;
            if (fill != "")
                sb.Append($" FillColor=\"{Swatch(fill)}\"");

            if (run.Underline && !inDesignSettings.Decoration.IgnoreUnderline)
                sb.Append(" Underline=\"true\"");

            if (run.StrikeThrough && !inDesignSettings.Decoration.IgnoreStrikeThrough)
                sb.Append(" StrikeThru=\"true\"");

            // When both flags are set, superscript wins.
            if (run.Superscript)
                sb.Append(" Position=\"Superscript\"");
            else if (run.Subscript)
                sb.Append(" Position=\"Subscript\"");

            sb.Append('>');

            // The Properties element is written only when it has something to hold: AppliedFont
            // carries the family and FontStyle above carries the style.
            if (font != "" || leading > 0)
            {
                sb.Append("<Properties>");

                if (font != "")
                    sb.Append($"<AppliedFont type=\"string\">{SecurityElement.Escape(font)}</AppliedFont>");

                if (leading > 0)
                    sb.Append($"<Leading type=\"unit\">{Num(leading)}</Leading>");

                sb.Append("</Properties>");
            }

            // Both CRLF and lone CR or LF end a line. "a\r\nb\rc" gives Content a, Br, Content b,
            // Br, Content c. An empty line gives only a Br, so "a\n\nb" writes a, Br, Br, b.
            var lines = run.Text.Replace("\r\n", "\n").Split('\n', '\r');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                    sb.Append("<Br />");

                if (lines[i] != "")
                    sb.Append($"<Content>{SecurityElement.Escape(lines[i])}</Content>");
            }

            sb.Append("</CharacterStyleRange>");
        }

        /// <summary>
        /// The swatch of a ColorManager colour name. ReplaceGraphicColors adds no swatch whose CMYK
        /// equals the template's Black, Paper or Registration, so those three values name the template's
        /// swatches.
        /// </summary>
        private static string Swatch(string colorName)
        {
            // For example, "C=0 M=0 Y=0 K=100" gives "Color/Black", while "Paper" matches no case
            // and gives "Color/Paper".
            return "Color/" + (colorName switch
            {
                "C=0 M=0 Y=0 K=100" => "Black",
                "C=0 M=0 Y=0 K=0" => "Paper",
                "C=100 M=100 Y=100 K=100" => "Registration",
                _ => colorName
            });
        }

        /// <summary>
        /// IDML expects lowercase values, unlike bool.ToString, which gives "True".
        /// </summary>
        private static string Bool(bool value) => value ? "true" : "false";

        /// <summary>
        /// Uses the invariant culture so the decimal mark is always a dot, with at most four
        /// decimals and no trailing zeros. For example, 14.17322 gives "14.1732", 2.5 gives "2.5"
        /// and 3 gives "3".
        /// </summary>
        private static string Num(double value) => value.ToString("0.####", CultureInfo.InvariantCulture);

        /// <summary>
        /// Only folders that contain files are created, so empty template folders are not copied.
        /// </summary>
        private static void CopyDirectory(string source, string target)
        {
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string targetFile = Path.Combine(target, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(targetFile)!);
                // Copies without overwrite, which relies on the target being a new folder.
                File.Copy(file, targetFile);
            }
        }
    }
}
