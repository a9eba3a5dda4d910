/*
 * Contract for parsed console arguments, a help-and-exit flag and error text.
 */
namespace JetBrains.dotTrace.ConsoleProfiler
{
  public interface IOptionParser
  {
    IConsoleApplicationArgs ConsoleArgs { get; }
    bool DisplayHelpAndExit { get; }
    string ErrorText { get; }
  }
}
