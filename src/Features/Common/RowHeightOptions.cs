/*
 * Holds the row height mode, set to Exact unless changed.
 */
namespace WpfApp1.Features.Common;
public class RowHeightOptions
{
    public RowHeightMode Mode { get; set; } = RowHeightMode.Exact;
}
