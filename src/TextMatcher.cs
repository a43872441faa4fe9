/*
 * Tests whether a string contains string-table entry 8794, ignoring case ordinally.
 */
using System;

internal static class TextMatcher
{
    public static bool ContainsMarker(string value)
    {
        return value.Contains(StringTable.GetString(8794), StringComparison.OrdinalIgnoreCase);
    }
}
