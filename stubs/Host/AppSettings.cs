// Stand-in for the host client: the global application settings, read from settings.json in
// the settings folder (a JSON object of name and value). Plain, not the real host.
using System;
using System.Collections.Generic;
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
        private readonly List<Action<IGlobalAppSettingsSnapshot>> subscribers = new List<Action<IGlobalAppSettingsSnapshot>>();

        public GlobalAppSettings(string settingsFolder)
        {
            SettingsFolder = settingsFolder;
            var path = Path.Combine(settingsFolder, "settings.json");
            Values = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        public string SettingsFolder { get; }

        public JObject Values { get; }

        public T Get<T>(string name) => Values.TryGetValue(name, out var token) ? token.ToObject<T>() : default;

        /// <summary>The time of day a day starts at, as "h:m"; null when not set.</summary>
        public SettingValue<string> DefaultDurationThreshold => new SettingValue<string>(Get<string>(nameof(DefaultDurationThreshold)));

        /// <summary>Minutes.</summary>
        public int DefaultTimezoneOffset => Get<int>(nameof(DefaultTimezoneOffset));

        public IGlobalAppSettingsSnapshot CreateSnapshot(string profile, bool includeDefaults) => this;

        public Lazy<IGlobalAppSettingsSnapshot> GetSettings(string profile, bool includeDefaults) => new Lazy<IGlobalAppSettingsSnapshot>(this);

        /// <summary>Calls back on later changes, until the returned subscription is disposed.</summary>
        public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> onChanged)
        {
            lock (subscribers)
                subscribers.Add(onChanged);
            return new Subscription(() => { lock (subscribers) subscribers.Remove(onChanged); });
        }

        private sealed class Subscription : IDisposable
        {
            private readonly Action dispose;

            public Subscription(Action dispose)
            {
                this.dispose = dispose;
            }

            public void Dispose() => dispose();
        }
    }
}
