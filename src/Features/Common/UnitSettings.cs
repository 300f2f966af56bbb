/*
 * Groups the chosen length, font-size and leading units, with factory methods for the Japanese set
 * (mm, Q, H) and the English set (inch, point, point).
 */
namespace WpfApp1.Features.Common;

public sealed class UnitSettings
{
    /// <summary>
    /// Has no initializer, so a directly constructed instance gets the enum's zero value here.
    /// </summary>
    public LengthUnit LengthUnit { get; set; }

    public FontSizeUnit FontSizeUnit { get; set; } =
        FontSizeUnit.Q;

    public LeadingUnit LeadingUnit { get; set; } =
        LeadingUnit.H;

    public static UnitSettings CreateJapaneseDefault()
    {
        return new UnitSettings
        {
            LengthUnit = LengthUnit.Millimeter,

            FontSizeUnit = FontSizeUnit.Q,

            LeadingUnit = LeadingUnit.H
        };
    }

    public static UnitSettings CreateEnglishDefault()
    {
        return new UnitSettings
        {
            LengthUnit = LengthUnit.Inch,

            FontSizeUnit = FontSizeUnit.Point,

            LeadingUnit = LeadingUnit.Point
        };
    }
}
