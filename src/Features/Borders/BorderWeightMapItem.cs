// 罫線太さの線種別ルール 1 行分。

namespace WpfApp1.Features.Borders
{
    public class BorderWeightMapItem
    {
        /// <summary>
        /// Mm is a plain double that starts at 0, while SourceValue is nullable, so only
        /// SourceValue can tell an absent value apart from zero.
        /// </summary>
        public double Mm { get; set; }
        /// <summary>
        /// New rows start as 実線 in mm, and their key strings start empty.
        /// </summary>
        public string LineType { get; set; } = "実線";
        public string Unit { get; set; } = "mm";
        public string ExcelBorderKey { get; set; } = "";
        public string LineStyleKey { get; set; } = "";
        public string WeightKey { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public double? SourceValue { get; set; }
        public string SourceUnit { get; set; } = "";
        public string DisplayUnit { get; set; } = "";
    }
}
