/*
 * Finds a QR code in an RGBA pixel array with ZXing in stages. It flattens transparency onto
 * white, decodes the RGB bytes and can retry on an inverted copy. Last, it tries centered crops
 * that are resampled, contrast-stretched and padded. Decode is the only entry point: it keeps the
 * pixels in pixelBuffer for the crop fallback and drops that reference when it returns. Byte
 * buffers live on the instance and are reused across calls, so one instance should serve one
 * Decode at a time. With rejectMultiple set, finding more than one code is an error, and the
 * buffers are wiped afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using ZXing;
using ZXing.Common;

public sealed class QrImageDecoder
{
    /// <summary>
    /// Crop sides as fractions of the shorter image side, tried largest first.
    /// </summary>
    private static readonly float[] SkyMavisFallbackCropScales = { 1f, 0.8f, 0.6f };
    /// <summary>
    /// Each crop is resampled to 808 pixels square and framed by 96 white pixels per side, so ZXing
    /// sees a 1000 by 1000 image.
    /// </summary>
    private const int SkyMavisFallbackImageSize = 808;
    private const int SkyMavisFallbackBorderSize = 96;

    private readonly BarcodeReaderGeneric barcodeReader;
    /// <summary>
    /// Set only while Decode runs. GetLuminance reads source pixels from it during the fallback.
    /// </summary>
    private Color32[] pixelBuffer;
    /// <summary>
    /// Three bytes per pixel, reallocated only when the image size changes.
    /// </summary>
    private byte[] rgbBuffer;
    private byte[] fallbackLuminanceBuffer;
    private byte[] fallbackRgbBuffer;

    public QrImageDecoder()
    {
        // AutoRotate is off and only QR_CODE is searched. TryInverted lets single decodes also try
        // inverted luminance.
        barcodeReader = new BarcodeReaderGeneric
        {
            AutoRotate = false,
            TryInverted = true,
            Options = new DecodingOptions
            {
                TryHarder = true,
                PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE }
            }
        };
    }

    public Result Decode(Color32[] pixels, int width, int height, bool rejectMultiple = false)
    {
        // The product is computed as a long so a huge width times height cannot wrap around and
        // pass the length test.
        if (pixels == null || width <= 0 || height <= 0 || (long)width * height != pixels.Length)
            throw new ArgumentException("Invalid QR image dimensions.");

        pixelBuffer = pixels;
        // checked turns an overflow of the three-byte count into an OverflowException instead of a
        // short buffer.
        int byteCount = checked(width * height * 3);

        if (rgbBuffer == null || rgbBuffer.Length != byteCount)
            rgbBuffer = new byte[byteCount];

        try
        {
            int srcIndex = 0;
            int dstIndex = 0;

            // Composite transparency onto white.
            while (srcIndex < pixels.Length)
            {
                Color32 pixel = pixels[srcIndex++];
                // Alpha blend against white per channel: r 0 with alpha 128 gives (0 +
                // 255*127)/255 = 127. Alpha 0 gives 255, and alpha 255 keeps r unchanged.
                rgbBuffer[dstIndex++] = (byte)((pixel.r * pixel.a + 255 * (255 - pixel.a)) / 255);
                rgbBuffer[dstIndex++] = (byte)((pixel.g * pixel.a + 255 * (255 - pixel.a)) / 255);
                rgbBuffer[dstIndex++] = (byte)((pixel.b * pixel.a + 255 * (255 - pixel.a)) / 255);
            }

            // Without rejectMultiple this is a single Decode on the composited image.
            Result result = DecodeRgb(rgbBuffer, width, height, rejectMultiple);
            if (result != null)
                return result;

            // Some QR codes are white modules on a dark background, so retry on the inverted image.
            if (rejectMultiple)
            {
                // The inversion overwrites rgbBuffer in place. The fallback below reads
                // pixelBuffer, so it still sees the original pixels.
                for (int i = 0; i < rgbBuffer.Length; i++)
                    rgbBuffer[i] = (byte)(255 - rgbBuffer[i]);

                result = DecodeRgb(rgbBuffer, width, height, true);
                if (result != null)
                    return result;
            }

            // Reached when every earlier attempt returned null, with or without rejectMultiple.
            return DecodeWithSkyMavisFallback(width, height, rejectMultiple);
        }
        finally
        {
            // Dropping the reference leaves the pixels with the caller, even when decoding throws.
            pixelBuffer = null;

            if (rejectMultiple)
            {
                // Zeroing keeps decoded image bytes from lingering in the reused buffers. Without
                // rejectMultiple the buffers are left as they are.
                Array.Clear(rgbBuffer, 0, rgbBuffer.Length);

                if (fallbackLuminanceBuffer != null)
                    Array.Clear(fallbackLuminanceBuffer, 0, fallbackLuminanceBuffer.Length);

                if (fallbackRgbBuffer != null)
                    Array.Clear(fallbackRgbBuffer, 0, fallbackRgbBuffer.Length);
            }
        }
    }

    private Result DecodeRgb(byte[] rgb, int width, int height, bool rejectMultiple)
    {
        if (rejectMultiple)
        {
            // If DecodeMultiple finds exactly one code, that code is returned, and more than one
            // throws. If it finds none, the same bytes go to a plain Decode.
            Result[] results = barcodeReader.DecodeMultiple(rgb, width, height, RGBLuminanceSource.BitmapFormat.RGB24);

            // Multiple Login QR codes are ambiguous for JWT use. Require one clear payload.
            if (results != null && results.Length > 1)
                throw new InvalidDataException("More than one QR code was found. Crop the image to one Login QR.");

            if (results != null && results.Length == 1)
                return results[0];
        }

        return barcodeReader.Decode(rgb, width, height, RGBLuminanceSource.BitmapFormat.RGB24);
    }

    private Result DecodeWithSkyMavisFallback(int sourceWidth, int sourceHeight, bool rejectMultiple)
    {
        // Guards calls made outside Decode, where pixelBuffer is null.
        if (pixelBuffer == null || pixelBuffer.Length == 0)
            return null;

        // Retry progressively tighter square crops around the image center.
        for (int i = 0; i < SkyMavisFallbackCropScales.Length; i++)
        {
            Result result = DecodePreprocessedCrop(sourceWidth, sourceHeight, SkyMavisFallbackCropScales[i], rejectMultiple);
            if (result != null)
                return result;
        }

        return null;
    }

    private Result DecodePreprocessedCrop(int sourceWidth, int sourceHeight, float cropScale, bool rejectMultiple)
    {
        // Example for a 1080 by 1920 image at scale 0.8: size is floor(864.0) = 864, and the crop
        // starts at x 108 and y 528.
        int size = Mathf.FloorToInt(Mathf.Min(sourceWidth, sourceHeight) * cropScale);
        if (size <= 0)
            return null;

        // Pick a centered square crop, resample it to a fixed size (bicubic), stretch
        // the grayscale contrast between its min and max, and pad it with a white border.
        int cropX = Mathf.Max(0, (sourceWidth - size) / 2);
        int cropY = Mathf.Max(0, (sourceHeight - size) / 2);
        int imageSize = SkyMavisFallbackImageSize;
        int borderSize = SkyMavisFallbackBorderSize;
        // The output is 808 + 2 * 96 = 1000 pixels square, or 3,000,000 RGB bytes. These sizes are
        // fixed, so both buffers are allocated once and reused.
        int outputSize = imageSize + borderSize * 2;
        int luminanceCount = imageSize * imageSize;
        int outputByteCount = outputSize * outputSize * 3;

        if (fallbackLuminanceBuffer == null || fallbackLuminanceBuffer.Length != luminanceCount)
            fallbackLuminanceBuffer = new byte[luminanceCount];

        if (fallbackRgbBuffer == null || fallbackRgbBuffer.Length != outputByteCount)
            fallbackRgbBuffer = new byte[outputByteCount];

        // Tracked during sampling for the contrast stretch that follows.
        int min = 255;
        int max = 0;

        // Sample at output pixel centers.
        for (int y = 0; y < imageSize; y++)
        {
            // Maps the centre of output row y into source coordinates. For the 864 crop above, row
            // 0 samples source y 528 + 0.5*864/808 - 0.5, about 528.03.
            float sourceY = cropY + (y + 0.5f) * size / imageSize - 0.5f;

            for (int x = 0; x < imageSize; x++)
            {
                float sourceX = cropX + (x + 0.5f) * size / imageSize - 0.5f;
                // Clamped because bicubic weights can overshoot below 0 or above 255 near sharp
                // edges.
                int luminance = Mathf.Clamp(Mathf.RoundToInt(SampleBicubicLuminance(sourceX, sourceY, sourceWidth, sourceHeight)), 0, 255);

                fallbackLuminanceBuffer[y * imageSize + x] = (byte)luminance;
                min = Math.Min(min, luminance);
                max = Math.Max(max, luminance);
            }
        }

        // Fills everything white first so the border needs no separate pass.
        for (int i = 0; i < fallbackRgbBuffer.Length; i++)
            fallbackRgbBuffer[i] = 255;

        // Example: min 40 and max 200 give a range of 160, and a value of 100 becomes
        // round(60*255/160) = 96. A range of 8 or less leaves values unchanged.
        int range = max - min;

        for (int dy = 0; dy < imageSize; dy++)
        {
            for (int dx = 0; dx < imageSize; dx++)
            {
                int luminance = fallbackLuminanceBuffer[dy * imageSize + dx];

                // Near-uniform crops would amplify noise without real data, so skip
                // the stretch below this range.
                if (range > 8)
                    luminance = Mathf.Clamp(Mathf.RoundToInt((luminance - min) * 255f / range), 0, 255);

                // Offset by the border on both axes inside the 1000-wide output row.
                int outputIndex = ((dy + borderSize) * outputSize + (dx + borderSize)) * 3;
                byte value = (byte)luminance;
                fallbackRgbBuffer[outputIndex] = value;
                fallbackRgbBuffer[outputIndex + 1] = value;
                fallbackRgbBuffer[outputIndex + 2] = value;
            }
        }

        // Gray goes into all three channels so the crop uses the same RGB24 path as the full
        // image.
        return DecodeRgb(fallbackRgbBuffer, outputSize, outputSize, rejectMultiple);
    }

    // Bicubic interpolation over the luminance of the four surrounding pixels on each axis.
    private float SampleBicubicLuminance(float x, float y, int width, int height)
    {
        // FloorToInt rounds coordinates just below zero down to -1, and the edge clamp in
        // SampleBicubicRow handles them.
        int ix = Mathf.FloorToInt(x);
        int iy = Mathf.FloorToInt(y);
        float tx = x - ix;
        float ty = y - iy;
        // Interpolates four rows horizontally at tx, then blends those four results vertically at
        // ty.
        float row0 = SampleBicubicRow(ix, iy - 1, tx, width, height);
        float row1 = SampleBicubicRow(ix, iy, tx, width, height);
        float row2 = SampleBicubicRow(ix, iy + 1, tx, width, height);
        float row3 = SampleBicubicRow(ix, iy + 2, tx, width, height);

        return CubicInterpolate(row0, row1, row2, row3, ty);
    }

    private float SampleBicubicRow(int ix, int y, float tx, int width, int height)
    {
        // Indices outside the image are clamped to the nearest edge pixel, which repeats the
        // border.
        float p0 = GetLuminance(Clamp(ix - 1, 0, width - 1), Clamp(y, 0, height - 1), width);
        float p1 = GetLuminance(Clamp(ix, 0, width - 1), Clamp(y, 0, height - 1), width);
        float p2 = GetLuminance(Clamp(ix + 1, 0, width - 1), Clamp(y, 0, height - 1), width);
        float p3 = GetLuminance(Clamp(ix + 2, 0, width - 1), Clamp(y, 0, height - 1), width);

        return CubicInterpolate(p0, p1, p2, p3, tx);
    }

    private float GetLuminance(int x, int y, int width)
    {
        Color32 pixel = pixelBuffer[y * width + x];

        // Rec. 601 luma weights. Alpha is ignored here, unlike the composited path in Decode.
        return 0.299f * pixel.r + 0.587f * pixel.g + 0.114f * pixel.b;
    }

    private static float CubicInterpolate(float p0, float p1, float p2, float p3, float t)
    {
        // Catmull-Rom cubic through p1 and p2: t 0 returns p1 and t 1 returns p2, while p0 and p3
        // shape the slopes.
        float a = -0.5f * p0 + 1.5f * p1 - 1.5f * p2 + 0.5f * p3;
        float b = p0 - 2.5f * p1 + 2.0f * p2 - 0.5f * p3;
        float c = -0.5f * p0 + 0.5f * p2;

        return ((a * t + b) * t + c) * t + p1;
    }

    private static int Clamp(int value, int min, int max)
    {
        return value < min ? min : (value > max ? max : value);
    }
}
