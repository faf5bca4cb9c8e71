// Stand-in for the trace helpers of the maker's framework assembly (namespace SELBENOR.Foundation.Tools).
// The preferred listeners stand for outside log services (ApplicationInsights, central log) that do not
// exist here: each is a plain text file listener in the program's Logs folder.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SELBENOR.Foundation.Tools
{
    /// <summary>
    /// Marks a class whose static TraceSource fields carry <see cref="TraceSourceAttribute"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TraceSourceContainerAttribute : Attribute
    {
    }

    public enum KnownTraceListeners
    {
        ApplicationInsights,
        CentralLog
    }

    /// <summary>
    /// Names a trace source, its preferred listener and its level.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TraceSourceAttribute : Attribute
    {
        /// <param name="removeDefaultListener">Takes the DefaultTraceListener (debugger output) off the source.</param>
        public TraceSourceAttribute(string name, KnownTraceListeners preferredListener, SourceLevels level, bool removeDefaultListener = true)
        {
            Name = name;
            PreferredListener = preferredListener;
            Level = level;
            RemoveDefaultListener = removeDefaultListener;
        }

        public string Name { get; }
        public KnownTraceListeners PreferredListener { get; }
        public SourceLevels Level { get; }
        public bool RemoveDefaultListener { get; }
    }

    public static class TraceSourceHelper
    {
        /// <summary>
        /// For each static TraceSource field of the type with a <see cref="TraceSourceAttribute"/>: sets the
        /// attribute's level and, where the .config gives the source no listener, attaches the preferred one.
        /// </summary>
        public static void ApplyPreferredListeners(Type type)
        {
            foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var attribute = field.GetCustomAttribute<TraceSourceAttribute>();
                var source = field.GetValue(null) as TraceSource;
                if (attribute == null || source == null)
                    continue;

                source.Switch.Level = attribute.Level;
                bool configured = source.Listeners.Cast<TraceListener>().Any(l => !(l is DefaultTraceListener));
                if (attribute.RemoveDefaultListener)
                    source.Listeners.Remove("Default");
                if (!configured)
                    source.Listeners.Add(CreateListener(attribute.PreferredListener, attribute.Name));
            }
        }

        private static TraceListener CreateListener(KnownTraceListeners listener, string sourceName)
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            Directory.CreateDirectory(folder);
            var writer = new StreamWriter(new FileStream(Path.Combine(folder, $"{sourceName}_{listener}.log"),
                FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
            return new TextWriterTraceListener(writer, listener.ToString());
        }
    }

    /// <summary>
    /// A trace entry: a title, a text and the object it concerns.
    /// </summary>
    public class TraceMessage
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public object Context { get; set; }

        public static TraceMessage Build(string text)
        {
            return new TraceMessage { Text = text };
        }

        public static TraceMessage Build(string title, string text, object context = null)
        {
            return new TraceMessage { Title = title, Text = text, Context = context };
        }

        public override string ToString()
        {
            var result = string.IsNullOrEmpty(Title) ? Text : $"{Title}: {Text}";
            return Context == null ? result : $"{result} [{Context}]";
        }
    }

    /// <summary>
    /// A trace entry for an exception.
    /// </summary>
    public class ExceptionMessage : TraceMessage
    {
        public Exception Exception { get; set; }

        public static ExceptionMessage Build(string title, string text, Exception exception)
        {
            return new ExceptionMessage { Title = title, Text = text, Exception = exception };
        }

        public override string ToString()
        {
            return $"{base.ToString()}\n{Exception}";
        }
    }

    public static class TraceSourceExtensions
    {
        public static void Trace(this TraceSource source, TraceEventType eventType, TraceMessage message)
        {
            source.TraceEvent(eventType, 0, message.ToString());
        }

        public static void TraceException(this TraceSource source, TraceEventType eventType, ExceptionMessage message)
        {
            source.TraceEvent(eventType, 0, message.ToString());
        }
    }
}
