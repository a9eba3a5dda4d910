/*
 * Stands in for the profiler's process helpers used by the console profiler's local host: what
 * Linux tells of a process in /proc (state, parent, processor time, threads, name, command line,
 * mapped libraries).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JetBrains.Profiler.Util
{
  public class ProcStat
  {
    public char State;
    public int ParentId;
    public TimeSpan ProcessorTime;
    public int Threads;

    public bool IsRunning
    {
      get { return State != 'Z' && State != 'X'; }
    }
  }

  public static class ProcFs
  {
    public static IEnumerable<int> Pids()
    {
      foreach (var dir in Directory.GetDirectories("/proc"))
      {
        int pid;
        if (int.TryParse(Path.GetFileName(dir), out pid))
          yield return pid;
      }
    }

    public static ProcStat ReadStat(int pid)
    {
      var text = Read(pid, "stat");
      if (text == null)
        return null;
      // The name in parentheses may hold spaces; the fields after it are: state, ppid, ... utime
      // (12th), stime (13th), ... num_threads (18th), counted in clock ticks of 1/100 s.
      var fields = text.Substring(text.LastIndexOf(')') + 2).Split(' ');
      return new ProcStat
        {
          State = fields[0][0],
          ParentId = int.Parse(fields[1]),
          ProcessorTime = TimeSpan.FromMilliseconds((long.Parse(fields[11]) + long.Parse(fields[12])) * 10),
          Threads = int.Parse(fields[17])
        };
    }

    public static string ReadName(int pid)
    {
      return (Read(pid, "comm") ?? "").Trim();
    }

    public static string ReadCommandLine(int pid)
    {
      return (Read(pid, "cmdline") ?? "").TrimEnd('\0').Replace('\0', ' ');
    }

    public static IEnumerable<string> ReadMappedFiles(int pid)
    {
      return (Read(pid, "maps") ?? "").Split('\n').Where(l => l.Contains("/")).Select(l => l.Substring(l.IndexOf('/'))).Distinct();
    }

    private static string Read(int pid, string name)
    {
      try
      {
        return File.ReadAllText("/proc/" + pid + "/" + name);
      }
      catch (Exception e)
      {
        if (e is IOException || e is UnauthorizedAccessException)
          return null;
        throw;
      }
    }
  }
}
