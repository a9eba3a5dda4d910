/*
 * Stand-in for the platform's logging: a root logger that hands every line to its listeners (the
 * console, and a file where one is set up) and counts the errors, so a host can tell whether a
 * run logged any.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using JetBrains.DataFlow;
using JetBrains.Util.Logging;

namespace JetBrains.Util
{
  public enum LoggingLevel
  {
    OFF,
    FATAL,
    ERROR,
    WARN,
    INFO,
    VERBOSE,
    TRACE
  }

  public interface ILogger
  {
    void LogMessage(LoggingLevel level, string message);
  }

  public static class LoggerEx
  {
    public static void Error(this ILogger logger, string message)
    {
      logger.LogMessage(LoggingLevel.ERROR, message);
    }

    public static void ErrorOuterWorld(this ILogger logger, string format, params object[] args)
    {
      logger.Error(args.Length == 0 ? format : string.Format(format, args));
    }

    public static void LogException(this ILogger logger, Exception exception)
    {
      logger.Error(exception.ToString());
    }

    /// <summary>
    /// An exception the outside world caused (bad input, a missing file): its messages, inner
    /// ones too, without a stack trace.
    /// </summary>
    public static void LogOuterDataException(this ILogger logger, Exception exception)
    {
      var message = exception.Message;
      for (var inner = exception.InnerException; inner != null; inner = inner.InnerException)
        message += " " + inner.Message;
      logger.Error(message);
    }

    public static void CatchAsOuterDataError(this ILogger logger, Action action)
    {
      try
      {
        action();
      }
      catch (Exception exception)
      {
        logger.LogOuterDataException(exception);
      }
    }
  }
}

namespace JetBrains.Util.Logging
{
  public interface ILogListener
  {
    void Log(LoggingLevel level, string message);
  }

  /// <summary>
  /// Errors go to standard error, warnings and information to standard output, debug lines only
  /// when Debug is on.
  /// </summary>
  public class ConsoleLogListener : ILogListener
  {
    public bool Debug { get; set; }

    public void Log(LoggingLevel level, string message)
    {
      if (level <= LoggingLevel.ERROR)
        System.Console.Error.WriteLine(message);
      else if (level <= LoggingLevel.INFO || Debug)
        System.Console.Out.WriteLine(message);
    }
  }

  public static class Logger
  {
    private static readonly List<ILogListener> ourListeners = new List<ILogListener>();
    private static int ourErrorCount;

    static Logger()
    {
      Console = new ConsoleLogListener();
      ourListeners.Add(Console);
      Root = new RootLogger();
    }

    public static ConsoleLogListener Console { get; private set; }

    public static ILogger Root { get; private set; }

    public static int ErrorCount
    {
      get { return ourErrorCount; }
    }

    public static void AddListener(Lifetime lifetime, ILogListener listener)
    {
      lock (ourListeners)
        ourListeners.Add(listener);
      lifetime.AddAction(() =>
      {
        lock (ourListeners)
          ourListeners.Remove(listener);
      });
    }

    public static void LogMessage(string format, params object[] args)
    {
      Root.LogMessage(LoggingLevel.VERBOSE, args.Length == 0 ? format : string.Format(format, args));
    }

    public static void LogException(Exception exception)
    {
      Root.LogException(exception);
    }

    /// <summary>
    /// Logged at VERBOSE level: it is noted, not counted as an error.
    /// </summary>
    public static void LogExceptionSilently(Exception exception)
    {
      Root.LogMessage(LoggingLevel.VERBOSE, exception.ToString());
    }

    public static void Catch(Action action)
    {
      try
      {
        action();
      }
      catch (Exception exception)
      {
        LogException(exception);
      }
    }

    public static void CatchSilent(Action action)
    {
      try
      {
        action();
      }
      catch (Exception exception)
      {
        LogExceptionSilently(exception);
      }
    }

    private class RootLogger : ILogger
    {
      public void LogMessage(LoggingLevel level, string message)
      {
        if (level <= LoggingLevel.ERROR && level != LoggingLevel.OFF)
          Interlocked.Increment(ref ourErrorCount);
        ILogListener[] listeners;
        lock (ourListeners)
          listeners = ourListeners.ToArray();
        foreach (var listener in listeners)
          listener.Log(level, message);
      }
    }
  }
}
