/*
 * Points the game's settings at temporary places before any test runs, so that no test reads or
 * writes the PlayerPrefs of the machine. The engine stand-in is one per process, so tests run one
 * at a time.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    internal static class TestSettings
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Initialize()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("GAME_PREFS_PATH", Path.Combine(Folder, "PlayerPrefs.json"));
        }
    }
}
