// Stand-in for the QrCode.Net library's WPF renderer (Gma.QrCodeNet, not served).
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Gma.QrCodeNet.Encoding.Windows.Render
{
    /// <summary>Width of the blank border around the code, in modules.</summary>
    public enum QuietZoneModules
    {
        Zero = 0,
        Two = 2,
        Four = 4
    }

    public enum ImageFormatEnum
    {
        JPEG,
        PNG
    }

    /// <summary>
    /// How large the rendered modules and quiet zone are.
    /// </summary>
    public interface ISizeCalculation
    {
        /// <summary>Side of one module, in pixels.</summary>
        int ModuleSize { get; }

        QuietZoneModules QuietZone { get; }
    }

    /// <summary>
    /// Every module is drawn with the same number of pixels.
    /// </summary>
    public class FixedModuleSize : ISizeCalculation
    {
        public FixedModuleSize(int moduleSize, QuietZoneModules quietZoneModules)
        {
            if (moduleSize < 1)
            {
                throw new ArgumentOutOfRangeException("moduleSize");
            }
            ModuleSize = moduleSize;
            QuietZone = quietZoneModules;
        }

        public int ModuleSize { get; private set; }

        public QuietZoneModules QuietZone { get; private set; }
    }

    /// <summary>
    /// Draws a BitMatrix into a WriteableBitmap and encodes it as an image.
    /// </summary>
    public class WriteableBitmapRenderer
    {
        private readonly ISizeCalculation m_sizeCalculation;
        private readonly Color m_darkColor;
        private readonly Color m_lightColor;

        public WriteableBitmapRenderer(ISizeCalculation iSize, Color darkColor, Color lightColor)
        {
            if (iSize == null)
            {
                throw new ArgumentNullException("iSize");
            }
            m_sizeCalculation = iSize;
            m_darkColor = darkColor;
            m_lightColor = lightColor;
        }

        /// <summary>
        /// Writes the image to the stream and leaves the stream at position 0.
        /// </summary>
        public void WriteToStream(BitMatrix matrix, ImageFormatEnum imageFormat, Stream stream)
        {
            int moduleSize = m_sizeCalculation.ModuleSize;
            int quietZone = (int)m_sizeCalculation.QuietZone;
            int side = (matrix.Width + 2 * quietZone) * moduleSize;

            int dark = ToBgr32(m_darkColor);
            int light = ToBgr32(m_lightColor);
            int[] pixels = new int[side * side];
            for (int py = 0; py < side; py++)
            {
                int y = py / moduleSize - quietZone;
                for (int px = 0; px < side; px++)
                {
                    int x = px / moduleSize - quietZone;
                    bool isDark = x >= 0 && y >= 0 && x < matrix.Width && y < matrix.Width && matrix[x, y];
                    pixels[py * side + px] = isDark ? dark : light;
                }
            }

            WriteableBitmap bitmap = new WriteableBitmap(side, side, 96, 96, PixelFormats.Bgr32, null);
            bitmap.WritePixels(new Int32Rect(0, 0, side, side), pixels, side * 4, 0);

            BitmapEncoder encoder;
            if (imageFormat == ImageFormatEnum.PNG)
            {
                encoder = new PngBitmapEncoder();
            }
            else
            {
                encoder = new JpegBitmapEncoder();
            }
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(stream);
            stream.Position = 0;
        }

        private static int ToBgr32(Color color)
        {
            return (color.R << 16) | (color.G << 8) | color.B;
        }
    }
}
