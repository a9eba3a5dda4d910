/*
 * Supports a profiling session in two ways. Two callbacks forward snapshot-done and log-done
 * events to a client strategy and log any exception instead of letting it escape.
 * ProfileController watches connection add/remove events and wraps each measurement core in a
 * CoreController. StopProfilerAndGetSnapshots closes the host profile, sets a terminating flag and
 * asks every tracked core to close. Each CoreController reacts to its core's state changes under a
 * lock, moving the core through stop-save and close once termination is requested. The flag is
 * also handed to cores that connect later.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.Progress;
using JetBrains.Common.Util;
using JetBrains.DataFlow;
using JetBrains.Profiler;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Launcher;
using JetBrains.Profiler.Profile;
using JetBrains.Profiler.Snapshot;
using JetBrains.Profiler.Snapshot.Common;
using JetBrains.Profiler.Util;
using JetBrains.Threading;
using JetBrains.Util;


namespace JetBrains.dotTrace.ConsoleProfiler
{
  [ShellComponent]
  public class ConsoleProfilerRunner
  {
    [NotNull]
    private readonly Lifetime myLifetime;
    [NotNull]
    private readonly ILogger myLogger;
    [NotNull]
    private readonly IThreading myThreading;
    [NotNull]
    private readonly IHostManager myHostManager;

    public ConsoleProfilerRunner([NotNull]Lifetime lifetime, [NotNull]ILogger logger, [NotNull]IThreading threading, [NotNull]IHostManager hostManager)
    {
      // Only logger gets a runtime null check; the other arguments are stored as given.
      if (logger == null) throw new ArgumentNullException("logger");
      myLifetime = lifetime;
      myLogger = logger;
      myThreading = threading;
      myHostManager = hostManager;
    }

    /// <summary>
    /// Starts the session on the host the configuration names and waits for it to finish. When
    /// the timeout (in seconds, 0 for none) passes first, the snapshots are taken through
    /// ProfileController and the session is awaited again. Returns the profiled process's exit
    /// code.
    /// </summary>
    public int RunProfiler([NotNull]ProfileConfiguration configuration, [NotNull]IDoneStrategy doneStrategy, int timeout)
    {
      if (configuration == null) throw new ArgumentNullException("configuration");
      if (doneStrategy == null) throw new ArgumentNullException("doneStrategy");
      using (var definition = Lifetimes.Define(myLifetime))
      {
        var lifetime = definition.Lifetime;
        var dispatcher = new JetDispatcher();
        var hostProfile = HostUtil.CreateHost(configuration.HostParameters, lifetime, myHostManager).CreateProfile(configuration);
        // Subscribed before the start, so no snapshot of a short-lived process is missed.
        hostProfile.SnapshotDone.Advise(lifetime, args => OnSnapshotDone(dispatcher, doneStrategy, args));
        hostProfile.LogDone.Advise(lifetime, args => OnLogDone(dispatcher, doneStrategy, args));
        var profileController = new ProfileController(lifetime, hostProfile);
        hostProfile.Start();
        if (!hostProfile.WaitForFinished(timeout > 0 ? TimeSpan.FromSeconds(timeout) : System.Threading.Timeout.InfiniteTimeSpan))
        {
          myLogger.LogMessage(LoggingLevel.INFO, string.Format("The profiling timeout of {0} s has passed: taking snapshots", timeout));
          profileController.StopProfilerAndGetSnapshots();
          hostProfile.WaitForFinished(System.Threading.Timeout.InfiniteTimeSpan);
        }
        return hostProfile.ExitCode;
      }
    }

    private void OnSnapshotDone([NotNull]JetDispatcher dispatcher, [NotNull]IDoneStrategy clientStrategy, ResponsibilityEventArgs<SnapshotDoneEventArgs> args)
    {
      if (dispatcher == null) throw new ArgumentNullException("dispatcher");
      if (clientStrategy == null) throw new ArgumentNullException("clientStrategy");
      try
      {
        // Exceptions from the strategy are logged, so a failing client handler does not propagate
        // out of the event callback.
        clientStrategy.OnSnapshotDone(args);
      }
      catch (Exception exception)
      {
        myLogger.LogOuterDataException(exception);
      }
    }

    private void OnLogDone([NotNull]JetDispatcher dispatcher, [NotNull]IDoneStrategy clientStrategy, ResponsibilityEventArgs<LogDoneEventArgs> args)
    {
      if (dispatcher == null) throw new ArgumentNullException("dispatcher");
      if (clientStrategy == null) throw new ArgumentNullException("clientStrategy");
      try
      {
        // Same guard as OnSnapshotDone, applied to log completion.
        clientStrategy.OnLogDone(args);
      }
      catch (Exception exception)
      {
        myLogger.LogOuterDataException(exception);
      }
    }

    private class ProfileController
    {
      /// <summary>
      /// Set under the myConnectedCores lock in StopProfilerAndGetSnapshots and read when a new
      /// core connects.
      /// </summary>
      private volatile bool myIsTerminating;

      /// <summary>
      /// Both the connection callback and StopProfilerAndGetSnapshots lock this dictionary, so
      /// adds, removes and the final close pass never interleave.
      /// </summary>
      private readonly Dictionary<IMeasureCoreHostProfile, CoreController> myConnectedCores = new Dictionary<IMeasureCoreHostProfile, CoreController>();
      private readonly IHostProfileSubscription myHostProfileSubscription;

      public ProfileController(Lifetime lifetime, IHostProfileSubscription hostProfileSubscription)
      {
        myHostProfileSubscription = hostProfileSubscription;
        hostProfileSubscription.Connections.AddRemove.Advise(lifetime, a =>
          {
            // Connections that are not measurement cores are ignored.
            var coreHostProfile = a.Value as IMeasureCoreHostProfile;
            if (coreHostProfile == null)
              return;
            lock (myConnectedCores)
            {
              // Removal is handled before addition. Dictionary.Add throws if the same core is
              // added again while still tracked.
              if (a.IsRemoving)
                myConnectedCores.Remove(coreHostProfile);
              if (a.IsAdding)
                myConnectedCores.Add(coreHostProfile, new CoreController(lifetime, coreHostProfile, myIsTerminating));
            }
          });
      }

      public bool StopProfilerAndGetSnapshots()
      {
        ((IHostProfile)myHostProfileSubscription).CloseAll();
        lock (myConnectedCores)
        {
          myIsTerminating = true;
          if (myConnectedCores.Values.Count == 0)
            return false;
          myConnectedCores.Values.ForEach(t => t.Close());
          return true;
        }
      }

      private class CoreController
      {
        /// <summary>
        /// Arms the state machine; until it is true, state changes are ignored.
        /// </summary>
        private volatile bool myIsTerminating;
        /// <summary>
        /// Ensures a core is closed at most once, however many states arrive later.
        /// </summary>
        private volatile bool myAlreadyTerminated;
        private readonly object myLockObject = new object();
        private readonly IMeasureCoreHostProfile myMeasureCore;

        public CoreController(Lifetime lifetime, IMeasureCoreHostProfile measureCore, bool terminateAsSoonAsPossible)
        {
          myIsTerminating = terminateAsSoonAsPossible;
          myMeasureCore = measureCore;
          // Each new state is handled under myLockObject, the same lock Close takes, so a state
          // change and Close never run StateChanged at the same time.
          myMeasureCore.MeasureState.Change.Advise_HasNew(lifetime, t =>
            {
              lock (myLockObject)
                StateChanged(t.New);
            });
        }

        /// <summary>
        /// Example: if Close runs while the core is Waiting, StopSave is called and the flag stays
        /// unset. The later Saving state is ignored, and ProfilingSaved then closes the core, with
        /// CoreCloseWay.Profiling when allowed.
        /// </summary>
        private void StateChanged(MeasureCoreHostProfileStates newState)
        {
          if (!myIsTerminating || myAlreadyTerminated)
            return;
          switch (newState)
          {
            case MeasureCoreHostProfileStates.NotConnected:
            case MeasureCoreHostProfileStates.Connected:
            case MeasureCoreHostProfileStates.Ready:
              myMeasureCore.Close(CoreCloseWay.Normally);
              myAlreadyTerminated = true;
              break;
            case MeasureCoreHostProfileStates.Waiting:
              myMeasureCore.StopSave();
              break;
            case MeasureCoreHostProfileStates.ProfilingSaved:
              if (myMeasureCore.CanClose(CoreCloseWay.Profiling))
                myMeasureCore.Close(CoreCloseWay.Profiling);
              else
                myMeasureCore.Close(CoreCloseWay.Normally);
              myAlreadyTerminated = true;
              break;
            // Profiling and Saving take no action; the next state change decides what happens.
            case MeasureCoreHostProfileStates.Profiling:
            case MeasureCoreHostProfileStates.Saving:
              return;
            default:
              // An unrecognised state throws, and the exception leaves from inside the lock.
              throw new ArgumentOutOfRangeException("newState", newState, null);
          }
        }

        /// <summary>
        /// Evaluates the current state at once, because no further state change may ever arrive to
        /// trigger StateChanged.
        /// </summary>
        public void Close()
        {
          lock (myLockObject)
          {
            myIsTerminating = true;
            StateChanged(myMeasureCore.MeasureState.Value);
          }
        }
      }
    }
  }
}
