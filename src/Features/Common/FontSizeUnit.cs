/*
 * Units a font size can be given in, points or Q.
 */
namespace WpfApp1.Features.Common;

public enum FontSizeUnit
{
    Point,
    Q
}
