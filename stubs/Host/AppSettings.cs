// Stand-in for the host client: the global application settings, read from settings.json in
// the settings folder (a JSON object of name and value). Plain, not the real host.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        string SettingsFolder { get; }

        T Get<T>(string name);
    }

    public class SettingValue<T>
    {
        public SettingValue(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    /// <summary>The settings; a snapshot is the settings themselves, since nothing changes them here.</summary>
    public partial class GlobalAppSettings : IGlobalAppSettingsSnapshot
    {
        public GlobalAppSettings(string settingsFolder)
        {
            SettingsFolder = settingsFolder;
            var path = Path.Combine(settingsFolder, "settings.json");
            Values = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        public string SettingsFolder { get; }

        private JObject Values { get; }

        public T Get<T>(string name) => Values.TryGetValue(name, out var token) ? token.ToObject<T>() : default;

        /// <summary>The time of day a day starts at, as "h:m"; null when not set.</summary>
        public SettingValue<string> DefaultDurationThreshold => new SettingValue<string>(Get<string>(nameof(DefaultDurationThreshold)));

        /// <summary>Minutes.</summary>
        public int DefaultTimezoneOffset => Get<int>(nameof(DefaultTimezoneOffset));

        public IGlobalAppSettingsSnapshot CreateSnapshot(string profile, bool includeDefaults) => this;

        public Lazy<IGlobalAppSettingsSnapshot> GetSettings(string profile, bool includeDefaults) => new Lazy<IGlobalAppSettingsSnapshot>(this);

        /// <summary>
        /// Hands back a subscription that does nothing: nothing changes the settings here, so no
        /// subscriber is kept or called back.
        /// </summary>
        public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> onChanged) => new Subscription();

        private sealed class Subscription : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
