namespace FreeVideoToApp.Strings
{
    /// <summary>
    /// Stand-in for the protection's string lookup (see ../shared/DESIGN.md): it gives the
    /// number's own digits, and holds no text.
    /// </summary>
    public static class StringLookup
    {
        public static string Get(int id)
        {
            return id.ToString();
        }
    }
}
