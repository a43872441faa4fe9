using System;

/// <summary>
/// The plug-ins' string accessor. The strings are hidden in the shipped build and are not
/// decoded here, so every lookup stops with the id it was asked for.
/// </summary>
internal static class StringTable
{
    public static string GetString(int id)
    {
        throw new NotSupportedException($"String {id} is hidden in the shipped build and is not decoded here.");
    }
}
