/*
 * Whether table rows keep an exact height or grow from a minimum.
 */
namespace WpfApp1.Features.Common;

public enum RowHeightMode
{
    Exact,
    Minimum
}
