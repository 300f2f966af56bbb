/*
 * Holds one run of text with bold, italic, underline, strike, script flags, font name and size,
 * and fill colour name.
 */
namespace WpfApp1.Features.Tables
{
    public class CharacterRun
    {
        public string Text = "";

        public bool Bold;
        public bool Italic;
        public bool Underline;
        public bool StrikeThrough;

        public string FontName = "";

        public double FontSize;

        public string FillColorName = "";

        public bool Superscript;
        public bool Subscript;
    }
}
