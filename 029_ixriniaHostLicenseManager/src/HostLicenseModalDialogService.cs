/*
 * Shows a modal dialog for a view model. It asks the view initialization service for the model's
 * view, which must be a WPF Window, and runs it on that window's dispatcher.
 */
using ixrinia.Utilities;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;

namespace ixrinia.HostLicenseManager
{
    public class HostLicenseModalDialogService : IModalDialogService
    {
        public HostLicenseModalDialogService(IViewInitializationService viewInitializationService)
        {
            ViewInitializationService = viewInitializationService;
        }

        protected IViewInitializationService ViewInitializationService { get; }

        public UIElement OwnerSource { get; set; }

        public System.IntPtr HwndSource { get; set; }

        public virtual bool? ShowDialog<TDialogViewModel>(TDialogViewModel viewModel) where TDialogViewModel : class
        {
            return ShowDialog(viewModel, null);
        }

        /// <summary>
        /// Sets the window language from the current thread's culture and attaches onDialogClose to
        /// Closed when one is given. It then shows the window topmost at Background priority and
        /// returns its true, false or null result; InvalidOperationException is thrown when the
        /// view is not a Window.
        /// </summary>
        public virtual bool? ShowDialog<TDialogViewModel>(TDialogViewModel viewModel, System.Action<IModalWindowView, TDialogViewModel> onDialogClose) where TDialogViewModel : class
        {
            IModalWindowView dialogView = ViewInitializationService.GetInitializedView<TDialogViewModel, IModalWindowView>(viewModel);

            if (!(dialogView is Window dialog))
            {
                throw new System.InvalidOperationException();
            }

            dialog.Language = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.Name);
            if (onDialogClose != null)
            {
                dialog.Closed += (sender, e) => onDialogClose(dialogView, viewModel);
            }

            return dialog.Dispatcher.Invoke(() =>
            {
                dialog.Topmost = true;
                return dialog.ShowDialog();
            }, DispatcherPriority.Background);
        }
    }
}
