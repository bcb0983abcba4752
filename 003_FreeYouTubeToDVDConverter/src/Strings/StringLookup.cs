// Stand-in for the protection's string lookup (see the README's "Stand-ins" section).

namespace Strings
{
    /// <summary>The protection's string lookup: gives the number's own digits, and holds no text.</summary>
    internal static class StringLookup
    {
        internal static string Get(int id)
        {
            return id.ToString();
        }
    }
}
