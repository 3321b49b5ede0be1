/*
 * Backs a security alert dialog that shows a description and a certificate. A details section is
 * toggled by ShowDetailsCommand, and ContinueCommand closes the dialog by setting DialogResult to
 * true. Changing ShowDetails re-signals the button text and the details visibility that are
 * derived from it.
 */
using System.Windows;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient
{
    /// <summary>
    /// SecurityAlertDialogViewModel
    /// </summary>
    public class SecurityAlertDialogViewModel : ViewModelBase, ISupportsTitlePrefix
    {
        #region Fields

        /// <summary>
        /// Labels built once from resource strings when the class is first used, each with ": "
        /// appended.
        /// </summary>
        public static string ConnectionPrompt = UIStrings.Connection + ": ";
        public static string AddressPrompt = UIStrings.Address + ": ";

        private bool m_ShowDetails;
        private string m_Title;
        private bool? m_DialogResult;

        #endregion

        #region Constructor

        public SecurityAlertDialogViewModel(string description, CertificateViewModel certificate)
        {
            Description = description;
            Certificate = certificate;
            Title = UIStrings.SecurityAlert;

            // The toggle goes through the ShowDetails setter, so its change signals fire.
            ShowDetailsCommand = new Utilities.UI.DelegateCommand(() => { ShowDetails = ! ShowDetails; });
            ContinueCommand = new Utilities.UI.DelegateCommand(OnContinueClicked);
        }

        #endregion

        #region Public Properties

        public CertificateViewModel Certificate { get; }

        public string Description { get; }

        public string Address { get; set; }

        /// <summary>
        /// The description and address block shows only for an Address that is not blank; null,
        /// empty or whitespace hides it.
        /// </summary>
        public bool ShowDescriptionAndAddress => ! string.IsNullOrWhiteSpace(Address);

        public bool ShowDetails
        {
            get => m_ShowDetails;
            set
            {
                // Assigning the current value raises no change signals.
                if(value != m_ShowDetails)
                {
                    m_ShowDetails = value;
                    OnPropertyChanged("ShowDetails");
                    OnPropertyChanged("DetailsText");
                    OnPropertyChanged("DetailsVisibility");
                }
            }
        }

        public string Title
        {
            // Reads return m_Title passed through DeriveTitleWithPrefix, so the value read can
            // differ from the value that was set.
            get => this.DeriveTitleWithPrefix( m_Title );
            set => m_Title = value;
        }

        public string TitlePrefix
		{
            get; set;
		}

		public string DetailsText
        {
            get => ShowDetails ? UIStrings.HideDetails : UIStrings.ShowDetails;
        }

        public Visibility DetailsVisibility
        {
            get => ShowDetails ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool? DialogResult
        {
            get => m_DialogResult;
            set => SetProperty( ref m_DialogResult, value, nameof( DialogResult ) );
        }

        #endregion

        #region Public Commands

        public Utilities.UI.DelegateCommand ShowDetailsCommand { get; }
        public Utilities.UI.DelegateCommand ContinueCommand { get; }

        #endregion

        #region Private Methods

        private void OnContinueClicked()
        {
            // Only true is set here; neither command on this view model sets false.
            DialogResult = true;
        }

        #endregion
    }
}
