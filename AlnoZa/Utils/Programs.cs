namespace AlnoZa.Utils
{
    /// <summary>
    /// The maker's programs: their names, pages and where they register their paths.
    /// </summary>
    public static class Programs
    {
        public enum ID
        {
            FreeDVDVideoBurner
        }

        // Under HKEY_LOCAL_MACHINE: a value a program, named by its ID, holding its path.
        public const string APP_PATHS_REGISTRY_KEY = @"SOFTWARE\AlnoZa\App Paths";
        public const string ProgramsPageUrl = "http://www.alnoza.com/";
        public const string FaqUrl = ProgramsPageUrl + "faq.html";

        /// <summary>"FreeYouTubeToDVDConverter" gives "Free You Tube To DVD Converter".</summary>
        public static string GetHumanName(string programName)
        {
            return System.Text.RegularExpressions.Regex.Replace(programName, "(?<=[a-z])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
        }

        public static string GetProgramPageUrlSubstring(string programName)
        {
            return programName.ToLowerInvariant() + ".html";
        }
    }
}
