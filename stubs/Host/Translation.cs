// Stand-in for the host client: translation. The host's translations are not here, so a key
// translates to itself. Plain, not the real host.
namespace Finkit.ManicTime.Plugins
{
    public interface ITranslator
    {
        string Translate(string key);
        string GetString(string key);
    }

    public class Translator : ITranslator
    {
        public string Translate(string key) => key;
        public string GetString(string key) => key;
    }

    public static class TranslatorExtensions
    {
        public static string Get(ITranslator translator, string key) => translator.Translate(key);
    }
}

namespace Finkit.ManicTime.Client.Plugin
{
    /// <summary>The host's localizer for its own resource names.</summary>
    public static class L
    {
        public static string T(string key) => key;
    }
}

namespace Finkit.ManicTime.Calendar
{
    /// <summary>Names of the host's own resources.</summary>
    public static class Strings
    {
        public static string AddNewTimeline => Finkit.ManicTime.Client.Plugin.L.T(nameof(AddNewTimeline));
        public static string OutlookCalendar => Finkit.ManicTime.Client.Plugin.L.T(nameof(OutlookCalendar));
    }

    public static class Clock
    {
        public static System.DateTime Now => System.DateTime.Now;
    }
}

namespace Finkit.ManicTime.Common
{
    /// <summary>The host's localizer for its own "@Name" resources; the translations are not here, so a name is its text.</summary>
    public static class Localizer
    {
        public static string Value(string key) => Finkit.ManicTime.Client.Plugin.L.T(key.TrimStart('@'));
    }
}
