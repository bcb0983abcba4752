using System.Diagnostics;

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

        /// <summary>
        /// A short high tone for success, a low one for a stop, played by the player program.
        /// </summary>
        public static void PlayFinishSound(FinishSound sound)
        {
            string tone = "sine=frequency=" + (sound == FinishSound.Success ? 880 : 220) + ":duration=0.3";
            try
            {
                Process.Start(new ProcessStartInfo(VideoUtils.AudioFilePlayer.PlayerCommand, "-nodisp -autoexit -loglevel quiet -f lavfi " + tone) { UseShellExecute = false });
            }
            catch (System.ComponentModel.Win32Exception)
            {
            }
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
