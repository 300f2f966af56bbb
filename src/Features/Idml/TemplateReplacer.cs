/*
 * Edits an unpacked IDML template folder in place by treating its XML files as plain text and
 * changing them with string searches and regular expressions. It can overwrite the first story
 * file, add CMYK swatches and two dashed stroke styles to Resources/Graphic.xml, and resize the
 * text frame bound to one story so that it fits a table. GetStorySelf reads a story's Self id, and
 * ResizeTextFrameToTable matches that id against ParentStory attributes in the spread files.
 * Because nothing parses the XML, every edit depends on the exact spelling of attributes and
 * marker tags. Failures throw exceptions with messages taken from App.LanguageManager.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using WpfApp1.Features.Colors;
using WpfApp1.Features.ExcelInterop;

namespace WpfApp1.Features.Idml
{
    class TemplateReplacer
    {
        /// <summary>
        /// The DashArray value for the 一点鎖線 style. It is written into Graphic.xml only when no
        /// element with that Self already exists.
        /// </summary>
        private const string DashDotPattern =
            "5.669291338582678 1.4173228346456694 1.4173228346456694 1.4173228346456686";
        /// <summary>
        /// The DashArray value for the 二点鎖線 style. It begins with the same four numbers as
        /// DashDotPattern and adds two more.
        /// </summary>
        private const string DashDotDotPattern =
            "5.669291338582678 1.4173228346456694 1.4173228346456694 1.4173228346456686 1.4173228346456694 1.4173228346456686";
        /// <summary>
        /// Returns the first match for Story_*.xml in the Stories subfolder. Directory.GetFiles
        /// does not promise any order, so with several stories the chosen file depends on how the
        /// file system lists them. If the Stories folder is missing, GetFiles throws before the
        /// null check runs.
        /// </summary>
        public string GetFirstStoryPath(string templateDir)
        {
            // Stories\Story_*.xml
            var storyPath = Directory.GetFiles(Path.Combine(templateDir, "Stories"), "Story_*.xml")
                            .FirstOrDefault();

            if (storyPath == null)
                throw new FileNotFoundException(App.LanguageManager["Error.StoryFileNotFound"]);

            return storyPath;
        }

        /// <summary>
        /// Story 要素の Self 属性値を取得する
        /// </summary>
        /// <param name="storyPath"></param>
        /// <returns></returns>
        public string GetStorySelf(string storyPath)
        {
            var xml = File.ReadAllText(storyPath);

            // The pattern needs Self to be the first attribute after "<Story", separated only by
            // whitespace. Any other layout fails the match and throws.
            var match = Regex.Match(xml, @"<Story\s+Self=""([^""]+)""");
            if (!match.Success)
                throw new Exception(App.LanguageManager["Error.StorySelfNotFound"]);

            return match.Groups[1].Value;
        }

        /// <summary>
        /// 最初の Story ファイルを指定の XML で置き換える
        /// </summary>
        /// <param name="templateDir"></param>
        /// <param name="storyXml"></param>
        public void ReplaceStory(string templateDir, string storyXml)
        {
            // Overwrites whichever file GetFirstStoryPath picks, so it hits the same file that
            // GetFirstStoryPath and GetStorySelf would report. Encoding.UTF8 writes a byte order
            // mark.
            File.WriteAllText(
                GetFirstStoryPath(templateDir),
                storyXml,
                Encoding.UTF8);
        }

        /// <summary>
        /// Graphic.xml にスウォッチと破線スタイルを追加する
        /// </summary>
        /// <param name="templateDir"></param>
        /// <param name="colors"></param>
        /// <param name="registerSwatches"></param>
        public void ReplaceGraphicColors(string templateDir,List<ColorDefinition> colors,bool registerSwatches)
        {
            string graphicPath =
                Path.Combine(templateDir, "Resources", "Graphic.xml");

            string xml = File.ReadAllText(graphicPath);

            // When this flag is false, the swatch block is skipped and only the dashed stroke
            // styles are ensured below.
            if (registerSwatches)
            {
                // Collects normalized keys from every ColorValue attribute already in the file,
                // whatever the element. A new swatch is therefore skipped when its numbers match
                // an existing value, no matter how the spacing differs.
                var existingCmykValues = new HashSet<string>();

                foreach (Match m in Regex.Matches(
                             xml,
                             @"ColorValue=""([^""]+)"""))
                {
                    string key = NormalizeCmykKey(m.Groups[1].Value);
                    existingCmykValues.Add(key);
                }

                var newSwatchBuilder = new StringBuilder();

                foreach (var color in colors)
                {
                    // The comparison is textual after normalizing. "0 100 100 0" and "0.0 100 100
                    // 0" count as different colors.
                    string colorValue =
                        $"{color.C} {color.M} {color.Y} {color.K}";

                    string key = NormalizeCmykKey(colorValue);

                    if (existingCmykValues.Contains(key))
                        continue;

                    // Adding the key here also drops repeats that occur inside the colors list
                    // itself.
                    existingCmykValues.Add(key);

                    // ここでスウォッチ名は数値にする
                    string swatchName = $"C={color.C} M={color.M} Y={color.Y} K={color.K}";

                    newSwatchBuilder.AppendLine(
                        $@"<Color Self=""Color/{swatchName}""
 Model=""Process""
 Space=""CMYK""
 ColorValue=""{color.C} {color.M} {color.Y} {color.K}""
 ColorOverride=""Normal""
 ConvertToHsb=""false""
 AlternateSpace=""NoAlternateColor""
 AlternateColorValue=""""
 Name=""{swatchName}""
 ColorEditable=""true""
 ColorRemovable=""true""
 Visible=""true""
 SwatchCreatorID=""7937"" />");
                }

                // Nothing is inserted, and no marker is required, when every color already
                // existed.
                if (newSwatchBuilder.Length > 0)
                {
                    // The new Color elements go just before the Process Cyan ink element. If the
                    // file lacks that marker, it throws rather than writing swatches elsewhere.
                    if (!xml.Contains(
                            @"<Ink Self=""Ink/$ID/Process Cyan""",
                            StringComparison.Ordinal))
                    {
                        throw new Exception(App.LanguageManager["Error.GraphicColorInsertPointNotFound"]);
                    }

                    // Replace acts on every occurrence of the marker, so the block is inserted
                    // once for each copy of that Ink start tag.
                    xml = xml.Replace(
                        @"<Ink Self=""Ink/$ID/Process Cyan""",
                        newSwatchBuilder.ToString() + @"<Ink Self=""Ink/$ID/Process Cyan""",
                        StringComparison.Ordinal);
                }
            }

            // ==========================
            // 点鎖線・二点鎖線 DashedStrokeStyle を必ず確保
            // ==========================

            var strokeStyleBuilder = new StringBuilder();

            // Existence is checked by the Self attribute text, so running this again on the same
            // file adds nothing new.
            if (!xml.Contains(@"Self=""DashedStrokeStyle/一点鎖線""", StringComparison.Ordinal))
            {
                strokeStyleBuilder.AppendLine(
                    $@"<DashedStrokeStyle Self=""DashedStrokeStyle/一点鎖線""
 DashArray=""{DashDotPattern}""
 StrokeCornerAdjustment=""DashesAndGaps""
 EndCap=""ButtEndCap""
 Name=""一点鎖線"" />");
            }

            if (!xml.Contains(@"Self=""DashedStrokeStyle/二点鎖線""", StringComparison.Ordinal))
            {
                strokeStyleBuilder.AppendLine(
                    $@"<DashedStrokeStyle Self=""DashedStrokeStyle/二点鎖線""
 DashArray=""{DashDotDotPattern}""
 StrokeCornerAdjustment=""DashesAndGaps""
 EndCap=""ButtEndCap""
 Name=""二点鎖線"" />");
            }

            if (strokeStyleBuilder.Length > 0)
            {
                // 差し込み位置は </idPkg:Graphic> の直前
                var graphicEnd = "</idPkg:Graphic>";
                // Both styles are inserted just before the closing Graphic package tag. If that
                // tag is missing, it throws.
                if (!xml.Contains(graphicEnd, StringComparison.Ordinal))
                {
                    throw new Exception(App.LanguageManager["Error.GraphicEndNotFound"]);
                }

                xml = xml.Replace(
                    graphicEnd,
                    strokeStyleBuilder.ToString() + graphicEnd,
                    StringComparison.Ordinal);
            }

            // Writes UTF-8 without a byte order mark.
            File.WriteAllText(
                graphicPath,
                xml,
                new UTF8Encoding(false));
        }

        /// <summary>
        /// テキストフレーム＆表
        /// </summary>
        public void ResizeTextFrameToTable(string templateDir,double[] widths,double[] heights, CellInfo[,] grid, string storySelf)
        {
            // Every spread file is a candidate. The ParentStory check below narrows them down to
            // those that reference the story.
            var spreadPaths = Directory.GetFiles(Path.Combine(templateDir, "Spreads"), "Spread_*.xml");

            // Widths and heights arrive in millimetres, and any entry of zero or less falls back
            // to 20 mm (columns) or 4 mm (rows). For example, widths {30, 0} give ToPt(30) +
            // ToPt(20) = 85.03937 + 56.69291 = 141.73228 pt.
            double tableWidthPt = widths.Sum(
                w => ToPt(w <= 0 ? 20.0 : w));
            double tableHeightPt = heights.Sum(
                h => ToPt(h <= 0 ? 4.0 : h));

            // 外周の枠線幅を考慮して全体サイズを広げる

            int nRows = grid.GetLength(0);
            // The edge loops below index row 0, row nRows-1, column 0 and column nCols-1. The grid
            // must therefore have at least one row and one column.
            int nCols = grid.GetLength(1);

            // Border weights are added without ToPt, so they are treated as values already in
            // points.
            double maxTopPt = 0;
            double maxBottomPt = 0;
            double maxLeftPt = 0;
            double maxRightPt = 0;

            // 上辺
            for (int col = 0; col < nCols; col++)
            {
                var cell = grid[0, col];
                // Only cells with the border flag set count toward the top edge. A weight on a
                // cell without the flag is ignored.
                if (cell.TopBorder)
                    maxTopPt = Math.Max(maxTopPt, cell.TopBorderWeight);
            }

            // 下辺
            for (int col = 0; col < nCols; col++)
            {
                var cell = grid[nRows - 1, col];
                if (cell.BottomBorder)
                    maxBottomPt = Math.Max(maxBottomPt, cell.BottomBorderWeight);
            }

            // 左辺・右辺
            for (int row = 0; row < nRows; row++)
            {
                var leftCell = grid[row, 0];
                if (leftCell.LeftBorder)
                    maxLeftPt = Math.Max(maxLeftPt, leftCell.LeftBorderWeight);

                // In a one-column grid, leftCell and rightCell are the same cell, which supplies
                // both sides.
                var rightCell = grid[row, nCols - 1];
                if (rightCell.RightBorder)
                    maxRightPt = Math.Max(maxRightPt, rightCell.RightBorderWeight);
            }

            // InDesign の stroke は中央線が境界のため、外側にはみ出す分だけ半分拡張
            tableWidthPt += maxLeftPt / 2.0 + maxRightPt / 2.0;
            // Only half of each outer stroke lies outside the table. For example, a 1 pt left
            // border and a 2 pt right border add 0.5 + 1.0 = 1.5 pt to the width.
            tableHeightPt += maxTopPt / 2.0 + maxBottomPt / 2.0;

            // ダメ押しでさらに少しだけ広げる
            tableWidthPt += 10.0;
            // A fixed 10 pt margin is added to each dimension on top of the stroke allowance.
            tableHeightPt += 10.0;

            foreach (var spreadPath in spreadPaths)
            {
                string xml = File.ReadAllText(spreadPath);

                // A quick text check skips spreads that do not mention the story, so those files
                // are never rewritten.
                if (!xml.Contains("ParentStory=\"" + storySelf + "\""))
                    continue;

                // Every spread that passes the check is rewritten, but within each file
                // ResizeParentStoryFrame changes only the first matching frame.
                xml = ResizeParentStoryFrame(xml,tableWidthPt,tableHeightPt,storySelf,20.0,20.0);              

                // The overload without an encoding writes UTF-8 without a byte order mark.
                File.WriteAllText(spreadPath, xml);
            }
        }

        /// <summary>
        /// Walks the file from each "&lt;TextFrame " to the next "&lt;/TextFrame&gt;" and tests
        /// that slice for the ParentStory attribute. Only the first matching frame is resized and
        /// switched to auto-sizing, and it is spliced back in place of the old slice.
        /// </summary>
        private string ResizeParentStoryFrame(string xml,double widthPt,double heightPt,string storySelf,double xMm,double yMm)
        {
            string textFrameStart = "<TextFrame ";
            
            int frameIndex = xml.IndexOf(textFrameStart);

            while (frameIndex >= 0)
            {
                int endIndex = xml.IndexOf("</TextFrame>", frameIndex);
                // With an unclosed frame, the scan stops and the xml is returned as it is.
                if (endIndex < 0) break;

                endIndex += "</TextFrame>".Length;

                string frameXml = xml.Substring(frameIndex, endIndex - frameIndex);

                if (frameXml.Contains("ParentStory=\"" + storySelf + "\""))
                {
                    string newFrameXml = ResizePathPointArrayPreserveTopLeft(frameXml,widthPt, heightPt);
                    newFrameXml = SetTextFrameAutoSizing(newFrameXml);

                    return xml.Substring(0, frameIndex)
                         + newFrameXml
                         + xml.Substring(endIndex);
                }

                // The next search starts after the current frame's closing tag, so frames are
                // never visited twice.
                frameIndex = xml.IndexOf(textFrameStart, endIndex);
            }

            // If no frame references the story, the text comes back unchanged.
            return xml;
        }

        /// <summary>
        /// Reads every PathPointType anchor in the frame and takes the smallest X and Y as the
        /// top-left corner. It then rebuilds the path as an axis-aligned rectangle of the requested
        /// size starting there. ItemTransform is not touched, so the corner keeps its position in
        /// the frame's own coordinates.
        /// </summary>
        private string ResizePathPointArrayPreserveTopLeft(string textFrameXml,double widthPt,double heightPt)
        {
            var pointMatches = Regex.Matches(textFrameXml,
                @"<PathPointType\b[^>]*Anchor=""([^""]+)""[^>]*/>",
                RegexOptions.Singleline);

            // At least four anchors are required. The regex only sees anchors inside self-closing
            // PathPointType tags.
            if (pointMatches.Count < 4)
                throw new Exception(App.LanguageManager["Error.TextFramePathPointNotFound"]);

            var ci = CultureInfo.InvariantCulture;

            var points = new List<(double X, double Y)>();

            foreach (Match match in pointMatches)
            {
                // Only the first two numbers of each anchor are used. Any extra entries are
                // ignored.
                var parts = match.Groups[1].Value.Split(
                    new[] { ' ', '\t', '\r', '\n' },
                    StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length < 2 ||
                    !double.TryParse(parts[0], NumberStyles.Float, ci, out double x) ||
                    !double.TryParse(parts[1], NumberStyles.Float, ci, out double y))
                {
                    throw new Exception(App.LanguageManager["Error.TextFrameAnchorInvalid"]);
                }

                points.Add((x, y));
            }

            // 現在の左上座標を基準にする
            double left = points.Min(p => p.X);
            double top = points.Min(p => p.Y);

            // Example: anchors at (-50,-20), (-50,20), (50,20) and (50,-20) with a width of
            // 141.73228 and a height of 30 give left -50, top -20, right 91.73228 and bottom 10.
            double right = left + widthPt;
            double bottom = top + heightPt;

            // The invariant culture and this format give a dot decimal separator, up to 15
            // decimals, and no trailing zeros.
            string x0 = left.ToString("0.###############", ci);
            string y0 = top.ToString("0.###############", ci);
            string x1 = right.ToString("0.###############", ci);
            string y1 = bottom.ToString("0.###############", ci);

            // The points run top-left, bottom-left, bottom-right, top-right. Both direction
            // handles equal the anchor, which keeps the corners sharp.
            string p0 = $"<PathPointType Anchor=\"{x0} {y0}\" LeftDirection=\"{x0} {y0}\" RightDirection=\"{x0} {y0}\" />";
            string p1 = $"<PathPointType Anchor=\"{x0} {y1}\" LeftDirection=\"{x0} {y1}\" RightDirection=\"{x0} {y1}\" />";
            string p2 = $"<PathPointType Anchor=\"{x1} {y1}\" LeftDirection=\"{x1} {y1}\" RightDirection=\"{x1} {y1}\" />";
            string p3 = $"<PathPointType Anchor=\"{x1} {y0}\" LeftDirection=\"{x1} {y0}\" RightDirection=\"{x1} {y0}\" />";

            string newArray = "<PathPointArray>" + p0 + p1 + p2 + p3 + "</PathPointArray>";

            // The lazy Singleline pattern replaces each PathPointArray in the frame slice with the
            // same rectangle.
            return Regex.Replace(
                textFrameXml,
                @"<PathPointArray>.*?</PathPointArray>",
                newArray,
                RegexOptions.Singleline);
        }

        /// <summary>
        /// Edits only the first TextFramePreference start tag in the frame, and throws if there is
        /// none. It sets auto-sizing to height and width, anchored at the top-left point. That lets
        /// the frame grow to the right and downward from the corner fixed by the path rewrite.
        /// </summary>
        private string SetTextFrameAutoSizing(string textFrameXml)
        {
            var prefMatch = Regex.Match(textFrameXml,
                @"<TextFramePreference\b[^>]*>",
                RegexOptions.Singleline);

            if (!prefMatch.Success)
                throw new Exception(App.LanguageManager["Error.TextFramePreferenceNotFound"]);

            string oldPref = prefMatch.Value;
            string newPref = oldPref;

            // 自動サイズ調整を「高さと幅を自動」（HeightAndWidth）にする
            if (Regex.IsMatch(newPref, @"\bAutoSizingType=""[^""]*"""))
            {
                newPref = Regex.Replace(
                    newPref,
                    @"\bAutoSizingType=""[^""]*""",
                    @"AutoSizingType=""HeightAndWidth""");
            }
            else
            {
                newPref = InsertAttribute(newPref,@"AutoSizingType=""HeightAndWidth""");
            }

            // 基準点＝左上
            if (Regex.IsMatch(newPref, @"\bAutoSizingReferencePoint=""[^""]*"""))
            {
                newPref = Regex.Replace(
                    newPref,
                    @"\bAutoSizingReferencePoint=""[^""]*""",
                    @"AutoSizingReferencePoint=""TopLeftPoint""");
            }
            else
            {
                newPref = InsertAttribute(newPref,@"AutoSizingReferencePoint=""TopLeftPoint""");
            }

            // 念のため restricted/minimum 系も解除
            newPref = SetOrAddAttribute(newPref, "UseMinimumHeightForAutoSizing", "false");
            newPref = SetOrAddAttribute(newPref, "UseMinimumWidthForAutoSizing", "false");
            newPref = SetOrAddAttribute(newPref, "UseNoLineBreaksForAutoSizing", "false");

            // The edited tag is spliced back at the original match position. The rest of the frame
            // text stays unchanged.
            return textFrameXml.Substring(0, prefMatch.Index)
                 + newPref
                 + textFrameXml.Substring(prefMatch.Index + prefMatch.Length);
        }

        /// <summary>
        /// Inserts the attribute just before "/&gt;" or "&gt;". For example,
        /// &lt;TextFramePreference TextColumnCount="1"&gt; becomes &lt;TextFramePreference
        /// TextColumnCount="1" AutoSizingType="HeightAndWidth"&gt;. The input must end with "&gt;",
        /// which the start-tag regex guarantees.
        /// </summary>
        private string InsertAttribute(string elementStartTag,string attribute)
        {
            int insertIndex;

            if (elementStartTag.EndsWith("/>", StringComparison.Ordinal))
            {
                // self-closing
                insertIndex = elementStartTag.Length - 2;
            }
            else
            {
                // '>' の直前
                insertIndex = elementStartTag.Length - 1;
            }

            return elementStartTag.Insert(insertIndex, " " + attribute);
        }

        private string SetOrAddAttribute(
        string elementStartTag,
        string attributeName,
        string value)
        {
            // The name is escaped for the pattern. The value goes into a regex replacement string,
            // where "$" has special meaning, so values here should not contain it.
            string pattern =
                @"\b" + Regex.Escape(attributeName) + @"=""[^""]*""";

            string replacement =
                attributeName + "=\"" + value + "\"";

            if (Regex.IsMatch(elementStartTag, pattern))
            {
                return Regex.Replace(
                    elementStartTag,
                    pattern,
                    replacement);
            }

            return InsertAttribute(elementStartTag, replacement);
        }

        /// <summary>
        /// Builds a translation-only ItemTransform that places the frame's top-left corner at the
        /// page origin plus the target offset. This assumes a path centred on the origin, as
        /// ResizePathPointArray produces. Example: width 100, height 40, page (0,0) and target
        /// (10,20) give left -50 and top -20, so the translation is 60 40. Every ItemTransform in
        /// the given text is replaced.
        /// </summary>
        private string SetTextFramePosition(
            string textFrameXml,
            double pageXPt,
            double pageYPt,
            double targetXPt,
            double targetYPt,
            double widthPt,
            double heightPt)
        {
            // stroke/fill 補正が 0 の場合の想定。
            double left = -widthPt / 2.0;
            double top = -heightPt / 2.0;

            double tx = pageXPt + targetXPt - left;
            double ty = pageYPt + targetYPt - top;

            string translateX = tx.ToString("0.###############",
                System.Globalization.CultureInfo.InvariantCulture);

            string translateY = ty.ToString("0.###############",
                System.Globalization.CultureInfo.InvariantCulture);

            return System.Text.RegularExpressions.Regex.Replace(
                textFrameXml,
                @"ItemTransform=""[^""]+""",
                $"ItemTransform=\"1 0 0 1 {translateX} {translateY}\"",
                System.Text.RegularExpressions.RegexOptions.Singleline);
        }

        /// <summary>
        /// Rebuilds the path as a rectangle centred on (0,0), with corners in the same order as the
        /// top-left version. Only the first PathPointArray found is replaced, and text without one
        /// is returned unchanged.
        /// </summary>
        private string ResizePathPointArray(string textFrameXml,double widthPt,double heightPt)
        {
            // 中心を原点とする
            double halfW = widthPt / 2.0;
            double halfH = heightPt / 2.0;

            double left = -halfW;
            double top = -halfH;
            double right = halfW;
            double bottom = halfH;

            string p0 = $"<PathPointType Anchor=\"{left} {top}\" LeftDirection=\"{left} {top}\" RightDirection=\"{left} {top}\" />";
            string p1 = $"<PathPointType Anchor=\"{left} {bottom}\" LeftDirection=\"{left} {bottom}\" RightDirection=\"{left} {bottom}\" />";
            string p2 = $"<PathPointType Anchor=\"{right} {bottom}\" LeftDirection=\"{right} {bottom}\" RightDirection=\"{right} {bottom}\" />";
            string p3 = $"<PathPointType Anchor=\"{right} {top}\" LeftDirection=\"{right} {top}\" RightDirection=\"{right} {top}\" />";

            string newArray =
                "<PathPointArray>"
                + p0
                + p1
                + p2
                + p3
                + "</PathPointArray>";

            int start = textFrameXml.IndexOf("<PathPointArray>");
            int end = textFrameXml.IndexOf("</PathPointArray>");

            if (start < 0 || end < 0)
                return textFrameXml;

            end += "</PathPointArray>".Length;

            return textFrameXml.Substring(0, start)
                 + newArray
                 + textFrameXml.Substring(end);
        }

        /// <summary>
        /// Converts millimetres to points at about 72/25.4 points per millimetre, rounded to five
        /// decimals. For example, 20 mm gives 56.69291.
        /// </summary>
        private double ToPt(double mm)
        {
            return Math.Round(mm * 2.83464567, 5); 
        }

        /// <summary>
        /// Turns whitespace-separated values into a pipe-joined key, so "0  100 100 0" becomes
        /// "0|100|100|0". A value without exactly four parts is returned trimmed and unjoined.
        /// </summary>
        private string NormalizeCmykKey(string value)
        {
            var parts = value.Trim().Split(
                new[] { ' ', '\t', '\r', '\n' },
                StringSplitOptions.RemoveEmptyEntries);

            // C/M/Y/K が 4 つ揃っていなければ正規化不能
            if (parts.Length != 4)
                return value.Trim();

            return $"{parts[0]}|{parts[1]}|{parts[2]}|{parts[3]}";
        }
    }
}
