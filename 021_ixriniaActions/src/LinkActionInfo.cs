/*
 * Declares five link actions: LinkInitiate, LinkTerminate, LinkRequest, LinkPoke and LinkExecute.
 * Each has its own parameter list with empty string defaults. Every Execute throws
 * ActionNotSupportedException for the action, so only the parameter declarations and defaults take
 * effect, and running any of them stops the macro with that exception.
 */
using ixrinia.Objects;
using ixrinia.Runtime;

namespace ixrinia.Actions
{
    /// <summary>
    /// Initiate an advise loop
    /// </summary>
    [NewlookAction]
    [NewlookNotYetImplemented(true)]
    public class LinkInitiateActionInfo : ActionInfo
    {
	    /// <summary>
	    /// The three parameter infos fix indices 0 to 2, which InitialiseParameters sets to empty
	    /// strings.
	    /// </summary>
	    public LinkInitiateActionInfo() : base(
            "LinkInitiate", 
            0, 
            new ActionParameterInfo( "Link", 0, 0, 1),
            new ActionParameterInfo( "Source", 0, 0, 0),
            new ActionParameterInfo( "Topic", 0, 0, 0))
    	{
    	}

		public override void InitialiseParameters(Action action)
		{
			action.Parameters[0].Value = "";
			action.Parameters[1].Value = "";
			action.Parameters[2].Value = "";
		}

		public override void Execute(MacroRuntime runtime, Macro macro, Action action)
		{
			// Throws on every call before reading any parameter, so nothing is evaluated and no
			// link is made.
			throw new ActionNotSupportedException(action);
		}
		}

    /// <summary>
    /// Terminate an advise loop
    /// </summary>
    [NewlookAction]
    [NewlookNotYetImplemented(true)]
    public class LinkTerminateActionInfo : ActionInfo
    {
	    /// <summary>
	    /// Declares only the Link parameter, so InitialiseParameters sets index 0 alone.
	    /// </summary>
	    public LinkTerminateActionInfo() : base(
            "LinkTerminate", 
            0, 
            new ActionParameterInfo( "Link", 0, 0, 0))
    	{
    	}

		public override void InitialiseParameters(Action action)
		{
			action.Parameters[0].Value = "";
		}

		public override void Execute(MacroRuntime runtime, Macro macro, Action action)
		{
			// Always throws ActionNotSupportedException for the action, as the other link actions
			// do.
			throw new ActionNotSupportedException(action);
		}
    }

    /// <summary>
    /// Request a data item from a server spooler
    /// </summary>
    [NewlookAction]
    [NewlookNotYetImplemented(true)]
    public class LinkRequestActionInfo : ActionInfo
    {
	    /// <summary>
	    /// Link, Item and Data map to indices 0, 1 and 2 below.
	    /// </summary>
	    public LinkRequestActionInfo() : base(
            "LinkRequest", 
            0, 
            new ActionParameterInfo( "Link", 0, 0, 0),
            new ActionParameterInfo( "Item", 0, 0, 0),
            new ActionParameterInfo( "Data", 0, 0, 1))
    	{
    	}

		public override void InitialiseParameters(Action action)
		{
			action.Parameters[0].Value = "";
			action.Parameters[1].Value = "";
			action.Parameters[2].Value = "";
		}

		public override void Execute(MacroRuntime runtime, Macro macro, Action action)
		{
			// Throws before any parameter is read.
			throw new ActionNotSupportedException(action);
		}
    }

    /// <summary>
    /// Send data to a linked application
    /// </summary>
    [NewlookAction]
    [NewlookNotYetImplemented(true)]
    public class LinkPokeActionInfo : ActionInfo
    {
	    /// <summary>
	    /// Same three-parameter layout as LinkRequest, with every parameter declared using flag 0.
	    /// </summary>
	    public LinkPokeActionInfo() : base(
            "LinkPoke", 
            0, 
            new ActionParameterInfo( "Link", 0, 0, 0),
            new ActionParameterInfo( "Item", 0, 0, 0),
            new ActionParameterInfo( "Data", 0, 0, 0))
    	{
    	}

		public override void InitialiseParameters(Action action)
		{
			action.Parameters[0].Value = "";
			action.Parameters[1].Value = "";
			action.Parameters[2].Value = "";
		}

		public override void Execute(MacroRuntime runtime, Macro macro, Action action)
		{
			// No data is evaluated or sent; the call ends with ActionNotSupportedException.
			throw new ActionNotSupportedException(action);
		}
		}

    /// <summary>
    /// Execute a macro in a linked application
    /// </summary>
    [NewlookAction]
    [NewlookNotYetImplemented(true)]
    public class LinkExecuteActionInfo : ActionInfo
    {
	    /// <summary>
	    /// Link and Command map to indices 0 and 1.
	    /// </summary>
	    public LinkExecuteActionInfo() : base(
            "LinkExecute", 
            0, 
            new ActionParameterInfo( "Link", 0, 0, 0),
            new ActionParameterInfo( "Command", 0, 0, 0))
    	{
    	}

		public override void InitialiseParameters(Action action)
		{
			action.Parameters[0].Value = "";
			action.Parameters[1].Value = "";
		}

		public override void Execute(MacroRuntime runtime, Macro macro, Action action)
		{
			// Throws without evaluating Command.
			throw new ActionNotSupportedException(action);
		}
    }
}
