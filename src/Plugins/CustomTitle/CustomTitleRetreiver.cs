/*
 * Turns a window caption into a document entry by applying tab-separated rules read from a common
 * rules file and a local rules file. GetDocument runs under one lock. It loads the rules lazily,
 * returns a cached result for the application if one exists, and otherwise tries each rule whose
 * first column equals the process name. A matching rule extracts a match title and a display title
 * from the caption by regex. The match title becomes the document Url, and when a jump-list
 * retriever is present it is also looked up there for a better title. A watcher on the common
 * rules file clears the loaded rules, so the next call rereads both files.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Helper.IO;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Plugins.CustomTitle
{
    [DocumentRetreiver(DocumentCacheOption = default(DocumentCacheOption), CallOrder = 11)]
    public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
    {
        private readonly string m_commonRulesDir;
        private readonly string m_localRulesDir;
        private readonly JumpListRecentFileRetriever m_jumpListRecentFileRetriever;
        private readonly RecentFileCache m_cache;

        // rule files (with FileWatcher)
        private string m_commonRulesFilePath;
        private CustomTitleFileWatcher m_commonRulesFileWatcher;
        private string CommonRulesFilePath
        {
            get
            {
                if (m_commonRulesFilePath == null)
                {
                    // The field is assigned before EnableFileWatcher is called because the watcher
                    // setup reads this property again; with the field still null, that read would
                    // recurse.
                    m_commonRulesFilePath = GetCommonRulesFilePath();
                    EnableFileWatcher();
                }

                return m_commonRulesFilePath;
            }
        }
        public string GetCommonRulesFilePath() => Path.Combine(m_commonRulesDir, StringTable.GetString(33800));

        private string m_localRulesFilePath;
        /// <summary>
        /// The local file gets no watcher of its own, so its contents are reread only when Rules is
        /// reset, either on first use or by a change to the common file.
        /// </summary>
        private string LocalRulesFilePath => m_localRulesFilePath ??= GetLocalRulesFilePath();
        public string GetLocalRulesFilePath() => Path.Combine(m_localRulesDir, StringTable.GetString(34274));

        // The mapping file the plug-in migrates and creates is the local rules file.
        public string MappingFilePath => LocalRulesFilePath;

        // A new mapping file holds no rules.
        public const string DefaultMappings = "";

        // rules info
        private RuleEntry[] m_rules;
        /// <summary>
        /// Common rules come first, so for the same process a common rule is tried before a local
        /// one. RuleEntry does not override equality, so Union removes only identical references
        /// and keeps every parsed rule.
        /// </summary>
        private RuleEntry[] Rules => m_rules ??= LoadRules(CommonRulesFilePath).Union(LoadRules(LocalRulesFilePath)).ToArray();

        /// <summary>
        /// Guards m_rules, the cache and the watcher field, so that a reset from the watcher or
        /// Dispose cannot interleave with a lookup in GetDocument.
        /// </summary>
        private readonly object m_syncRoot = new object();
 
        public CustomTitleRetreiver(string commonRulesDir, string localRulesDir, JumpListRecentFileRetriever jumpListRecentFileRetriever)
        {
            m_commonRulesDir = commonRulesDir;
            m_localRulesDir = localRulesDir;
            m_jumpListRecentFileRetriever = jumpListRecentFileRetriever;

            m_cache = new RecentFileCache();
        }

        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            lock (m_syncRoot)
            {
                if (Rules == null)
                    return null;

                if (m_cache.GetOrClearFromCache(application) is DocumentInfo documentInfo)
                    return documentInfo;

                // The process name must equal the rule's first column, ignoring case. Rules are
                // tried in order, and the first one that yields a non-blank match title wins.
                foreach (var rule in Rules.Where(rule => application.ProcessName.Equals(rule.Pattern, StringComparison.OrdinalIgnoreCase)))
                {
                    string matchTitle = "";
                    string displayTitle = "";
                    Match match;

                    // Here Replacement is the regex and Prefix the substitution format. For
                    // example, caption "a.txt - App" with pattern "(.+) - App" and format "$1"
                    // gives "a.txt". If the pattern doesn't match, the rule is skipped.
                    if (rule.Prefix != null)
                    {
                        if (!TryCustomizeTitle(application.Caption, rule.Replacement, rule.Prefix, out string customTitle))
                            continue;

                        matchTitle = customTitle;
                    }
                    else
                    {
                        // Without a Prefix, the match title is the first capture group whose
                        // trimmed value is not blank. If there is no match or no group, the title
                        // stays empty and the rule is passed over at the blank check below.
                        match = Regex.Match(application.Caption, rule.Replacement);

                        if (match.Success && match.Groups.Count >= 2)
                        {
                            for (int index = 1; index < match.Groups.Count; index++)
                            {
                                matchTitle = match.Groups[index].Value.Trim();
                                if (!string.IsNullOrWhiteSpace(matchTitle)) { break; }
                            }
                        }
                    }

                    // The display title works the same way, with Suffix as the regex and Separator
                    // as the format. A Suffix regex that finds nothing leaves the display title
                    // empty but does not skip the rule.
                    if (rule.Suffix != null)
                    {
                        if (rule.Separator != null)
                        {
                            if (!TryCustomizeTitle(application.Caption, rule.Suffix, rule.Separator, out string customTitle))
                                continue;

                            displayTitle = customTitle;
                        }
                        else
                        {
                            match = Regex.Match(application.Caption, rule.Suffix);

                            if (match.Success && match.Groups.Count >= 2)
                            {
                                for (int index = 1; index < match.Groups.Count; index++)
                                {
                                    displayTitle = match.Groups[index].Value.Trim();
                                    if (!string.IsNullOrWhiteSpace(displayTitle)) { break; }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a Suffix, the same text serves as both Url and Title.
                        displayTitle = matchTitle;
                    }

                    if (!string.IsNullOrWhiteSpace(matchTitle))
                    {
                        if (m_jumpListRecentFileRetriever != null)
                        {
                            // A missing ProcessId is passed as 0.
                            var (jumpListTitle, found) = m_jumpListRecentFileRetriever.FindFile(matchTitle, application.ProcessId.GetValueOrDefault());
                            documentInfo = new DocumentInfo()
                            {
                                Url = matchTitle,
                                Title = jumpListTitle ?? displayTitle,
                                Comment = StringTable.GetString(34150),
                            };

                            // A file not found in the jump list is returned but not cached, so the
                            // lookup is tried again on the next call, until the retries run out.
                            if (found && (jumpListTitle != null || m_cache.CheckJumpListFileRetryExceeded(true)))
                                m_cache.Cache(application, documentInfo);

                            return documentInfo;
                        }
                        else
                        {
                            // Without a jump-list retriever there is nothing to retry, so the
                            // result is always cached.
                            documentInfo = new DocumentInfo()
                            {
                                Url = matchTitle,
                                Title = displayTitle,
                                Comment = StringTable.GetString(34150),
                            };

                            m_cache.Cache(application, documentInfo);
                            return documentInfo;
                        }
                    }
                }

                // No rule for this process produced a non-blank match title.
                return null;
            }
        }

        private bool TryCustomizeTitle(string caption, string pattern, string format, out string customTitle)
        {
            int matchCount = 0;

            // Regex.Replace keeps any caption text the pattern doesn't cover, so only matched
            // segments are rewritten. The counter tells "no match" apart from a replacement that
            // happens to equal the caption.
            customTitle = Regex.Replace(caption, pattern, match =>
            {
                matchCount++;
                return match.Result(format);
            });

            return matchCount != 0;
        }

        public void Dispose()
        {
            lock (m_syncRoot)
            {
                DisableFileWatcher();
            }
        }

        // 規則ファイルのファイル監視 (有効化と更新)
        private void EnableFileWatcher()
        {
            try
            {
                // Calling this again replaces the current watcher instead of adding a second one.
                // Any failure is logged, and the rules still load without a watcher.
                DisableFileWatcher();

                m_commonRulesFileWatcher = new CustomTitleFileWatcher(CommonRulesFilePath);
                m_commonRulesFileWatcher.Changed += ReadFile;

                m_commonRulesFileWatcher.Start();
            }
            catch (Exception ex)
            {
                ApplicationLog.Error(ex);
            }
        }

        // 規則ファイルのファイル監視 (無効化)
        private void DisableFileWatcher()
        {
            var watcher = m_commonRulesFileWatcher;

            if (watcher is null)
                return;

            // The handler is detached before stopping the watcher, so a late change event cannot
            // reset the rules for a watcher being discarded.
            watcher.Changed -= ReadFile;
            watcher.Stop();

            m_commonRulesFileWatcher = null;
        }

        // (ファイル更新時のイベント)
        private void ReadFile(object sender, EventArgs e)
        {
            lock (m_syncRoot)
            {
                // Clearing the array makes the next GetDocument reload both rule files.
                m_rules = null; // リセット
            }
        }

        private static RuleEntry[] LoadRules(string path)
        {
            try
            {
                var text = "";
                if (File.Exists(path))
                    text = File.ReadAllText(path, Schema.Encoding);

                // A missing file gives an empty text and so no rules. Lines must be separated by
                // the platform's newline sequence.
                var lines = text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                return lines
                    .Where(line => !line.StartsWith(StringTable.GetString(33992)) && line.IndexOfAny(new[] { '\t' }) > 0)
                    .Select(line =>
                    {
                        // The filter guarantees at least two columns, so tabs[1] exists. Columns 2
                        // to 4 are optional and become null when absent or blank.
                        var tabs = line.Split('\t', StringSplitOptions.None);

                        return new RuleEntry
                        {
                            Pattern     = tabs[0].Trim(),
                            Replacement = tabs[1].Trim(),
                            Prefix      = FirstNonBlankValue(tabs, 2),
                            Suffix      = FirstNonBlankValue(tabs, 3),
                            Separator   = FirstNonBlankValue(tabs, 4),
                        };
                    }).ToArray();
            }
            catch (Exception ex)
            {
                // Any read or parse error yields no rules from this file, while the other file's
                // rules still load.
                ApplicationLog.Error(ex);
                return new RuleEntry[0];
            }
        }

        /// <summary>
        /// Returns the trimmed value at index i, or null when i is past the end or the value is
        /// null or blank. For example, ["x", "y", "  "] at index 2 gives null.
        /// </summary>
        internal static string FirstNonBlankValue(string[] texts, int i)
        {
            if (texts.Length <= i)
                return null;

            var replacement = texts[i] == null ? null : texts[i].Trim();

            if (replacement == null || string.IsNullOrWhiteSpace(replacement))
                return null;

            return replacement;
        }

        internal class RuleEntry
        {
            public string Pattern { get; set; }
            public string Replacement { get; set; }
            public string Prefix { get; set; }
            public string Suffix { get; set; }
            public string Separator { get; set; }
        }
    }
}
