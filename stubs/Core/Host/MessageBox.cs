/*
 * Stand-in for the platform's message-box interop that the console profiler hooks: while a
 * lifetime lasts, a handler may answer message boxes in place of the user. The flags and the
 * command ids are the Windows message-box values.
 */
using System;
using System.Collections.Generic;
using JetBrains.DataFlow;

namespace JetBrains.Interop.WinApi
{
  [Flags]
  public enum MessageBoxFlags : uint
  {
    MB_OKCANCEL = 1,
    MB_ABORTRETRYIGNORE = 2,
    MB_YESNOCANCEL = 3,
    MB_YESNO = 4,
    MB_RETRYCANCEL = 5,
    MB_CANCELTRYCONTINUE = 6,
    MB_TYPEMASK = 0xF
  }

  public enum DialogBoxCommandId
  {
    IDOK = 1
  }

  /// <summary>
  /// Answers a message box (owner window, text, caption, style), or returns null to leave it to
  /// the user.
  /// </summary>
  public delegate DialogBoxCommandId? MessageBoxHandler(IntPtr owner, string text, string caption, MessageBoxFlags flags);

  public static class MessageBox
  {
    public static readonly HandlerList MessageBoxHandlers = new HandlerList();

    public class HandlerList
    {
      private readonly List<MessageBoxHandler> myHandlers = new List<MessageBoxHandler>();

      public void Add(Lifetime lifetime, MessageBoxHandler handler)
      {
        lock (myHandlers)
          myHandlers.Add(handler);
        lifetime.AddAction(() =>
        {
          lock (myHandlers)
            myHandlers.Remove(handler);
        });
      }
    }
  }
}
