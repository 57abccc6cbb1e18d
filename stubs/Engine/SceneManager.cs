/*
 * Stands in for the Unity engine's scene manager. Scenes are not files here: the host registers a
 * builder for each scene name. LoadScene takes effect at the end of the frame: it destroys what is
 * not kept by DontDestroyOnLoad and runs the builder of the new scene. A live object's scene is
 * valid.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static string pendingScene;

        /// <summary>Registers what builds the scene of that name when it is loaded.</summary>
        public static void RegisterSceneBuilder(string sceneName, Action build)
        {
            builders[sceneName] = build;
        }

        /// <summary>Whether a builder is registered for that scene name.</summary>
        public static bool HasScene(string sceneName)
        {
            return builders.ContainsKey(sceneName);
        }

        public static void LoadScene(string sceneName)
        {
            if (!builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            pendingScene = sceneName;
        }

        internal static bool HasPendingLoad
        {
            get { return pendingScene != null; }
        }

        internal static void LoadPendingScene()
        {
            if (pendingScene == null)
                return;
            string sceneName = pendingScene;
            pendingScene = null;
            PlayerLoop.UnloadScene();
            builders[sceneName]();
        }
    }

    public struct Scene
    {
        private readonly bool valid;

        internal Scene(bool valid)
        {
            this.valid = valid;
        }

        public bool IsValid()
        {
            return valid;
        }
    }
}
