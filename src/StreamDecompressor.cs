using System;
using System.IO;

/// <summary>
/// The decompressor the number readers call. The embedded data is hidden in the shipped build
/// and is not decoded here, so it decodes nothing and stops.
/// </summary>
internal static class StreamDecompressor
{
    public static Stream Decompress(Stream stream)
    {
        throw new NotSupportedException("Embedded data is hidden in the shipped build and is not decoded here.");
    }
}
