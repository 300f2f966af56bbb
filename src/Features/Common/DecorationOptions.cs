/*
 * Two flags, false by default, for ignoring underline and strike-through.
 */
namespace WpfApp1.Features.Common;
public class DecorationOptions
{
    public bool IgnoreUnderline { get; set; }
    public bool IgnoreStrikeThrough { get; set; }
}
