/*
 * Reads the edge and diagonal borders of an Excel cell, or of the whole merged area that contains
 * it, into the per-side fields of a CellInfo. ReadBorders picks a corner cell for each side and
 * hands that side's Border to ReadOneBorder. ReadOneBorder turns the line style and weight into a
 * point width through key lookups in BorderWeightMapManager, turns the style into a type name, and
 * resolves the OLE colour to a name through ColorManager. A separate path, AddBorderWeight, builds
 * display names from the same keys and registers style/weight pairs with the map manager. COM
 * objects obtained here are released in finally blocks, but the caller's own cell is never
 * released.
 */
using System;
using System.Collections.Generic;
using WpfApp1.Features.Colors;
using WpfApp1.Features.ExcelInterop;
using WpfApp1.Features.Common;
using Excel = Microsoft.Office.Interop.Excel;

namespace WpfApp1.Features.Borders
{
    public class ExcelBorderReader
    {
        /// <summary>
        /// Shared lookup from line-style key and weight key to a millimetre width; also the store
        /// that AddBorderWeight registers new pairs in.
        /// </summary>
        private readonly BorderWeightMapManager _borderWeightMapManager;
        private readonly ColorManager colorManager;
        /// <summary>
        /// List handed to AddIfMissing on each registration; BorderWeightItems exposes the
        /// manager's Items rather than this list.
        /// </summary>
        private List<BorderWeightMapItem> borderWeightPresetItems = new List<BorderWeightMapItem>();

        public ExcelBorderReader(BorderWeightMapManager borderWeightMapManager, ColorManager colorManager)
        {
            _borderWeightMapManager = borderWeightMapManager;
            this.colorManager = colorManager;
        }

