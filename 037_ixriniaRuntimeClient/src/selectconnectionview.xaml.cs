/*
 * Lists connections sorted by name and turns double-clicks and close clicks into the bound
 * ConnectCommand and CloseCommand. The Address column shows only when ShowInternetAddresses is
 * true. OnApplyTemplate remembers that column, and each time the view becomes visible the column
 * is added or removed and the button panel is laid out again. Until OnApplyTemplate has found the
 * column, that visibility logic does nothing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ixrinia.Resources;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient
{
    /// <summary>
    /// SelectConnectionView
    /// </summary>
    public partial class SelectConnectionView
    {
        public static readonly DependencyProperty CloseCommandProperty = DependencyProperty.Register("CloseCommand",
            typeof(ICommand), typeof(SelectConnectionView), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty ConnectCommandProperty = DependencyProperty.Register("ConnectCommand",
            typeof(ICommand), typeof(SelectConnectionView), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty ShowInternetAddressesProperty = DependencyProperty.Register("ShowInternetAddresses",
            typeof(bool), typeof(SelectConnectionView), new FrameworkPropertyMetadata(false));

        #region Public Properties

        public ICommand CloseCommand
        {
            get => (ICommand)GetValue(CloseCommandProperty);
            set => SetValue(CloseCommandProperty, value);
        }

        public ICommand ConnectCommand
        {
            get => (ICommand)GetValue(ConnectCommandProperty);
            set => SetValue(ConnectCommandProperty, value);
        }

        public bool ShowInternetAddresses
        {
            get => (bool)GetValue(ShowInternetAddressesProperty);
            set => SetValue(ShowInternetAddressesProperty, value);
        }

        #endregion

        #region Fields

        private GridViewColumn m_AddressColumn;

        #endregion

        #region Constructor

        public SelectConnectionView()
        {
            InitializeComponent();

            // When this view becomes visible add or remove the Address column according to ShowInternetAddresses
            IsVisibleChanged += OnIsVisibleChanged;

            // The sort property name is read from the UIStrings.Name resource, so the items must
            // expose a property whose name is exactly that text.
            lvConnections.Items.SortDescriptions.Add(new SortDescription(UIStrings.Name, ListSortDirection.Ascending));
        }

        #endregion

        #region UserControl Overrides

        #region OnApplyTemplate

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (lvConnections.View is GridView gridView)
                m_AddressColumn = gridView.Columns.LastOrDefault();
        }

        #endregion

        #endregion

        #region Event Handlers

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only becoming visible matters, so a change to ShowInternetAddresses while the view
            // is shown takes effect the next time it is shown.
            if (! (bool)e.NewValue)
                return;

            if (m_AddressColumn == null)
                return;

            if (lvConnections.View is GridView gridView)
            {
                if (ShowInternetAddresses)
                {
                    // Re-adding appends the column at the end, which keeps it last.
                    if (! gridView.Columns.Contains(m_AddressColumn))
                        gridView.Columns.Add(m_AddressColumn);
                } else
                {
                    if (gridView.Columns.Contains(m_AddressColumn))
                        gridView.Columns.Remove(m_AddressColumn);
                }
                ResetButtonLayout();
            }
        }

        private void OnConnectionMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Runs only when the command exists and can execute, but the double-click is marked
            // handled either way.
            if (ConnectCommand?.CanExecute(null) == true)
                ConnectCommand.Execute(null);

            e.Handled = true;
        }

        private void OnCloseClicked(object sender, EventArgs e)
        {
            Close();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Close the containing window
        /// </summary>
        public bool Close()
        {
            // Returns true only when the command ran and left Cancel false; with no command, or
            // when it cannot execute, returns false.
            if (CloseCommand?.CanExecute(null) == true)
            {
                var arg = new CancelEventArgs();
                // The CancelEventArgs is the command parameter, so the handler can refuse the
                // close by setting Cancel.
                CloseCommand.Execute(arg);

                return ! arg.Cancel;
            }

            return false;
        }

        #endregion

        #region Event Handlers

        private void OnPropertiesCollapsed(object sender, EventArgs e)
        {
            ResetButtonLayout();
        }

        #endregion

        #region Private Methods

        private void ResetButtonLayout()
        {
            // Called after column changes and after the properties pane collapses, so the buttons
            // return to full size and the whole view is measured again.
            ResponsivePanelBehaviour.ResetToFullSize(ButtonPanel);
            VisualHelper.InvalidateMeasureAndChildren(this);
        }

        #endregion
    }
}
