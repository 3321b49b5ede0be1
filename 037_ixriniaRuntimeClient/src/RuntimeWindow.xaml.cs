/*
 * Hosts the runtime window and ties its geometry to a RuntimeWindowViewModel. When such a view
 * model becomes the DataContext, Left, Top, Width, Height and ClientSize are bound two-way to it.
 * An empty ClientSize requests default sizing, which happens at the first Loaded event or when the
 * bound value later turns empty. Default sizing measures the space around the active runtime
 * control, adds it to 636 by 357, centres the window on the primary screen and stores the default
 * client size back. Each Loaded event also pulls an off-screen window back onto the virtual
 * screen, and focus that lands on the window itself is passed to the active runtime control.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Utilities.UI.Automation;
using ixrinia.Utilities.UI.MVVM;
using WindowAutomationPeer = ixrinia.Utilities.UI.Automation.WindowAutomationPeer;

namespace ixrinia.RuntimeClient
{
   
    /// <summary>
    /// Interaction logic for RuntimeWindow.xaml
    /// </summary>
    public partial class RuntimeWindow : Window, IModelessWindowView, IView
    {
        /// <summary>
        /// Set at the first Loaded event so that default sizing is applied only then; later Loaded
        /// events still run the visibility check.
        /// </summary>
        private bool m_Loaded;

        /// <summary>The <see cref="DependencyProperty"/> for the <see cref="ClientSize"/> property.</summary>
        public static readonly DependencyProperty ClientSizeProperty =
            DependencyProperty.Register("ClientSize", typeof(Size), typeof(RuntimeWindow),
                new FrameworkPropertyMetadata(RuntimeWindowViewModel.DefaultClientSize, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnClientSizePropertyChanged));

        public RuntimeWindow()
        {
            InitializeComponent();
            // Commands neither the session nor the shell handles reach the window's sink (Close, DefaultViewSize).
            CommandBindings.AddRange(RuntimeCommands.CreateCommandSinkBindings());

            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            GotKeyboardFocus += OnGotKeyboardFocus;
        }

        /// <summary>
        /// Gets or sets the client size of the window.
        /// </summary>
        /// <remarks>
        /// If <see cref="Size.Empty"/> then the default size is used.
        /// </remarks>
        public Size ClientSize
        {
            get { return (Size)GetValue(ClientSizeProperty); }
            set { SetValue(ClientSizeProperty, value); }
        }

        /// <summary>
        /// Acts only after loading and only when the new value is empty; OnLoaded makes the same
        /// check, so an empty value set earlier is not lost. WPF calls this only on a real change.
        /// </summary>
        private static void OnClientSizePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var runtimeWindow = sender as RuntimeWindow;
            if (runtimeWindow != null && runtimeWindow.IsLoaded)
            {
                if (runtimeWindow.ClientSize.IsEmpty)
                {
                    runtimeWindow.SetDefaultWindowSize();
                }
            }
        }

        /// <summary>
        /// Bindings use the view model as an explicit Source; any other DataContext type leaves the
        /// geometry unbound. Two-way mode carries user moves and resizes back to the view model.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            if(e.NewValue is RuntimeWindowViewModel viewModel)
            {
                SetBinding(LeftProperty, new System.Windows.Data.Binding("Left")
                {
                    Source = viewModel,
                    Mode = System.Windows.Data.BindingMode.TwoWay
                });
                SetBinding(TopProperty, new System.Windows.Data.Binding("Top")
                {
                    Source = viewModel,
                    Mode = System.Windows.Data.BindingMode.TwoWay
                });
                SetBinding(WidthProperty, new System.Windows.Data.Binding("Width")
                {
                    Source = viewModel,
                    Mode = System.Windows.Data.BindingMode.TwoWay
                });
                SetBinding(HeightProperty, new System.Windows.Data.Binding("Height")
                {
                    Source = viewModel,
                    Mode = System.Windows.Data.BindingMode.TwoWay
                });
                SetBinding(ClientSizeProperty, new System.Windows.Data.Binding("ClientSize")
                {
                    Source = viewModel,
                    Mode = System.Windows.Data.BindingMode.TwoWay
                });
            }
        }
        
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!m_Loaded)
            {
                m_Loaded = true;
                if(ClientSize.IsEmpty)
                {
                    SetDefaultWindowSize();
                }                
            }
            // Runs on every Loaded event, after any default sizing, so the check uses the final
            // size.
            EnsureWindowIsVisible();
        }

        private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Only focus that arrives on the window itself is redirected; nothing happens when no
            // runtime control is active.
            if (this == e.NewFocus)
            {
                if(MultiSessionView.ActiveRuntimeControl != null)
                {
                    Keyboard.Focus(MultiSessionView.ActiveRuntimeControl);
                }
            }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return DisabledAutomationPeer.CreateAutomationPeer(this, () => WindowAutomationPeer.CreateAutomationPeer(this));
        }

        #region private ...

        private void SetDefaultWindowSize()
        {
            // Stays true unless the DataContext is a RuntimeWindowViewModel whose active session
            // shows its emulator.
            bool isMobile = true;
            double widthDiff = 0.00;
            double heightDiff = 0.00;

            if (this.DataContext is RuntimeWindowViewModel viewModel)
            {
                if (viewModel.MultiSessionViewModel.ActiveSession.EmulatorVisibility == Visibility.Visible)
                {
                    isMobile = false;
                }
            }


            if (isMobile)
            {
                // If the scale grid is not found, the method returns without changing size,
                // position or ClientSize, so ClientSize stays empty.
                var screenGrid = VisualHelper.FindVisualChildByName(this.MultiSessionView.ActiveRuntimeControl.ClientGrid, "PART_ScaleGrid");
                if (screenGrid == null)
                    return;

                // The difference is the space the window adds around the grid. For example,
                // ActualWidth 700 with a 684-wide grid gives 16, so Width becomes 636 + 16 = 652.
                widthDiff = ActualWidth - screenGrid.ActualWidth;
                heightDiff = ActualHeight - screenGrid.ActualHeight;

                this.Width = 636 + widthDiff;
                this.Height = 357 + heightDiff;
            }            
            else
            {
                // Here the space is measured around the emulator view, and the height gains twice
                // the width difference less 2: a widthDiff of 10 adds 18.
                widthDiff = ActualWidth - MultiSessionView.ActiveRuntimeControl.EmulatorView.ActualWidth;
                heightDiff = ActualHeight - MultiSessionView.ActiveRuntimeControl.EmulatorView.ActualHeight;

                heightDiff += widthDiff*2 - 2;
            }

            this.Width = 636 + widthDiff;
            this.Height = 357 + heightDiff;

            // Centres on the primary screen: with a 1920-wide primary and a Width of 652, Left =
            // 960 - 326 = 634.
            Left = SystemParameters.PrimaryScreenWidth / 2 - this.Width / 2;
            Top = SystemParameters.PrimaryScreenHeight / 2 - this.Height / 2;
            // Storing a non-empty size makes a later reset to Size.Empty a real change, so
            // OnClientSizePropertyChanged fires again; the binding also copies the value to the
            // view model.
            ClientSize = RuntimeWindowViewModel.DefaultClientSize;
        }

        private void EnsureWindowIsVisible()
        {
            // Window can get off the top or bottom of the display.

            double virtualScreenLeft = SystemParameters.VirtualScreenLeft;
            double virtualScreenTop = SystemParameters.VirtualScreenTop;
            double virtualScreenWidth = SystemParameters.VirtualScreenWidth;
            double virtualScreenHeight = SystemParameters.VirtualScreenHeight;

            // The 20-pixel threshold pulls the window back when less than about 20 pixels of it
            // would still be on the virtual screen, on any side. Positions are measured against
            // the virtual screen, whose origin is negative with monitors left of or above the primary.
            if (Left >= virtualScreenLeft + virtualScreenWidth - 20)
                Left = virtualScreenLeft + virtualScreenWidth - ActualWidth;
            // For example, with the virtual screen starting at -1920, a 400-wide window at Left
            // -2310 ends at -1910, which is not past -1900, so Left snaps to -1920.
            if (Left + ActualWidth <= virtualScreenLeft + 20)
                Left = virtualScreenLeft;
            if (Top >= virtualScreenTop + virtualScreenHeight - 20)
                Top = virtualScreenTop + virtualScreenHeight - ActualHeight;
            if (Top + ActualHeight <= virtualScreenTop + 20)
                Top = virtualScreenTop;
        }

        #endregion private ...

        #region IModelessWindowView Members
        /// <summary>
        /// The explicit interface members forward to the Window's own members, so callers that hold
        /// IModelessWindowView or IView act on this window.
        /// </summary>
        event EventHandler IModelessWindowView.Closed
        {
            add { Closed += value; }
            remove { Closed -= value; }
        }
        void IModelessWindowView.Close()
        {
            Close();
        }
        bool IModelessWindowView.IsVisible
        {
            get { return IsVisible; }
        }
        bool IModelessWindowView.IsLoaded
        {
            get { return IsLoaded; }
        }
        #endregion
        #region IView Members
        object IView.FindName(string name)
        {
            return FindName(name);
        }

        /// <summary>
        /// Setting this through IView raises DataContextChanged, which builds the geometry
        /// bindings.
        /// </summary>
        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }
        event RoutedEventHandler IView.Loaded
        {
            add { Loaded += value; }
            remove { Loaded -= value; }
        }
        void IView.Show()
        {
            Show();
        }
        #endregion
    }
}
