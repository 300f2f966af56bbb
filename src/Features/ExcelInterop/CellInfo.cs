/*
 * Carries one cell's text, alignment, font, rotation, borders, fill and character runs as plain
 * public fields that CellInfoReader fills in. Any value that is not set keeps the default declared
 * here, such as a span of 1 and black border colors.
 */
using System;
using System.Collections.Generic;
using WpfApp1.Features.Tables;

namespace WpfApp1.Features.ExcelInterop;

public class CellInfo
{
    public string Value = "";
    /// <summary>
    /// Spans default to 1, so an unmerged cell covers exactly one row and one column. ReadCellInfo
    /// does not change these fields or IsMerged.
    /// </summary>
    public int RowSpan = 1;
    public int ColSpan = 1;
    public bool IsMerged;

    public string HorizontalAlignment = "";
    public string VerticalAlignment = "";

    // 罫線：Boolean, 罫線カラーの名称(Black', 'Blue', 'Red', 'Yellow', 'Green' など), 罫線の種類(空文字列は描画しない, 桁線 TATE-KEISEN, 割注の点線 WARICHU-TEN)
    public bool TopBorder;
    public string TopBorderColorName = "Black";
    public string TopBorderType = "";
    public bool BottomBorder;
    public string BottomBorderColorName = "Black";
    public string BottomBorderType = "";
    public bool LeftBorder;
    public string LeftBorderColorName = "Black";
    public string LeftBorderType = "";
    public bool RightBorder;
    public string RightBorderColorName = "Black";
    public string RightBorderType = "";
    public int IndentLevel; // Excel インデントレベル (1ポイント単位)

    // セルごとの罫線太さ
    public double TopBorderWeight;
    public double BottomBorderWeight;
    public double LeftBorderWeight;
    public double RightBorderWeight;

    // 対角線情報
    public bool DiagonalDownBorder;
    public string DiagonalDownBorderColorName = "Black";
    public string DiagonalDownBorderType = "";
    public double DiagonalDownBorderWeight;

    public bool DiagonalUpBorder;
    public string DiagonalUpBorderColorName = "Black";
    public string DiagonalUpBorderType = "";
    public double DiagonalUpBorderWeight;

    public bool DiagonalBorder;
    public string DiagonalBorderColorName = "Black";
    public string DiagonalBorderType = "";
    public double DiagonalBorderWeight;

    // フォント情報 (Excelから取得)
    public string FontName = "";
    /// <summary>
    /// Stays 0 when the size cannot be read. GetParagraphIndentAttributes then falls back to the
    /// first run's font size.
    /// </summary>
    public double FontSize;
    public bool Bold;
    public bool Italic;

    // 文字回転
    public int TextRotation;
    public bool IsVerticalWriting;

    public List<CharacterRun> Runs = new();

    /// <summary>
    /// ReadCellInfo stores "Paper" here when the cell has no fill pattern.
    /// </summary>
    public string BackgroundColorName = ""; // "Yellow", "Red" etc.
}
