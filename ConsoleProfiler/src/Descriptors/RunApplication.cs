/*
 * Parses the command line, builds a profiling configuration from either an XML file or
 * command-line options, runs the profiler and sets the process exit code. DoneStrategy decides
 * where finished snapshots go. Its constructor fixes a target directory and file name once. Each
 * OnSnapshotDone call then moves a snapshot to the next numbered path from GenerateNewSnapshotPath
 * and records it. A failed save sets HasErrorsOnSavingSnapshot, which Main checks after
 * RunProfiler returns. While Main's lifetime lasts, message boxes are answered without user input.
 */
using System;
using System.IO;
using System.Threading;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Environment;
using JetBrains.Application.Progress;
using JetBrains.Common.Util.Shell.CommanLineParser;
using JetBrains.Common.Util.Shell.ConsoleHelpers;
using JetBrains.DataFlow;
using JetBrains.Interop.WinApi;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Profile;
using JetBrains.Profiler.Snapshot.Storage;
using JetBrains.Profiler.Util;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Environment = System.Environment;

namespace JetBrains.dotTrace.ConsoleProfiler.Descriptors
{
  [UsedImplicitly]
  internal sealed class RunApplication
  {
    [PublicStaticIntMain]
    public static void Main([NotNull] Lifetime lifetime, [NotNull] ILogger logger, [NotNull] ICommandLine commandLine,
      [NotNull] ConfigurationBuilder configurationBuilder, [NotNull] ConsoleProfilerRunner runner,
      [NotNull] ConsoleApplicationExitCode exitCodeController,
      [NotNull] CompactConsoleLogger consoleLogger)
    {
      if (lifetime == null) throw new ArgumentNullException("lifetime");
      if (logger == null) throw new ArgumentNullException("logger");
      if (commandLine == null) throw new ArgumentNullException("commandLine");
      if (configurationBuilder == null) throw new ArgumentNullException("configurationBuilder");
      if (exitCodeController == null) throw new ArgumentNullException("exitCodeController");
      if (consoleLogger == null) throw new ArgumentNullException("consoleLogger");

      // Starts as failure; only a completed run with every snapshot saved, or a help request,
      // overwrites it.
      exitCodeController.ExitCode = -1;
      // OK/Cancel and unrecognised dialog styles are answered with IDOK; retry, abort and yes/no
      // styles return null.
      MessageBox.MessageBoxHandlers.Add(lifetime, (owner, text, caption, flags) =>
        {
          // The mask keeps only the button-set bits, so icon and default-button flags don't change
          // which case matches.
          switch (flags & MessageBoxFlags.MB_TYPEMASK)
          {
            case MessageBoxFlags.MB_OKCANCEL:
              return DialogBoxCommandId.IDOK;
            case MessageBoxFlags.MB_CANCELTRYCONTINUE:
            case MessageBoxFlags.MB_RETRYCANCEL:
              return null;
            case MessageBoxFlags.MB_ABORTRETRYIGNORE:
              return null;
            case MessageBoxFlags.MB_YESNOCANCEL:
            case MessageBoxFlags.MB_YESNO:
              return null;
            default:
              return DialogBoxCommandId.IDOK;
          }
        });

      logger.CatchAsOuterDataError(() =>
        {
          try
          {
            ProfileOptions profileOptions = CommandLineParser.Parse<ProfileOptions>(commandLine, false);

            consoleLogger.Debug = profileOptions.DebugLogging;

            ProfileConfiguration configuration = null;
            DoneStrategy doneStrategy = null;

            // XML mode wins when both option groups are present; if neither is set, configuration
            // stays null and the check below throws.
            if (profileOptions.XmlModeOption != null)
            {
              configuration =
                configurationBuilder.BuildConfigurationFromXml(profileOptions.XmlModeOption.ConfigPath);

              doneStrategy = new DoneStrategy(profileOptions.XmlModeOption.StoreSnapshotLocation);
            }
            else if (profileOptions.CommandLineModeOptions != null)
            {
              configuration =
                configurationBuilder.BuildConfigurationFromCommands(profileOptions.CommandLineModeOptions);

              doneStrategy = new DoneStrategy(profileOptions.CommandLineModeOptions.StoreSnapshotLocation);
            }

            if (configuration == null)
              throw new Exception("Invalid command line");

            int childProcessExitCode = runner.RunProfiler(configuration, doneStrategy,
              profileOptions.TakeSnapshotTimeout);
            // Returning here leaves the exit code at -1 even though the profiled process ran to
            // completion.
            if (doneStrategy.HasErrorsOnSavingSnapshot)
              return;

            // With the transparent option the child's exit code is passed through; otherwise
            // success is 0.
            exitCodeController.ExitCode = profileOptions.TransparentExitCodeOption
              ? childProcessExitCode
              : 0;
          }
          catch (CommandLineHelpShownException)
          {
            logger.LogMessage(LoggingLevel.INFO, CommandLineParser.GetHelp<ProfileOptions>(null));
            exitCodeController.ExitCode = 0;
          }
          catch (CommandLineParserException)
          {
            // Help is printed and the parse error rethrown, so the exit code stays -1.
            logger.LogMessage(LoggingLevel.INFO, CommandLineParser.GetHelp<ProfileOptions>(null));
            throw;
          }
          catch (NoConsoleOutputException)
          {
          }
        });
    }
  }