        /// <summary>
        /// Fills all six border groups of info in place. Each group gets a presence flag, a weight,
        /// a colour name and a type name.
        /// </summary>
        public void ReadBorders(
            Excel.Range cell,
            CellInfo info)
        {
            Excel.Range borderRange = null;

            try
            {
                // A merged cell is read as its full merge area, so the outer edges of the merged
                // block are used rather than those of the single cell.
                borderRange = cell.MergeCells ? cell.MergeArea : cell;

                int rowCount = borderRange.Rows.Count;
                int colCount = borderRange.Columns.Count;

                Excel.Range topCell = null;
                Excel.Range bottomCell = null;
                Excel.Range leftCell = null;
                Excel.Range rightCell = null;

                try
                {
                    // Each side is read from the cell that lies on that edge. For a 3-row by
                    // 2-column merge area, top and left come from (1,1), bottom from (3,1) and
                    // right from (1,2). For a single cell, all four are the same cell.
                    topCell = borderRange.Cells[1, 1];
                    bottomCell = borderRange.Cells[rowCount, 1];
                    leftCell = borderRange.Cells[1, 1];
                    rightCell = borderRange.Cells[1, colCount];

                    ReadOneBorder(
                        topCell.Borders[Excel.XlBordersIndex.xlEdgeTop],
                        out info.TopBorder,
                        out info.TopBorderWeight,
                        out info.TopBorderColorName,
                        out info.TopBorderType);

                    ReadOneBorder(
                        bottomCell.Borders[Excel.XlBordersIndex.xlEdgeBottom],
                        out info.BottomBorder,
                        out info.BottomBorderWeight,
                        out info.BottomBorderColorName,
                        out info.BottomBorderType);

                    ReadOneBorder(
                        leftCell.Borders[Excel.XlBordersIndex.xlEdgeLeft],
                        out info.LeftBorder,
                        out info.LeftBorderWeight,
                        out info.LeftBorderColorName,
                        out info.LeftBorderType);

                    ReadOneBorder(
                        rightCell.Borders[Excel.XlBordersIndex.xlEdgeRight],
                        out info.RightBorder,
                        out info.RightBorderWeight,
                        out info.RightBorderColorName,
                        out info.RightBorderType);

                    // Both diagonals are taken from the top-left cell only.
                    ReadOneBorder(
                        topCell.Borders[Excel.XlBordersIndex.xlDiagonalDown],
                        out info.DiagonalDownBorder,
                        out info.DiagonalDownBorderWeight,
                        out info.DiagonalDownBorderColorName,
                        out info.DiagonalDownBorderType);

                    ReadOneBorder(
                        topCell.Borders[Excel.XlBordersIndex.xlDiagonalUp],
                        out info.DiagonalUpBorder,
                        out info.DiagonalUpBorderWeight,
                        out info.DiagonalUpBorderColorName,
                        out info.DiagonalUpBorderType);
                }
                finally
                {
                    if (topCell != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(topCell);
                    if (bottomCell != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(bottomCell);
                    if (leftCell != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(leftCell);
                    if (rightCell != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(rightCell);
                }
            }
            finally
            {
                // When the cell is not merged, borderRange is the caller's own object. The
                // reference check keeps it from being released here.
                if (borderRange != null && borderRange != cell)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(borderRange);
            }
        }

        private void ReadOneBorder(
            Excel.Border border,
            out bool exists,
            out double weight,
            out string colorName,
            out string borderType)
        {
            // A border whose LineStyle equals xlLineStyleNone counts as absent. Every other style,
            // including ones the switches below do not name, counts as present.
            exists = Convert.ToInt32(border.LineStyle) != (int)Excel.XlLineStyle.xlLineStyleNone;

            if (!exists)
            {
                // Absent borders still get fixed values, so callers never see unset fields: weight
                // 0, colour "Black" and an empty type.
                weight = 0;
                colorName = "Black";
                borderType = "";
                return;
            }

            weight = ConvertBorderWeight(border.LineStyle, border.Weight);
            borderType = ConvertBorderType(border.LineStyle);

            // If reading or converting the colour throws, the border keeps its weight and type and
            // falls back to "Black".
            try
            {
                colorName = GetColorNameFromOleColor(border.Color);
            }
            catch
            {
                colorName = "Black";
            }
        }

        /// <summary>
        /// Maps an Excel line style to the type name stored in CellInfo. Continuous and
        /// unrecognised styles both give an empty string, the same value an absent border gets.
        /// </summary>
        private string ConvertBorderType(object lineStyle)
        {
            int value = Convert.ToInt32(lineStyle);

            switch (value)
            {
                case (int)Excel.XlLineStyle.xlContinuous:
                    return "";

                case (int)Excel.XlLineStyle.xlDot:
                    return "Canned Dotted";

                case (int)Excel.XlLineStyle.xlDash:
                    return "Canned Dashed 3x2";

                case (int)Excel.XlLineStyle.xlDashDot:
                    return "一点鎖線";
                case (int)Excel.XlLineStyle.xlDashDotDot:
                    return "二点鎖線";
                case (int)Excel.XlLineStyle.xlDouble:
                    return "ThinThin";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Weight depends on both style and thickness. Both are reduced to string keys, looked up
        /// as millimetres in the map manager, then passed through UnitConverter.MmToPt.
        /// </summary>
        private double ConvertBorderWeight(object lineStyle, object weight)
        {
            string lineStyleKey = GetBorderLineStyleKey(lineStyle);
            string weightKey = GetBorderWeightKey(weight);

            double mm = _borderWeightMapManager.GetMm(lineStyleKey, weightKey);
            return UnitConverter.MmToPt(mm);
        }
        /// <summary>
        /// Unrecognised weight values fall back to "Thin", so every border resolves to one of four
        /// keys.
        /// </summary>
        private string GetBorderWeightKey(object weight)
        {
            int value = Convert.ToInt32(weight);

            switch (value)
            {
                case (int)Excel.XlBorderWeight.xlMedium:
                    return "Medium";

                case (int)Excel.XlBorderWeight.xlThick:
                    return "Thick";

                case (int)Excel.XlBorderWeight.xlThin:
                    return "Thin";

                case (int)Excel.XlBorderWeight.xlHairline:
                    return "Hairline";

                default:
                    return "Thin";
            }
        }

        /// <summary>
        /// Produces the style half of the map key. Unrecognised styles are looked up as "Solid".
        /// </summary>
        private string GetBorderLineStyleKey(object lineStyle)
        {
            int value = Convert.ToInt32(lineStyle);

            switch (value)
            {
                case (int)Excel.XlLineStyle.xlContinuous:
                    return "Solid";

                case (int)Excel.XlLineStyle.xlDot:
                    return "Dotted";

                case (int)Excel.XlLineStyle.xlDash:
                    return "Dashed";

                case (int)Excel.XlLineStyle.xlDashDot:
                    return "DashDot";

                case (int)Excel.XlLineStyle.xlDashDotDot:
                    return "DashDotDot";

                case (int)Excel.XlLineStyle.xlDouble:
                    return "Double";

                default:
                    return "Solid";
            }
        }

        /// <summary>
        /// Gives the label for a style key. Keys outside the six known ones are returned unchanged.
        /// </summary>
        private string GetBorderLineStyleName(string lineStyleKey)
        {
            switch (lineStyleKey)
            {
                case "Solid":
                    return "実線";

                case "Dotted":
                    return "ドット線";

                case "Dashed":
                    return "破線";

                case "DashDot":
                    return "一点鎖線";

                case "DashDotDot":
                    return "二点鎖線";

                case "Double":
                    return "二重線";

                default:
                    return lineStyleKey;
            }
        }

        /// <summary>
        /// Same pattern for weight keys: an unknown key is passed through as is.
        /// </summary>
        private string GetBorderWeightName(string weightKey)
        {
            switch (weightKey)
            {
                case "Hairline":
                    return "極細";

                case "Thin":
                    return "細";

                case "Medium":
                    return "中";

                case "Thick":
                    return "太";

                default:
                    return weightKey;
            }
        }

        /// <summary>
        /// Joins the style label and the weight label in full-width parentheses. For "Dashed" and
        /// "Medium" the result is 破線（中）.
        /// </summary>
        private string GetBorderDisplayName(string lineStyleKey, string weightKey)
        {
            return GetBorderLineStyleName(lineStyleKey) + "（" + GetBorderWeightName(weightKey) + "）";
        }

        /// <summary>
        /// Registers the style/weight pair of one border of the cell with the map manager, unless
        /// it is already there. Borders with no line are skipped.
        /// </summary>
        private void AddBorderWeight(Excel.Range cell, Excel.XlBordersIndex index)
        {
            Excel.Borders? borders = null;
            Excel.Border? border = null;

            try
            {
                borders = cell.Borders;
                border = borders[index];

                if (Convert.ToInt32(border.LineStyle) == (int)Excel.XlLineStyle.xlLineStyleNone)
                {
                    return;
                }

                string lineStyleKey = GetBorderLineStyleKey(border.LineStyle);
                string weightKey = GetBorderWeightKey(border.Weight);
                string displayName = GetBorderDisplayName(lineStyleKey, weightKey);

                _borderWeightMapManager.AddIfMissing(
                    lineStyleKey,
                    weightKey,
                    displayName,
                    borderWeightPresetItems);
            }
            finally
            {
                // The Border is released before the Borders collection it came from. Both releases
                // also run on the early return for an absent border.
                if (border != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(border);
                if (borders != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(borders);
            }
        }

        public List<BorderWeightMapItem> BorderWeightItems => _borderWeightMapManager.Items;

        private string GetColorNameFromOleColor(object oleColor)
        {
            int ole = Convert.ToInt32(oleColor);

            // Excel の Color は OLE 色なので BGR。RGB に変換する。
            int r = ole & 0xFF;
            // Worked example: an OLE value of 0x0000FF gives r = 255, g = 0 and b = 0, so pure red
            // is stored in the low byte.
            int g = (ole >> 8) & 0xFF;
            int b = (ole >> 16) & 0xFF;

            // Turning the RGB triple into a name is left entirely to ColorManager.
            return colorManager.GetColorName(r, g, b);
        }
    }
}
