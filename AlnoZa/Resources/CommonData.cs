/*
 * Supplies localized UI strings from the assembly's CommonMessages resources. Each property passes
 * its own name as the resource key through the compiler-filled caller name. Adding a string
 * therefore means adding a property and a resource entry with the same name. The lookup runs on
 * every read using the current UI culture, so a value read after that culture changes comes in the
 * new language.
 */
using System.Resources;
using System.Runtime.CompilerServices;

namespace AlnoZa.Resources
{
    public static class ResFileData
    {
        // Base name of the common messages in this assembly.
        public const string CommonMessageResource = "AlnoZa.Resources.CommonMessages";
    }

    /// <summary>
    /// The messages that the applications share, in the user's language.
    /// </summary>
    public static class CommonData
    {
        /// <summary>
        /// Created once and shared by all properties; ResourceManager caches the resource sets it
        /// loads for each culture.
        /// </summary>
        private static readonly ResourceManager resources = new ResourceManager(ResFileData.CommonMessageResource, typeof(CommonData).Assembly);

        /// <summary>
        /// The compiler fills in name with the calling property's name, so CommonData.Tags looks up
        /// the key "Tags". Lookup falls back through parent cultures to the neutral resources, and
        /// a key found nowhere gives null.
        /// </summary>
        private static string Get([CallerMemberName] string name = null)
        {
            return resources.GetString(name);
        }

        /// <summary>
        /// Each property name is also its resource key, so renaming a property breaks its lookup
        /// unless the resource entry is renamed too.
        /// </summary>
        public static string Information { get { return Get(); } }
        public static string Warning { get { return Get(); } }
        public static string FailedToLoadPresets { get { return Get(); } }
        public static string FileIsFailed { get { return Get(); } }
        public static string ConversionProgress { get { return Get(); } }
        public static string ConversionCompleteSuccessful { get { return Get(); } }
        public static string SomeFilesWereNotProcessed { get { return Get(); } }
        public static string ConversionFailed { get { return Get(); } }
        public static string ConversionError { get { return Get(); } }
        public static string ProcessStopped { get { return Get(); } }
        public static string CancelProcess { get { return Get(); } }
        public static string FilesNotOpened { get { return Get(); } }
        public static string Play { get { return Get(); } }
        public static string Stop { get { return Get(); } }
        public static string Close { get { return Get(); } }
        public static string OpenOutputFolder { get { return Get(); } }
        public static string InProgress { get { return Get(); } }
        public static string UpdateCheckFailed { get { return Get(); } }
        public static string NewVersionAvailable { get { return Get(); } }
        public static string NoNewVersion { get { return Get(); } }
        public static string OK { get { return Get(); } }
        public static string Cancel { get { return Get(); } }
        public static string Options { get { return Get(); } }
        public static string Language { get { return Get(); } }
        public static string Theme { get { return Get(); } }
        public static string ShutdownWhenDone { get { return Get(); } }
        public static string SaveITunesPlaylist { get { return Get(); } }
        public static string CheckForUpdates { get { return Get(); } }
        public static string Tags { get { return Get(); } }
        public static string TagTitle { get { return Get(); } }
        public static string TagArtist { get { return Get(); } }
        public static string TagAlbum { get { return Get(); } }
        public static string TagYear { get { return Get(); } }
        public static string TagTrack { get { return Get(); } }
        public static string TagGenre { get { return Get(); } }
        public static string TagComment { get { return Get(); } }
        public static string NameFormat { get { return Get(); } }
        public static string Example { get { return Get(); } }
        public static string Presets { get { return Get(); } }
        public static string NewPreset { get { return Get(); } }
        public static string DeletePreset { get { return Get(); } }
        public static string ProgramFailed { get { return Get(); } }
        public static string VideoDownloading { get { return Get(); } }
        public static string LinkNotContainVideo { get { return Get(); } }
        public static string NoVideoData { get { return Get(); } }
        public static string NotYouTubeLink { get { return Get(); } }
        public static string CreateFileErrorPartOne { get { return Get(); } }
        public static string CreateFileErrorPartTwo { get { return Get(); } }
        public static string NoConnection { get { return Get(); } }
        public static string DownloadFailedSeeFaq { get { return Get(); } }
        public static string Link { get { return Get(); } }
        public static string Add { get { return Get(); } }
        public static string Remove { get { return Get(); } }
        public static string Browse { get { return Get(); } }
        public static string Quality { get { return Get(); } }
        public static string OutputFolder { get { return Get(); } }
        public static string BurnerMode { get { return Get(); } }
        public static string KeepDownloadedFiles { get { return Get(); } }
        public static string HideOnSuccess { get { return Get(); } }
        public static string MultithreadedDownload { get { return Get(); } }
        /// <summary>
        /// Inside this class the name Convert now means this property rather than System.Convert.
        /// </summary>
        public static string Convert { get { return Get(); } }
    }
}
