/*
 * Code-behind for the shortcut editing window, adapting the WPF Window to the IModalWindowView and
 * IView interfaces. Every member is implemented explicitly and forwards to the Window's own member
 * of the same name, so callers holding either interface get the standard dialog result, show,
 * close, name lookup, data context and the Loaded and Closed events.
 */
using ixrinia.Utilities;
using System;
using System.Windows;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for DesktopShortcutDialog.xaml
    /// </summary>
    public partial class DesktopShortcutDialog : Window, IModalWindowView
    {
        public DesktopShortcutDialog()
        {
            InitializeComponent();
        }

        #region IModalWindowView Members

        /// <summary>
        /// Setting DialogResult on a WPF window opened with ShowDialog closes it; WPF throws if the
        /// window was not opened as a dialog.
        /// </summary>
        bool? IModalWindowView.DialogResult
        {
            get
            {
                return DialogResult;
            }
            set
            {
                DialogResult = value;
            }
        }

        event EventHandler IModalWindowView.Closed
        {
            add
            {
                Closed += value;
            }
            remove
            {
                Closed -= value;
            }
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

        #region IView Members

        object IView.FindName(string name)
        {
            return FindName(name);
        }

        object IView.DataContext
        {
            get
            {
                return DataContext;
            }
            set
            {
                DataContext = value;
            }
        }

        event RoutedEventHandler IView.Loaded
        {
            add
            {
                Loaded += value;
            }
            remove
            {
                Loaded -= value;
            }
        }

        void IView.Show()
        {
            Show();
        }

        #endregion
    }
}
