/*
 * Holds a macro as an ordered, observable list of Action lines and converts it between three
 * forms: script-code text read in Load, a binary record followed by newline-terminated UTF-16
 * lines written by SaveHeader and SaveExtra, and an XML element. Each action added through Load,
 * Add, Insert, Copy or FromXElement gets this macro as its Owner. The ActionManager passed to the
 * constructor builds actions from text and resolves action names when reading XML. Copy and Clone
 * create new Action objects for the copy's lines instead of sharing the source's.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Runtime
{
	/// <summary>
	/// Class that represents a macro, an ordered list of actions.
	/// </summary>
	public class Macro : Runnable
	{
		#region Constructors

		public Macro(ActionManager actionManager, string name)
		{
			m_ActionManager = actionManager;
			m_Actions = new ObservableRangedCollection<Action>();

			Name = name;
			// Named macros start with the HIDESMARTCLIENT flag; the protected constructor sets
			// neither a name nor flags and leaves them to Load or Copy.
			Flags = RunnableFlags.HIDESMARTCLIENT;
		}

		protected Macro(ActionManager actionManager)
		{
			m_ActionManager = actionManager;
			m_Actions = new ObservableRangedCollection<Action>();
		}

		#endregion

		#region Overrides

		protected override void Load(string name, RunnableFlags flags, RunnableReader.PropertyMap propBag)
		{
			base.Load(name, flags, propBag);

			// Loading replaces any existing actions.
			m_Actions.Clear();

			if(propBag.TryGetValue(RunnablePropertyCodes.SCRIPTCODE, out var codeTypeValue))
			{
				var buffer = (string)codeTypeValue.Value;
				// Each pass builds an action from the start of the buffer, then cuts the buffer
				// after the next newline and the spaces after it. The loop ends when no newline
				// remains, when the skipped spaces reach the end, or when the rest is only
				// whitespace.
				while(!string.IsNullOrWhiteSpace(buffer))
				{
					var action = m_ActionManager.BuildAction(buffer, InitType.CREATE_FROM_BUFFER);
					action.Owner = this;
					m_Actions.Add(action);

					var position = buffer.IndexOf('\n');
					if(position < 0)
					{
						break;
					}

					position = buffer.SkipSpaces(position + 1);
					if(position >= buffer.Length)
					{
						break;
					}

					buffer = buffer.Substring(position);
				}
			}
		}

		public override bool IsScript => false;

		public override void Copy(IRunnable runnable)
		{
			if(runnable is Macro macro)
			{
				base.Copy(runnable);

				// The whole source list is read into an array before m_Actions is cleared, so
				// copying a macro onto itself keeps its actions.
				var actions = new Action[macro.Actions.Count];
				for(var i = 0; i < macro.Actions.Count; i++)
				{
					var macroAction = macro.Actions[i];
					var action = new Action();
					macroAction.CopyTo(action);
					action.Owner = this;
					actions[i] = action;
				}
				m_Actions.Clear();
				m_Actions.AddRange(actions);
			}
			else
			{
				throw new System.ArgumentException("Incompatible type '" + runnable.GetType().FullName + "'.");
			}
		}

		#endregion

		#region Properties

		// Observable: the IDE's macro editor follows inserts and removals through it.
		public ObservableRangedCollection<Action> Actions => m_Actions;

		#endregion

		#region Public functions

		public void Add(Action action)
		{
			action.Owner = this;
			m_Actions.Add(action);
		}

		public void Insert(int position, Action action)
		{
			action.Owner = this;
			m_Actions.Insert(position, action);
		}

		public void RemoveAt(int position)
		{
			m_Actions.RemoveAt(position);
		}

		public void Remove(Action action)
		{
			// Does nothing when the action is not in the list.
			var position = m_Actions.IndexOf(action);
			if(position >= 0)
			{
				RemoveAt(position);
			}
		}

		public int FindLineByLabel(string label)
		{
			// Returns the zero-based position of the first action whose label matches, ignoring
			// case and trailing spaces on both sides; for example "Loop " finds an action labelled
			// "LOOP". Empty input or no match gives -1.
			if(string.IsNullOrEmpty(label))
			{
				return -1;
			}
			for(var i = 0; i < Actions.Count; i++)
			{
				var action = Actions[i];
				if(!string.IsNullOrEmpty(action.Label))
				{
					if(string.Compare(action.Label.TrimTrailing(' '), label.TrimTrailing(' '), System.StringComparison.OrdinalIgnoreCase) == 0)
					{
						return i;
					}
				}
			}
			return -1;
		}

		public override object Clone()
		{
			// The nameless constructor is enough because Copy brings over the base properties as
			// well as the actions.
			var macro = new Macro(m_ActionManager);
			macro.Copy(this);
			return macro;
		}

		protected override void SaveHeader(BufferWriter bufferWriter, short props)
		{
			var macro = new MACREC
			{
				sSize = (short)Marshal.SizeOf(typeof(MACREC)),
				dwFlags = Flags & (RunnableFlags)0xFFFF0000,
				sProps = props,
				sActions = (short)Actions.Count
			};

			bufferWriter.Write(MarshalHelper.RawSerialize(macro));
		}

		protected override void SaveExtra(BufferWriter bufferWriter)
		{
			// Each action's text is written as UTF-16 little-endian bytes with a trailing newline,
			// and then the base class appends its own data.
			foreach(var action in Actions)
			{
				var str = action.ToString();
				str += "\n";
				bufferWriter.Write(Encoding.Unicode.GetBytes(str));
			}
			base.SaveExtra(bufferWriter);
		}

		protected ActionManager ActionManager => m_ActionManager;

		public override XElement ToXElement()
		{
			var actions = new XElement("Actions");

			// XML line numbers start at 1, unlike the zero-based positions that FindLineByLabel
			// returns.
			var lineNumber = 1;
			foreach(var action in Actions)
			{
				var element = new XElement("Action", new XAttribute("line", lineNumber++));
				if(!string.IsNullOrEmpty(action.Label))
				{
					element.Add(new XAttribute("label", action.Label));
				}
				if(!string.IsNullOrEmpty(action.Condition))
				{
					element.Add(new XAttribute("condition", action.Condition));
				}
				// The action name and the parameters p1, p2 and so on are written only for lines
				// that have ActionInfo; label-only and blank lines keep just line, label and
				// condition.
				if(action.Info != null)
				{
					element.Add(new XAttribute("action", action.Info.Name));
					for(var index = 0; index < action.Parameters.Count; index++)
					{
						var param = action.Parameters[index];
						element.Add(new XAttribute("p" + (index + 1), param.Value));
					}
				}
				actions.Add(element);
			}

			var root = base.ToXElement();
			root.Add(actions);

			return root;
		}

		public override void FromXElement(XElement element)
		{
			base.FromXElement(element);

			// A missing Actions element reads as no actions, and parsed actions are appended
			// through Add after any actions already held.
			var actions = element.Element("Actions")?.Descendants("Action") ?? Enumerable.Empty<XElement>();
			foreach(var actionElement in actions)
			{
				var label = string.Empty;
				var condition = string.Empty;

				var args = new StringBuilder();
				ActionInfo info = null;

				if(actionElement.Attribute("label")?.Value != null)
				{
					label = actionElement.Attribute("label")?.Value;
				}
				if(actionElement.Attribute("condition")?.Value != null)
				{
					condition = actionElement.Attribute("condition")?.Value;
				}

				// Without an action attribute, info stays null and the line is built with no
				// action.
				if(actionElement.Attribute("action")?.Value != null)
				{
					var actionName = actionElement.Attribute("action")?.Value;
					info = ActionManager.FindActionInfo(actionName);
				}

				// Parameters are read from p1 upward and stop at the first missing number, so p1
				// and p3 without p2 keeps only p1. Each value is quoted and the values are joined
				// with commas into one argument string.
				var index = 1;
				while(true)
				{
					var name = "p" + index;
					if(actionElement.Attribute(name)?.Value == null)
					{
						break;
					}
					if(args.Length > 0)
					{
						args.Append(",");
					}
					args.Append($"{actionElement.Attribute(name)?.Value.AddQuotes('\"')}");

					++index;
				}

				var actionObj = new Action(info, label, condition, args.ToString());
				Add(actionObj);
			}
		}

		#endregion

		#region Data members

		private readonly ActionManager m_ActionManager;
		private readonly ObservableRangedCollection<Action> m_Actions;

		#endregion
	}
}
