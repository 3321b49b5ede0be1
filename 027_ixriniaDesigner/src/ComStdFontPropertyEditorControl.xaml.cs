/*
 * Code-behind that ties the expanded state of its ComStdFontPropertyEditor DataContext to whether
 * keyboard focus is inside the control.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Designer
{
	/// <summary>
	/// Interaction logic for ComStdFontPropertyEditor.xaml
	/// </summary>
	public partial class ComStdFontPropertyEditorControl : UserControl
	{
		#region Constructors

		public ComStdFontPropertyEditorControl()
		{
			InitializeComponent();
			this.IsKeyboardFocusWithinChanged += OnIsKeyboardFocusWithinChanged;
		}

		void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var propertyEditor = (DataContext as ComStdFontPropertyEditor);
			propertyEditor.IsExpanded = IsKeyboardFocusWithin;
			// Only on gaining focus does focus move on to the font-name combo box.
			if (propertyEditor.IsExpanded)
				cbFontName.Focus();
		}

		#endregion
	}
}
