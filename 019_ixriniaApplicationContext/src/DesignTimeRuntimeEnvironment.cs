/*
 * Runtime environment for evaluating expressions against a single screen outside a running
 * application. It plugs in an empty runnable manager, a null logger and an event queue that never
 * runs events. It also uses a global collection whose only default object is the screen, and a
 * builtins set in which a screen-bound Field function replaces any global function of the same
 * name. Field looks up a control on that screen by name or by row and column, and returns an error
 * value when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ixrinia.Fields;
using ixrinia.Repository;
using ixrinia.Objects;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.ApplicationContext
{
	public class DesignTimeRuntimeEnvironment : RuntimeEnvironment, IApplicationRuntimeEnvironment
	{
		public Libraries Libraries { get; }

		#region private
		private class DesignTimeGlobalObjectCollection : GlobalObjectCollection
		{
			private IScreen Screen { get; }

			public DesignTimeGlobalObjectCollection(IScreen screen) :
				base(Array.Empty<Func<object>>())
			{
				Screen = screen;
			}
			public override object DefaultObject(object previousDefaultObject)
			{
				// Any non-null previous object ends the chain, so the screen is the only default
				// object ever offered.
				if (previousDefaultObject != null)
					return null;

				return Screen;
			}
		}

		public class DesignTimeBuiltins : IBuiltins
		{
			public DesignTimeBuiltins(IBuiltins globalBuiltins, Function fieldFunction)
			{
				GlobalBuiltins = globalBuiltins;
				FieldFunction = fieldFunction;
			}

			private IBuiltins GlobalBuiltins { get; }
			private Function FieldFunction { get; }

			public IReadOnlyList<Constant> Constants => GlobalBuiltins.Constants;
			public IReadOnlyList<string> ConstantGroups => GlobalBuiltins.ConstantGroups;
			/// <summary>
			/// Rebuilt as a new list on each read. Every global function whose name matches Field,
			/// in any case, is dropped, and FieldFunction is appended last.
			/// </summary>
			public IReadOnlyList<Function> Functions => GlobalBuiltins.Functions.Where(function => string.Compare(function.Name, FieldFunction.Name, StringComparison.OrdinalIgnoreCase) != 0).Concat(new[] { FieldFunction}).ToList();
			public IReadOnlyList<string> FunctionGroups => GlobalBuiltins.FunctionGroups;

			public Function FindFunction(string name) => string.Compare(name, FieldFunction.Name, StringComparison.OrdinalIgnoreCase) == 0 ? FieldFunction : GlobalBuiltins.FindFunction(name);
			public Constant FindConstant(string name) => GlobalBuiltins.FindConstant(name);
			public bool TryFindFunction(string name, out Function function)
			{
				// Name checks are case-insensitive, so "FIELD" and "field" both resolve to
				// FieldFunction.
				if (string.Compare(name, FieldFunction.Name, StringComparison.OrdinalIgnoreCase) != 0)
					return GlobalBuiltins.TryFindFunction(name, out function);

				function = FieldFunction;
				return true;
			}
			public bool TryFindConstant(string name, out Constant constant) => GlobalBuiltins.TryFindConstant(name, out constant);
		}
		#endregion

		#region implementation RuntimeEnvironment

		public IEventQueue EventQueue => EmptyEventQueue.Default;

		#endregion

		private IScreen Screen { get; }

		private static IBuiltins CreateAggregatedBuiltins(IScreen screen, IBuiltins globalBuiltins)
		{
			// The screen is captured in the lambda, so this Field builtin always searches the
			// screen passed here.
			return new DesignTimeRuntimeEnvironment.DesignTimeBuiltins(globalBuiltins, new Function("Field", "", args => Field(screen, args), FieldParameters));
		}

		public DesignTimeRuntimeEnvironment(IScreen screen, IDispatcher dispatcher, IBuiltins builtins) :
			base(EmptyRunnableManager.Instance, new RuntimeManager(default, default, dispatcher, default), CreateAggregatedBuiltins(screen, builtins), new DesignTimeGlobalObjectCollection(screen), NullLoggerFactory.Instance, dispatcher)
		{
			Screen = screen;
			Libraries = new Libraries(UserTypes);
		}

		public Value Field(Value[] args)
		{
			return Field(Screen, args);
		}

		public static Value Field(IScreen screen, Value[] args)
		{
			// A string first argument is a field name. For example, Field("Total") returns the
			// accessor named Total, or an error value when there is none.
			if (args[0].IsString)
			{
				string name = args[0];
				var tFldAccessor = screen.FindFieldByName(name);
				if (tFldAccessor == null)
				{
					return Value.MakeError();
				}

				return Value.FromObject(tFldAccessor);
			}

			// Otherwise both arguments must be numeric: Field(3, 10) returns the control at row 3,
			// column 10. SingleOrDefault throws InvalidOperationException if two controls share
			// that position.
			if (args[0].IsNumeric && args[1].IsNumeric)
			{
				int row = args[0];
				int column = args[1];
				var tFldAccessor = screen.Controls.SingleOrDefault(control => control.Row == row && control.Column == column);
				if (tFldAccessor == null)
				{
					return Value.MakeError();
				}
				return Value.FromObject(tFldAccessor);
			}

			// Any other shape, such as a numeric row with a string column, gives an error value
			// rather than an exception.
			return Value.MakeError();
		}

		private static Runtime.Parameter[] FieldParameters { get; } =
		{
			new Runtime.Parameter(257, "name/row"),
			new Runtime.Parameter(4099, "column")
		};
	}
}
