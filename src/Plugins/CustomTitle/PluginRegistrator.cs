/*
 * Builds a custom-title document retriever, backed by a jump-list recent-file retriever, and
 * registers it as the IDocumentRetreiver service. At construction it moves a mapping file from an
 * older place in the settings folder and writes a default mapping file if none exists. It then
 * keeps the jump-list retriever's enabled flag in step with the app settings. Dispose ends the
 * settings subscription and disposes the title retriever.
 */
using System;
using System.IO;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle
{
    [Plugin]
    public class PluginRegistrator : IDisposable
    {
        private readonly CustomTitleRetreiver _customTitleRetreiver;
        private readonly JumpListRecentFileRetriever _jumpListRecentFileRetriever;
        private readonly IDisposable _observeDisposable;

        public PluginRegistrator(GlobalAppSettings appSettings, IServiceRegistry serviceRegistry, PluginContext pluginContext)
        {
            // One snapshot supplies both the settings folder for the paths and the values for the
            // first ApplyAppSettings call.
            IGlobalAppSettingsSnapshot settings = appSettings.CreateSnapshot(null, false);
            _jumpListRecentFileRetriever = new JumpListRecentFileRetriever(Path.Combine(pluginContext.DataFolder, "JumpLists"));
            _customTitleRetreiver = new CustomTitleRetreiver(settings.SettingsFolder, pluginContext.DataFolder, _jumpListRecentFileRetriever);
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(_customTitleRetreiver);
            MigrateMappingFile(Path.Combine(settings.SettingsFolder, "<unreadable>"), _customTitleRetreiver.MappingFilePath);
            CreateDefaultMappingFile(_customTitleRetreiver.MappingFilePath);
            // register listener for config changes
            _observeDisposable = appSettings.SafeSubscribe(ApplyAppSettings);
            // Applies the current values here, so the flag is set from construction whenever the
            // subscription first fires.
            ApplyAppSettings(settings);
        }

        private void ApplyAppSettings(IGlobalAppSettingsSnapshot appSettings)
        {
            bool? trackJumpList = appSettings.Get<bool?>("trackJumpList");
            // A missing or null setting gives false, so jump-list tracking stays off unless
            // trackJumpList is true.
            bool enabled = trackJumpList.GetValueOrDefault();
            _jumpListRecentFileRetriever.SetEnabled(enabled);
        }

        /// <summary>
        /// Keeps user edits. An old file that still holds the defaults is deleted. Otherwise it
        /// replaces a new file only if that file holds the defaults, or it is copied when no new
        /// file exists. A customized new file wins, and the old file is left in place.
        /// </summary>
        private void MigrateMappingFile(string oldPath, string newPath)
        {
            try
            {
                if (!File.Exists(oldPath))
                {
                    return;
                }
                // The strings must match exactly, so any difference, even whitespace, counts as
                // customized.
                if (string.Equals(File.ReadAllText(oldPath), CustomTitleRetreiver.DefaultMappings))
                {
                    File.Delete(oldPath);
                    return;
                }
                if (File.Exists(newPath))
                {
                    if (string.Equals(File.ReadAllText(newPath), CustomTitleRetreiver.DefaultMappings))
                    {
                        // The delete comes first because File.Copy without overwrite throws when
                        // the destination exists.
                        File.Delete(newPath);
                        File.Copy(oldPath, newPath);
                    }
                }
                else
                {
                    EnsureDirectoryExists(newPath);
                    File.Copy(oldPath, newPath);
                }
            }
            catch (Exception ex)
            {
                // log exception, don't fail
                Trace.Error(ex);
            }
        }

        /// <summary>
        /// Runs after the migration, so defaults are written only when no file was moved in.
        /// </summary>
        private void CreateDefaultMappingFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    return;
                }
                EnsureDirectoryExists(path);
                File.WriteAllText(path, CustomTitleRetreiver.DefaultMappings);
                Trace.Info("<unreadable>", path);
            }
            catch (Exception ex)
            {
                // log exception, don't fail
                Trace.Error(ex);
            }
        }

        private static void EnsureDirectoryExists(string path)
        {
            string directory = Path.GetDirectoryName(path);
            // GetDirectoryName returns null for a root path. CreateDirectory also creates any
            // missing parent folders.
            if (directory != null && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        public void Dispose()
        {
            // Unsubscribes first, so no settings change calls ApplyAppSettings while or after the
            // retriever is disposed.
            _observeDisposable?.Dispose();
            _customTitleRetreiver.Dispose();
        }
    }
}
