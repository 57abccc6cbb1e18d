/*
 * Reading a login QR from an image file: QrLoginImageFile loads the pixels and QrImageDecoder
 * finds the code, as the login step joins them.
 */
using System.IO;
using UnityEngine;
using Xunit;
using ZXing;
using ZXing.QrCode;

namespace Game.Tests
{
    public class QrLoginTests
    {
        private const string Token = "eyJhbGciOiJIUzI1NiJ9.eyJzdWIiOiJ3YWxsZXQtMSJ9.c2lnbmF0dXJl";

        [Fact]
        public void DecodesTheTokenFromAPngScreenshot()
        {
            BarcodeWriterPixelData writer = new BarcodeWriterPixelData
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions { Width = 300, Height = 300, Margin = 2 }
            };
            ZXing.Rendering.PixelData code = writer.Write(Token);
            byte[] rgba = new byte[code.Pixels.Length];
            for (int i = 0; i < rgba.Length; i += 4)
            {
                rgba[i] = code.Pixels[i + 2];
                rgba[i + 1] = code.Pixels[i + 1];
                rgba[i + 2] = code.Pixels[i];
                rgba[i + 3] = code.Pixels[i + 3];
            }
            string path = Write("login.png", PngFile.Encode(rgba, code.Width, code.Height));

            Color32[] pixels = QrLoginImageFile.LoadPixels(path, out int width, out int height);
            Result result = new QrImageDecoder().Decode(pixels, width, height, true);

            Assert.Equal(300, width);
            Assert.Equal(Token, result.Text);
        }

        [Fact]
        public void RefusesAFileThatIsNotAnImage()
        {
            string path = Write("notes.png", System.Text.Encoding.ASCII.GetBytes("this is a text file, not a screenshot"));

            InvalidDataException error = Assert.Throws<InvalidDataException>(() => QrLoginImageFile.LoadPixels(path, out _, out _));

            Assert.Equal("Choose a valid PNG or JPEG screenshot.", error.Message);
        }

        [Fact]
        public void RefusesAnImageWhoseHeaderIsPastTheSizeLimits()
        {
            byte[] header = PngFile.Encode(new byte[4], 1, 1);
            header[16 + 2] = 0x23;
            header[20 + 2] = 0x23;
            string path = Write("huge.png", header);

            InvalidDataException error = Assert.Throws<InvalidDataException>(() => QrLoginImageFile.LoadPixels(path, out _, out _));

            Assert.Equal("This image is too large. Crop it around the Login QR and try again.", error.Message);
        }

        private static string Write(string name, byte[] bytes)
        {
            string path = Path.Combine(TestSettings.Folder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }
    }
}
