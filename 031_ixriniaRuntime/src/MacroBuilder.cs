/*
 * Builds a Macro one line at a time through chained calls, either by starting a new named macro
 * stamped with the configured user name and company, or by appending to a macro passed in. Action
 * lines are resolved by name through the ActionManager, with every argument wrapped in double
 * quotes, while label-only and blank lines carry no ActionInfo. BuiltMacro returns the instance
 * being built, so later builder calls keep changing it.
 */
using System;
using ixrinia.Configuration;

namespace ixrinia.Runtime
{
	/// <summary>
	/// Class that helps in building macros
	/// </summary>
	public class MacroBuilder
	{
		#region Public functions

		public static string QuoteString(string text)
		{
			// For example, abc becomes "abc"; the text is used exactly as given.
			return "\"" + text + "\"";
		}

		public static MacroBuilder BuildMacro(ActionManager actionManager, string name)
		{
			return new MacroBuilder(actionManager, name);
		}

		public static MacroBuilder BuildMacro(ActionManager actionManager, Macro macro)
		{
			return new MacroBuilder(actionManager, macro);
		}

		public MacroBuilder Action(string actionName, params string[] args)
		{
			var action = CreateAction(actionName, args);
			m_Macro.Add(action);
			return this;
		}

		public MacroBuilder ConditionAction(string condition, string actionName, params string[] args)
		{
			var action = CreateAction(actionName, args);
			action.Condition = condition;
			
			m_Macro.Add(action);
			return this;
		}

		public MacroBuilder LabelAction(string label, string actionName, params string[] args)
		{
			var action = CreateAction(actionName, args);
			action.Label = label;
			
			m_Macro.Add(action);
			return this;
		}

		public MacroBuilder Label(string label)
		{
			// A label-only line has no ActionInfo, an empty condition and empty parameters.
			var action = new Action(null, label, string.Empty, string.Empty);
			
			m_Macro.Add(action);
			return this;
		}
		
		public MacroBuilder LabelConditionAction(string label, string condition, string actionName, params string[] args)
		{
			var action = CreateAction(actionName, args);
			action.Label = label;
			action.Condition = condition;

			m_Macro.Add(action);
			return this;
		}

		public MacroBuilder BlankLine()
		{
			var action = new Action(null, string.Empty, string.Empty, string.Empty);
			m_Macro.Add(action);
			return this;
		}

		/// <summary>
		/// Returns the same instance the builder keeps adding to, not a copy.
		/// </summary>
		public Macro BuiltMacro()
		{
			return m_Macro;
		}

		#endregion

		#region Private constructors

		private MacroBuilder(ActionManager actionManager, string name)
		{
			m_ActionManager = actionManager;
			m_Macro = new Macro(actionManager, name);
			m_Macro.Author = OptionsSingleton.Options.UserName;
			m_Macro.Company = OptionsSingleton.Options.Company;
		}

		private MacroBuilder(ActionManager actionManager, Macro macro)
		{
			m_ActionManager = actionManager;
			m_Macro = macro;
		}

		#endregion

		#region Helper functions

		private Action CreateAction(string actionName, params string[] args)
		{
			var actionInfo = m_ActionManager.FindActionInfo(actionName);
			if(actionInfo == null)
			{
				// An unknown action name throws ArgumentException before anything is added to the
				// macro.
				throw new ArgumentException("Count not find action '" + actionName + "'", nameof(actionName));
			}

			// For example, the args a and b become the parameter string "a", "b", joined with a
			// comma and a space.
			args = Array.ConvertAll(args, QuoteString);
			return new Action(actionInfo, string.Empty, string.Empty, string.Join(", ", args));
		}

		#endregion

		#region Data members

		private readonly ActionManager m_ActionManager;
		private readonly Macro m_Macro;

		#endregion

	}
}
