/*
 * Writes font-substitution warnings from an Excel-to-IDML export into two UTF-8 text files in an
 * output folder. Write creates the folder, then passes the same inputs to a developer log of
 * key=value lines and to a reader-facing report whose file name and wording follow the current app
 * language. The report builders fill a StringBuilder handed to them, and the style helpers turn
 * stored style values into display names for that language. Both files are appended to, so
 * repeated exports into one folder add entries rather than replacing them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using WpfApp1.Features.Common;

namespace WpfApp1.Features.Fonts
{
    /// <summary>
    /// Holds no state. Only the file names of the Excel and IDML paths reach the output, never
    /// their folders.
    /// </summary>
    public static class FontWarningWriter
    {
        public static void Write(
            string outputFolder,
            string sourceExcelPath,
            string outputIdmlPath,
            List<FontWarningItem> warnings)
        {
            // CreateDirectory does nothing if the folder already exists. It must run before both
            // appends, because AppendAllText does not create missing folders.
            Directory.CreateDirectory(outputFolder);

            // The log is written first, so if it throws, the user text is never written.
            WriteDeveloperLog(outputFolder, sourceExcelPath, outputIdmlPath, warnings);
            WriteUserText(outputFolder, sourceExcelPath, outputIdmlPath, warnings);
        }

        private static void WriteDeveloperLog(
            string outputFolder,
            string sourceExcelPath,
            string outputIdmlPath,
            List<FontWarningItem> warnings)
        {
            // The name is fixed and independent of the UI language, so every export into the same
            // folder adds to one log.
            string path =
                Path.Combine(
                    outputFolder,
                    "FontExport_Warning.log");

            StringBuilder sb = new StringBuilder();

            sb.AppendLine("===== Font Export Warning =====");
            sb.AppendLine();
            sb.AppendLine("ExcelFile=" + Path.GetFileName(sourceExcelPath));
            sb.AppendLine("OutputIdml=" + Path.GetFileName(outputIdmlPath));
            sb.AppendLine();

            // Style values are written raw here, while the user text maps them through the style
            // helpers. An empty list still writes the header block with the two file names.
            foreach (var warning in warnings)
            {
                sb.AppendLine("ExcelFontName=" + warning.ExcelFontName);
                sb.AppendLine("ExcelFontStyle=" + warning.ExcelFontStyle);
                sb.AppendLine();
                sb.AppendLine("IdmlFontName=" + warning.IdmlFontName);
                sb.AppendLine("IdmlFontStyle=" + warning.IdmlFontStyle);
                sb.AppendLine();
                sb.AppendLine("Reason=" + warning.Reason);
                sb.AppendLine("----------------------------------------");
            }

            // AppendAllText creates the file when it is missing and otherwise adds after the
            // existing content.
            File.AppendAllText(
                path,
                sb.ToString(),
                Encoding.UTF8);
        }

        private static void WriteUserText(
            string outputFolder,
            string sourceExcelPath,
            string outputIdmlPath,
            List<FontWarningItem> warnings)
        {
            // Any language other than English falls to the Japanese branch, which picks both the
            // file name and the report text.
            bool isEnglish =
                App.LanguageManager.CurrentLanguage == AppLanguage.English;

            // Because the file name depends on the language, switching languages between exports
            // sends later reports to a separate file.
            string fileName =
                isEnglish
                ? "Font Conversion Results.txt"
                : "フォント変換結果.txt";

            string path =
                Path.Combine(
                    outputFolder,
                    fileName);

            StringBuilder sb = new StringBuilder();

            if (isEnglish)
            {
                WriteEnglishUserText(
                    sb,
                    sourceExcelPath,
                    outputIdmlPath,
                    warnings);
            }
            else
            {
                WriteJapaneseUserText(
                    sb,
                    sourceExcelPath,
                    outputIdmlPath,
                    warnings);
            }

            File.AppendAllText(
                path,
                sb.ToString(),
                Encoding.UTF8);
        }

        /// <summary>
        /// Builds the Japanese report in three parts. A header gives the two file names and the
        /// warning count. One block per warning shows the Excel and IDML font with styles mapped by
        /// ToJapaneseStyleName. A closing note says the IDML was still created. The result line in
        /// each block is fixed text and never reads warning.Reason.
        /// </summary>
        private static void WriteJapaneseUserText(
            StringBuilder sb,
            string sourceExcelPath,
            string outputIdmlPath,
            List<FontWarningItem> warnings)
        {
            sb.AppendLine("ETIC フォント変換結果");
            sb.AppendLine();
            sb.AppendLine("以下のフォントは、InDesignで開いた際に置換される可能性があります。");
            sb.AppendLine();

            sb.AppendLine("Excelファイル："
                + Path.GetFileName(sourceExcelPath));

            sb.AppendLine("IDMLファイル："
                + Path.GetFileName(outputIdmlPath));

            sb.AppendLine();

            // The count is the list length and includes duplicate entries, so three warnings print
            // 3 followed by the counter suffix.
            sb.AppendLine("警告件数："
                + warnings.Count.ToString()
                + "件");

            sb.AppendLine();

            foreach (var warning in warnings)
            {
                sb.AppendLine("----------------------------------------");
                sb.AppendLine();

                sb.AppendLine("Excelで使用されていたフォント");
                sb.AppendLine("  フォント名：" +
                    warning.ExcelFontName);
                sb.AppendLine("  スタイル：" +
                    ToJapaneseStyleName(
                        warning.ExcelFontStyle));
                sb.AppendLine();

                sb.AppendLine("IDMLへ書き出したフォント");
                sb.AppendLine("  フォント名：" +
                    warning.IdmlFontName);
                sb.AppendLine("  スタイル：" +
                    ToJapaneseStyleName(
                        warning.IdmlFontStyle));
                sb.AppendLine();

                sb.AppendLine("結果");
                sb.AppendLine("  × Windows上で、このフォント名とスタイルの組み合わせが見つかりませんでした。");
                sb.AppendLine();

                sb.AppendLine("対処方法");
                sb.AppendLine("  ・ETICのフォント設定で、別のフォントへ変更してください。");
                sb.AppendLine("  ・または、対象フォントをWindowsへインストールしてください。");
                sb.AppendLine();
            }

            sb.AppendLine("========================================");
            sb.AppendLine();
            sb.AppendLine("IDML自体は作成されています。");
            sb.AppendLine("ただし、InDesignで開いた際にフォントが置換される可能性があります。");
        }

        /// <summary>
        /// English counterpart with the same layout. Styles pass through ToEnglishStyleName, and
        /// Reason is again not shown.
        /// </summary>
        private static void WriteEnglishUserText(
            StringBuilder sb,
            string sourceExcelPath,
            string outputIdmlPath,
            List<FontWarningItem> warnings)
        {
            sb.AppendLine("ETIC Font Conversion Results");
            sb.AppendLine();
            sb.AppendLine("The following fonts may be substituted when the IDML file is opened in InDesign.");
            sb.AppendLine();

            sb.AppendLine("Excel file: "
                + Path.GetFileName(sourceExcelPath));

            sb.AppendLine("IDML file: "
                + Path.GetFileName(outputIdmlPath));

            sb.AppendLine();

            sb.AppendLine("Warnings: "
                + warnings.Count.ToString());

            sb.AppendLine();

            foreach (var warning in warnings)
            {
                sb.AppendLine("----------------------------------------");
                sb.AppendLine();

                sb.AppendLine("Font used in Excel");
                sb.AppendLine("  Font name: " +
                    warning.ExcelFontName);
                sb.AppendLine("  Style: " +
                    ToEnglishStyleName(
                        warning.ExcelFontStyle));
                sb.AppendLine();

                sb.AppendLine("Font written to IDML");
                sb.AppendLine("  Font name: " +
                    warning.IdmlFontName);
                sb.AppendLine("  Style: " +
                    ToEnglishStyleName(
                        warning.IdmlFontStyle));
                sb.AppendLine();

                sb.AppendLine("Result");
                sb.AppendLine("  X This font name and style combination could not be found in Windows.");
                sb.AppendLine();

                sb.AppendLine("How to resolve");
                sb.AppendLine("  - Select a different font in the ETIC font settings.");
                sb.AppendLine("  - Or install the required font in Windows.");
                sb.AppendLine();
            }

            sb.AppendLine("========================================");
            sb.AppendLine();
            sb.AppendLine("The IDML file has still been created.");
            sb.AppendLine("However, the font may be substituted when the file is opened in InDesign.");
        }

        /// <summary>
        /// Maps a style to its Japanese display name. Null, empty or whitespace count as regular.
        /// The input is trimmed, then matched exactly and case-sensitively against the English
        /// names or the codes B, I, BI and S. Unmatched values come back as given, untrimmed: "
        /// Bold " trims to Bold and is converted, while "bold" is returned unchanged.
        /// </summary>
        private static string ToJapaneseStyleName(string? style)
        {
            if (string.IsNullOrWhiteSpace(style))
                return "標準";

            switch (style.Trim())
            {
                case "Regular":
                    return "標準";

                case "Bold":
                    return "太字";

                case "Italic":
                    return "斜体";

                case "Bold Italic":
                    return "太字 斜体";

                case "B":
                    return "太字";

                case "I":
                    return "斜体";

                case "BI":
                    return "太字 斜体";

                case "S":
                    return "標準";

                default:
                    return style;
            }
        }

        /// <summary>
        /// Maps into English from the Japanese names and the same codes. English names such as
        /// "Bold" have no case of their own and leave through the default untouched, so " Bold "
        /// keeps its spaces while "B" becomes Bold.
        /// </summary>
        private static string ToEnglishStyleName(string? style)
        {
            if (string.IsNullOrWhiteSpace(style))
                return "Regular";

            switch (style.Trim())
            {
                case "標準":
                    return "Regular";

                case "太字":
                    return "Bold";

                case "斜体":
                    return "Italic";

                case "太字 斜体":
                    return "Bold Italic";

                case "B":
                    return "Bold";

                case "I":
                    return "Italic";

                case "BI":
                    return "Bold Italic";

                case "S":
                    return "Regular";

                default:
                    return style;
            }
        }
    }
}
