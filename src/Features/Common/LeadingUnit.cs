/*
 * Units for leading, each stored in FontMapManager as a short key.
 */
namespace WpfApp1.Features.Common;

public enum LeadingUnit
{
    Point,
    Q,
    H,
    Millimeter,
    Inch
}
