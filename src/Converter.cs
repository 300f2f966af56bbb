/*
 * Turns spreadsheets in a folder into IDML output, one package per sheet. The constructor wires
 * one set of readers over the shared color, font, border-weight, InDesign and unit settings. Run
 * picks the workbook files, and ProcessFile reads every sheet of each file and hands each sheet's
 * grid, widths and heights to the package writer. Progress text is raised through ProgressChanged
 * as each sheet is written. Separate analyze methods pass a folder to the color, font and
 * border-weight analyzers, and the border-weight results can be read back afterwards.
 */
using WpfApp1;
using WpfApp1.Features.Borders;
using WpfApp1.Features.Colors;
using WpfApp1.Features.ExcelInterop;
using WpfApp1.Features.Fonts;
using WpfApp1.Features.Idml;
using WpfApp1.Features.Settings;
using WpfApp1.Features.Tables;
using WpfApp1.Features.Common;

class Converter
{
    private readonly ColorManager colorManager;
    private readonly FontMapManager fontMapManager;
    private readonly BorderWeightMapManager _borderWeightMapManager;
    private readonly InDesignSettings _inDesignSettings;

    private ExcelColorReader colorReader;
    private ExcelBorderReader borderReader;
    private ExcelBorderWeightAnalyzer borderWeightAnalyzer;
    private ExcelFontAnalyzer fontAnalyzer;
    private ExcelCharacterRunReader characterRunReader;

    private ExcelProcessManager excelProcessManager;
    private CellInfoReader cellInfoReader;
    private ExcelTableSizeReader tableSizeReader;
    private MergeCellReader mergeCellReader;
    private TableDataReader tableDataReader;
    private IdmlPackageWriter idmlPackageWriter;

    private readonly UnitSettings _unitSettings;
    private ExcelWorkbookReader excelWorkbookReader;
    private ExcelReadOptions readOptions;

    public event Action<string>? ProgressChanged;

    public Converter(
     ColorManager manager,
     FontMapManager fontManager,
     BorderWeightMapManager borderWeightManager,
     InDesignSettings inDesignSettings,
     UnitSettings unitSettings,
     ExcelReadOptions? excelReadOptions = null)
    {
        colorManager = manager;
        fontMapManager = fontManager;
        _borderWeightMapManager = borderWeightManager;
        _unitSettings = unitSettings;
        _inDesignSettings = inDesignSettings;

        // Construction order follows the dependencies: the color reader is built first because the
        // character-run reader, the cell-info reader and, through them, the table reader all reuse
        // this same instance.
        colorReader = new ExcelColorReader(colorManager);
        characterRunReader = new ExcelCharacterRunReader(colorReader);
        borderReader = new ExcelBorderReader(_borderWeightMapManager, colorManager);
        borderWeightAnalyzer = new ExcelBorderWeightAnalyzer(_borderWeightMapManager);
        fontAnalyzer = new ExcelFontAnalyzer(fontMapManager, _unitSettings);
        excelProcessManager = new ExcelProcessManager();
        cellInfoReader = new CellInfoReader(colorReader, borderReader, characterRunReader);
        tableSizeReader = new ExcelTableSizeReader();
        mergeCellReader = new MergeCellReader();
        tableDataReader = new TableDataReader(cellInfoReader, mergeCellReader);
        idmlPackageWriter = new IdmlPackageWriter(fontMapManager, colorManager, _inDesignSettings);
        // When no options are passed, a default ExcelReadOptions is used, and the workbook reader
        // gets the same instance.
        readOptions = excelReadOptions ?? new ExcelReadOptions();
        excelWorkbookReader = new ExcelWorkbookReader(
            tableDataReader,
            tableSizeReader,
            excelProcessManager,
            readOptions);
    }

    public void Run(string inputFolder, string outputFolder)
    {
        // Only the top level of the folder is listed. The extension test ignores case, and names
        // starting with "~$", which Excel creates as owner files while a workbook is open, are
        // skipped.
        var files = Directory.GetFiles(inputFolder)
            .Where(f => f.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase) ||
                        f.EndsWith(".xlsm", StringComparison.OrdinalIgnoreCase) ||
                        f.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
            .Where(f => !Path.GetFileName(f).StartsWith("~$"))
            .ToArray();

        // Counters are 1-based for display: with three files, the second file is reported as 2 of
        // 3.
        var totalFiles = files.Length;
        var currentFile = 0;

        foreach (var file in files)
        {
            currentFile++;
            // Exceptions are not caught here, so a failure on one file ends Run and the remaining
            // files are not processed.
            ProcessFile(file, outputFolder, currentFile, totalFiles);
        }
    }

    private void ProcessFile(string path, string outputFolder, int currentFile, int totalFiles)
    {
        var workbookSheets = excelWorkbookReader.ReadAllSheets(path);
        // With a single sheet, the writer receives a null sheet name, so one-sheet workbooks do
        // not pass their sheet name on.
        var hasMultipleSheets = workbookSheets.Count > 1;
        var totalSheets = workbookSheets.Count;
        var currentSheet = 0;

        foreach (var workbook in workbookSheets)
        {
            currentSheet++;

            // Example: the second of three files, whose first of two sheets is "Sheet1", fills the
            // format with 2, 3, the file name, 1, 2 and "Sheet1".
            ProgressChanged?.Invoke(string.Format(
                               App.LanguageManager["Progress.IdmlWriting"],
                               currentFile,
                               totalFiles,
                               Path.GetFileName(path),
                               currentSheet,
                               totalSheets,
                               workbook.SheetName));

            idmlPackageWriter.Write(
                path,
                outputFolder,
                workbook.WorkbookData.Grid,
                workbook.WorkbookData.Widths,
                workbook.WorkbookData.Heights,
                hasMultipleSheets ? workbook.SheetName : null);
        }
    }
    public void AnalyzeColors(string inputFolder)
    {
        colorReader.AnalyzeColors(inputFolder);
    }

    public void AnalyzeFonts(string inputFolder)
    {
        fontAnalyzer.AnalyzeFonts(inputFolder);
    }

    public void AnalyzeBorderWeights(string inputFolder)
    {
        borderWeightAnalyzer.AnalyzeBorderWeights(inputFolder);
    }

    /// <summary>
    /// Returns the analyzer's own list rather than a copy, so it reflects the most recent
    /// AnalyzeBorderWeights call.
    /// </summary>
    public List<WpfApp1.Features.Borders.BorderWeightMapItem> BorderWeightItems =>
        borderWeightAnalyzer.BorderWeightItems;

}
