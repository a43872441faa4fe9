// Stand-in for the host client: the plug-in loading contract and the object builder that
// hands the host's services to each plug-in's constructor. Plain, not the real host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;

namespace Finkit.ManicTime.Shared.Plugins
{
    /// <summary>Marks a class the host builds when it loads the plug-in assembly.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }

    public interface IServiceRegistry
    {
        void RegisterInstance<T>(T instance);

        void RegisterInstance<T>() where T : class;
    }

    /// <summary>What the host tells a plug-in about itself: its name and its data folder.</summary>
    public partial class PluginContext
    {
        public PluginContext(string name, string dataFolder)
        {
            Name = name;
            DataFolder = dataFolder;
        }

        public string Name { get; }

        public string DataFolder { get; }
    }

    /// <summary>
    /// The host's start: its services over a data folder, and the plug-ins built through them.
    /// </summary>
    public static class PluginHost
    {
        public static ObjectBuilder Create(string dataFolder)
        {
            var builder = new ObjectBuilder();
            var settingsFolder = Path.Combine(dataFolder, "Settings");
            Directory.CreateDirectory(settingsFolder);
            builder.Add(typeof(Finkit.ManicTime.Shared.AppSettings.GlobalAppSettings), new Finkit.ManicTime.Shared.AppSettings.GlobalAppSettings(settingsFolder));
            builder.Add(typeof(Microsoft.Extensions.Logging.ILoggerFactory), Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory.Instance);
            builder.DataFolder = dataFolder;
            return builder;
        }

        /// <summary>Every class of the assembly marked [Plugin].</summary>
        public static Type[] FindPlugins(System.Reflection.Assembly assembly) =>
            LoadableTypes(assembly).Where(t => t.IsDefined(typeof(PluginAttribute), false)).OrderBy(t => t.FullName).ToArray();

        /// <summary>The assembly's types, leaving out those whose base cannot load here (WPF views).</summary>
        public static Type[] LoadableTypes(System.Reflection.Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); }
        }

        /// <summary>Builds one plug-in as the host does, handing it its own context.</summary>
        public static object Load(ObjectBuilder builder, Type pluginType)
        {
            var context = new PluginContext(pluginType.Namespace, Path.Combine(builder.DataFolder, "Plugins", pluginType.Namespace));
            Directory.CreateDirectory(context.DataFolder);
            builder.Add(typeof(PluginContext), context);
            return builder.Resolve(pluginType);
        }
    }

    /// <summary>The host's registrations, in the order they were made, as text.</summary>
    public static class RegistrationLog
    {
        public static readonly List<string> Entries = new List<string>();

        public static void Add(string entry)
        {
            lock (Entries)
                Entries.Add(entry);
        }
    }
}

namespace Finkit.ManicTime.Shared.Ioc
{
    public interface IServiceLocator
    {
        T GetInstance<T>() where T : class;
    }
}

namespace Finkit.ManicTime.Shared.ObjectBuilding
{
    public interface IObjectBuilder
    {
        T Build<T>() where T : class;
    }

    /// <summary>
    /// Builds a concrete class through its public constructor, resolving each parameter; one
    /// shared instance per type. Instances registered under an interface are kept in order, so
    /// several document retrievers can stand side by side.
    /// </summary>
    public class ObjectBuilder : IObjectBuilder, IServiceLocator, Finkit.ManicTime.Shared.Plugins.IServiceRegistry
    {
        private readonly Dictionary<Type, List<object>> instances = new Dictionary<Type, List<object>>();

        public ObjectBuilder()
        {
            Add(typeof(ObjectBuilder), this);
            Add(typeof(IObjectBuilder), this);
            Add(typeof(IServiceLocator), this);
            Add(typeof(Finkit.ManicTime.Shared.Plugins.IServiceRegistry), this);
        }

        public T Build<T>() where T : class => (T)Resolve(typeof(T));

        public T GetInstance<T>() where T : class => (T)Resolve(typeof(T));

        public void RegisterInstance<T>(T instance)
        {
            Add(typeof(T), instance);
            Finkit.ManicTime.Shared.Plugins.RegistrationLog.Add($"service {typeof(T).Name}: {instance.GetType().FullName}");
        }

        public void RegisterInstance<T>() where T : class
        {
            var instance = Resolve(typeof(T));
            Finkit.ManicTime.Shared.Plugins.RegistrationLog.Add($"service {typeof(T).Name}: {instance.GetType().FullName}");
        }

        /// <summary>Every instance registered under T, in registration order.</summary>
        public IReadOnlyList<T> GetAll<T>()
        {
            lock (instances)
                return instances.TryGetValue(typeof(T), out var list) ? list.Cast<T>().ToList() : new List<T>();
        }

        public object Resolve(Type type)
        {
            lock (instances)
            {
                if (instances.TryGetValue(type, out var list) && list.Count > 0)
                    return list[list.Count - 1];
            }

            if (type.IsInterface || type.IsAbstract)
            {
                // A host service nobody registered is the host's own class that implements it.
                var implementation = Finkit.ManicTime.Shared.Plugins.PluginHost.LoadableTypes(typeof(ObjectBuilder).Assembly)
                    .FirstOrDefault(t => !t.IsAbstract && !t.IsInterface && type.IsAssignableFrom(t) && t.GetConstructors().Length > 0)
                    ?? throw new InvalidOperationException($"Nothing is registered for {type.FullName}.");
                var built = Resolve(implementation);
                Add(type, built);
                return built;
            }

            // Like the host's container, a constructor taking only services (no values or strings) comes first.
            var constructor = type.GetConstructors()
                                  .OrderByDescending(c => c.GetParameters().All(p => !p.ParameterType.IsValueType && p.ParameterType != typeof(string)))
                                  .ThenByDescending(c => c.GetParameters().Length).FirstOrDefault()
                              ?? throw new InvalidOperationException($"{type.FullName} has no public constructor.");
            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            var instance = constructor.Invoke(arguments);
            Add(type, instance);
            return instance;
        }

        /// <summary>The folder the host keeps its settings and the plug-ins' data in.</summary>
        public string DataFolder { get; set; }

        internal void Add(Type type, object instance)
        {
            lock (instances)
            {
                if (!instances.TryGetValue(type, out var list))
                    instances[type] = list = new List<object>();
                list.Add(instance);
            }
        }
    }
}