  internal class DoneStrategy : IDoneStrategy
  {
    /// <summary>
    /// Backslash, slash and the drive colon all count as delimiters for TestLastNameInPath.
    /// </summary>
    private const string DirectoryChar = "\\/:";

    #region Fields

    /// <summary>
    /// Shared counter for GenerateNewSnapshotPath; the first generated path gets 1.
    /// </summary>
    private int mySnapshotsTaken;
    private readonly FileSystemPath mySaveSnapshotDirPath;
    private readonly string mySaveSnapshotName;

    private readonly System.Collections.Generic.IList<FileSystemPath> myTakenSnapshots;
    #endregion

    #region Properties

    public bool HasErrorsOnSavingSnapshot { get; private set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Example: an existing folder "C:\out" keeps the name null, so a temporary ".dtp" file name is
    /// generated there; "C:\out\run.dtp" gives directory C:\out and name run.dtp. Throws if the
    /// directory is missing or the first target file already exists.
    /// </summary>
    public DoneStrategy(string fileOrDirectoryPath)
    {
      myTakenSnapshots = new System.Collections.Generic.List<FileSystemPath>();
      FileSystemPath tryGetDirectory = FileSystemPathHelper.BuildAbsolutePathFromCommandLine(fileOrDirectoryPath);
      if (tryGetDirectory != null && tryGetDirectory.ExistsDirectory)
      {
        mySaveSnapshotDirPath = tryGetDirectory;
      }
      else
      {
        // The name stays null only when the existing-directory branch runs, because
        // ExtractFileName always sets it, empty by default.
        ExtractFileName(fileOrDirectoryPath, out mySaveSnapshotDirPath, out mySaveSnapshotName);
      }

      // create temp file if no file name
      if (mySaveSnapshotName == null)
        mySaveSnapshotName = Lifetimes.Using(lt => FileSystemDefinition.CreateTemporaryFile(lt, mySaveSnapshotDirPath, ".dtp", "", null)
          .Name);

      // set current directory as default
      if (mySaveSnapshotDirPath.IsNullOrEmpty())
        mySaveSnapshotDirPath = FileSystemUtil.GetCurrentDirectory();

      if (!mySaveSnapshotDirPath.ExistsDirectory)
        throw new ArgumentException(string.Format("The directory {0} doesn't exist",
          mySaveSnapshotDirPath.QuoteIfNeeded()));

      // Only the first snapshot's name is checked here; numbered names are checked again in
      // OnSnapshotDone.
      FileSystemPath savePath = mySaveSnapshotDirPath.Combine(mySaveSnapshotName);

      if (savePath.ExistsFile)
        throw new ArgumentException(string.Format("The file {0} already exists", savePath.QuoteIfNeeded()));
    }
    #endregion

    #region Public Methods

    public void OnSnapshotDone([NotNull] ResponsibilityEventArgs<SnapshotDoneEventArgs> responsibilityArgs)
    {
      if (responsibilityArgs == null) throw new ArgumentNullException("responsibilityArgs");
      try
      {
        SnapshotDoneEventArgs args = responsibilityArgs.Take();

        Logger.LogMessage("[CustomAction] OnSnapshotDone indexFile='{0}'{1}", args.IndexFile,
          args.SnapshotIdentity.ToLog());
        FileSystemPath result = GenerateNewSnapshotPath();
        try
        {
          if (result.ExistsFile)
            throw new IOException("File already exists");

          // The snapshot is recorded only after the move succeeds, so TakenSnapshots lists only
          // saved files.
          SnapshotUtil.Move(NullProgressIndicator.Instance, args.IndexFile, result);

          myTakenSnapshots.Add(result);
        }
        catch (Exception e)
        {
          throw new Exception(string.Format("Cannot save snapshot to {0}", result.QuoteIfNeeded()), e);
        }
      }
      catch
      {
        // store log error, when safeguard silenced exception
        HasErrorsOnSavingSnapshot = true;

        // The flag is set before rethrowing, so Main still sees the failure even if the caller
        // swallows the exception.
        throw;
      }
    }

    public FileSystemPath GenerateNewSnapshotPath()
    {
      // Interlocked gives concurrent callers distinct numbers; a number is used up even if the
      // later save fails, so numbered names can skip.
      int current = Interlocked.Increment(ref mySnapshotsTaken);

      FileSystemPath filePath = mySaveSnapshotDirPath.Combine(mySaveSnapshotName);

      // Example with name run.dtp: call 1 gives run.dtp, call 3 gives run-3.dtp in the same
      // folder.
      if (current != 1)
      {
        filePath = filePath.Directory.Combine(filePath.NameWithoutExtension +
                                              "-" + current + "." +
                                              filePath.ExtensionNoDot);
      }

      return filePath;
    }

    public void OnLogDone(ResponsibilityEventArgs<LogDoneEventArgs> args)
    {
    }
    #endregion

    #region IDoneStrategy implementation

    public int TakenSnapshotsCount
    {
      get { return myTakenSnapshots.Count; }
    }

    public System.Collections.Generic.IEnumerable<FileSystemPath> TakenSnapshots
    {
      get { return myTakenSnapshots; }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Quote characters become separators and surrounding spaces and tabs are trimmed. A path
    /// ending in a delimiter, "." or ".." is treated as a directory with an empty name; otherwise
    /// the last segment becomes the name.
    /// </summary>
    private void ExtractFileName([CanBeNull] string sourcePath, [CanBeNull] out FileSystemPath directoryPath,
      [CanBeNull] out string fileNamePath)
    {
      fileNamePath = string.Empty;
      directoryPath = null;
      if (!string.IsNullOrEmpty(sourcePath))
      {
        sourcePath = sourcePath.Replace('"', Path.DirectorySeparatorChar).Trim(new[] {' ', '\t'});
        directoryPath = FileSystemPathHelper.BuildAbsolutePath(sourcePath);
        if (!directoryPath.IsNullOrEmpty() &&
            !TestLastNameInPath(sourcePath, DirectoryChar, "") &&
            !TestLastNameInPath(sourcePath, DirectoryChar, ".") &&
            !TestLastNameInPath(sourcePath, DirectoryChar, "..")
          )
        {
          fileNamePath = directoryPath.Name;
          directoryPath = directoryPath.Directory;
        }
      }
    }

    /// <summary>
    /// Example: "C:\out\.." with "..": ends with "..", preceded by '\', so true; "a.." gives false
    /// because 'a' precedes. With an empty lastName, only the final character is tested.
    /// </summary>
    private static bool TestLastNameInPath(string sourcePath, string possibleDirectoryDelimiters, string lastName)
    {
      if (sourcePath == lastName)
        return true;

      // Stops the index below going negative when the path is no longer than the name.
      if (sourcePath.Length <= lastName.Length)
        return false;

      if (lastName.Length > 0 && !sourcePath.EndsWith(lastName))
        return false;

      char charBeforeLastName = sourcePath[sourcePath.Length - lastName.Length - 1];

      return possibleDirectoryDelimiters.Contains(charBeforeLastName);
    }

    #endregion
  }
}
