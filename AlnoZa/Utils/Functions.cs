using System.Diagnostics;
using System.Media;

namespace AlnoZa.Utils
{
    public static class Functions
    {
        public enum FinishSound
        {
            Success,
            Stopped
        }

        // The program that shuts the machine down.
        public static string ShutdownCommand = "shutdown";

        public static void PlayFinishSound(FinishSound sound)
        {
            (sound == FinishSound.Success ? SystemSounds.Asterisk : SystemSounds.Hand).Play();
        }

        /// <summary>
        /// Shuts the machine down (powerOff) or restarts it.
        /// </summary>
        public static void Shoot(bool force, bool powerOff)
        {
            Process.Start(ShutdownCommand, (powerOff ? "-h" : "-r") + " now");
        }
    }
}
