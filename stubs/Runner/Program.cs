// The runner: a console program that does the host's part and no more. It builds every
// [Plugin] class of the plug-in assembly through the host stand-in, prints what each
// registered, then answers commands read one a line from standard input. See README.
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

var dataFolder = Path.GetFullPath(args.Length >= 2 && args[0] == "--data" ? args[1] : "runner-data");
var builder = PluginHost.Create(dataFolder);
Console.WriteLine($"data folder: {dataFolder}");

var pluginAssembly = Assembly.Load("ClientPlugins");
foreach (var pluginType in PluginHost.FindPlugins(pluginAssembly))
{
    var before = RegistrationLog.Entries.Count;
    Console.WriteLine($"plugin {pluginType.FullName}");
    try
    {
        PluginHost.Load(builder, pluginType);
    }
    catch (Exception ex)
    {
        Console.WriteLine($"  failed: {Describe(ex)}");
    }
    foreach (var entry in RegistrationLog.Entries.Skip(before).ToArray())
        Console.WriteLine($"  registered {entry}");
}

Console.WriteLine("ready");
string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    if (words[0] == "quit")
        break;
    try
    {
        switch (words[0])
        {
            case "document":
                Document(words[1], int.Parse(words[2]), string.Join(' ', words.Skip(3)));
                break;
            case "status":
                Status(words[1], int.Parse(words[2]));
                break;
            case "dayview":
                DayView(words[1], ParseTime(words[2]), ParseTime(words[3]), words.Skip(4));
                break;
            case "search":
                Search(words[1], DayNumber(words[2]), DayNumber(words[3]), words.Skip(4));
                break;
            default:
                Console.WriteLine($"unknown command: {words[0]}");
                break;
        }
    }
    catch (Exception ex)
    {
        Console.WriteLine($"error: {Describe(ex)}");
    }
}

void Document(string processName, int processId, string caption)
{
    var application = new ApplicationInfo { ProcessName = processName, ProcessId = processId, Caption = caption };
    var retrievers = builder.GetAll<IDocumentRetreiver>()
        .OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0);
    foreach (var retriever in retrievers)
    {
        string answer;
        try
        {
            var document = retriever.GetDocument(application);
            answer = document == null
                ? "none"
                : string.Join(", ", typeof(DocumentInfo).GetProperties()
                    .Where(p => p.GetValue(document) != null)
                    .Select(p => $"{p.Name}={p.GetValue(document)}"));
        }
        catch (Exception ex)
        {
            answer = "error: " + Describe(ex);
        }
        Console.WriteLine($"{retriever.GetType().FullName}: {answer}");
    }
}

void Status(string processName, int processId)
{
    foreach (var provider in builder.GetAll<IApplicationStatusProvider>())
    {
        string answer;
        try
        {
            answer = provider.GetApplicationStatus(new ActiveProcess { Name = processName, Id = processId }, IntPtr.Zero)?.ToString() ?? "none";
        }
        catch (Exception ex)
        {
            answer = "error: " + Describe(ex);
        }
        Console.WriteLine($"{provider.GetType().FullName}: {answer}");
    }
}

void DayView(string typeName, DateTime from, DateTime to, IEnumerable<string> settings)
{
    var registry = builder.GetInstance<TimelineTypeRegistry>();
    var timeline = CreateTimeline(typeName, settings);
    var loader = registry.GetLoader(typeName) ?? throw new KeyNotFoundException($"No day-view loader for {typeName}.");
    var callbacks = new BlockingCollection<(Dictionary<Timeline, DayViewLoadResult> Results, Exception Error)>();
    loader.BeginLoad(new Dictionary<Timeline, object> { { timeline, null } }, from, to, (results, error) => callbacks.Add((results, error)));
    var timeout = TimeSpan.FromSeconds(60);
    while (callbacks.TryTake(out var callback, timeout))
    {
        Console.WriteLine($"callback: {callback.Results?.Count ?? 0} timeline(s){(callback.Error == null ? "" : ", error: " + Describe(callback.Error))}");
        foreach (var (resultTimeline, result) in callback.Results ?? new Dictionary<Timeline, DayViewLoadResult>())
        {
            Console.WriteLine($"  timeline {resultTimeline.TypeName}: {(result == null ? "null result" : result.Activities.Length + " activities")}");
            foreach (var activity in result?.Activities ?? new Activity[0])
                Console.WriteLine("    " + Format(activity));
        }
        timeout = TimeSpan.FromMilliseconds(500);
    }
}

void Search(string typeName, int firstDay, int lastDay, IEnumerable<string> settings)
{
    var timeline = CreateTimeline(typeName, settings);
    var fetcher = builder.GetInstance<SourceTypeRegistry>().GetFetcher(typeName)
                  ?? throw new KeyNotFoundException($"No activity fetcher for {typeName}.");
    var count = 0;
    foreach (var activity in fetcher.Enumerate(timeline, firstDay, lastDay, null, false))
    {
        Console.WriteLine("  " + Format(activity));
        count++;
    }
    Console.WriteLine($"search: {count} activities");
}

Timeline CreateTimeline(string typeName, IEnumerable<string> settings)
{
    var timeline = builder.GetInstance<TimelineTypeRegistry>().CreateTimeline(typeName);
    foreach (var setting in settings)
    {
        var (name, value) = (setting[..setting.IndexOf('=')], setting[(setting.IndexOf('=') + 1)..]);
        var property = timeline.GetType().GetProperty(name) ?? throw new KeyNotFoundException($"{timeline.GetType().Name} has no property {name}.");
        property.SetValue(timeline, Convert(value, property.PropertyType));
    }
    return timeline;
}

object Convert(string value, Type type)
{
    if (type.IsArray)
    {
        var parts = value.Length == 0 ? new string[0] : value.Split(',');
        var array = Array.CreateInstance(type.GetElementType(), parts.Length);
        for (var i = 0; i < parts.Length; i++)
            array.SetValue(Convert(parts[i], type.GetElementType()), i);
        return array;
    }
    return System.ComponentModel.TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
}

static string Format(Activity activity) =>
    $"{activity.StartTime:yyyy-MM-dd HH:mm} - {activity.EndTime:yyyy-MM-dd HH:mm} | {activity.Name ?? activity.Title ?? activity.Details}" +
    $" | group {activity.Group?.Name} | {(activity.Tags != null ? "tags " + string.Join(";", activity.Tags) : "notes " + (activity.Notes ?? activity.Comment))}";

static DateTime ParseTime(string text) => DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);

static int DayNumber(string text) => (int)(DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture) - new DateTime(1970, 1, 1)).TotalDays;

static string Describe(Exception ex)
{
    var text = $"{ex.GetType().Name}: {ex.Message}";
    for (var inner = ex.InnerException; inner != null; inner = inner.InnerException)
        text += $" <- {inner.GetType().Name}: {inner.Message}";
    return text;
}
