/*
 * WPF dialog shown when a user ID is suspended. It exposes itself through IModalWindowView and
 * IView with explicit interface members. Each member forwards to the Window's own member, so code
 * holding only the interfaces can show, close, bind and query this window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for UserIDSuspendedDialog.xaml
    /// </summary>
    public partial class UserIDSuspendedDialog : Window, IModalWindowView, IView
    {
        public UserIDSuspendedDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Retry is the only handler here that sets a result. Closing the modal window any other
        /// way makes ShowDialog return false.
        /// </summary>
        private void OnRetryClicked(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        #region IModalWindowView Implementation

        bool? IModalWindowView.DialogResult
        {
            get => DialogResult;
            set => DialogResult = value;
        }

        /// <summary>
        /// Handlers added through the interface go straight onto the Window's Closed event, so they
        /// fire when the window actually closes.
        /// </summary>
        event EventHandler IModalWindowView.Closed
        {
            add => Closed += value;
            remove => Closed -= value;
        }

        bool? IModalWindowView.ShowDialog()
        {
            return ShowDialog();
        }
        
        void IModalWindowView.Close()
        {
            Close();
        }

        #endregion

        #region IView Implementation

        object IView.FindName(string name) => this.FindName(name);
        object IView.DataContext
        {
            get => this.DataContext;
            set => this.DataContext = value;
        }
        event RoutedEventHandler IView.Loaded
        {
            add => this.Loaded += value;
            remove => this.Loaded -= value;
        }
        /// <summary>
        /// Opens the window modelessly; only a window opened with ShowDialog can have DialogResult
        /// set, so Retry needs the modal path.
        /// </summary>
        void IView.Show()
        {
            this.Show();
        }
        #endregion
    }
}
