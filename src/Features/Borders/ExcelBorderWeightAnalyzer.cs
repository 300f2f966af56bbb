/*
 * Scans the top level of a folder for Excel workbooks and uses Excel COM automation to collect the
 * border styles found on cell edges. AnalyzeBorderWeights loads the manager and empties its items,
 * then opens each workbook in its own hidden Excel instance. Every cell in each sheet's used range
 * has its four edge borders passed to AddBorderWeight. That method turns the line style and weight
 * into string keys and a Japanese display name, then hands them to the manager's AddIfMissing. COM
 * objects are released in finally blocks, and the results are read through BorderWeightItems.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace WpfApp1.Features.Borders
{
    public class ExcelBorderWeightAnalyzer
    {
        private readonly BorderWeightMapManager _borderWeightMapManager;
        /// <summary>
        /// Passed to every AddIfMissing call; this class never adds to or reads from it itself.
        /// </summary>
        private List<BorderWeightMapItem> borderWeightPresetItems = new();

        public ExcelBorderWeightAnalyzer(BorderWeightMapManager borderWeightMapManager)
        {
            _borderWeightMapManager = borderWeightMapManager;
        }

        public void AnalyzeBorderWeights(string inputFolder)
        {
            _borderWeightMapManager.Load();

            // Clearing after Load discards any items Load put in Items, so the list holds only
            // what this scan adds.
            _borderWeightMapManager.Items.Clear();

            // GetFiles is not recursive, and names starting with "~$" are skipped because Excel
            // creates them as lock files beside open workbooks.
            foreach (var file in Directory.GetFiles(inputFolder)
                .Where(f => f.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase)
                         || f.EndsWith(".xlsm", StringComparison.OrdinalIgnoreCase)
                         || f.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
                .Where(f => !Path.GetFileName(f).StartsWith("~$"))
                .ToArray())
            {
                AnalyzeBorderWeightFile(file);
            }
        }

        /// <summary>
        /// Each workbook gets a fresh Excel process, which is closed without saving and released
        /// before the next file opens.
        /// </summary>
        private void AnalyzeBorderWeightFile(string path)
        {
            Application? app = null;
            Workbook? wb = null;
            Sheets? sheets = null;

            try
            {
                app = new Application
                {
                    Visible = false,
                    DisplayAlerts = false
                };

                wb = app.Workbooks.Open(path);
                sheets = wb.Worksheets;

                int wsCount = sheets.Count;

                // Excel's Sheets collection is 1-based, so i runs from 1 to Count inclusive.
                for (int i = 1; i <= wsCount; i++)
                {
                    Worksheet? ws = null;
                    Microsoft.Office.Interop.Excel.Range? used = null;

                    try
                    {
                        ws = (Worksheet)sheets[i];
                        used = ws.UsedRange;

                        // UsedRange need not start at A1; for example, Row 3 with 5 rows gives
                        // row2 = 3 + 5 - 1 = 7.
                        int row1 = used.Row;
                        int col1 = used.Column;
                        int row2 = row1 + used.Rows.Count - 1;
                        int col2 = col1 + used.Columns.Count - 1;

                        for (int r = row1; r <= row2; r++)
                        {
                            for (int c = col1; c <= col2; c++)
                            {
                                Microsoft.Office.Interop.Excel.Range? cell = null;

                                try
                                {
                                    cell = ws.Cells[r, c];

                                    // Each edge is read on its own; a border shared by
                                    // neighbouring cells can be reported from both, and repeated
                                    // keys are handed to AddIfMissing.
                                    AddBorderWeight(cell, XlBordersIndex.xlEdgeTop);
                                    AddBorderWeight(cell, XlBordersIndex.xlEdgeBottom);
                                    AddBorderWeight(cell, XlBordersIndex.xlEdgeLeft);
                                    AddBorderWeight(cell, XlBordersIndex.xlEdgeRight);
                                }
                                finally
                                {
                                    if (cell != null)
                                        Marshal.ReleaseComObject(cell);
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (used != null)
                            Marshal.ReleaseComObject(used);

                        if (ws != null)
                            Marshal.ReleaseComObject(ws);
                    }
                }
            }
            finally
            {
                try
                {
                    // Close(false) discards any changes, and the empty catch lets Quit and the
                    // releases still run if Close throws.
                    wb?.Close(false);
                }
                catch
                {
                }

                try
                {
                    app?.Quit();
                }
                catch
                {
                }

                // Children are released before their parents: sheets, then the workbook, then the
                // application.
                if (sheets != null) Marshal.ReleaseComObject(sheets);
                if (wb != null) Marshal.ReleaseComObject(wb);
                if (app != null) Marshal.ReleaseComObject(app);

                // Collecting and waiting for finalizers cleans up wrappers that were never
                // released explicitly, such as app.Workbooks or used.Rows, so the hidden Excel
                // process can exit.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        private void AddBorderWeight(Microsoft.Office.Interop.Excel.Range cell, XlBordersIndex index)
        {
            Microsoft.Office.Interop.Excel.Borders? borders = null;
            Microsoft.Office.Interop.Excel.Border? border = null;

            try
            {
                borders = cell.Borders;
                border = borders[index];

                // LineStyle and Weight come back as object and are compared as ints; edges with no
                // line are not recorded.
                if (Convert.ToInt32(border.LineStyle) == (int)XlLineStyle.xlLineStyleNone)
                    return;

                string lineStyleKey = GetBorderLineStyleKey(border.LineStyle);
                string weightKey = GetBorderWeightKey(border.Weight);
                string displayName = GetBorderDisplayName(lineStyleKey, weightKey);

                _borderWeightMapManager.AddIfMissing(lineStyleKey, weightKey, displayName, borderWeightPresetItems);
            }
            finally
            {
                if (border != null)
                    Marshal.ReleaseComObject(border);

                if (borders != null)
                    Marshal.ReleaseComObject(borders);
            }
        }

        /// <summary>
        /// Any style not listed, such as xlSlantDashDot, falls back to "Solid", so it is counted as
        /// a solid border.
        /// </summary>
        private string GetBorderLineStyleKey(object lineStyle)
        {
            int value = Convert.ToInt32(lineStyle);

            switch (value)
            {
                case (int)XlLineStyle.xlContinuous: return "Solid";
                case (int)XlLineStyle.xlDot: return "Dotted";
                case (int)XlLineStyle.xlDash: return "Dashed";
                case (int)XlLineStyle.xlDashDot: return "DashDot";
                case (int)XlLineStyle.xlDashDotDot: return "DashDotDot";
                case (int)XlLineStyle.xlDouble: return "Double";
                default: return "Solid";
            }
        }

        /// <summary>
        /// Any unrecognised weight value is reported as "Thin".
        /// </summary>
        private string GetBorderWeightKey(object weight)
        {
            int value = Convert.ToInt32(weight);

            if (value == (int)XlBorderWeight.xlHairline) return "Hairline";
            if (value == (int)XlBorderWeight.xlThin) return "Thin";
            if (value == (int)XlBorderWeight.xlMedium) return "Medium";
            if (value == (int)XlBorderWeight.xlThick) return "Thick";

            return "Thin";
        }

        /// <summary>
        /// Wraps the weight name in full-width parentheses; for example, ("Dashed", "Medium") gives
        /// "破線（中）".
        /// </summary>
        private string GetBorderDisplayName(string lineStyleKey, string weightKey)
        {
            return GetBorderLineStyleName(lineStyleKey)
                + "（"
                + GetBorderWeightName(weightKey)
                + "）";
        }

        /// <summary>
        /// The default case returns the key unchanged, but every key GetBorderLineStyleKey can
        /// produce has its own case.
        /// </summary>
        private string GetBorderLineStyleName(string lineStyleKey)
        {
            switch (lineStyleKey)
            {
                case "Solid": return "実線";
                case "Dotted": return "ドット線";
                case "Dashed": return "破線";
                case "DashDot": return "一点鎖線";
                case "DashDotDot": return "二点鎖線";
                case "Double": return "二重線";
                default: return lineStyleKey;
            }
        }

        /// <summary>
        /// As with line styles, every key from GetBorderWeightKey has a case, and the default
        /// passes the key through unchanged.
        /// </summary>
        private string GetBorderWeightName(string weightKey)
        {
            switch (weightKey)
            {
                case "Hairline": return "極細";
                case "Thin": return "細";
                case "Medium": return "中";
                case "Thick": return "太";
                default: return weightKey;
            }
        }

        /// <summary>
        /// Returns the manager's own list rather than a copy, so later scans and callers share and
        /// change the same instance.
        /// </summary>
        public List<BorderWeightMapItem> BorderWeightItems => _borderWeightMapManager.Items;
    }
}
