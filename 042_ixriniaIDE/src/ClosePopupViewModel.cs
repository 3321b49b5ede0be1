/*
 * Wraps one virtual key as an entry in a close popup. A key code of zero is labelled "Exit
 * Session" and any other code uses the key helper's text; ToString returns that label so a list
 * can show it directly.
 */
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
	public class ClosePopupViewModel
	{
		#region Constructor(s)

		public ClosePopupViewModel(VirtualKey virtualKeyCode)
		{
			if(virtualKeyCode == 0)
			{
				Description = "Exit Session";
			}
			else
			{
				Description = KeyHelper.ToString(virtualKeyCode);
			}
			VirtualKeyCode = virtualKeyCode;
		}

		#endregion // Constructor(s)

		#region Public Properties

		public string Description { get; }

		public VirtualKey VirtualKeyCode { get; }

		#endregion // Public Properties

		#region Public Methods

		public override string ToString()
		{
			return Description;
		}

		#endregion // Public Methods
	}
}
