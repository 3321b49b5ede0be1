/*
 * Hosts the multi-session runtime view in a WPF window and keeps the window's placement tied to a
 * MultiSessionRuntimeWindowViewModel. When the data context becomes that view model, the window's
 * Left, Top, Width and Height are bound two-way to it in code. On the first Loaded event, and
 * whenever ClientSize later becomes empty while loaded, the window sizes itself around the active
 * runtime control and centers on the primary screen. Every Loaded event then pulls the window back
 * if it lies almost entirely off the virtual screen, and keyboard focus that lands on the window
 * itself is passed to the active runtime control.
 */
using System.Windows;
using System.Windows.Input;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using Size = System.Windows.Size;
using Point = System.Drawing.Point;

using ixrinia.ApplicationContext.Session;

namespace ixrinia.RuntimeClient
{
    /// <summary>
	/// View for the MultiSessionRuntimeWindow.
	/// </summary>
    public partial class MultiSessionRuntimeWindow : Window, IModelessWindowView, IView
    {

        /// <summary>
        /// Set on the first Loaded event so default sizing runs once; WPF can raise Loaded again,
        /// and later loads only run the visibility check.
        /// </summary>
        private bool m_Loaded;

        /// <summary>
        /// The change callback acts only once the window is loaded, so an empty size set before
        /// loading is handled by OnLoaded instead.
        /// </summary>
        public static readonly DependencyProperty ClientSizeProperty =
            DependencyProperty.Register("ClientSize", typeof(Size), typeof(MultiSessionRuntimeWindow),
                                        new FrameworkPropertyMetadata(RuntimeWindowViewModel.DefaultClientSize, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnClientSizePropertyChanged));
        public MultiSessionRuntimeWindow ()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            GotKeyboardFocus += OnGotKeyboardFocus;
        }


		/// <summary>
		/// Remembers the client area size currently in use
		/// </summary>
		public System.Windows.Size ClientSize
		{
		  get { return (System.Windows.Size)GetValue(ClientSizeProperty); }
		  set { SetValue(ClientSizeProperty, value); }
		}

