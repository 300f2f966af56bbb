/*
 * Converts one CMYK colour, given as percentages, to RGB through WPF colour management. It builds
 * a 1x1 Cmyk32 bitmap, tags it with the ICC profile as the source context and converts it to
 * Bgra32 before reading the single pixel back.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WpfApp1.Features.Colors
{
    public static class IccColorConverter
    {
        public static Color ConvertCmykToRgb(double c, double m, double y, double k, string iccPath)
        {
            // The path must exist, and it is used as an absolute Uri, so a relative path cannot be
            // used.
            if (!File.Exists(iccPath))
            {
                throw new FileNotFoundException(App.LanguageManager["Error.IccFileNotFound"], iccPath);
            }

            byte cb = PercentToByte(c);
            byte mb = PercentToByte(m);
            byte yb = PercentToByte(y);
            byte kb = PercentToByte(k);

            var cmykPixels = new byte[] { cb, mb, yb, kb };

            BitmapSource cmykSource = BitmapSource.Create(1, 1, 96, 96,
                PixelFormats.Cmyk32, null, cmykPixels, 4);

            var source = new ColorContext(new Uri(iccPath, UriKind.Absolute));
            var target = new ColorContext(PixelFormats.Bgra32);

            var converted = new ColorConvertedBitmap(cmykSource, source, target, PixelFormats.Bgra32);

            var pixel = new byte[4];
            converted.CopyPixels(pixel, 4, 0);

            // Bgra32 stores blue, green, red and alpha in that order, so index 2 is red; alpha is
            // dropped.
            return Color.FromRgb(pixel[2], pixel[1], pixel[0]);
        }

        private static byte PercentToByte(double value)
        {
            if (value < 0.0) value = 0.0;
            if (value > 100.0) value = 100.0;

            // Values are clamped to 0 to 100 first. For 50, the result is 127.5, which
            // Math.Round's default to-even rounding makes 128.
            return (byte)Math.Round(value / 100.0 * 255.0);
        }
    }
}
