// Stand-in for the protection's start-up call that this program calls (see the README's "Stand-ins" section).

namespace gV5W4A4a03kAE7x6Mm
{
    /// <summary>The protection's start-up call: does nothing.</summary>
    internal static class h
    {
        internal static void phGg3wnzi7yh8()
        {
        }
    }
}
