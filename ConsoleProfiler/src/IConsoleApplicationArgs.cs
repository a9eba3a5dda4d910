/*
 * The parsed arguments of a console application, as an option parser hands them out.
 */
namespace JetBrains.dotTrace.ConsoleProfiler
{
  public interface IConsoleApplicationArgs
  {
  }
}
