// Stand-in for the QrCode.Net library's encoder (Gma.QrCodeNet, not served); the QR module matrix
// comes from the QRCoder package.
using System;
using System.Collections;
using System.Collections.Generic;
using QRCoder;

namespace Gma.QrCodeNet.Encoding
{
    /// <summary>
    /// Encodes text as a QR code (error correction level M).
    /// </summary>
    public class QrEncoder
    {
        // QRCoder's module matrix carries a quiet zone of this many modules on each side.
        private const int QRCoderQuietZone = 4;

        public QrCode Encode(string content)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(content, QRCodeGenerator.ECCLevel.M))
            {
                List<BitArray> rows = data.ModuleMatrix;
                int width = rows.Count - 2 * QRCoderQuietZone;
                bool[,] modules = new bool[width, width];
                for (int y = 0; y < width; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        modules[x, y] = rows[y + QRCoderQuietZone][x + QRCoderQuietZone];
                    }
                }
                return new QrCode(new BitMatrix(modules));
            }
        }
    }

    /// <summary>
    /// An encoded QR code.
    /// </summary>
    public class QrCode
    {
        internal QrCode(BitMatrix matrix)
        {
            Matrix = matrix;
        }

        /// <summary>The modules, without a quiet zone.</summary>
        public BitMatrix Matrix { get; private set; }
    }

    /// <summary>
    /// A square grid of modules; true is dark.
    /// </summary>
    public class BitMatrix
    {
        private readonly bool[,] m_modules;

        internal BitMatrix(bool[,] modules)
        {
            m_modules = modules;
        }

        public int Width
        {
            get { return m_modules.GetLength(0); }
        }

        public bool this[int x, int y]
        {
            get { return m_modules[x, y]; }
        }
    }
}
