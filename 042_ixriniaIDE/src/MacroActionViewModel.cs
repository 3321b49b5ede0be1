/*
 * Wraps one runtime macro action for the editor's list, exposing its label, condition, code and
 * parameters as bindable properties and raising change notifications when they are edited.
 * Parameter view models are rebuilt from the action whenever its info or contents are replaced,
 * and a property observer forwards Code changes made on the action itself. Breakpoint and
 * instruction-pointer flags select the gutter glyph, and comment state drives borders, colour and
 * hit testing. Static helpers convert a line of tab-separated clipboard text into an action, the
 * reverse of ToClipboardText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
    public class MacroActionViewModel : ObservableObject
    {
        /// <summary>
        /// Watches the wrapped action so that changes to its Code made elsewhere reach bindings on
        /// this view model as a "Code" notification.
        /// </summary>
        readonly PropertyObserver<Runtime.Action> m_ActionPropertyObserver;

		#region Properties

        public Runtime.Action Action { get; private set; }

		string m_LineNumberText;
		bool m_IsBreakPoint;
		InstructionPointerState m_InstructionPointer;

        /// <summary>
        /// -1 means no parameter is active; the setter raises a change only when the index actually
        /// differs.
        /// </summary>
        int m_ActiveParameterIndex = -1;
		#endregion

		#region Constructors

        /// <summary>
        /// Parameter wrappers are built before the observer is registered, so Parameters is never
        /// null once construction returns.
        /// </summary>
        public MacroActionViewModel(Runtime.Action action)
        {
            Action = action;
            EvaluateParameters();

            // register our little watcher object to handle notifications for us
            m_ActionPropertyObserver = new PropertyObserver<Runtime.Action>(Action);
			m_ActionPropertyObserver.RegisterHandler(p => p.Code, (args) =>
			{
				// ui update - the underlying code has changed, raise notification here.
				OnPropertyChanged("Code");
			});
        }

		#endregion

		#region Interface

        public int ActiveParameterIndex
        {
            get { return m_ActiveParameterIndex; }
            set
            {
                if (value != ActiveParameterIndex)
                {
                    m_ActiveParameterIndex = value;
                    OnPropertyChanged("ActiveParameterIndex");
                }
            }
        }


        /// <summary>
        /// Replacing the info raises ActionInfo first, then rebuilds the parameter wrappers from
        /// Action.Parameters and raises Parameters so lists bound to the old wrappers refresh.
        /// </summary>
        public ActionInfo ActionInfo
        {
            get { return Action.Info; }
            set
            {
                if (ActionInfo != value)
                {
                    Action.Info = value;
                    OnPropertyChanged("ActionInfo");

                    EvaluateParameters();
                    OnPropertyChanged("Parameters");
                }
            }
        }

        public string Name
        {
            get { return Action.Info != null ? Action.Info.Name : string.Empty; }
        }


		public string LineNumberText
		{
			get { return m_LineNumberText; }
			set
			{
				if (value != LineNumberText)
				{
					m_LineNumberText = value;
					OnPropertyChanged("LineNumberText");
				}
			}
		}

		/// <summary>
		/// Converts the one-based text to a zero-based index: "1" gives 0 and "12" gives 11, while
		/// empty or non-numeric text gives -1, which also blocks breakpoints.
		/// </summary>
		public int LineNumber
		{
			get
			{
				int number;
				if (Int32.TryParse(LineNumberText, out number))
					return number-1;

				return -1;
			}
		}

		/// <summary>
		/// The incoming value is normalised by ValidateLabel before comparing; a change also raises
		/// IsComment and the hit-test, border and colour properties computed from it, so those
		/// bindings re-read after a label edit.
		/// </summary>
		public string Label
		{
			get { return Action.Label; }
			set
			{
                string label = ValidateLabel(value);
				if (label != Action.Label)
				{
					Action.Label = label;
					OnPropertyChanged("Label");
					OnPropertyChanged("IsComment");
					OnPropertyChanged("IsConditionHitTestVisible");
					OnPropertyChanged("IsActionHitTestVisible");
					OnPropertyChanged("BorderThickness");
					OnPropertyChanged("TextForegroundColor");
				}
			}
		}

		public string Condition
		{
			get { return Action.Condition; }
			set
			{
				if (Condition != value)
				{
					Action.Condition = value;
					OnPropertyChanged("Condition");
				}
			}
		}

        public string Code
        {
            get { return Action.Code; }
        }

        public bool IsComment
        {
            get { return Action.IsComment; }
        }

        public bool IsConditionEmpty
        {
            get { return string.IsNullOrEmpty(Condition); }
        }

        public bool IsActionEmpty
        {
            get { return Action.Info == null; }
        }

        public IList<MacroActionParameterViewModel> Parameters { get; private set; }

		/// <summary>
		/// A comment row lets the condition cell take hits only when its condition holds
		/// non-whitespace text; IsActionHitTestVisible likewise requires an ActionInfo on comment
		/// rows.
		/// </summary>
		public bool IsConditionHitTestVisible
		{
			get
			{
				if (IsComment && Condition.Trim().Length == 0) return false;
				return true;
			}
		}
		public bool IsActionHitTestVisible
		{
			get
			{
				if (IsComment && Action.Info == null) return false;
				return true;
			}
		}

		#endregion

		#region Break Point Members

		/// <summary>
		/// Setting is ignored while LineNumber is negative, so rows without a parseable line number
		/// cannot hold a breakpoint; an actual change also refreshes the glyph.
		/// </summary>
		public bool IsBreakPoint
		{
			get { return m_IsBreakPoint; }
			set
			{
                if (LineNumber < 0)
                {
                    return;
                }

				if (SetProperty(ref m_IsBreakPoint, value, "IsBreakPoint"))
				{
					OnPropertyChanged("BreakPointImageSource");
					OnPropertyChanged("InstructionPointer");
				}
			}
		}

		public InstructionPointerState InstructionPointer
		{
			get { return m_InstructionPointer; }
			set
			{
				if (value != m_InstructionPointer)
				{
					m_InstructionPointer = value;
					OnPropertyChanged("BreakPointImageSource");
				}
			}
		}

		/// <summary>
		/// With no instruction pointer the glyph is DebugBreak or DebugBlank, Direct gives
		/// DebugBreakIP or DebugIP, and Indirect gives DebugBreakIP2 or DebugIP2, each loaded from
		/// the resources assembly through a pack URI.
		/// </summary>
		public string BreakPointImageSourcePath
		{
			get
			{
				string fileName = IsBreakPoint ? @"DebugBreak.png" : @"DebugBlank.png";

				switch (InstructionPointer)
				{
					case InstructionPointerState.Direct:
						fileName = IsBreakPoint ? @"DebugBreakIP.png" : @"DebugIP.png";
						break;

					case InstructionPointerState.Indirect:
						fileName = IsBreakPoint ? @"DebugBreakIP2.png" : @"DebugIP2.png";
						break;
				}

				return @"pack://application:,,,/ixrinia.IDE.Resources;component/Graphics/MacroEditor/" + fileName;
			}
		}

		/// <summary>
		/// Builds a new ImageSource from the pack URI on every read, so each notification for it
		/// yields a freshly converted image.
		/// </summary>
		public ImageSource BreakPointImageSource
		{
			get
			{
				ImageSourceConverter converter = new ImageSourceConverter();
                return (ImageSource)converter.ConvertFromString(BreakPointImageSourcePath);
			}
		}

		#endregion

		#region UI Presentation Properties

		/// <summary>
		/// Comment rows get only a bottom border and green text; other rows get a right and bottom
		/// border and black text.
		/// </summary>
		public Thickness BorderThickness
		{
			get
			{
				return IsComment ? new Thickness(0, 0, 0, 1) : new Thickness(0, 0, 1, 1);
			}
		}
		public Brush TextForegroundColor
		{
			get
			{
				return IsComment ? Brushes.Green : Brushes.Black;
			}
		}

		#endregion

		#region Functions

        /// <summary>
        /// Joins label, condition and action with tabs; the action field is the name, a space, then
        /// each parameter value followed by a tab with the last tab trimmed. With label "L", empty
        /// condition, name "Set" and values "a" and "b" the result is "L\t\tSet a\tb".
        /// </summary>
        public string ToClipboardText()
        {
            string actionText = string.Empty;
            if (Action.Info != null)
            {
                actionText = Action.Info.Name + " ";
            }
            foreach (ActionParameter parameter in Action.Parameters)
            {
                string parameterValue = parameter.Value;
                actionText += parameterValue + "\t";
            }
            if (actionText.EndsWith("\t", StringComparison.Ordinal))
            {
                actionText = actionText.Remove(actionText.Length - 1, 1); // remove the tab
            }

            string label = Action.Label;
            string condition = Action.Condition;
            // Tabs inside label and condition become spaces, because a tab there would shift the
            // fields that ActionFromClipboardText splits on.
            if (Action.Label.Contains("\t"))
            {
                label = Action.Label.Replace("\t", " ");
            }
            if (Action.Condition.Contains("\t"))
            {
                condition = Action.Condition.Replace("\t", " ");
            }
            return label + "\t" + condition + "\t" + actionText;
        }

        public static MacroActionViewModel FromClipboardText(ActionManager actionManager, Macro macro, string text)
        {
            Runtime.Action action = ActionFromClipboardText(actionManager, macro, text);
            return new MacroActionViewModel(action);
        }

        /// <summary>
        /// Fills a fresh blank action field by field and returns early with whatever is set once
        /// the text runs out: no tab leaves it blank, and a single tab sets only the label.
        /// </summary>
        public static Runtime.Action ActionFromClipboardText(ActionManager actionManager, Macro macro, string line)
        {
            Runtime.Action action = actionManager.BuildBlankAction();
            if (line.Length == 0)
            {
                return action;
            }

            int firstTabIndex = line.IndexOf("\t", StringComparison.Ordinal);
            if (firstTabIndex == -1)
            {
                return action;
            }

            action.Label = line.Substring(0, firstTabIndex);
            line = line.Remove(0, firstTabIndex + 1);

            int secondTabIndex = line.IndexOf("\t", StringComparison.Ordinal);
            if (secondTabIndex == -1)
            {
                return action;
            }

            action.Condition = line.Substring(0, secondTabIndex);
            line = line.Remove(0, secondTabIndex + 1);

            // For "L\tx > 1\tSet a\tb" the label is "L", the condition "x > 1" and the name "Set",
            // and the remaining "a\tb" becomes both the code and the tab-split parameter values.
            if (line.Length == 0)
            {
                return action;
            }

            // Find the ActionInfo instance.

            int nextSpace = line.IndexOf(" ", StringComparison.Ordinal);
            string strActionName = line;
            if (nextSpace != -1)
            {
                strActionName = line.Substring(0, nextSpace);
                line = line.Remove(0, nextSpace + 1);
            }

            // An unknown name leaves Info null; the code text is still kept but no parameters are
            // filled.
            ActionInfo actionInfo = actionManager.FindActionInfo(strActionName);
            action.Info = actionInfo;

            // build parameter values
            action.Code = line;

            if (actionInfo == null)
            {
                return action;
            }

            // Values beyond the info's parameter count are dropped; within this branch the minimum
            // is always that count, so five values against three parameters keep the first three,
            // while fewer values leave later parameters untouched.
            string[] args = line.Split('\t');
            if (args.Length > actionInfo.Parameters.Count)
            {
                int nMinimum = Math.Min(args.Length, actionInfo.Parameters.Count);
                string[] subargs = new string[nMinimum];
                Array.Copy(args, 0, subargs, 0, nMinimum);
                args = subargs;
            }

            int nIndex = 0;
            foreach (string strArg in args)
            {
                action.Parameters[nIndex].Value = strArg;
                nIndex++;
            }
            return action;
        }

        public void ClearParameterSelections()
        {
            foreach (var param in Parameters)
            {
                param.TextSelection = TextSelection.SelectNone;
            }
        }

        /// <summary>
        /// Selections are cleared on the current wrappers before EvaluateParameters replaces them
        /// with new ones built from the copied parameters.
        /// </summary>
        internal void CopyFrom(Runtime.Action action)
        {
            action.CopyTo(Action);
            ClearParameterSelections();
            EvaluateParameters();

            OnPropertyChanged("ActionInfo");
            OnPropertyChanged("Parameters");
        }

        /// <summary>
        /// ComboBox parameters get the combo wrapper and every other control type the text wrapper,
        /// in the order of Action.Parameters; the whole list is replaced, so callers raise
        /// Parameters themselves.
        /// </summary>
        private void EvaluateParameters()
        {
            List<MacroActionParameterViewModel> temp = new List<MacroActionParameterViewModel>();
            foreach (ActionParameter param in Action.Parameters)
            {
                ActionParameterControl nControlType = param.Info.ControlType;
                if (nControlType == ActionParameterControl.ComboBox)
                {
                    temp.Add(new MacroActionComboParameterViewModel(this, param));
                }
                else
                {
                    temp.Add(new MacroActionTextParameterViewModel(this, param));
                }
            }

            Parameters = temp.AsReadOnly();
        }

        /// <summary>
        /// Trims leading whitespace; a label then starting with an apostrophe is returned as is,
        /// otherwise all dots are removed, so "  a.b" becomes "ab" while " 'x.y" becomes "'x.y".
        /// Null or empty input passes through unchanged.
        /// </summary>
        private string ValidateLabel(string label)
        {
            if (!string.IsNullOrEmpty(label))
            {
                label = label.TrimStart();
                if (label.StartsWith("'", StringComparison.Ordinal))
                {
                    return label;
                }
                label = label.Replace(".", string.Empty);
            }
            return label;
        }
        #endregion

        /// <summary>
        /// Selects the instruction-pointer glyph variant chosen in BreakPointImageSourcePath.
        /// </summary>
        public enum InstructionPointerState
        {
            None = 0,
            Direct = 1,
            Indirect = 2
        }
    }
}
