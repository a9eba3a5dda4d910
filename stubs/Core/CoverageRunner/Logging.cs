/*
 * Stand-in for the product's logger initializer that the coverage runner calls when its command
 * line names a log file: a listener that appends each line at or above the given level to that
 * file.
 */
using System;
using System.IO;
using JetBrains.DataFlow;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.Resources
{
  public static class DotCoverLoggerInitializer
  {
    /// <summary>
    /// A relative log file is taken from the startup directory; without a name, the file is named
    /// after the product. Without a level, or with one that is not a level name, everything down to
    /// VERBOSE is written.
    /// </summary>
    public static void Initialize(string productName, FileSystemPath startupDirectory, string logFile, string logLevel)
    {
      LoggingLevel level;
      if (logLevel == null || !Enum.TryParse(logLevel, true, out level))
        level = LoggingLevel.VERBOSE;
      var path = Path.Combine(startupDirectory.FullPath, logFile ?? productName + ".log");
      File.AppendAllText(path, string.Format("{0}: logging at {1}{2}", productName, level, Environment.NewLine));
      Logger.AddListener(Lifetime.Eternal, new FileLogListener(path, level));
    }

    private class FileLogListener : ILogListener
    {
      private readonly string myPath;
      private readonly LoggingLevel myLevel;

      public FileLogListener(string path, LoggingLevel level)
      {
        myPath = path;
        myLevel = level;
      }

      public void Log(LoggingLevel level, string message)
      {
        if (level == LoggingLevel.OFF || level > myLevel)
          return;
        lock (this)
          File.AppendAllText(myPath, string.Format("{0:HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
      }
    }
  }
}
