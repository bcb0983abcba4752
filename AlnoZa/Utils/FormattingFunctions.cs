/*
 * Recognizes yes and no words in strings, trimmed and compared case-insensitively. Null counts as
 * empty, and text matching neither list, such as "maybe" or "", makes both methods return false.
 */
using System;

namespace AlnoZa.Utils
{
    public static class FormattingFunctions
    {
        public static bool IsTrueValue(string value)
        {
            value = (value ?? "").Trim();
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("yes", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsFalseValue(string value)
        {
            value = (value ?? "").Trim();
            return value == "0" || value.Equals("false", StringComparison.OrdinalIgnoreCase) || value.Equals("no", StringComparison.OrdinalIgnoreCase);
        }
    }
}
