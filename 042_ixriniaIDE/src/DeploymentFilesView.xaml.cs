/*
 * Mirrors the tree view's selected deployment file into a bindable SelectedFile dependency
 * property, since TreeView.SelectedItem is read-only in WPF.
 */
namespace ixrinia.IDE
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using ixrinia.Controls;

	public partial class DeploymentFilesView : UserControl
	{
		public static readonly DependencyProperty SelectedFileProperty =
			DependencyProperty.Register(
				nameof(SelectedFile),
				typeof(DeploymentFileViewModel),
				typeof(DeploymentFilesView),
				new FrameworkPropertyMetadata
				{
					DefaultValue = null
				});


		public DeploymentFileViewModel SelectedFile
		{
			get => (DeploymentFileViewModel)this.GetValue(SelectedFileProperty);

			set => this.SetValue(SelectedFileProperty, value);
		}

		public DeploymentFilesView()
		{
			this.InitializeComponent();
			this.Loaded += this.OnLoaded;
		}

		private void OnLoaded(object sender, EventArgs e)
		{
			// The selection handler is attached once the control has loaded. From then on, each
			// selection change replaces SelectedFile, and a null selection clears it.
			this.TreeView.SelectedItemChanged += this.OnTreeViewSelectedItemChanged;
		}
		private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			this.SelectedFile = (DeploymentFileViewModel)e.NewValue;
		}
	}
}
