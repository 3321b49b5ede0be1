/*
 * A dialog window whose WPF members are reachable through the IModalWindowView and IView
 * interfaces, so callers holding only those interfaces can show or close it, set its data context,
 * find named elements and observe its Loaded and Closed events. Each interface member forwards to
 * the matching Window member.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for RevisionChangesDialog.xaml
    /// </summary>
    public partial class RevisionChangesDialog : Window, IModalWindowView
    {
        public RevisionChangesDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Assigning DialogResult on a window opened with ShowDialog closes it, and that call then
        /// returns false.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #region IModal
        /// <summary>
        /// As an explicit implementation, this.DialogResult binds to the Window property rather
        /// than back to this one, so nothing recurses.
        /// </summary>
        Nullable<bool> IModalWindowView.DialogResult
        {
            get
            {
                return this.DialogResult;
            }
            set
            {
                this.DialogResult = value;
            }
        }

        event EventHandler IModalWindowView.Closed
        {
            add
            {
                this.Closed += value;
            }
            remove
            {
                this.Closed -= value;
            }
        }

        Nullable<bool> IModalWindowView.ShowDialog()
        {
            return this.ShowDialog();
        }

        void IModalWindowView.Close()
        {
            this.Close();
        }
        #endregion

        #region IView

        object IView.FindName(string name)
        {
            return this.FindName(name);
        }

        object IView.DataContext
        {
            get
            {
                return this.DataContext;
            }
            set
            {
                this.DataContext = value;
            }
        }

        event RoutedEventHandler IView.Loaded
        {
            add
            {
                this.Loaded += value;
            }
            remove
            {
                this.Loaded -= value;
            }
        }

        /// <summary>
        /// Opens the window modelessly; setting DialogResult afterwards throws
        /// InvalidOperationException.
        /// </summary>
        void IView.Show()
        {
            this.Show();
        }

        #endregion

    }
}
