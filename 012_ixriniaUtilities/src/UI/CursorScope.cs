/*
 * Dispose pops the previous Mouse.OverrideCursor from a stack shared by all scopes, which derived
 * constructors push, so nested scopes must be disposed innermost first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace ixrinia.Utilities.UI
{
	public class CursorScope : IDisposable
	{
		#region Creation

		public CursorScope()
		{
		}

		#endregion // Creation

		#region Cursor Scope Implementation

		public void Dispose()
		{
			Mouse.OverrideCursor = s_CursorStack.Pop();
		}

		#endregion // Cursor Scope Implementation

		#region Private Data

		protected static Stack<Cursor> s_CursorStack = new Stack<Cursor>();

		#endregion // Private Data
	}

}
