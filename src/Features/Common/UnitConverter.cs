/*
 * Converts lengths, font sizes and leading between units by going through points. Each Convert
 * overload turns the value into points with ToPt, then into the target unit with FromPt, and
 * returns the value unchanged when both units are equal. There are overloads for the LengthUnit,
 * FontSizeUnit and LeadingUnit enums and for unit strings, and any unit a switch does not list is
 * treated as points. Rounding helpers trim results to two or three decimals.
 */
using System;

namespace WpfApp1.Features.Common;

public static class UnitConverter
{
    /// <summary>
    /// This is about 2.8346 pt per millimetre, so 10 mm converts to about 28.346 pt.
    /// </summary>
    private const double PtPerMm = 72.0 / 25.4;

    private const double PtPerInch = 72.0;

    /// <summary>
    /// Q and H share one factor, so converting between them leaves the value essentially unchanged.
    /// </summary>
    private const double PtPerQ = 0.708661417;
    private const double PtPerH = 0.708661417;

    // =======================
    // mm / pt
    // =======================

    public static double MmToPt(double mm)
    {
        // Goes through the string overload, so it gives the same result as Convert(value, "mm",
        // "pt").
        return Convert(mm, "mm", "pt");
    }

    public static double PtToMm(double pt)
    {
        return Convert(pt, "pt", "mm");
    }

    // =======================
    // 汎用変換
    // =======================

    public static double Convert(
        double value,
        LengthUnit fromUnit,
        LengthUnit toUnit)
    {
        // Equal units return the input untouched, skipping the floating-point round trip through
        // points.
        if (fromUnit == toUnit)
            return value;

        double pt = ToPt(value, fromUnit);

        return FromPt(pt, toUnit);
    }

    public static double Convert(
        double value,
        FontSizeUnit fromUnit,
        FontSizeUnit toUnit)
    {
        if (fromUnit == toUnit)
            return value;

        double pt = ToPt(value, fromUnit);

        return FromPt(pt, toUnit);
    }

    public static double Convert(
        double value,
        LeadingUnit fromUnit,
        LeadingUnit toUnit)
    {
        if (fromUnit == toUnit)
            return value;

        double pt = ToPt(value, fromUnit);

        return FromPt(pt, toUnit);
    }

    // =======================
    // 数値丸め
    // =======================

    public static double Round(double value)
    {
        // Rounds to three decimals with Math.Round's default midpoint rule, which rounds ties to
        // even, unlike RoundForUnit's away-from-zero rule.
        return Math.Round(value, 3);
    }

    // =======================
    // pt換算
    // =======================

    private static double ToPt(double value, LengthUnit unit)
    {
        return unit switch
        {
            LengthUnit.Millimeter =>
                value * PtPerMm,

            LengthUnit.Inch =>
                value * PtPerInch,

            LengthUnit.Point =>
                value,

            _ =>
                value
        };
    }

    private static double FromPt(double value, LengthUnit unit)
    {
        return unit switch
        {
            LengthUnit.Millimeter =>
                value / PtPerMm,

            LengthUnit.Inch =>
                value / PtPerInch,

            LengthUnit.Point =>
                value,

            _ =>
                value
        };
    }
    private static double ToPt(
        double value,
        FontSizeUnit unit)
    {
        // Only Point and Q are listed here; any other FontSizeUnit member passes through as
        // points.
        return unit switch
        {
            FontSizeUnit.Point =>
                value,

            FontSizeUnit.Q =>
                value * PtPerQ,

            _ =>
                value
        };
    }

    private static double FromPt(
        double value,
        FontSizeUnit unit)
    {
        return unit switch
        {
            FontSizeUnit.Point =>
                value,

            FontSizeUnit.Q =>
                value / PtPerQ,

            _ =>
                value
        };
    }

    private static double ToPt(
        double value,
        LeadingUnit unit)
    {
        return unit switch
        {
            LeadingUnit.Point =>
                value,

            LeadingUnit.Q =>
                value * PtPerQ,

            LeadingUnit.H =>
                value * PtPerH,

            LeadingUnit.Millimeter =>
                value * PtPerMm,

            LeadingUnit.Inch =>
                value * PtPerInch,

            _ =>
                value
        };
    }

    private static double FromPt(
        double value,
        LeadingUnit unit)
    {
        return unit switch
        {
            LeadingUnit.Point =>
                value,

            LeadingUnit.Q =>
                value / PtPerQ,

            LeadingUnit.H =>
                value / PtPerH,

            LeadingUnit.Millimeter =>
                value / PtPerMm,

            LeadingUnit.Inch =>
                value / PtPerInch,

            _ =>
                value
        };
    }
    
    private static double ToPt(
        double value,
        string unit)
    {
        // Matching is exact and case-sensitive, so "MM" or "inch" fall to the default arm and
        // count as points.
        return unit switch
        {
            "mm" =>
                value * PtPerMm,

            "in" =>
                value * PtPerInch,

            "Q" =>
                value * PtPerQ,

            "H" =>
                value * PtPerH,

            "pt" =>
                value,

            _ =>
                value
        };
    }

    private static double FromPt(
        double value,
        string unit)
    {
        return unit switch
        {
            "mm" =>
                value / PtPerMm,

            "in" =>
                value / PtPerInch,

            "Q" =>
                value / PtPerQ,

            "H" =>
                value / PtPerH,

            "pt" =>
                value,

            _ =>
                value
        };
    }
    
    
    
    // =======================
    // Convert（単位指定）
    // =======================

    public static double Convert(
        double value,
        string fromUnit,
        string toUnit)
    {
        if (fromUnit == toUnit)
            return value;

        // For example, 10 Q becomes 10 × 0.708661417 ≈ 7.0866 pt, and dividing by 72/25.4 gives
        // about 2.5 mm, which RoundForUnit with "mm" turns into 2.5.
        double pt = ToPt(value, fromUnit);

        return FromPt(pt, toUnit);
    }

    // =======================
    // 単位別に丸め
    // =======================

    public static double RoundForUnit(
        double value,
        string unit)
    {
        // Q and H keep two decimals, and every other unit, known or not, keeps three, with ties
        // rounded away from zero. For example, 12.3456 gives 12.35 for "Q" and 12.346 for "mm".
        return unit switch
        {
            // 印刷・組版向け

            "Q" =>
                Math.Round(
                    value,
                    2,
                    MidpointRounding.AwayFromZero),

            "H" =>
                Math.Round(
                    value,
                    2,
                    MidpointRounding.AwayFromZero),

            "pt" =>
                Math.Round(
                    value,
                    3,
                    MidpointRounding.AwayFromZero),

            // 寸法入力

            "mm" =>
                Math.Round(
                    value,
                    3,
                    MidpointRounding.AwayFromZero),

            "in" =>
                Math.Round(
                    value,
                    3,
                    MidpointRounding.AwayFromZero),

            _ =>
                Math.Round(
                    value,
                    3,
                    MidpointRounding.AwayFromZero)
        };
    }

    /// <summary>
    /// Snaps the value to the nearest multiple of step, then rounds to three decimals. For example,
    /// value 1.26 with step 0.25 gives 5.04 steps, rounded to 5, so the result is 1.25. A step of
    /// zero yields NaN.
    /// </summary>
    private static double RoundToStep(
        double value,
        double step)
    {
        return Math.Round(
            Math.Round(
                value / step,
                0,
                MidpointRounding.AwayFromZero) * step,
            3,
            MidpointRounding.AwayFromZero);
    }
}
