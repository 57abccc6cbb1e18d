/*
 * Reads a PNG or JPEG file into RGBA pixels for QR login while bounding the work. The file size is
 * checked first, then width and height are read straight from the header. Only images within the
 * dimension and pixel limits reach Unity's decoder. The decoded size must match the header, and
 * the raw bytes and temporary texture are disposed of before returning.
 */
using System;
using System.IO;
using UnityEngine;

public static class QrLoginImageFile
{
    /// <summary>
    /// 10 MiB file cap.
    /// </summary>
    public const int MaxFileBytes = 10 * 1024 * 1024;
    public const int MaxDimension = 8192;
    /// <summary>
    /// MaxPixels is 16,777,216, so 8192 by 2048 passes but 8192 by 8192 is refused even though each
    /// side is within MaxDimension.
    /// </summary>
    public const long MaxPixels = 16L * 1024L * 1024L;

    public static Color32[] LoadPixels(string path, out int width, out int height)
    {
        byte[] bytes;

        using (FileStream stream = File.OpenRead(path))
        {
            // The length is checked before allocating, so an empty or oversized file never gets a
            // buffer.
            if (stream.Length == 0 || stream.Length > MaxFileBytes)
                throw new InvalidDataException("Choose a PNG or JPEG image smaller than 10 MB.");

            bytes = new byte[stream.Length];
            int offset = 0;

            // Read may return fewer bytes than asked, so this loops until the buffer is full. A
            // zero read before then means the file ended early.
            while (offset < bytes.Length)
            {
                int read = stream.Read(bytes, offset, bytes.Length - offset);
                if (read == 0)
                    throw new InvalidDataException("The image could not be read. Please select it again.");

                offset += read;
            }
        }

        // Header dimensions are checked before LoadImage, so an oversized image is refused without
        // being decoded.
        if (!TryGetDimensions(bytes, out width, out height))
            throw new InvalidDataException("Choose a valid PNG or JPEG screenshot.");

        if (!DimensionsAllowed(width, height))
            throw new InvalidDataException("This image is too large. Crop it around the Login QR and try again.");

        // The initial 2 by 2 size does not matter, because LoadImage resizes the texture to the
        // image.
        Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);

        try
        {
            // Passing false keeps the texture readable for GetPixels32. A decoded size that
            // differs from the header is treated as damage.
            if (!ImageConversion.LoadImage(texture, bytes, false) || texture.width != width || texture.height != height)
                throw new InvalidDataException("The image is damaged or unsupported. Please take a new screenshot.");

            return texture.GetPixels32();
        }
        finally
        {
            // Do not keep raw screenshot bytes or the decoded texture after decoding finishes.
            Array.Clear(bytes, 0, bytes.Length);

            // Destroy is not allowed outside play mode, so the editor path destroys immediately.
            if (Application.isPlaying)
                UnityEngine.Object.Destroy(texture);
            else
                UnityEngine.Object.DestroyImmediate(texture);
        }
    }

    public static bool DimensionsAllowed(int width, int height)
    {
        return width > 0 && height > 0 && width <= MaxDimension && height <= MaxDimension && (long)width * height <= MaxPixels;
    }

    public static bool TryGetDimensions(byte[] bytes, out int width, out int height)
    {
        width = height = 0;
        // 24 bytes is the least that holds the PNG signature, the IHDR length and type, and the
        // width and height.
        if (bytes == null || bytes.Length < 24)
            return false;

        // Read PNG IHDR without loading pixels.
        if (bytes[0] == 137 && bytes[1] == 80 && bytes[2] == 78 && bytes[3] == 71 && bytes[4] == 13 && bytes[5] == 10 && bytes[6] == 26 && bytes[7] == 10
            && Read32(bytes, 8) == 13 && bytes[12] == 73 && bytes[13] == 72 && bytes[14] == 68 && bytes[15] == 82)
        {
            // A value with the top bit set reads as negative and is rejected by the check below.
            width = Read32(bytes, 16);
            height = Read32(bytes, 20);

            return width > 0 && height > 0;
        }

        // Read JPEG SOF dimensions without decoding marker payloads.
        if (bytes[0] != 255 || bytes[1] != 216)
            return false;

        int i = 2;

        while (i + 3 < bytes.Length)
        {
            // Markers can contain fill bytes and should only appear before entropy data.
            while (i < bytes.Length && bytes[i] != 255)
                return false;

            while (i < bytes.Length && bytes[i] == 255)
                i++;

            if (i >= bytes.Length)
                return false;

            int marker = bytes[i++];

            // Either of these markers ends the search with false, since no frame header was found
            // before it.
            if (marker == 217 || marker == 218)
                return false;

            // These markers carry no length field, so scanning moves straight on to the next
            // marker.
            if (marker == 1 || (marker >= 208 && marker <= 215))
                continue;

            if (i + 2 > bytes.Length)
                return false;

            // Big-endian segment length, which counts its own two bytes, so i + length lands on
            // the next marker.
            int length = bytes[i] * 256 + bytes[i + 1];

            if (length < 2 || i + length > bytes.Length)
                return false;

            // For the frame-header markers in this range, the segment holds a precision byte, then
            // height and width as big-endian 16-bit values. A length of at least 8 keeps those
            // bytes inside the segment.
            if (marker >= 192 && marker <= 207 && marker != 196 && marker != 200 && marker != 204)
            {
                if (length < 8)
                    return false;

                height = bytes[i + 3] * 256 + bytes[i + 4];
                width = bytes[i + 5] * 256 + bytes[i + 6];

                return width > 0 && height > 0;
            }

            i += length;
        }

        return false;
    }

    private static int Read32(byte[] bytes, int i)
    {
        // Big-endian 32-bit read with no bounds check, so callers must keep i + 3 inside the
        // array.
        return bytes[i] << 24 | bytes[i + 1] << 16 | bytes[i + 2] << 8 | bytes[i + 3];
    }
}
