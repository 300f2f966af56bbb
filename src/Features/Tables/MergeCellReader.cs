/*
 * Adds merge details for one sheet cell to its CellInfo. Only the top-left cell of a merged area
 * gets the row and column spans; all other cells in the area are marked as merged.
 */
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using Range = Microsoft.Office.Interop.Excel.Range;
using WpfApp1.Features.ExcelInterop;

namespace WpfApp1.Features.Tables
{
    public class MergeCellReader
    {
        /// <summary>
        /// The currentRow and currentCol values must be sheet coordinates, not array indexes,
        /// because they are compared with the merge area's sheet position. A cell that is not
        /// merged leaves info unchanged.
        /// </summary>
        public void ApplyMergeInfo(Range cell, CellInfo info, int currentRow, int currentCol)
        {
            if (!cell.MergeCells)
                return;

            Range area = null;
            try
            {
                area = cell.MergeArea;

                var startRow = area.Row;
                var startCol = area.Column;

                // For example, if B2:C3 is merged, cell (2,2) gets RowSpan 2 and ColSpan 2. Cells
                // (2,3), (3,2) and (3,3) only get IsMerged set to true.
                if (currentRow == startRow && currentCol == startCol)
                {
                    info.RowSpan = area.Rows.Count;
                    info.ColSpan = area.Columns.Count;
                }
                else
                {
                    info.IsMerged = true;
                }
            }
            finally
            {
                if (area != null)
                    Marshal.ReleaseComObject(area);
            }
        }
    }
}
