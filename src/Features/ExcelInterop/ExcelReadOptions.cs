using WpfApp1.Features.Common;

namespace WpfApp1.Features.ExcelInterop;

public class ExcelReadOptions
{
    /// <summary>
    /// 図形と画像の読み込みをスキップするなら true
    /// </summary>
    public bool IgnoreImagesAndGraphics { get; set; } = true;

    /// <summary>
    /// 列の幅と行の高さをスキップするなら true
    /// </summary>
    public bool IgnoreSizeRowAndColumn { get; set; }

    /// <summary>
    /// Unit used when reporting column widths and row heights.
    /// </summary>
    public LengthUnit SizeUnit { get; set; }
}
