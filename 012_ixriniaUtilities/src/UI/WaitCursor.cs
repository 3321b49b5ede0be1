/*
 * Cursor scope that saves the current override cursor and shows the wait cursor until disposed.
 */
using System.Windows.Input;

namespace ixrinia.Utilities.UI
{
	public class WaitCursor : CursorScope
	{
		#region Creation

		public WaitCursor()
		{
			s_CursorStack.Push(Mouse.OverrideCursor);
			Mouse.OverrideCursor = Cursors.Wait;
		}

		#endregion // Creation
	}
}
