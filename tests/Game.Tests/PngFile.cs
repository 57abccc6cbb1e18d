/*
 * Writes RGBA pixels, top row first, as a PNG file, so that tests can hand the game a real
 * screenshot, such as one of a QR code made with ZXing's writer.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using ZXing;
using ZXing.QrCode;

namespace Game.Tests
{
    internal static class PngFile
    {
        /// <summary>Writes the bytes to a file of that name in the tests' folder and gives its path.</summary>
        public static string Save(string name, byte[] bytes)
        {
            // The path sits in the tests' folder, and File.WriteAllBytes replaces any file already
            // there with that name.
            string path = Path.Combine(TestSettings.Folder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Renders the text as a QR code through ZXing at the requested 300 by 300 size with a
        /// two-module margin, then packs the pixels into PNG bytes with Encode.
        /// </summary>
        public static byte[] QrCode(string text)
        {
            BarcodeWriterPixelData writer = new BarcodeWriterPixelData
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions { Width = 300, Height = 300, Margin = 2 }
            };
            ZXing.Rendering.PixelData code = writer.Write(text);
            byte[] rgba = new byte[code.Pixels.Length];
            // Encode expects RGBA, so in each four-byte pixel the first and third bytes trade
            // places. Green and alpha stay where they are.
            for (int i = 0; i < rgba.Length; i += 4)
            {
                rgba[i] = code.Pixels[i + 2];
                rgba[i + 1] = code.Pixels[i + 1];
                rgba[i + 2] = code.Pixels[i];
                rgba[i + 3] = code.Pixels[i + 3];
            }
            return Encode(rgba, code.Width, code.Height);
        }

        /// <summary>
        /// Needs at least width * height * 4 bytes, read row by row from the top. The output has
        /// one IHDR, one IDAT and one IEND chunk.
        /// </summary>
        public static byte[] Encode(byte[] rgba, int width, int height)
        {
            MemoryStream raw = new MemoryStream();
            // The stream is left open so that raw can still be read afterwards. Leaving the using
            // block flushes the compressed data into raw before ToArray is called.
            using (ZLibStream zlib = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                for (int y = 0; y < height; y++)
                {
                    // PNG begins every row with a filter-type byte, and 0 means no filter. So a
                    // 300-pixel row becomes 1 + 1200 bytes before compression.
                    zlib.WriteByte(0);
                    zlib.Write(rgba, y * width * 4, width * 4);
                }
            }
            MemoryStream png = new MemoryStream();
            // The fixed eight-byte PNG file signature comes first.
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            // Bit depth 8 and colour type 6 (truecolour with alpha) tell readers there are four
            // bytes per pixel. The remaining three header bytes stay 0 for the standard
            // compression, the standard filtering and no interlacing.
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>
        /// The length covers only the data, while the CRC covers the type together with the data.
        /// For IEND that means a length of 0 and a CRC over just the four type letters.
        /// </summary>
        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            byte[] length = new byte[4];
            WriteBigEndian(length, 0, (uint)data.Length);
            stream.Write(length);
            byte[] typeAndData = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type).CopyTo(typeAndData, 0);
            data.CopyTo(typeAndData, 4);
            stream.Write(typeAndData);
            byte[] crc = new byte[4];
            WriteBigEndian(crc, 0, Crc32(typeAndData));
            stream.Write(crc);
        }

        /// <summary>
        /// This is the bitwise, table-free form of the reflected CRC-32 that PNG requires. The
        /// register starts at all ones and is inverted at the end.
        /// </summary>
        private static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }

        /// <summary>
        /// PNG stores its integers most significant byte first.
        /// </summary>
        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }
}
