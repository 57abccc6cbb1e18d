/*
 * Reading a login QR from an image file: QrLoginImageFile loads the pixels and QrImageDecoder
 * finds the code, as the login step joins them.
 */
using System.IO;
using UnityEngine;
using Xunit;
using ZXing;

namespace Game.Tests
{
    public class QrLoginTests
    {
        private const string Token = "eyJhbGciOiJIUzI1NiJ9.eyJzdWIiOiJ3YWxsZXQtMSJ9.c2lnbmF0dXJl";

        [Fact]
        public void DecodesTheTokenFromAPngScreenshot()
        {
            string path = PngFile.Save("login.png", PngFile.QrCode(Token));

            Color32[] pixels = QrLoginImageFile.LoadPixels(path, out int width, out int height);
            Result result = new QrImageDecoder().Decode(pixels, width, height, true);

            Assert.Equal(300, width);
            Assert.Equal(Token, result.Text);
        }

        [Fact]
        public void RefusesAFileThatIsNotAnImage()
        {
            string path = PngFile.Save("notes.png", System.Text.Encoding.ASCII.GetBytes("this is a text file, not a screenshot"));

            InvalidDataException error = Assert.Throws<InvalidDataException>(() => QrLoginImageFile.LoadPixels(path, out _, out _));

            Assert.Equal("Choose a valid PNG or JPEG screenshot.", error.Message);
        }

        [Fact]
        public void RefusesAnImageWhoseHeaderIsPastTheSizeLimits()
        {
            byte[] header = PngFile.Encode(new byte[4], 1, 1);
            header[16 + 2] = 0x23;
            header[20 + 2] = 0x23;
            string path = PngFile.Save("huge.png", header);

            InvalidDataException error = Assert.Throws<InvalidDataException>(() => QrLoginImageFile.LoadPixels(path, out _, out _));

            Assert.Equal("This image is too large. Crop it around the Login QR and try again.", error.Message);
        }
    }
}
