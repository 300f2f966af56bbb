/*
 * Builds a CellInfo from one Excel cell. It reads fill, font, alignment, indent and rotation
 * itself, then passes the same object to the border reader and the character run reader. The run
 * reader receives the trimmed display text, so Value must be set before the runs are read. Values
 * that fail conversion fall back to empty text, zero or "UNKNOWN". A separate static helper turns
 * the finished indent level and font size into IDML paragraph indent attributes.
 */
using Microsoft.Office.Interop.Excel;
using System;
using WpfApp1.Features.Borders;
using WpfApp1.Features.Colors;
using WpfApp1.Features.Tables;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace WpfApp1.Features.ExcelInterop;

public class CellInfoReader(
    ExcelColorReader colorReader,
    ExcelBorderReader borderReader,
    ExcelCharacterRunReader characterRunReader)
{
    public CellInfo ReadCellInfo(Range cell)
    {
        var info = new CellInfo();
        Interior? interior = null;
        try
        {
            interior = cell.Interior;

            // -4142 is Excel's xlNone pattern. Any other pattern means the cell has a fill, so its
            // OLE color is mapped to a color name.
            if (Convert.ToInt32(interior.Pattern) != -4142)
            {
                info.BackgroundColorName = colorReader.GetColorNameFromOleColor(interior.Color);
            }
            else
            {
                info.BackgroundColorName = "Paper";
            }

            // フォント情報
            var fontName = cell.Font.Name;
            var fontSize = cell.Font.Size;

            info.FontName = fontName?.ToString() ?? "";
            info.FontSize = TryConvertToDouble(fontSize, 0);
            // The pattern match counts only a boxed true, so null or any non-bool result gives
            // false.
            info.Bold = cell.Font.Bold is true;
            info.Italic = cell.Font.Italic is true;

            // 配置
            info.HorizontalAlignment = ConvertHorizontalAlignment(cell.HorizontalAlignment);
            info.VerticalAlignment = ConvertVerticalAlignment(cell.VerticalAlignment);

            // インデント
            try
            {
                info.IndentLevel = Convert.ToInt32(cell.IndentLevel);
            }
            catch
            {
                info.IndentLevel = 0;
            }

            // 文字回転
            try
            {
                // Orientation is read as an integer, and any value that cannot be converted is
                // treated as no rotation.
                info.TextRotation = Convert.ToInt32(cell.Orientation);
            }
            catch
            {
                info.TextRotation = 0;
            }

            borderReader.ReadBorders(cell, info);

            // テキスト
            info.Value = (cell.Text ?? "").ToString().Trim();

            // 文字列カラーランを読む
            info.Runs = characterRunReader.GetCharacterRuns(cell, info.Value);

            return info;
        }
        finally
        {
            // Interior is null when reading cell.Interior itself failed. Otherwise the COM wrapper
            // is released even if a later step throws.
            if (interior is not null)
            {
                _ = System.Runtime.InteropServices.Marshal.ReleaseComObject(interior);
            }
        }
    }

    /// <summary>
    /// Excelセルの値を double に安全に変換する
    /// </summary>
    /// <param name="value">Excelから取得した値</param>
    /// <param name="defaultValue">変換できなかった場合の既定値</param>
    /// <returns>変換後の double 値</returns>
    private static double TryConvertToDouble(object? value, double defaultValue)
    {
        if (value is null || value == DBNull.Value)
        {
            return defaultValue;
        }

        try
        {
            return Convert.ToDouble(value);
        }
        catch
        {
            return defaultValue;
        }
    }

    private string ConvertHorizontalAlignment(object align)
    {
        // Only these four Excel constants are recognised; every other value maps to "UNKNOWN".
        var val = Convert.ToInt32(align);

        switch (val)
        {
            case -4131: // xlLeft
                return "LEFT";

            case -4108: // xlCenter
                return "CENTER";

            case -4152: // xlRight
                return "RIGHT";

            case 1: // xlGeneral
                return "GENERAL";

            default:
                return "UNKNOWN";
        }
    }

    private string ConvertVerticalAlignment(object align)
    {
        var val = Convert.ToInt32(align);
        switch (val)
        {
            case -4160: // xlTop
                return "TOP";

            case -4108: // xlCenter
                return "CENTER";

            case -4107: // xlBottom
                return "BOTTOM";

            default:
                return "UNKNOWN";
        }
    }

    /// <summary>
    /// Excel から取得したセルインデント設定を IDML の段落インデントへ変換する
    /// </summary>
    /// <param name="cell">Excel セル情報</param>
    /// <returns>IDML の段落インデント属性文字列</returns>
    internal static string GetParagraphIndentAttributes(CellInfo cell)
    {
        // Example: IndentLevel 2 with FontSize 11 gives indentPt 22, and a LEFT cell then returns
        // LeftIndent="22" with a trailing space so it can be joined to other attributes. CENTER,
        // GENERAL or UNKNOWN alignment returns an empty string.
        if (cell.IndentLevel <= 0)
        {
            return "";
        }

        // インデントの1レベルあたりの幅をフォントサイズ（pt単位を想定）から概算する
        var fsPt = cell.FontSize;
        if (fsPt <= 0 && cell.Runs.Count > 0)
        {
            fsPt = cell.Runs[0].FontSize;
        }
        if (fsPt <= 0)
        {
            return "";
        }

        // 1レベルあたり フォントサイズ分の幅とする（一般的な行頭インデント）
        var indentPt = cell.IndentLevel * fsPt;

        switch (cell.HorizontalAlignment)
        {
            case "LEFT":
                return $"LeftIndent=\"{indentPt}\" ";
            case "RIGHT":
                return $"RightIndent=\"{indentPt}\" ";
            default:
                return "";
        }
    }
}
