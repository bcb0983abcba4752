namespace FreeVideoToApp.Strings
{
    /// <summary>
    /// Stand-in for the protection's string lookup (see the README's "Stand-ins" section): it
    /// gives the number's own digits, and holds no text.
    /// </summary>
    public static class StringLookup
    {
        public static string Get(int id)
        {
            return id.ToString();
        }
    }
}
