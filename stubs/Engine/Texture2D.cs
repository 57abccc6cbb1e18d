/*
 * Stands in for the Unity engine's textures: RGBA pixels kept bottom row first, as Unity keeps
 * them. ImageConversion.LoadImage decodes PNG and JPEG through StbImageSharp.
 */
using System;
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public class Texture2D : Object
    {
        internal Color32[] pixels;

        /// <summary>
        /// The format and mip-chain arguments are ignored; pixels are always held as Color32.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
        }

        public int width { get; private set; }
        public int height { get; private set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }

        /// <summary>Takes four bytes a pixel, in the texture's order: bottom row first.</summary>
        public void LoadRawTextureData(byte[] data)
        {
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
        }

        /// <summary>
        /// Does nothing here; in Unity, Apply uploads pixel changes to the GPU, while this stub has
        /// only the array in memory.
        /// </summary>
        public void Apply()
        {
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])pixels.Clone();
        }

        internal void Resize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            pixels = new Color32[newWidth * newHeight];
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            tex.Resize(image.Width, image.Height);
            for (int y = 0; y < image.Height; y++)
            {
                int source = (image.Height - 1 - y) * image.Width * 4;
                for (int x = 0; x < image.Width; x++, source += 4)
                    tex.pixels[y * image.Width + x] = new Color32(image.Data[source], image.Data[source + 1], image.Data[source + 2], image.Data[source + 3]);
            }
            return true;
        }
    }
}
