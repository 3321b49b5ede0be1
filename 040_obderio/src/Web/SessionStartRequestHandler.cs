/*
 * Answers the first requests of a new session by starting the session on a worker thread. Requests
 * needing a running session install a DefaultSessionRequestHandler, run InitWorker through the
 * state manager and wait. RunScript and PlayTransaction then forward to whichever handler is
 * active, while input is refused. InitWorker connects or runs the startup macro, applies the
 * non-Set query options in order and waits for the screen.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities;

using obderio.Web.Configuration;


namespace obderio.Web
{
  public class SessionStartRequestHandler : SessionRequestHandlerBase
  {
    #region Constructors and Destructors

    public SessionStartRequestHandler( ISessionRequestStateManager stateManager, IProcessInputHandler processInputHandler, DisplayManager displayManager, IApplicationRuntimeEnvironment runtimeEnvironment, IHttpSettings settings, IRepository repository, List<QueryOption> queryOptionList )
      : base( stateManager, processInputHandler, displayManager, runtimeEnvironment )
    {
      Repository = repository;
      Settings = settings;
      QueryOptionList = queryOptionList;
    }

    #endregion

    #region Public Methods and Operators

    public override DisplayState GetDisplayState()
    {
      StartWorkerThreadAndWait();
      return base.GetDisplayState();
    }

    public override void ProcessInput( ActionConversionResult action )
    {
      throw new InvalidOperationException( "Cannot process input during startup." );
    }

    public override object RunScript( string scriptName, string functionName, object[] arguments )
    {
      StartWorkerThreadAndWait();
      return StateManager.ActiveHandler.RunScript( scriptName, functionName, arguments );
    }

    public override string[] PlayTransaction( string transactionName, string[] inArguments )
    {
      StartWorkerThreadAndWait();
      return StateManager.ActiveHandler.PlayTransaction( transactionName, inArguments );
    }

    #endregion

    #region Methods

    /// <summary>
    /// Tries to initialize the session by connecting to an existing connection or running
    /// a macro.
    /// </summary>
    private void InitWorkerThread( object state )
    {
      InitWorker();
    }

    private void InitWorker()
    {
      var settings = Settings;
      // StartupOption '1' selects a named connection, and any other value runs StartupMacro. If
      // the named connection is not found, nothing is connected and startup goes on to the query
      // options.
      if (settings.StartupOption == "1")
      {
        var connection = Repository.ConnectionManager.Find( settings.ConnectionName );
        if (connection != null)
        {
          var app = RuntimeEnvironment.Globals.AppObject();
          if (app == null)
          {
            throw new InvalidOperationException( "Cannot find App object." );
          }

          // App members are resolved by name through ObjectMetaInfoRegistry. A missing App object
          // or Connect method stops startup with InvalidOperationException.
          var connectMethod = ObjectMetaInfoRegistry.Get( app ).FindMethodInfo( "Connect" );
          if (connectMethod == null)
          {
            throw new InvalidOperationException( "Cannot find 'App.Connect' method." );
          }

          connectMethod.Invoke( app, new object[] { settings.ConnectionName, -1 } );
        }
      }

      else
      {
        Run( settings.StartupMacro );
      }

      ProcessNonSessionVariableOptions( QueryOptionList );

      DisplayManager.WaitForScreen();
    }

    /// <summary>
    /// Process structured web query options respecting preferences for set, file, form, macro and connection
    /// </summary>
    /// <param name="queryOptionList"></param>
    private void ProcessNonSessionVariableOptions( List<QueryOption> queryOptionList )
    {
      foreach (var queryOption in queryOptionList)
      {
        if (queryOption.Type != QueryType.Set)
        {
          ProcessNonSessionVariableOption( queryOption );
        }
      }
    }

    /// <summary>
    /// Process a structured web query option
    /// </summary>
    /// <param name="queryOption"></param>
    private void ProcessNonSessionVariableOption( QueryOption queryOption )
    {
      var app = RuntimeEnvironment.Globals.AppObject();
      if (app == null)
      {
        throw new InvalidOperationException( "Cannot find App object." );
      }

      var appContext = ObjectMetaInfoRegistry.Get( app );
      var connectMethod = appContext.FindMethodInfo( "Connect" );

      // An untyped value is tried first as a connection name, then as a runnable, and last as a
      // file, which throws if it is not found. Example: 'Main' connects if a connection named Main
      // exists, otherwise runs a matching runnable.
      if (queryOption.Type == default( QueryType ))
      {
        if (Repository.ConnectionManager.Find( queryOption.Value ) != null)
        {
          connectMethod.Invoke( app, new object[] { queryOption.Value, -1 } );
          return;
        }

        if (!Run( queryOption.Value ))
        {
          ProcessFileOption( queryOption.Value );
        }
      }
      else
      {
        // Typed options run with a NullRuntimeContext pushed, and the using block disposes it even
        // on the early return after Connect. An unknown connection name is ignored, and Run's
        // false result for a missing macro is discarded.
        var runtimeContext = new NullRuntimeContext();
        using (RuntimeEnvironment.RuntimeManager.Push( runtimeContext ))
        {
          switch (queryOption.Type)
          {
            case QueryType.Connection:
              if (Repository.ConnectionManager.Find( queryOption.Value ) != null)
              {
                connectMethod.Invoke( app, new object[] { queryOption.Value, -1 } );
                return;
              }
              break;
            case QueryType.File:
              ProcessFileOption( queryOption.Value );
              break;
            case QueryType.Form:
              appContext.FindMethodInfo( "OpenForm" ).Invoke( app, new object[] { queryOption.Value, string.Empty } );
              break;
            case QueryType.Macro:
              Run( queryOption.Value );
              break;
          }
        }
      }
    }

    private void ProcessFileOption( string strFileName )
    {
      var app = RuntimeEnvironment.Globals.AppObject();
      if (app == null)
      {
        throw new InvalidOperationException( "Cannot find App object." );
      }

      var openFileMethod = ObjectMetaInfoRegistry.Get( app ).FindMethodInfo( "OpenFile" );
      // AltDirectorySeparatorChar is converted, so on Windows 'reports/a.txt' becomes
      // 'reports\a.txt'. The name is tried relative to the current directory, then under
      // DataPathResolver.BasePath. Each time it must resolve inside that folder and exist;
      // otherwise the Exception names the base-path candidate.
      var relativeFileName = strFileName.Replace( Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar );
      if (IsInsideFolder( ".", relativeFileName ) && File.Exists( relativeFileName ))
      {
        openFileMethod.Invoke( app, new object[] { relativeFileName, -1 } );
      }
      else
      {
        // If relativeFileName is rooted, Path.Combine returns it unchanged, so the containment
        // check below decides whether it is accepted.
        var fullFileName = Path.Combine( DataPathResolver.BasePath, relativeFileName );
        if (IsInsideFolder( DataPathResolver.BasePath, fullFileName ) && File.Exists( fullFileName ))
        {
          openFileMethod.Invoke( app, new object[] { fullFileName, -1 } );
        }
        else
        {
          throw new Exception( "File \"" + fullFileName + "\" does not exist" );
        }
      }
    }

    private static bool IsInsideFolder( string baseFolder, string path )
    {
      // A trailing separator is appended so that a sibling sharing the prefix does not match. With
      // base 'C:\data' the prefix becomes 'C:\data\', so 'C:\database\f' is rejected. The folder
      // itself also fails, and the comparison ignores case.
      var baseFull = Path.GetFullPath( string.IsNullOrEmpty( baseFolder ) ? "." : baseFolder )
        .TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar ) + Path.DirectorySeparatorChar;
      var fullPath = Path.GetFullPath( path );
      return fullPath.StartsWith( baseFull, StringComparison.OrdinalIgnoreCase );
    }

    /// <summary>
    /// Splits the text into a file name and an action name. Returns false when no runnable has that
    /// file name, so callers can fall back.
    /// </summary>
    private bool Run( string strText )
    {
      ixrinia.Runtime.Runnable.SplitRunnableName( strText, out var fileName, out var actionName );

      var runnable = RuntimeEnvironment.RunnableManager.Find( fileName );
      if (runnable != null)
      {
        RuntimeEnvironment.Run( runnable, new RunOptions( actionName ) );
        return true;
      }

      return false;
    }

    private void StartWorkerThreadAndWait()
    {
      // Every call replaces the active handler and has the state manager run InitWorkerThread
      // again. That method ignores its state argument, so null is passed.
      StateManager.ActiveHandler = new DefaultSessionRequestHandler( StateManager, ProcessInputHandler, DisplayManager, RuntimeEnvironment );
      StateManager.StartThreadAndWait( InitWorkerThread, null );
    }

    protected IRepository Repository { get; }

    protected IHttpSettings Settings { get; }

    private List<QueryOption> QueryOptionList { get; }

    #endregion
  }
}