        #region Private Methods
        /// <summary>
        /// An empty new size is taken as a request to reset to the default size.
        /// SetDefaultWindowSize ends by assigning RuntimeWindowViewModel.DefaultClientSize, which
        /// re-enters this callback and only resets again if that default is itself empty.
        /// </summary>
        private static void OnClientSizePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MultiSessionRuntimeWindow RuntimeWindow = sender as MultiSessionRuntimeWindow;
            if (RuntimeWindow != null && RuntimeWindow.IsLoaded)
            {
                if (RuntimeWindow.ClientSize.IsEmpty)
                {
                    RuntimeWindow.SetDefaultWindowSize();
                }
            }
        }
        /// <summary>
        /// The bindings name the view model as their explicit source, and only a
        /// MultiSessionRuntimeWindowViewModel adds them; any other new data context, including
        /// null, adds none.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var ViewModel = e.NewValue as MultiSessionRuntimeWindowViewModel; 
            if (ViewModel != null)
            {
                SetBinding(LeftProperty, new System.Windows.Data.Binding("Left") { Source = ViewModel, Mode = System.Windows.Data.BindingMode.TwoWay });
                SetBinding(TopProperty, new System.Windows.Data.Binding("Top") { Source = ViewModel, Mode = System.Windows.Data.BindingMode.TwoWay });
                SetBinding(WidthProperty, new System.Windows.Data.Binding("Width") { Source = ViewModel, Mode = System.Windows.Data.BindingMode.TwoWay });
                SetBinding(HeightProperty, new System.Windows.Data.Binding("Height") { Source = ViewModel, Mode = System.Windows.Data.BindingMode.TwoWay });

            }
        }

       
        /// <summary>
        /// Default sizing waits for Loaded because it measures ActualWidth and ActualHeight, which
        /// are only meaningful after layout.
        /// </summary>
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!m_Loaded)
            {
                // first time Load event
                m_Loaded = true;
                if (ClientSize.IsEmpty)
                {
                    // this might fail if called multiple times
                    SetDefaultWindowSize();
                }
            }
            // Runs on every Loaded event, after any default sizing, so the clamp sees the final
            // position and size.
            EnsureWindowIsVisible();
        }

        private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this == e.NewFocus && MultiSessionView.ActiveRuntimeControl != null)
            {
                // Set focus to the RuntimeControl so it can translate Scancodes to Virtual Keys

                Keyboard.Focus(MultiSessionView.ActiveRuntimeControl);
            }
        }

        /// <summary>
        /// Hands creation of the automation peer to the shared helper, passing the base
        /// implementation as a callback.
        /// </summary>
        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return Utilities.UI.Automation.DisabledAutomationPeer.CreateAutomationPeer(this, () => base.OnCreateAutomationPeer());
        }

        /// <summary>
        /// Gives the content area 636 by 357 units plus whatever the window uses around it, centers
        /// on the primary screen, then records the default ClientSize.
        /// </summary>
        private void SetDefaultWindowSize()
        {
            var isMoveGridEnabled = true;
            double widthOffset = 0;
            double heightOffset = 0;
            var viewModel = DataContext as MultiSessionRuntimeWindowViewModel;
            // Without a matching view model the scale grid path is taken; only a visible emulator
            // on the active control switches to measuring the emulator view.
            if (viewModel != null && viewModel.MultiSessionViewModel.ActiveRuntimeControl.EmulatorVisibility == Visibility.Visible)
            {
                isMoveGridEnabled = false;
            }

            if (isMoveGridEnabled)
            {
                // If the scale grid is not found, the method returns before changing size,
                // position or ClientSize, so ClientSize stays empty.
                var moveGrid = ((FrameworkElement)Utilities.UI.VisualHelper.FindVisualChildByName(MultiSessionView.ActiveRuntimeControl.ClientGrid, "PART_ScaleGrid"));
                if (moveGrid == null)
                {
                    return;
                }

                // E.g. ActualWidth 652 with a grid 636 wide gives widthOffset 16, so Width becomes
                // 636 + 16 = 652.
                widthOffset = ActualWidth - moveGrid.ActualWidth;
                heightOffset = ActualHeight - moveGrid.ActualHeight;

                Width = 636 + widthOffset;
                Height = 357 + heightOffset; // ~16:9
            }
            else
            {
                widthOffset = ActualWidth - MultiSessionView.ActiveRuntimeControl.EmulatorView.ActualWidth;
                heightOffset = ActualHeight - MultiSessionView.ActiveRuntimeControl.EmulatorView.ActualHeight;
                // E.g. a width offset of 16 and a raw height offset of 40 give 40 + 32 - 2 = 70.
                heightOffset = heightOffset + (widthOffset*2) - 2;
            }

            // Both paths reach these lines, each with its own offsets.
            Width = 636 + widthOffset;
            Height = 357 + heightOffset; // ~16:9
            // E.g. a 1920-wide primary screen and Width 652 give Left = 960 - 326 = 634.
            Left = SystemParameters.PrimaryScreenWidth / 2 - Width / 2;
            Top = SystemParameters.PrimaryScreenHeight / 2 - Height / 2;

            ClientSize = RuntimeWindowViewModel.DefaultClientSize;
        }

        private void EnsureWindowIsVisible()
        {
            var virtualLeft = SystemParameters.VirtualScreenLeft;
            var virtualTop = SystemParameters.VirtualScreenTop;
            var virtualWidth = SystemParameters.VirtualScreenWidth;
            var virtualHeight = SystemParameters.VirtualScreenHeight;
            // Checks allow a window to stay mostly off screen while at least a 20-unit strip is
            // visible; e.g. a virtual screen from 0 to 1920 with Left 1910 gives 1910 >= 1900, so
            // Left becomes 1920 - ActualWidth.
            if (Left >= virtualLeft + virtualWidth-20)
            {
                // top Left corner is off screen
                Left = virtualLeft + virtualWidth-ActualWidth;
            }

            // E.g. Left -700 with ActualWidth 710 leaves only 10 units visible, so Left snaps to
            // the virtual left edge.
            if (Left + ActualWidth <= virtualLeft + 20)
            {
                // top left and bottom right corners are off screen
                Left = virtualLeft;
            }

            // The vertical checks mirror the horizontal ones, using Top, ActualHeight and the
            // virtual screen's top and height.
            if (Top >= virtualTop + virtualHeight-20)
            {
                // top Left corner is off screen
                Top = virtualTop + virtualHeight - ActualHeight;
            }

            if (Top + ActualHeight <= virtualTop + 20)
            {
                // top left and bottom right corners are off screen
                Top = virtualTop;
            }
        }
        #endregion
    }
}
