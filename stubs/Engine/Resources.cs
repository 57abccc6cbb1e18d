/*
 * Stands in for the Unity engine's Resources: Load reads the Resources folder (the
 * GAME_RESOURCES_PATH setting, by default the Resources folder beside Game.sln). A .json or .txt
 * file loads as a TextAsset, a .png or .jpg as a Texture2D (or a Sprite over the whole of it); a
 * missing file gives null, as in Unity. FindObjectsOfTypeAll finds the live objects of the scenes.
 */
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly string[] textExtensions = { ".json", ".txt" };
        private static readonly string[] imageExtensions = { ".png", ".jpg" };

        public static Object Load(string path)
        {
            return Load<Object>(path);
        }

        public static T Load<T>(string path) where T : Object
        {
            string folder = Folder();
            if (typeof(T).IsAssignableFrom(typeof(TextAsset)))
            {
                string file = textExtensions.Select(e => Path.Combine(folder, path + e)).FirstOrDefault(File.Exists);
                if (file != null)
                    return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } as T;
            }
            string image = imageExtensions.Select(e => Path.Combine(folder, path + e)).FirstOrDefault(File.Exists);
            if (image == null)
                return null;
            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = Path.GetFileName(path) };
            if (!ImageConversion.LoadImage(texture, File.ReadAllBytes(image), false))
                return null;
            if (typeof(T) == typeof(Sprite))
                return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) as T;
            return texture as T;
        }

        /// <summary>Every live object of that type, inactive ones included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return PlayerLoop.AllGameObjects().SelectMany(g => g.components.Cast<Object>().Prepend(g)).OfType<T>().Where(o => !o.destroyed).ToArray();
        }

        internal static string Folder()
        {
            string folder = Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH");
            if (!string.IsNullOrEmpty(folder))
                return folder;
            for (DirectoryInfo directory = new DirectoryInfo(AppContext.BaseDirectory); directory != null; directory = directory.Parent)
            {
                if (File.Exists(Path.Combine(directory.FullName, "Game.sln")))
                    return Path.Combine(directory.FullName, "Resources");
            }
            return "Resources";
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }
}
