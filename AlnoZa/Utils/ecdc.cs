namespace AlnoZa.Utils
{
    /// <summary>
    /// Stand-in for the protection's decoder of hidden keys (see the README's "Stand-ins" section):
    /// it decodes nothing and hands the text back unchanged.
    /// </summary>
    public static class ecdc
    {
        public static string make(string text, string key, bool encode)
        {
            return text;
        }
    }
}
