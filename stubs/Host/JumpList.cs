// Stand-in for the jump-list reader package (not served): reads an application's jump list
// from a plain file. The format is this stand-in's own (see README): UTF-8 text, one entry's
// path a line, most recent first; blank lines are skipped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JumpList.Automatic
{
    /// <summary>One application's jump list: the paths of its recent files, most recent first.</summary>
    public class AutomaticDestination
    {
        private AutomaticDestination(IReadOnlyList<string> paths)
        {
            Paths = paths;
        }

        public IReadOnlyList<string> Paths { get; }

        public static AutomaticDestination Load(string path) =>
            new AutomaticDestination(File.ReadAllLines(path)
                .Select(line => line.Trim())
                .Where(line => line.Length > 0)
                .ToArray());
    }
}
