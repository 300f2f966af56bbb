/*
 * Builds a two-dimensional CellInfo grid for a block of sheet cells. For each cell, CellInfoReader
 * creates the entry, and MergeCellReader then adds its merge spans or merged flag. Each cell's COM
 * Range is released after both readers have used it.
 */
using System.Runtime.InteropServices;
using WpfApp1.Features.ExcelInterop;
using Microsoft.Office.Interop.Excel;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace WpfApp1.Features.Tables
{
    public class TableDataReader
    {
        private readonly CellInfoReader cellInfoReader;
        private readonly MergeCellReader mergeCellReader;

        public TableDataReader(CellInfoReader cellInfoReader, MergeCellReader mergeCellReader)
        {
            this.cellInfoReader = cellInfoReader;
            this.mergeCellReader = mergeCellReader;
        }

        /// <summary>
        /// lastRow and lastCol are the last sheet row and column, inclusive. Example: dataStartRow 2
        /// and lastRow 5 give 4 rows in the array.
        /// </summary>
        public CellInfo[,] Read(Worksheet ws, int dataStartRow, int dataStartCol, int lastRow, int lastCol)
        {
            var rows = lastRow - dataStartRow + 1;
            var cols = lastCol - dataStartCol + 1;

            // Array indexes start at zero: the cell at sheet row dataStartRow and column
            // dataStartCol goes to [0,0]. When the row or column count is zero, the result is an
            // empty array and the loops do not run.
            var cellInfos = new CellInfo[rows, cols];

            for (var row = dataStartRow; row <= lastRow; row++)
            {
                for (var col = dataStartCol; col <= lastCol; col++)
                {
                    var rIndex = row - dataStartRow;
                    var cIndex = col - dataStartCol;

                    Range cell = null;

                    try
                    {
                        cell = (Range)ws.Cells[row, col];

                        // The CellInfo must be stored before ApplyMergeInfo runs, because that
                        // call changes the same instance. Sheet row and column are passed, not
                        // rIndex and cIndex, since merge areas report their position in sheet
                        // coordinates.
                        cellInfos[rIndex, cIndex] = cellInfoReader.ReadCellInfo(cell);
                        mergeCellReader.ApplyMergeInfo(cell, cellInfos[rIndex, cIndex], row, col);
                    }
                    finally
                    {
                        if (cell != null)
                            Marshal.ReleaseComObject(cell);
                    }
                }
            }

            return cellInfos;
        }
    }
}
