// Compile-time stand-in for Excel's interop assembly (Microsoft.Office.Interop.Excel), which the
// package registry does not serve. It holds only the interfaces, members and enums that the
// program's files use, so that the program builds where Excel is not installed. Excel itself is not
// rebuilt: creating the Application fails without Excel's COM server, as it does on Linux.
// A Windows build references Excel's own type library instead (see src/WpfApp1.csproj).
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Excel's application object; `new Application()` activates the COM class ApplicationClass.
    /// </summary>
    [ComImport]
    [Guid("6B0B2E43-8E3A-4C0F-9F0D-2B7C8C1E5A01")]
    [CoClass(typeof(ApplicationClass))]
    public interface Application
    {
        bool DisplayAlerts { get; set; }
        bool Visible { get; set; }
        Workbooks Workbooks { get; }
        int Hwnd { get; }
        void Quit();
    }

    /// <summary>
    /// Excel's COM class, by the class id that the program also passes to Type.GetTypeFromCLSID.
    /// </summary>
    [ComImport]
    [Guid("00024500-0000-0000-C000-000000000046")]
    public class ApplicationClass
    {
    }

    public interface Workbooks
    {
        Workbook Open(
            string Filename,
            object UpdateLinks = null,
            object ReadOnly = null,
            object Format = null,
            object Password = null,
            object WriteResPassword = null,
            object IgnoreReadOnlyRecommended = null,
            object Origin = null,
            object Delimiter = null,
            object Editable = null,
            object Notify = null,
            object Converter = null,
            object AddToMru = null,
            object Local = null,
            object CorruptLoad = null);
    }

    public interface Workbook
    {
        Sheets Worksheets { get; }
        Sheets Sheets { get; }
        void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null);
    }

    public interface Sheets : IEnumerable
    {
        int Count { get; }
        object this[object Index] { get; }
    }

    public interface Worksheet
    {
        string Name { get; }
        Range UsedRange { get; }
        Range Cells { get; }
    }

    public interface Range
    {
        int Row { get; }
        int Column { get; }
        int Count { get; }
        Range Rows { get; }
        Range Columns { get; }
        Range Cells { get; }
        dynamic this[object RowIndex, object ColumnIndex] { get; }
        object Text { get; }
        object Value2 { get; }
        Font Font { get; }
        Interior Interior { get; }
        Borders Borders { get; }
        Characters Characters { get; }
        bool MergeCells { get; }
        Range MergeArea { get; }
        object HorizontalAlignment { get; }
        object VerticalAlignment { get; }
        object IndentLevel { get; }
        object Orientation { get; }
        Range EntireColumn { get; }
        Range EntireRow { get; }
        object Width { get; }
        object RowHeight { get; }
    }

    /// <summary>
    /// Characters[start, length] picks part of a cell's text, as Range.Characters does in Excel.
    /// </summary>
    public interface Characters
    {
        Characters this[object Start, object Length] { get; }
        Font Font { get; }
    }

    public interface Font
    {
        object Name { get; }
        object Size { get; }
        object Bold { get; }
        object Italic { get; }
        object Color { get; }
        object Underline { get; }
        object Strikethrough { get; }
        object Superscript { get; }
        object Subscript { get; }
    }

    public interface Interior
    {
        object Color { get; }
        object ColorIndex { get; }
        object Pattern { get; }
    }

    public interface Borders
    {
        Border this[XlBordersIndex Index] { get; }
    }

    public interface Border
    {
        object LineStyle { get; }
        object Weight { get; }
        object Color { get; }
    }

    public enum XlBordersIndex
    {
        xlDiagonalDown = 5,
        xlDiagonalUp = 6,
        xlEdgeLeft = 7,
        xlEdgeTop = 8,
        xlEdgeBottom = 9,
        xlEdgeRight = 10,
        xlInsideVertical = 11,
        xlInsideHorizontal = 12
    }

    public enum XlLineStyle
    {
        xlContinuous = 1,
        xlDashDot = 4,
        xlDashDotDot = 5,
        xlSlantDashDot = 13,
        xlDash = -4115,
        xlDot = -4118,
        xlDouble = -4119,
        xlLineStyleNone = -4142
    }

    public enum XlBorderWeight
    {
        xlHairline = 1,
        xlThin = 2,
        xlThick = 4,
        xlMedium = -4138
    }
}
