/*
 * Length units; their order matches the size unit list's items.
 */
namespace WpfApp1.Features.Common;

public enum LengthUnit
{
    Millimeter,
    Inch,
    Point
}
