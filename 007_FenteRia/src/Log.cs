using System;
using System.Reflection;
using System.Linq;
using System.Globalization;
using System.Runtime.CompilerServices;

using NLog;
using NLog.Config;

namespace FenteRia
{
    public static class Log
    {
        static readonly NLog.ILogger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gets a value indicating whether this instance is debug.
        /// </summary>
        /// <value><c>true</c> if this instance is debug; otherwise, <c>false</c>.</value>
        public static bool IsDebug
        {
            get
            {
                // Only the first logging rule is consulted, so a debug level enabled on any later
                // rule is not reported here.
                return LogManager.Configuration.LoggingRules.First().IsLoggingEnabledForLevel(LogLevel.Debug);
            }
        }

        /// <summary>
        /// Init the specified configPath.
        /// </summary>
        /// <param name="configPath">Config path.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Init(string configPath)
        {
            var config = new XmlLoggingConfiguration(configPath);
            // Invariant culture keeps dates and numbers in layouts the same on every machine,
            // whatever the user's regional settings.
            config.DefaultCultureInfo = CultureInfo.InvariantCulture;
            LogManager.Configuration = config;

            // Prefer the entry assembly so the banner names the host application; it is null when
            // the process was started from unmanaged code, so fall back to the assembly that
            // called Init, which NoInlining keeps from being the caller's caller.
            var entry = Assembly.GetEntryAssembly();
            if (entry == null)
                entry = Assembly.GetCallingAssembly();
            LogBanner("Starting", entry);
        }

        /// <summary>
        /// Logs the banner.
        /// </summary>
        /// <param name="message">Message.</param>
        public static void LogBanner(string message)
        {
            LogBanner(message, AssemblyUtil.GetEntryAssembly());
        }

        /// <summary>
        /// Logs the banner.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="assembly">Assembly.</param>
        public static void LogBanner(string message, Assembly assembly)
        {
            // The dashed line separates each run's banner from earlier output in the same log
            // file.
            TraceInformation("-------------------------------------------------------------------------------");
            TraceInformation(string.Format("{0} {1} (built on {2}) {3}", AssemblyUtil.AssemblyTitle(assembly),
                AssemblyUtil.AssemblyVersion(assembly), AssemblyUtil.AssemblyBuildDate(assembly),
                message));
        }

        /// <summary>
        /// Sets the log level.
        /// </summary>
        /// <param name="level">Level.</param>
        public static void SetLogLevel(string level)
        {
            foreach (var rule in LogManager.Configuration.LoggingRules)
            {
                // Clear every level on the rule first, then enable the named level and every
                // level above it up to Fatal.
                rule.SetLoggingLevels(LogLevel.Off, LogLevel.Off);
                // LogLevel.FromString throws for a name NLog does not know, which can leave rules
                // before this point switched off.
                rule.SetLoggingLevels(LogLevel.FromString(level), LogLevel.Fatal);
            }
        }

        /// <summary>
        /// Shutdown this instance.
        /// </summary>
        public static void Shutdown()
        {
            // Flush before shutting down so buffered or asynchronous targets write their pending
            // entries.
            Flush();
            LogManager.Shutdown();
        }

        /// <summary>
        /// Flush this instance.
        /// </summary>
        public static void Flush()
        {
            LogManager.Flush();
        }

        /// <summary>
        /// The exception goes first so NLog attaches it to the event, not to the message as a
        /// format argument.
        /// </summary>
        public static void TraceInformation(string message, Exception ex)
        {
            logger.Info(ex, message);
        }

        /// <summary>
        /// Logs the formatted message
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="ex">Ex.</param>
        /// <param name="args">Arguments.</param>
        public static void TraceInformation(string message, Exception ex, params object[] args)
        {
            logger.Info(ex, message, args);
        }

        /// <summary>
        /// Logs the formatted message
        /// </summary>
        /// <param name="format">Format.</param>
        public static void TraceInformation(string format)
        {
            logger.Info(format);
        }

        /// <summary>
        /// Logs the formatted message
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="args">Arguments.</param>
        public static void TraceInformation(string format, params object[] args)
        {
            logger.Info(format, args);
        }

        /// <summary>
        /// Logs the warning.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="ex">Ex.</param>
        public static void TraceWarning(string message, Exception ex)
        {
            logger.Warn(ex, message);
        }

        /// <summary>
        /// Logs the warning.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="ex">Ex.</param>
        /// <param name="args">Arguments.</param>
        public static void TraceWarning(string message, Exception ex, params object[] args)
        {
            logger.Warn(ex, message, args);
        }

        /// <summary>
        /// Logs the warning.
        /// </summary>
        /// <param name="format">Format.</param>
        public static void TraceWarning(string format)
        {
            logger.Warn(format);
        }

        /// <summary>
        /// Logs the warning.
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="args">Arguments.</param>
        public static void TraceWarning(string format, params object[] args)
        {
            logger.Warn(format, args);
        }

        /// <summary>
        /// Traces the error.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="ex">Ex.</param>
        public static void TraceError(string message, Exception ex)
        {
            logger.Error(ex, message);
        }

        /// <summary>
        /// Traces the error.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="ex">Ex.</param>
        /// <param name="args">Arguments.</param>
        public static void TraceError(string message, Exception ex, params object[] args)
        {
            logger.Error(ex, message, args);
        }

        /// <summary>
        /// Traces the error.
        /// </summary>
        /// <param name="format">Format.</param>
        public static void TraceError(string format)
        {
            logger.Error(format);
        }

        /// <summary>
        /// Traces the error.
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="args">Arguments.</param>
        public static void TraceError(string format, params object[] args)
        {
            logger.Error(format, args);
        }

        /// <summary>
        /// Traces the debug.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="ex">Ex.</param>
        public static void TraceDebug(string message, Exception ex)
        {
            logger.Debug(ex, message);
        }

        /// <summary>
        /// Traces the debug.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="ex">Ex.</param>
        /// <param name="args">Arguments.</param>
        public static void TraceDebug(string message, Exception ex, params object[] args)
        {
            logger.Debug(ex, message, args);
        }

        /// <summary>
        /// Traces the debug.
        /// </summary>
        /// <param name="format">Format.</param>
        public static void TraceDebug(string format)
        {
            logger.Debug(format);
        }

        /// <summary>
        /// Traces the debug.
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="args">Arguments.</param>
        public static void TraceDebug(string format, params object[] args)
        {
            logger.Debug(format, args);
        }

        /// <summary>
        /// Gets the log file path.
        /// </summary>
        /// <returns>The log path.</returns>
        public static string GetLogPath()
        {
            try
            {
                // Only the first file target is used, and its file name layout is rendered with
                // the current time so date-based names resolve to today's file.
                return (LogManager.Configuration.AllTargets.FirstOrDefault(a => a is NLog.Targets.FileTarget) as NLog.Targets.FileTarget)
                    .FileName.Render(new LogEventInfo() { TimeStamp = DateTime.Now });
            }
            catch
            {
                // With no configuration or no file target the lookup hits a null reference and
                // lands here, so callers get an empty string, never an exception.
                return string.Empty;
            }
        }
    }
}
