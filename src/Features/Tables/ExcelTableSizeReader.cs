/*
 * Works out the width of each column and the height of each row of a sheet range, in millimeters.
 * For each column, a positive number in row 1 is used as an explicit size in the caller's unit;
 * for each row, the number in column 1 is used. When that cell is empty, non-positive or
 * non-numeric, the actual Excel column width or row height in points is converted instead. Every
 * COM Range fetched for an index is released in a finally block, so none is left held across loop
 * iterations.
 */
using System;
using System.Globalization;
using Microsoft.Office.Interop.Excel;
using Range = Microsoft.Office.Interop.Excel.Range;
using WpfApp1.Features.Common;

namespace WpfApp1.Features.Tables
{
    public class ExcelTableSizeReader
    {
        /// <summary>
        /// About 2.8346 points per millimeter, so a 72-point column becomes 25.4 mm.
        /// </summary>
        private const double PointsPerMillimeter = 72.0 / 25.4;

        /// <summary>
        /// The result is indexed from dataStartCol; for example, dataStartCol 3 and lastCol 5 give
        /// three entries for columns 3, 4 and 5. If lastCol is before dataStartCol, the result is
        /// an empty array.
        /// </summary>
        public double[] ReadWidths(
    Worksheet ws,
    int dataStartCol,
    int lastCol,
    bool useExplicitSizeCells = true,
    LengthUnit sizeUnit = LengthUnit.Millimeter)
        {
            var count = lastCol - dataStartCol + 1;
            if (count <= 0)
                return Array.Empty<double>();

            var results = new double[count];

            for (var col = dataStartCol; col <= lastCol; col++)
            {
                // Declared outside the try block so that the finally block can release whichever
                // ranges were actually obtained; those never fetched stay null and are skipped.
                Range sizeCell = null;
                Range cell = null;
                Range columnRange = null;
                try
                {
                    double? explicitValue = null;

                    if (useExplicitSizeCells)
                    {
                        sizeCell = (Range)ws.Cells[1, col];
                        explicitValue = TryReadPositiveNumber(sizeCell.Value2);
                    }

                    // An explicit value goes through UnitConverter.Convert from sizeUnit to
                    // millimeters. The continue still runs the finally block, so sizeCell is
                    // released.
                    if (explicitValue.HasValue)
                    {
                        results[col - dataStartCol] =
                            UnitConverter.Convert(
                                explicitValue.Value,
                                sizeUnit,
                                LengthUnit.Millimeter);
                        continue;
                    }

                    // The same row-1 cell is fetched again because sizeCell is only filled when
                    // explicit size cells are enabled; its EntireColumn gives the real width in
                    // points.
                    cell = (Range)ws.Cells[1, col];
                    columnRange = cell.EntireColumn;
                    var pt = Convert.ToDouble(columnRange.Width, CultureInfo.InvariantCulture);
                    results[col - dataStartCol] = PointsToMillimeters(pt);
                }
                finally
                {
                    ReleaseComObject(columnRange);
                    ReleaseComObject(cell);
                    ReleaseComObject(sizeCell);
                }
            }

            return results;
        }

        /// <summary>
        /// This mirrors ReadWidths with rows: an explicit size is read from column 1 of each row,
        /// and otherwise RowHeight in points is used. Results are indexed from dataStartRow.
        /// </summary>
        public double[] ReadHeights(
            Worksheet ws,
            int dataStartRow,
            int lastRow,
            bool useExplicitSizeCells = true,
            LengthUnit sizeUnit = LengthUnit.Millimeter)
        {
            var count = lastRow - dataStartRow + 1;
            if (count <= 0)
                return Array.Empty<double>();

            var results = new double[count];

            for (var row = dataStartRow; row <= lastRow; row++)
            {
                Range sizeCell = null;
                Range cell = null;
                Range rowRange = null;
                try
                {
                    double? explicitValue = null;

                    if (useExplicitSizeCells)
                    {
                        sizeCell = (Range)ws.Cells[row, 1];
                        explicitValue = TryReadPositiveNumber(sizeCell.Value2);
                    }

                    if (explicitValue.HasValue)
                    {
                        results[row - dataStartRow] =
                            UnitConverter.Convert(
                                explicitValue.Value,
                                sizeUnit,
                                LengthUnit.Millimeter);
                        continue;
                    }

                    cell = (Range)ws.Cells[row, 1];
                    rowRange = cell.EntireRow;
                    var pt = Convert.ToDouble(rowRange.RowHeight, CultureInfo.InvariantCulture);
                    results[row - dataStartRow] = PointsToMillimeters(pt);
                }
                finally
                {
                    ReleaseComObject(rowRange);
                    ReleaseComObject(cell);
                    ReleaseComObject(sizeCell);
                }
            }

            return results;
        }

        /// <summary>
        /// Native double cells are accepted only when greater than zero. Any other value is turned
        /// into text and parsed with the current culture first, then with the invariant culture.
        /// For example, "12.5" fails under a culture with a comma decimal separator but succeeds on
        /// the invariant retry. Zero, negative and unparsable values give null, so the caller uses
        /// the real sheet size.
        /// </summary>
        private static double? TryReadPositiveNumber(object value)
        {
            if (value is null || value == DBNull.Value)
                return null;

            if (value is double d)
            {
                if (d <= 0) return null;
                return d;
            }

            var text = Convert.ToString(value, CultureInfo.CurrentCulture) ?? "";

            if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var parsed) && parsed > 0)
                return parsed;

            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) && parsed > 0)
                return parsed;

            return null;
        }

        /// <summary>Excel の列幅・行高（ポイント）→ mm（内部計算・出力の共通単位）。</summary>
        private static double PointsToMillimeters(double points)
        {
            return points / PointsPerMillimeter;
        }

        /// <summary>
        /// Null or non-COM objects are ignored, so the finally blocks can pass ranges that were
        /// never fetched.
        /// </summary>
        private static void ReleaseComObject(object comObject)
        {
            if (comObject is null)
                return;

            if (System.Runtime.InteropServices.Marshal.IsComObject(comObject))
                System.Runtime.InteropServices.Marshal.ReleaseComObject(comObject);
        }
    }
}
