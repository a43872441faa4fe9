// Stand-in for the host client: the global application settings, read from settings.json in
// the settings folder (a JSON object of name and value). Plain, not the real host.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public partial class GlobalAppSettings
    {
        public GlobalAppSettings(string settingsFolder)
        {
            SettingsFolder = settingsFolder;
            var path = Path.Combine(settingsFolder, "settings.json");
            Values = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        public string SettingsFolder { get; }

        public JObject Values { get; }

        public T Get<T>(string name) => Values.TryGetValue(name, out var token) ? token.ToObject<T>() : default;
    }
}
