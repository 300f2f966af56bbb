/*
 * Keeps a list of installed typefaces with their display, English and Win32 names, plus normalized
 * copies of those names. It answers which styles a font offers and whether a given font name and
 * style exist. Load fills the list from WPF's SystemFontFamilies at construction and on Reload,
 * and ReplaceItems fills it from scanned font data instead. Lookups compare names through
 * Normalize, so differences in case, character width, spaces and dashes do not matter. The public
 * constructor and the lazily created shared Instance are separate objects, each with its own
 * Items.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
namespace WpfApp1.Features.Fonts;

public class FontCatalog
{
    /// <summary>
    /// The catalog is created on the first read of Instance, and the same one is returned after
    /// that; Lazy's default mode makes that creation thread-safe.
    /// </summary>
    private static readonly Lazy<FontCatalog> _instance =
        new(() => new FontCatalog());

    public static FontCatalog Instance => _instance.Value;
    /// <summary>
    /// Load and ReplaceItems clear and refill this same list instead of swapping in a new one, so
    /// anyone holding a reference sees the new contents.
    /// </summary>
    public List<FontCatalogItem> Items { get; }
        = new();
    public FontCatalog()
    {
        Load();
    }

    public void Reload()
    {
        Load();
    }

    private void Load()
    {
        Items.Clear();

        foreach (var family in
            System.Windows.Media.Fonts.SystemFontFamilies)
        {
            // When a typeface of a family throws, the typefaces read before it stay and the rest of
            // the family drops out of the catalog silently.
            try
            {
                foreach (var typeface in family.GetTypefaces())
                {
                    // Typefaces whose glyph data WPF cannot open are skipped.
                    if (!typeface
                        .TryGetGlyphTypeface(
                            out GlyphTypeface glyph))
                    {
                        continue;
                    }

                    // Display names try ja-JP, then ja, then en-US, then the family Source, and a
                    // missing style name becomes an empty string. Win32 names try en-US before
                    // ja-JP. So a family with only an en-US name gets that name as both its
                    // display and English name.
                    var info = new FontCatalogItem
                    {
                        Source = family.Source,

                        DisplayFamilyName =
                            GetName(
                                glyph.FamilyNames,
                                "ja-JP") ??
                            GetName(
                                glyph.FamilyNames,
                                "ja") ??
                            GetName(
                                glyph.FamilyNames,
                                "en-US") ??
                            family.Source,

                        DisplayStyleName =
                            GetName(
                                glyph.FaceNames,
                                "ja-JP") ??
                            GetName(
                                glyph.FaceNames,
                                "ja") ??
                            GetName(
                                glyph.FaceNames,
                                "en-US") ??
                            "",

                        EnglishFamilyName =
                            GetName(
                                glyph.FamilyNames,
                                "en-US") ??
                            family.Source,

                        Win32FamilyName =
                            GetName(
                                glyph.Win32FamilyNames,
                                "en-US") ??
                            GetName(
                                glyph.Win32FamilyNames,
                                "ja-JP") ??
                            family.Source,

                        Win32FaceName =
                            GetName(
                                glyph.Win32FaceNames,
                                "en-US") ??
                            GetName(
                                glyph.Win32FaceNames,
                                "ja-JP") ??
                            ""
                    };

                    // The family and face names are normalized once here, so queries compare
                    // against stored values.
                    info.NormalizedDisplayFamilyName =
                        Normalize(
                            info.DisplayFamilyName);
                    info.NormalizedEnglishFamilyName =
                        Normalize(
                            info.EnglishFamilyName);
                    info.NormalizedWin32FamilyName =
                        Normalize(
                            info.Win32FamilyName);
                    info.NormalizedWin32FaceName =
                        Normalize(
                            info.Win32FaceName);

                    Items.Add(info);
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Only an exact culture match counts, so a name stored under en-GB is not found for en-US. A
    /// miss returns null, which lets the caller's ?? chain move on to the next culture.
    /// </summary>
    private static string? GetName(
        IDictionary<CultureInfo, string> names,
        string cultureName)
    {
        var culture =
            CultureInfo.GetCultureInfo(cultureName);

        if (names.TryGetValue(
            culture,
            out string? value))
        {
            return value;
        }

        return null;
    }

    /// <summary>
    /// Blank input gives an empty string. Otherwise NFKC folds full-width and other compatibility
    /// forms, the text is lowercased with invariant rules, and spaces, the ideographic space and
    /// the listed hyphens and dashes are removed. For example, "Sans Serif-Bold" becomes
    /// "sansserifbold".
    /// </summary>
    public static string Normalize(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "";
        return
            value
                .Normalize(
                    NormalizationForm.FormKC)
                .ToLowerInvariant()
                .Replace(" ", "")
                .Replace("　", "")
                .Replace("-", "")
                .Replace("‐", "")
                .Replace("-", "")
                .Replace("–", "")
                .Replace("—", "");
    }

    /// <summary>
    /// A blank name gives an empty list. Items match on the normalized display or English family
    /// name or their Source; the Win32 family name is not checked here, though ExistsFontStyle
    /// checks it.
    /// </summary>
    public List<string> GetAvailableStyles(
    string fontName)
    {
        if (string.IsNullOrWhiteSpace(fontName))
            return new List<string>();

        string normalizedFontName =
            Normalize(fontName);

        // A 標準 display style becomes the Win32 face name, or Regular if that is blank. Any other
        // non-blank display style is kept as is, and a blank one falls back to the Win32 face
        // name. Names still blank after this are dropped, and the rest are de-duplicated ignoring
        // case and sorted.
        return Items
            // InDesignでは PostScriptName / Font Postscript Name を
            // 表示している可能性があるため、
            // DisplayFamilyName だけでなく各種名称も対象にする
            .Where(x =>
                x.NormalizedDisplayFamilyName == normalizedFontName ||
                x.NormalizedEnglishFamilyName == normalizedFontName ||
                Normalize(x.Source) == normalizedFontName)
            .Select(x =>
                // InDesignの Appearance は英語表記になることがあるため
                // "標準" は使わない
                // Windows.Media 側では "Regular" として扱われるケースが多い
                string.Equals(
                    x.DisplayStyleName,
                    "標準",
                    StringComparison.OrdinalIgnoreCase)
                    ? !string.IsNullOrWhiteSpace(
                        x.Win32FaceName)
                        ? x.Win32FaceName
                        : "Regular"
                    : !string.IsNullOrWhiteSpace(
                        x.DisplayStyleName)
                        ? x.DisplayStyleName
                        : x.Win32FaceName)
            .Where(x =>
                !string.IsNullOrWhiteSpace(x))
            .Distinct(
                StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x)
            .ToList();
    }

    /// <summary>
    /// An item matches only if its name fits by display, English or Win32 family name or Source,
    /// and its style fits by display style or Win32 face name, all compared after Normalize. The
    /// name and style can come from different naming schemes.
    /// </summary>
    public bool ExistsFontStyle(
        string fontName,
        string fontStyle)
    {
        string name =
            Normalize(fontName);

        string style =
            Normalize(fontStyle);

        return Items.Any(x =>
            (
                x.NormalizedDisplayFamilyName == name ||
                x.NormalizedEnglishFamilyName == name ||
                x.NormalizedWin32FamilyName == name ||
                Normalize(x.Source) == name
            )
            &&
            (
                // Appearance表示名
                Normalize(x.DisplayStyleName) == style ||

                // Windows名
                Normalize(x.Win32FaceName) == style
            ));
    }

        /// <summary>
        /// Passing null throws before Items is cleared, so the old list is kept. The normalized
        /// fields are filled the same way Load fills them.
        /// </summary>
        public void ReplaceItems(
        IEnumerable<ScannedFontInfo> scannedFonts)
    {
        ArgumentNullException.ThrowIfNull(scannedFonts);

        Items.Clear();
        foreach (var item in scannedFonts)
        {
            Items.Add(
                new FontCatalogItem
                {
                    Source = item.Source,
                    DisplayFamilyName = item.DisplayFamilyName,
                    DisplayStyleName = item.DisplayStyleName,
                    EnglishFamilyName = item.EnglishFamilyName,
                    Win32FamilyName = item.Win32FamilyName,
                    Win32FaceName = item.Win32FaceName,
                    NormalizedDisplayFamilyName =
                        Normalize(item.DisplayFamilyName),
                    NormalizedEnglishFamilyName =
                        Normalize(item.EnglishFamilyName),
                    NormalizedWin32FamilyName =
                        Normalize(item.Win32FamilyName),
                    NormalizedWin32FaceName =
                        Normalize(item.Win32FaceName)
                });
        }
    }
}

/// <summary>
/// Holds one typeface: its names as read, and their Normalized copies, which FontCatalog sets
/// through Normalize and compares against in lookups.
/// </summary>
public class FontCatalogItem
{
    public string Source { get; set; } = "";
    public string DisplayFamilyName { get; set; } = "";
    public string DisplayStyleName { get; set; } = "";
    public string EnglishFamilyName { get; set; } = "";
    public string Win32FamilyName { get; set; } = "";
    public string Win32FaceName { get; set; } = "";
    public string NormalizedDisplayFamilyName { get; set; } = "";
    public string NormalizedEnglishFamilyName { get; set; } = "";
    public string NormalizedWin32FamilyName { get; set; } = "";
    public string NormalizedWin32FaceName { get; set; } = "";
}
