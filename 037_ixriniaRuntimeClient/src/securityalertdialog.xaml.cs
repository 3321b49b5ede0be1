using ixrinia.Utilities;

namespace ixrinia.RuntimeClient
{
    /// <summary>
    /// Interaction logic for SecurityAlertDialog.xaml
    /// </summary>
    public partial class SecurityAlertDialog : IModalWindowView
	{
        /// <summary>
        /// Modal dialog view shown for a certificate security alert.
        /// </summary>
        public SecurityAlertDialog()
        {
            InitializeComponent();
        }
    }
}
