/*
 * Stands in for the MasterAudio plug-in: playing a sound writes its name to the console.
 */
using System;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio
    {
        public static void PlaySoundAndForget(string sType, float volumePercentage = 1f)
        {
            Console.WriteLine("[sound] " + sType);
        }
    }
}
