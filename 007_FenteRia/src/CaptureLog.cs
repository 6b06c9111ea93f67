using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;

using d=AstBuilder.Crypto.d; // MAINTAINED AUTOMATICALLY BY CRYPTOR, CAN BE DELETED
#nullable enable
namespace FenteRia {
  /// <summary>
  /// Adds an in-memory NLog target for the lifetime of this object so log output can be read back,
  /// and removes it on Dispose.
  /// </summary>
  public class CaptureLog : IDisposable {
    private MemoryTarget _captureTarget;

    /// <summary>
    /// Prevent multiple threads from causing issues with locking.
    /// </summary>
    static readonly object _sync = new Object();

    public CaptureLog(LogLevel minLevel, LogLevel maxLevel, string name) {
      // Create a memory target dynamically (no need to put this in the default config file)
      _captureTarget = new MemoryTarget() {
        Name = name,
        Layout = d.ct(-2074097520),
      };

      var theName = name;
      SetTargetKey(theName);

      // NLog configuration is global, so changes are serialized and reassigned to make NLog apply
      // the new rule.
      lock (_sync) {
        // Add a rule for the memory target at the correct level
        LoggingConfiguration config = LogManager.Configuration;
        config.AddRule(minLevel, maxLevel, _captureTarget, d.ct(-2074097461));
        LogManager.Configuration = config;
      }
    }

    private void SetTargetKey(string value) {
      
      _targetKey = value;
    }

    private string _targetKey;
    private string GetTargetKey() {
      
      return _targetKey;
    }

    public static CaptureLog All(string name) {
      return new CaptureLog(LogLevel.Trace, LogLevel.Fatal, name);
    }

    /// <summary>
    /// Read all logs, and return them as a single string.
    /// </summary>
    public string GetMessages() {

      // Flush first so messages still buffered by async targets are included.
      LogManager.Flush();
      if (_captureTarget.Logs.Any()) {
        // Joins entries with a separator between them; no separator is added before the first or
        // after the last.
        var result = _captureTarget.Logs.Aggregate((a, b) => $"{a}{d.ct(-2074097528)}{b}");
        return result;
      }

      return String.Empty;
    }

    /// <summary>
    /// Read all logs, and return the count.
    /// </summary>
    public int GetMessageCount() {
      LogManager.Flush();
      return _captureTarget.Logs.Count;
    }

    /// <summary>
    /// Remove the memory target and rule.
    /// </summary>
    public void Dispose() {
      lock (_sync) {
        // Remove the memory target rule
        LoggingConfiguration config = LogManager.Configuration;
        // Removes by target name, so two captures sharing a name would both be affected.
        config.RemoveTarget(GetTargetKey());
        _captureTarget.Dispose();
        // Any later GetMessages or GetMessageCount call fails with NullReferenceException once the
        // target is cleared.
        _captureTarget = null;
        LogManager.Configuration = config;
      }
    }
  }
}
