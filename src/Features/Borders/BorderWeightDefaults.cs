// 罫線太さ（重さ）プリセットの一元定義。

namespace WpfApp1.Features.Borders
{
    public static class BorderWeightDefaults
    {
        /// <summary>
        /// Maps a weight level and a unit to a preset thickness by looking up the level first and
        /// then the unit; for example, Medium in Point gives 1.0. The point presets double at each
        /// step: 0.25, 0.5, 1.0 and 2.0. An unknown level, or an unknown unit at any level, gives
        /// 0.25.
        /// </summary>
        public static double GetValue(BorderWeightLevel weight, Common.LengthUnit unit)
        {
            return weight switch
            {
                BorderWeightLevel.Hairline => unit switch
                {
                    Common.LengthUnit.Millimeter => 0.10,
                    Common.LengthUnit.Inch => 0.004,
                    Common.LengthUnit.Point => 0.25,
                    _ => 0.25
                },
                BorderWeightLevel.Thin => unit switch
                {
                    Common.LengthUnit.Millimeter => 0.25,
                    Common.LengthUnit.Inch => 0.010,
                    Common.LengthUnit.Point => 0.5,
                    _ => 0.25
                },
                BorderWeightLevel.Medium => unit switch
                {
                    Common.LengthUnit.Millimeter => 0.50,
                    Common.LengthUnit.Inch => 0.020,
                    Common.LengthUnit.Point => 1.0,
                    _ => 0.25
                },
                BorderWeightLevel.Thick => unit switch
                {
                    Common.LengthUnit.Millimeter => 1.00,
                    Common.LengthUnit.Inch => 0.040,
                    Common.LengthUnit.Point => 2.0,
                    _ => 0.25
                },
                _ => 0.25
            };
        }

        /// <summary>
        /// The match is exact and case-sensitive: only "Hairline", "Medium" and "Thick" pick their
        /// own level. Anything else, including "Thin", "thick", an empty string or null, falls to
        /// Thin.
        /// </summary>
        public static BorderWeightLevel FromWeightKey(string weightKey)
        {
            return weightKey switch
            {
                "Hairline" => BorderWeightLevel.Hairline,
                "Medium" => BorderWeightLevel.Medium,
                "Thick" => BorderWeightLevel.Thick,
                _ => BorderWeightLevel.Thin
            };
        }
    }
}
