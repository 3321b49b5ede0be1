/*
 * Backs an HTML editing dialog for one property. The text starts as the property's current value.
 * Refresh pushes the edited text to the property editor without closing, OK keeps it, and Cancel
 * writes back the value held when the dialog opened. Changes to DialogResult raise a property
 * notification, so the view can react to the outcome.
 */
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.Designer
{
    public class HtmlEditorDialogViewModel : ViewModelBase
    {
        private string m_HTML;
        private string m_SavedHTML;
        private bool? m_DialogResult;

        #region Constructors

        public HtmlEditorDialogViewModel(HtmlPropertyEditor editor)
        {
            PropertyEditor = editor;
            HTML = (string)editor.PropertyItem.Value;
            // Kept so Cancel can undo anything Refresh has already pushed to the editor.
            m_SavedHTML = HTML;

            OkCommand = new DelegateCommand(p => DoOk());
            CancelCommand = new DelegateCommand(p => DoCancel());
            RefreshCommand = new DelegateCommand(p => DoRefresh());
        }

        #endregion

        #region Properties

        public DelegateCommand OkCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }
        public DelegateCommand RefreshCommand { get; private set; }
        public HtmlPropertyEditor PropertyEditor { get; private set; }

        public string HTML
        {
            get { return m_HTML; }
            set
            {
                if (value != m_HTML)
                {
                    m_HTML = value;
                    OnPropertyChanged("HTML");
                }
            }
        }

        public bool? DialogResult
        {
            get { return m_DialogResult; }
            set
            {
                if (value != m_DialogResult)
                {
                    m_DialogResult = value;
                    OnPropertyChanged("DialogResult");
                }
            }
        }

        #endregion

        #region Button Commands

        private void DoOk()
        {
            PropertyEditor.Value = HTML;
            DialogResult = true;
        }

        private void DoCancel()
        {
            PropertyEditor.Value = m_SavedHTML;
            DialogResult = false;
        }

        /// <summary>
        /// Applies the current text but leaves DialogResult unchanged, so the dialog stays open.
        /// </summary>
        private void DoRefresh()
        {
            PropertyEditor.Value = HTML;
        }

        #endregion
    }
}
