// 罫線種類（線元）の一元定義。

namespace WpfApp1.Features.Borders
{
    public sealed class BorderLineTypeOption
    {
        /// <summary>
        /// Carries the stored key for the line type, while Display is only the label.
        /// </summary>
        public string Value { get; init; } = "";
        public string Display { get; init; } = "";

        /// <summary>
        /// Anything that formats the option as text shows Display, not Value.
        /// </summary>
        public override string ToString() => Display;
    }
}
