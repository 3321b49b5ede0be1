using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// The emulator (5250/3270 text) view of a session; its data context is the session's
	/// EmulatorViewModel. Typed characters go to the host field at the cursor, and the caret follows
	/// the host cursor.
	/// </summary>
	[DesignTimeVisible(false)]
	public partial class Emulator
	{
		public Emulator()
		{
			InitializeComponent();
			DataContextChanged += OnDataContextChanged;
			GotKeyboardFocus += (sender, args) => Screen.Focus();
			Screen.PreviewTextInput += OnPreviewTextInput;
			Screen.SelectionChanged += OnSelectionChanged;
		}

		private EmulatorViewModel ViewModel => DataContext as EmulatorViewModel;

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.OldValue is EmulatorViewModel oldViewModel)
			{
				oldViewModel.PropertyChanged -= OnViewModelPropertyChanged;
			}

			if (e.NewValue is EmulatorViewModel newViewModel)
			{
				newViewModel.PropertyChanged += OnViewModelPropertyChanged;
				ShowCaret();
			}
		}

		private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(EmulatorViewModel.CaretTextIndex) || e.PropertyName == nameof(EmulatorViewModel.Text))
			{
				Dispatcher.BeginInvoke(new System.Action(ShowCaret));
			}
		}

		private void ShowCaret()
		{
			var viewModel = ViewModel;
			if (viewModel != null && viewModel.CaretTextIndex <= Screen.Text.Length)
			{
				Screen.CaretIndex = viewModel.CaretTextIndex;
			}
		}

		private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			var viewModel = ViewModel;
			if (viewModel == null)
			{
				return;
			}

			foreach (var ch in e.Text)
			{
				if (!char.IsControl(ch) && !viewModel.TypeCharacter(ch))
				{
					System.Media.SystemSounds.Beep.Play();
					break;
				}
			}

			e.Handled = true;
		}

		/// <summary>
		/// A caret moved with the mouse or the arrow keys moves the host cursor.
		/// </summary>
		private void OnSelectionChanged(object sender, RoutedEventArgs e)
		{
			var viewModel = ViewModel;
			if (viewModel == null || viewModel.Columns <= 0)
			{
				return;
			}

			var index = Screen.CaretIndex;
			var offset = index - index / (viewModel.Columns + 1);
			if (offset != viewModel.CaretOffset)
			{
				viewModel.CaretOffset = offset;
			}
		}
	}
}
