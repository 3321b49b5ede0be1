/*
 * Supplies the parser with builtins, globals and its own variable manager, and hands out LValues
 * wired to callbacks that raise VariableSet, ObjectSet or RecordSet when an assignment goes
 * through them. Listeners of GetOrSetMember can veto a member access through OnGetOrSetMember.
 */
using System;
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Runtime
{
	public class ParserEnvironment : IParserEnvironment
	{
		public ParserEnvironment(IBuiltins builtins, IGlobalObjectCollection globals)
		{
			// Created here and owned by this instance, so Dispose disposes it; builtins and
			// globals come from the caller and are left alone.
			VariableManager = new VariableManager();
			Builtins = builtins;
			Globals = globals;
		}

		#region IParserEnvironment Implementation

		public void Dispose()
		{
			VariableManager.Dispose();
		}

		#endregion

		#region ILValueFactory Implementation

		public LValue CreateLValue(Variable variable)
		{
			return new LValue(variable, OnVariableSet);
		}

		public LValue CreateLValue(object obj, string propertyName)
		{
			return new LValue(obj, propertyName, OnObjectSet);
		}

		public LValue CreateLValue(VRecord record, string elementName)
		{
			return new LValue(record, elementName, OnRecordSet);
		}

		#endregion

		public IBuiltins Builtins { get; }

		public IVariableManager VariableManager { get; }

		public IGlobalObjectCollection Globals { get; }

		#region Events

		public virtual bool OnGetOrSetMember(int code, string name, string propertyName)
		{
			if (GetOrSetMember == null)
			{
				// Nobody cares, continue processing
				return true;
			}

			var args = new GetOrSetMemberArgs(code, name, propertyName);

			// Listeners run one by one in subscription order and share a single args object. The
			// first one that clears Continue ends the loop, so later listeners are not called and
			// false is returned.
			foreach (var listener in GetOrSetMember.GetInvocationList())
			{
				((EventHandler<GetOrSetMemberArgs>)listener)(this, args);

				// Did at least one listener say stop processing?
				if (!args.Continue)
				{
					return false;
				}
			}

			return true;
		}

		public event EventHandler<GetOrSetMemberArgs> GetOrSetMember;
		public event EventHandler<VariableSetArgs> VariableSet;
		public event EventHandler<ObjectSetArgs> ObjectSet;
		public event EventHandler<RecordSetArgs> RecordSet;

		protected virtual void OnVariableSet(Variable variable, Index index)
		{
			VariableSet?.Invoke(this, new VariableSetArgs(variable, index));
		}

		protected virtual void OnObjectSet(object theObject, string propertyName)
		{
			ObjectSet?.Invoke(this, new ObjectSetArgs(theObject, propertyName));
		}

		protected virtual void OnRecordSet(VRecord record, string elementName)
		{
			RecordSet?.Invoke(this, new RecordSetArgs(record, elementName));
		}

		#endregion
	}
}
