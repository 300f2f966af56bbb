/*
 * Mutable record of one scanned font's source, display names, English family name, and Win32
 * family and face names. Every string defaults to empty rather than null.
 */
namespace WpfApp1.Features.Fonts
{
    public sealed class ScannedFontInfo
    {
        public string Source { get; set; } =
            string.Empty;

        public string DisplayFamilyName { get; set; } =
            string.Empty;

        public string DisplayStyleName { get; set; } =
            string.Empty;

        public string EnglishFamilyName { get; set; } =
            string.Empty;

        public string Win32FamilyName { get; set; } =
            string.Empty;

        public string Win32FaceName { get; set; } =
            string.Empty;
    }
}
