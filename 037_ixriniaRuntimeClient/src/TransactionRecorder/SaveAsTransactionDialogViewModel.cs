/*
 * Backs the Save As dialog for a recorded transaction, with Name and Description as bindable
 * properties and an OkCommand that can execute only while Name is non-empty. On OK the recorder
 * window view model validates the name. A duplicate name asks for confirmation to replace it, and
 * any other error is shown in a message box. Only a name that passes, or a confirmed replacement,
 * sets DialogResult to true.
 */
using ixrinia.Resources;
using ixrinia.Utilities;
using System;
using System.Windows;

namespace ixrinia.RuntimeClient.TransactionRecorder
{
    public class SaveAsTransactionDialogViewModel : ObservableObject
    {
        private string m_Name;
        private string m_Description;
        private bool? m_DialogResult;

        private TransactionRecorderWindowViewModel TransactionRecorder { get; }

        private IMessageBoxService MessageBoxService { get; }

        private IModalDialogService ModalDialogService { get; }

        public string Name
        {
            get { return this.m_Name; }
            set { SetProperty(ref m_Name, value); }
        }

        public string Description
        {
            get { return this.m_Description; }
            set { SetProperty(ref m_Description, value); }
        }

        public bool? DialogResult
        {
            get { return this.m_DialogResult; }
            set { SetProperty(ref m_DialogResult, value); }
        }

        public Utilities.UI.DelegateCommand OkCommand { get; }

        public SaveAsTransactionDialogViewModel(TransactionRecorderWindowViewModel recorder, IMessageBoxService messageBoxService, IModalDialogService modalDialogService)
        {
            this.TransactionRecorder = recorder;
            this.MessageBoxService = messageBoxService;
            this.ModalDialogService = modalDialogService;
            OkCommand = new Utilities.UI.DelegateCommand(() => OkButtonClicked(), () => !string.IsNullOrEmpty(Name));
        }

        private void OkButtonClicked()
        {
            
            if (!TransactionRecorder.ValidateName(Name, out string error))
            {
                if (error == UIStrings.DuplicateTransactionName)
                {

                    var confirmation = new ConfirmationDialogViewModel(UIStrings.SaveAs, string.Format(UIStrings.TransactionExists, Name), UIStrings.Replace, false);
                    var dialogResult = ModalDialogService.ShowDialog(confirmation);
                    // Only an explicit false cancels; a null result from the dialog service falls
                    // through and sets DialogResult as if Replace had been chosen.
                    if (dialogResult == false)
                    {
                        return;
                    }
                }
                else
                {

                    MessageBoxService.Show(error, UIStrings.SaveAs, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            // The view model never closes the window itself; it only sets this property, so every
            // early return above leaves the dialog open for the user to change the name.
            DialogResult = true;
        }
    }
}
