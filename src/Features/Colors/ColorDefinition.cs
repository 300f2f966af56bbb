/*
 * Models one colour entry that pairs a fixed RGB value with editable CMYK percentages, and
 * provides brushes for showing both. Setting C, M, Y or K raises PropertyChanged for that channel
 * and for CmykPreviewBrush. Bound previews then re-read the brush, which is rebuilt on every get.
 * Both brushes are marked JsonIgnore, so saved JSON carries only the numbers, Opacity and the
 * read-only Name, and Name is not read back on load.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;
using System.Windows.Media;

namespace WpfApp1.Features.Colors;

public class ColorDefinition
    : INotifyPropertyChanged
{
    private double c;
    private double m;
    private double y;
    private double k;

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged(string name)
    {
        PropertyChanged?.Invoke(
            this,
            new PropertyChangedEventArgs(name));
    }

    public int R { get; set; }
    public int G { get; set; }
    public int B { get; set; }

    public double C
    {
        get => c;
        set
        {
            c = value;

            OnPropertyChanged(nameof(C));
            OnPropertyChanged(
                nameof(CmykPreviewBrush));
        }
    }

    public double M
    {
        get => m;
        set
        {
            m = value;

            OnPropertyChanged(nameof(M));
            OnPropertyChanged(
                nameof(CmykPreviewBrush));
        }
    }

    public double Y
    {
        get => y;
        set
        {
            y = value;

            OnPropertyChanged(nameof(Y));
            OnPropertyChanged(
                nameof(CmykPreviewBrush));
        }
    }

    public double K
    {
        get => k;
        set
        {
            k = value;

            OnPropertyChanged(nameof(K));
            OnPropertyChanged(
                nameof(CmykPreviewBrush));
        }
    }

    public double Opacity { get; set; } = 100;

    /// <summary>
    /// Uses default double formatting for each value, so C=10, M=0, Y=55.5, K=0 gives "C=10 M=0
    /// Y=55.5 K=0".
    /// </summary>
    public string Name
    {
        get
        {
            return
                $"C={C} " +
                $"M={M} " +
                $"Y={Y} " +
                $"K={K}";
        }
    }

    [JsonIgnore]
    public Brush PreviewBrush
    {
        get
        {
            // R, G and B are cast straight to byte, so only values from 0 to 255 map one-to-one
            // onto channel values.
            return new SolidColorBrush(
                Color.FromRgb(
                    (byte)R,
                    (byte)G,
                    (byte)B));
        }
    }

    [JsonIgnore]
    public Brush CmykPreviewBrush
    {
        get
        {
            // Each channel is 255 × (1 − ink/100) × (1 − K/100), truncated by the byte cast. For
            // example, C=50, M=0, Y=100, K=0 gives (127, 255, 0), since 127.5 drops to 127.
            byte r =
                (byte)(
                    255
                    * (1.0 - C / 100.0)
                    * (1.0 - K / 100.0));

            byte g =
                (byte)(
                    255
                    * (1.0 - M / 100.0)
                    * (1.0 - K / 100.0));

            byte b =
                (byte)(
                    255
                    * (1.0 - Y / 100.0)
                    * (1.0 - K / 100.0));

            return new SolidColorBrush(
                Color.FromRgb(
                    r,
                    g,
                    b));
        }
    }
}
