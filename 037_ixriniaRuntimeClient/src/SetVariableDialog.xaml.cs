/*
 * Code-behind for a modal window that takes a variable name and a value expression. It binds
 * Builtins from its data context and lets the user build the expression in a separate dialog.
 */
using ixrinia.Controls;
using ixrinia.Utilities;
using System.Linq;
using System.Windows;
using ixrinia.Runtime;

namespace ixrinia.RuntimeClient
{
	public partial class SetVariableDialog : Window, IModalWindowView
	{
		public static readonly DependencyProperty BuiltinsProperty = DependencyProperty.Register(nameof(Builtins), typeof(IBuiltins), typeof(SetVariableDialog), new UIPropertyMetadata(null));

		public IBuiltins Builtins
		{
			get => (IBuiltins)GetValue(BuiltinsProperty);
			set => SetValue(BuiltinsProperty, value);
		}

		public SetVariableDialog()
		{
			InitializeComponent();
			// The path-only binding takes Builtins from the DataContext, which the expression
			// builder dialog needs.
			SetBinding(BuiltinsProperty, new System.Windows.Data.Binding(nameof(Builtins)));

			Width = SystemParameters.PrimaryScreenWidth / 5d;

			OkButton.IsEnabledChanged += OnOkButtonIsEnabledChanged;
		}

		private void OnOkButtonIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Once OK becomes enabled it is made the default button, so Enter activates it.
			if (sender == OkButton && OkButton.IsEnabled)
			{
				OkButton.IsDefault = true;
			}
		}

		private void OnCancelClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		private void OnExpressionButtonClick(object sender, RoutedEventArgs e)
		{
			var owner = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);

			var dialog = new ExpressionBuilderDialog(Builtins)
			{
				Expression = TxtTextValue.Text,
				Owner = owner,
			};

			// The text box is overwritten only when the builder closes with a true result.
			if (dialog.ShowDialog() ?? false)
			{
				TxtTextValue.Text = dialog.Expression;
			}
		}
	}
}
