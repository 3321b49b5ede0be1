/*
 * Keeps the state of one script run on native COM internals: status flags, lists of global
 * variables and functions, and the breakpoints last applied. Each Invoke overload calls the
 * four-argument Invoke, passing null for whatever it lacks and discarding the return value.
 * SetBreakPoints compares the breakpoint source's current set for this script with the set from
 * the previous call and applies only the difference. OnStarted and OnStopped set the flag that
 * IsExecuting reports. Dispose frees the native internals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ixrinia.Runtime;

namespace ixrinia.WindowsScriptHost
{
  public partial class ScriptEngine : IDisposable
  {
    private ScriptRuntime m_ScriptRuntime;
    private ScriptData m_ScriptData;
    private IGlobalObjectCollection m_pObjects;
    private IBreakPointSource m_BreakPointSource;
    /// <summary>
    /// Null until the first SetBreakPoints call, which makes every current breakpoint count as
    /// added.
    /// </summary>
    private List<BreakPoint> m_PreviousBreakPoints;
    private unsafe ScriptEngineCOMInternals* m_pCOMInternals;
    private bool m_bDebuggingSupport;
    private bool m_bScriptParsed;
    private bool m_bScriptStarted;
    private bool m_bScriptExecuting;
    private bool m_bScriptFinished;
    private List<string> m_GlobalVariables;
    private List<string> m_GlobalFunctions;

    private unsafe void ReleaseCOMInternals()
    {
      ScriptEngineCOMInternals* internals = this.m_pCOMInternals;
      // A null pointer means the internals were already released, so a second Dispose does
      // nothing.
      if (internals != null)
      {
        Module1.ScriptEngineCOMInternalsDestruct(internals);
        Module1.delete((void*) internals, 36U);
        this.m_pCOMInternals = null;
      }
    }

    public void Invoke([MarshalAs(UnmanagedType.U1)] bool bBreakOnStart)
    {
      object a_ReturnValue = (object) null;
      this.Invoke(bBreakOnStart, (string) null, (object[]) null, ref a_ReturnValue);
    }

    public void Invoke([MarshalAs(UnmanagedType.U1)] bool bBreakOnStart, string entryPoint)
    {
      object a_ReturnValue = (object) null;
      this.Invoke(bBreakOnStart, entryPoint, (object[]) null, ref a_ReturnValue);
    }

    public void Invoke([MarshalAs(UnmanagedType.U1)] bool bBreakOnStart, string entryPoint, object[] args)
    {
      object a_ReturnValue = (object) null;
      this.Invoke(bBreakOnStart, entryPoint, args, ref a_ReturnValue);
    }

    public ScriptData GetScript() => this.m_ScriptData;

    [return: MarshalAs(UnmanagedType.U1)]
    public bool IsExecuting() => this.m_bScriptExecuting;

    [return: MarshalAs(UnmanagedType.U1)]
    public bool IsFinished() => this.m_bScriptFinished;

    public List<string> GetGlobals() => this.m_GlobalVariables;

    public List<string> GetFunctions() => this.m_GlobalFunctions;

    public void SetBreakPoints()
    {
      // Without debugging support nothing is sent and the previous snapshot stays as it was.
      if (this.m_bDebuggingSupport)
      {
        IEnumerable<BreakPoint> currentBreakPoints = this.m_BreakPointSource.ForRunnable(this.m_ScriptData.Name, true);
        IEnumerable<BreakPoint> addedBreakPoints;
        IEnumerable<BreakPoint> removedBreakPoints;
        if (this.m_PreviousBreakPoints == null)
        {
          addedBreakPoints = currentBreakPoints;
          removedBreakPoints = (IEnumerable<BreakPoint>) Enumerable.Empty<BreakPoint>();
        }
        else
        {
          // Example: previous {A,B} and current {B,C} give added {C} and removed {A}. B matches by
          // BreakPoint equality and is left alone.
          addedBreakPoints = currentBreakPoints.Except<BreakPoint>((IEnumerable<BreakPoint>) this.m_PreviousBreakPoints);
          removedBreakPoints = this.m_PreviousBreakPoints.Except<BreakPoint>(currentBreakPoints);
        }
        // Copied with ToList so the next call compares against a fixed list. The Except results
        // above already hold the old list and are not affected.
        this.m_PreviousBreakPoints = currentBreakPoints.ToList<BreakPoint>();
        using (IEnumerator<BreakPoint> enumerator = addedBreakPoints.GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            BreakPoint current = enumerator.Current;
            // Additions are applied first, with false as the second argument. Removals follow
            // below with true.
            this.SetBreakPoint(current, false);
          }
        }
        using (IEnumerator<BreakPoint> enumerator = removedBreakPoints.GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            BreakPoint current = enumerator.Current;
            this.SetBreakPoint(current, true);
          }
        }
        GC.KeepAlive((object) this);
      }
    }

    internal void OnStarted() => this.m_bScriptExecuting = true;

    internal void OnStopped() => this.m_bScriptExecuting = false;

    /// <summary>
    /// Runs once, before the first instance or static member is used, so the type library is
    /// registered before any engine exists.
    /// </summary>
    static ScriptEngine() => ScriptEngine.RegisterTypeLibraryForCurrentUser();

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        // Only the native internals need explicit release. Managed fields are left to the garbage
        // collector.
        this.ReleaseCOMInternals();
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize((object) this);
      GC.KeepAlive((object) this);
    }
  }
}
