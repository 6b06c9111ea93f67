using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace FenteRia
{
    /// <summary>
    /// Convenience object to allow static access to the logging object.
    /// To use this object, you configure the logging.config defaults and use it when you need it.
    /// You can also programatically set it up before you use by calling Log.Init().
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// One logger shared by every caller, so all messages carry this class's logger name rather
        /// than the calling class's name.
        /// </summary>
        private static readonly ILogger m_log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Checks to see if the logger is logging to debug.
        /// </summary>
        public static bool IsDebug => LogManager.Configuration.LoggingRules.First().IsLoggingEnabledForLevel(LogLevel.Debug);

        /// <summary>
        /// Inits the trace.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Init(string configPath)
        {
            // Invariant culture keeps numbers and dates in the log the same on every machine
            // whatever the user's regional settings.
            LogManager.Configuration = new XmlLoggingConfiguration(configPath) {DefaultCultureInfo = System.Globalization.CultureInfo.InvariantCulture};
            // GetEntryAssembly is null when hosted from unmanaged code or a test runner, hence the
            // fallback to the calling assembly.
            var entry = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
            LogBanner("Trace init", entry);
        }

        /// <summary>
        /// Writes a separator line and a title, version and build-date line, so each run stands out
        /// in a shared log file.
        /// </summary>
        public static void LogBanner(string message)
        {
            LogBanner(message, AssemblyUtil.GetEntryAssembly());
        }

        public static void LogBanner(string message, Assembly assembly)
        {
            TraceInformation("==========================================================");
            // Placeholder {3} puts the message first, then title {0}, version {1} and the build
            // date {2} in general short format.
            TraceInformation(string.Format("{3}: {0} build {1} ({2:g})", AssemblyUtil.AssemblyTitle(assembly), AssemblyUtil.AssemblyVersion(assembly), AssemblyUtil.AssemblyBuildDate(assembly), message));
        }

        /// <summary>
        /// Leaves each rule enabled for that level and above; "Warn" keeps Error and Fatal too. An
        /// unknown level name makes LogLevel.FromString throw.
        /// </summary>
        public static void SetLogLevel(string level)
        {
            foreach (var rule in LogManager.Configuration.LoggingRules)
            {
                //Turn everything off
                rule.SetLoggingLevels(LogLevel.Off, LogLevel.Off);

                rule.SetLoggingLevels(LogLevel.FromString(level), LogLevel.Fatal);
            }
        }

        /// <summary>
        /// Shuts down the trace.
        /// </summary>
        public static void Shutdown()
        {
            // Flushing before shutdown gives buffered or async targets the chance to write their
            // last entries.
            Flush();
            LogManager.Shutdown();
        }

        /// <summary>
        /// Flushes the log.
        /// </summary>
        public static void Flush()
        {
            LogManager.Flush();
        }

        /// <summary>
        /// Logs an information message to the logging service.
        /// This are messages that are informational but not necessarily errors.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">The ex.</param>
        public static void TraceInformation(string message, Exception ex)
        {
            m_log.Info(ex, message);
        }

        /// <summary>
        /// Logs an information message to the logging service.
        /// This are messages that are informational but not necessarily errors.
        /// </summary>
        /// <param name="message">The format string.</param>
        /// <param name="ex">The ex.</param>
        /// <param name="args">The arguments to format the string</param>
        public static void TraceInformation(string message, Exception ex, params object[] args)
        {
            m_log.Info(ex, message, args);
        }

        /// <summary>
        /// Logs an information message to the logging service.
        /// This are messages that are informational but not necessarily errors.
        /// </summary>
        /// <param name="format">The format.</param>
        public static void TraceInformation(string format)
        {
            m_log.Info(format);
        }

        /// <summary>
        /// Logs an information message to the logging service.
        /// This are messages that are informational but not necessarily errors.
        /// </summary>
        /// <param name="format">The format string.</param>
        /// <param name="args">The arguments to format the string</param>
        public static void TraceInformation(string format, params object[] args)
        {
            m_log.Info(format, args);
        }

        /// <summary>
        /// Logs a warning message to the logging service.
        /// This are messages for anomalies that did not cause an error but probably shouldn't happen.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void TraceWarning(string message, Exception ex)
        {
            m_log.Warn(ex, message);
        }

        /// <summary>
        /// Logs a warning message to the logging service.
        /// This are messages for anomalies that did not cause an error but probably shouldn't happen.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void TraceWarning(string message, Exception ex, params object[] args)
        {
            m_log.Warn(ex, message, args);
        }

        /// <summary>
        /// Logs a warning message to the logging service.
        /// This are messages for anomalies that did not cause an error but probably shouldn't happen.
        /// </summary>
        /// <param name="format">The format.</param>
        public static void TraceWarning(string format)
        {
            m_log.Warn(format);
        }

        /// <summary>
        /// Logs a warning message with the given arguments.
        /// This are messages for anomalies that did not cause an error but probably shouldn't happen.
        /// </summary>
        /// <param name="format">The format string.</param>
        /// <param name="args">The arguments to format the string</param>
        public static void TraceWarning(string format, params object[] args)
        {
            m_log.Warn(format, args);
        }

        /// <summary>
        /// Logs an error message to the logging service.
        /// This is a message that should NOT happen.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">The ex.</param>
        public static void TraceError(string message, Exception ex)
        {
            m_log.Error(ex, message);
        }

        /// <summary>
        /// Logs an error message to the logging service with a format string and args.
        /// This is a message that should NOT happen.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">The ex.</param>
        public static void TraceError(string message, Exception ex, params object[] args)
        {
            m_log.Error(ex, message, args);
        }

        /// <summary>
        /// Logs an error message to the logging service.
        /// This is a message that should NOT happen.
        /// </summary>
        /// <param name="format">The format.</param>
        public static void TraceError(string format)
        {
            m_log.Error(format);
        }

        /// <summary>
        /// Logs an error message with the given format and arguments.
        /// This is a message that should NOT happen.
        /// </summary>
        /// <param name="format">The format string.</param>
        /// <param name="args">The arguments to format the string</param>
        public static void TraceError(string format, params object[] args)
        {
            m_log.Error(format, args);
        }

        /// <summary>
        /// Logs an debug message to the logging service.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">The ex.</param>
        public static void TraceDebug(string message, Exception ex)
        {
            m_log.Debug(ex, message);
        }

        /// <summary>
        /// Logs an debug message to the logging service with a format string and args.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">The exception</param>
        /// <param name="args">Args for the format.</param>
        public static void TraceDebug(string message, Exception ex, params object[] args)
        {
            m_log.Debug(ex, message, args);
        }

        public static void TraceDebug(string format)
        {
            m_log.Debug(format);
        }

        /// <summary>
        /// Logs a debug message with the given format and arguments.
        /// </summary>
        /// <param name="format">The format string.</param>
        /// <param name="args">The arguments to format the string</param>
        public static void TraceDebug(string format, params object[] args)
        {
            m_log.Debug(format, args);
        }

        public static string GetLogPath()
        {
            try
            {
                // Renders the first file target's name with the current time, so date-based file
                // names resolve to today's file. With no file target or configuration, the null
                // reference is caught and an empty string is returned.
                return (LogManager.Configuration.AllTargets.FirstOrDefault(t => t is FileTarget) as FileTarget).FileName.Render(new LogEventInfo {TimeStamp = DateTime.Now});
            }
            catch
            {
                return "";
            }
        }
    }

    /// <summary>
    /// Use this class when you need to verify that a log message was generated.
    /// Many automated tests use this to verify that a log message was generated.
    /// </summary>
    public class CaptureLog : IDisposable
    {
        /// <summary>
        /// Static so that every instance serialises the read-modify-write of the global logging
        /// configuration; two captures created together would otherwise overwrite each other's
        /// rule.
        /// </summary>
        private static readonly object m_configLock = new object();
        private MemoryTarget m_target;
        private string TargetName { get; }

        /// <summary>
        /// Creates a memory target to capture all logs to memory.
        /// </summary>
        /// <param name="name">name of the memory target</param>
        /// <returns>CaptureLog</returns>
        public static CaptureLog All(string name)
        {
            return new CaptureLog(LogLevel.Trace, LogLevel.Fatal, name);
        }

        /// <summary>
        /// Constructor to create a simple capture log.  It is just a Memory Target that is
        /// attached to the root of the logging. It has a simple rule that it captures all messags
        /// at the "Warn" level.
        /// </summary>
        /// <param name="name">name of the memory target</param>
        public CaptureLog(string name) : this(LogLevel.Warn, LogLevel.Warn, name)
        {
        }

        /// <summary>
        /// Captures a single level only, because the minimum and maximum are the same.
        /// </summary>
        public CaptureLog(LogLevel level, string name) : this(level, level, name)
        {
        }

        /// <summary>
        /// Constructor to create a simple capture log.  It is just a Memory Target that is
        /// attached to the root of the logging. It has a simple rule that it captures all messags
        /// from minLevel to maxLevel.
        /// </summary>
        /// <param name="minLevel">The minimum log level for the memory target</param>
        /// <param name="maxLevel">The maximum log level for the memory target</param>
        /// <param name="name">name of the memory target</param>
        public CaptureLog(LogLevel minLevel, LogLevel maxLevel, string name)
        {
            m_target = new MemoryTarget
            {
                Layout = "${message}${newline}${exception:format=tostring}",
                Name = TargetName = name
            };

            //Atomicly do the configuration create and save of the logging information.
            lock (m_configLock)
            {
                var configuration = LogManager.Configuration;
                configuration.AddRule(minLevel, maxLevel, m_target, "*");
                // Assigning the configuration back makes NLog re-read it, so the new rule takes
                // effect for loggers already created.
                LogManager.Configuration = configuration;
            }
        }

        public string GetMessages()
        {
            // Flush first so messages still queued in async wrappers reach the memory target
            // before it is read.
            LogManager.Flush();
            // Joins the entries with "\n"; each entry may itself hold extra newlines from the
            // layout's newline and exception parts.
            return m_target.Logs.Any() ? m_target.Logs.Aggregate((first, second) => first + "\n" + second) : string.Empty;
        }

        public int GetMessageCount()
        {
            LogManager.Flush();
            return m_target.Logs.Count;
        }

        public void Dispose()
        {
            lock (m_configLock)
            {
                var c = LogManager.Configuration;
                // Removes the target by name, so two live captures with the same name would
                // interfere with each other. After Dispose, GetMessages and GetMessageCount throw
                // because the target is null.
                c.RemoveTarget(TargetName);
                m_target.Dispose();
                m_target = null;
                LogManager.Configuration = c;
            }
        }
    }
}
