/*
 * Raises Changed when one file changes, appears, disappears or is renamed, or when its directory
 * is renamed to or from its place while holding the file. Start calls Stop first, then puts two
 * FileSystemWatchers on the file's grandparent directory: one filtered to the file name, one for
 * any rename below it. The lock covers Start, Stop and file-change handling.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Plugins.CustomTitle;

public class CustomTitleFileWatcher
{
    private readonly object syncRoot = new object();

    private FileSystemWatcher fileWatcher;

    private FileSystemWatcher directoryWatcher;

    private readonly string path;

    private readonly string fileName;

    private readonly string directoryName;

    private readonly string parentDirectoryName;

    /// <summary>
    /// Starts with an empty handler so RaiseChanged can invoke the event without a null check.
    /// </summary>
    public event EventHandler Changed = delegate
    {
    };

    /// <summary>
    /// For C:\a\b\title.txt this gives fileName title.txt, directoryName C:\a\b and
    /// parentDirectoryName C:\a, the root both watchers use.
    /// </summary>
    public CustomTitleFileWatcher(string path)
    {
        this.path = path;
        fileName = Path.GetFileName(path);
        directoryName = Path.GetDirectoryName(path);
        parentDirectoryName = Path.GetDirectoryName(directoryName);
    }

    public void Start()
    {
        lock (syncRoot)
        {
            try
            {
                Stop();
                fileWatcher = new FileSystemWatcher(parentDirectoryName, fileName);
                fileWatcher.Changed += OnFileChanged;
                fileWatcher.Created += OnFileChanged;
                fileWatcher.Deleted += OnFileChanged;
                fileWatcher.Renamed += OnRenamed;
                // Watching from the parent with subdirectories included still sees the file name
                // inside directoryName; OnFileChanged then keeps only events whose full path
                // matches.
                fileWatcher.IncludeSubdirectories = true;
                fileWatcher.EnableRaisingEvents = true;
                directoryWatcher = new FileSystemWatcher(parentDirectoryName);
                directoryWatcher.Renamed += OnRenamed;
                directoryWatcher.IncludeSubdirectories = true;
                directoryWatcher.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                // Setup failures, such as a missing directory, are only traced and not passed to
                // the caller.
                Trace.WriteLine(ex);
            }
        }
    }

    public void Stop()
    {
        lock (syncRoot)
        {
            if (fileWatcher != null)
            {
                fileWatcher.EnableRaisingEvents = false;
                fileWatcher.Changed -= OnFileChanged;
                fileWatcher.Created -= OnFileChanged;
                fileWatcher.Deleted -= OnFileChanged;
                fileWatcher.Renamed -= OnRenamed;
                fileWatcher.Dispose();
                fileWatcher = null;
            }
            if (directoryWatcher != null)
            {
                directoryWatcher.EnableRaisingEvents = false;
                directoryWatcher.Renamed -= OnRenamed;
                directoryWatcher.Dispose();
                directoryWatcher = null;
            }
        }
    }

    private void OnFileChanged(object sender, FileSystemEventArgs e)
    {
        lock (syncRoot)
        {
            // A null fileWatcher means Stop has run, so late events are dropped; the path match
            // ignores case.
            if (fileWatcher != null && string.Compare(e.FullPath, path, StringComparison.OrdinalIgnoreCase) == 0)
            {
                RaiseChanged();
            }
        }
    }

    private void OnRenamed(object sender, RenamedEventArgs e)
    {
        // The directory was moved away from directoryName and the file exists under the new
        // directory name.
        if (string.Compare(e.OldFullPath, directoryName, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, fileName)))
        {
            RaiseChanged();
            return;
        }
        if (string.Compare(e.FullPath, directoryName, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, fileName)))
        {
            RaiseChanged();
            return;
        }
        // Fires when the file is renamed away, and when another file takes its name.
        if (string.Compare(e.OldFullPath, path, StringComparison.OrdinalIgnoreCase) == 0
            || string.Compare(e.FullPath, path, StringComparison.OrdinalIgnoreCase) == 0)
        {
            RaiseChanged();
        }
    }

    private void RaiseChanged()
    {
        Changed(this, EventArgs.Empty);
    }
}
