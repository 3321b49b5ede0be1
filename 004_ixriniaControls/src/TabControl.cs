using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Controls;

namespace ixrinia.Controls
{
	public class TabControl : System.Windows.Controls.TabControl
	{
		static TabControl()
		{
		}

		public TabControl()
		{
		}

		/// <summary>
		/// Home and End never reach the base handler and are not marked handled here. All other
		/// keys keep the default tab navigation.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
        {
			// For unknown reasons, the TabControl uses End/Home for selecting 
			// the next/prev tab, instead of Left/Right (or Up/Down).  
			// In our application, this wreaks havoc on the expeted behavior.  
			// This fix makes zero sense, but stops tabs from changing when someone hits 
			// End/Home inside a TextBox element of the current tab.
			if (e.Key == Key.End || e.Key == Key.Home)
				return;

			base.OnKeyDown(e);
		}
	}
}
