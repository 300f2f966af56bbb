/*
 * Four border weight levels, ordered from the lightest to the heaviest.
 */
namespace WpfApp1.Features.Borders
{
    public enum BorderWeightLevel
    {
        Hairline,
        Thin,
        Medium,
        Thick
    }
}
