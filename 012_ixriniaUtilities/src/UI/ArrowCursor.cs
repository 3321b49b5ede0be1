/*
 * Cursor scope that saves the current override cursor and clears the override until disposed.
 */
using System.Windows.Input;

namespace ixrinia.Utilities.UI
{
	public class ArrowCursor : CursorScope
	{
		#region Creation

		public ArrowCursor()
		{
			s_CursorStack.Push(Mouse.OverrideCursor);
			Mouse.OverrideCursor = null;
		}

		#endregion // Creation
	}
}
