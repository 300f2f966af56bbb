/*
 * Holds a resolved IDML font style, defaulting to Regular, plus a skew angle.
 */
namespace WpfApp1.Features.Fonts
{
    public sealed class IdmlFontStyleResolution
    {
        public string FontStyle { get; init; } = "Regular";

        public double SkewAngle { get; init; }
    }
}
