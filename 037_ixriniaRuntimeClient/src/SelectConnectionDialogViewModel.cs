/*
 * Adapts the connection selector for use in a modal dialog. Connect runs the base connect and then
 * sets DialogResult to true, and the close button is collapsed.
 */
using System.Windows;
using ixrinia.Configuration;
using ixrinia.License;
using ixrinia.Repository;
using ixrinia.RuntimeClient.ViewModels;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient
{
    /// <summary>
    /// SelectConnectionDialogViewModel
    /// </summary>
    public class SelectConnectionDialogViewModel : SelectConnectionViewModel
    {
        private bool? m_DialogResult;

        public SelectConnectionDialogViewModel(SidRepository repository, ISettings settings, ILicenseProvider licenseProvider, IModalDialogService modalDialogService)
            : base(repository, settings, licenseProvider, modalDialogService)
        {
        }

        public bool? DialogResult
        {
            get => m_DialogResult;
            set => SetProperty(ref m_DialogResult, value, nameof(DialogResult));
        }

        public override void Connect()
        {
            // DialogResult is set only after base.Connect returns, so an exception there leaves
            // the result unchanged.
            base.Connect();

            DialogResult = true;
        }

        public override Visibility CloseButtonVisibility => Visibility.Collapsed;
    }
}
