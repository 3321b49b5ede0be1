/*
 * Code-behind whose edit button runs the GotoRunnable designer command with the
 * EventPropertyEditor's Text as parameter and this control as command target.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Designer
{
	/// <summary>
	/// Interaction logic for EventPropertyEditorControl.xaml
	/// </summary>
	public partial class EventPropertyEditorControl : UserControl
	{
		#region Constructors

		public EventPropertyEditorControl()
		{
			InitializeComponent();
		}

		#endregion

		private void OnEditButtonClicked(object sender, RoutedEventArgs e)
		{
			var propertyEditor = this.DataContext as EventPropertyEditor;
			// Without an EventPropertyEditor DataContext the click does nothing.
			if (propertyEditor != null)
				DesignerCommands.GotoRunnable.Execute(propertyEditor.Text, this);
		}
	}
}
