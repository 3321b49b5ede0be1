/*
 * A WPF window that implements IModalWindowView through explicit interface members, each
 * forwarding to the matching Window member, so a view model or dialog service can show it, close
 * it, find named elements and read its dialog result without using the concrete class.
 */
using ixrinia.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.RuntimeClient.TransactionRecorder
{
    /// <summary>
    /// Interaction logic for SaveAsTransactionDialog.xaml
    /// </summary>
    public partial class SaveAsTransactionDialog : Window, IModalWindowView
    {
        public SaveAsTransactionDialog()
        {
            InitializeComponent();
        }

        object IView.FindName(string name)
        {
            return FindName(name);
        }

        object IView.DataContext { get => DataContext; set => DataContext = value; }

        #region IModalWindowView Implementation

        bool? IModalWindowView.DialogResult { get { return this.DialogResult; } set { this.DialogResult = value; } }

        /// <summary>
        /// Subscriptions pass straight through to Window.Closed and nothing is stored here, so
        /// removing a handler unhooks it from the window itself.
        /// </summary>
        event EventHandler IModalWindowView.Closed { add { this.Closed += value; } remove { this.Closed -= value; } }

        bool? IModalWindowView.ShowDialog()
        {
            return ShowDialog();
        }

        void IModalWindowView.Close()
        {
            this.Close();
        }

        event RoutedEventHandler IView.Loaded { add { this.Loaded += value; } remove { this.Loaded -= value; } }

        void IView.Show()
        {
            Show();
        }
        #endregion
    }
}
