/*
 * Holds the old and new passwords for the password-expired dialog and checks them when Validate is
 * called. Errors are stored by property name, IsOkEnabled reflects the last validation, and
 * ValidationOccurred passes the error map to listeners. The host license code reads only
 * NewPassword after the dialog is confirmed.
 */
using System.Collections.Generic;
using ixrinia.Utilities;
using ixrinia.Resources;

namespace ixrinia.IDE
{
    public class PasswordExpiredDialogViewModel : ObservableObject, IDataValidator
    {
        public event System.EventHandler<ValidationArgs> ValidationOccurred;

        #region Fields
        private string m_OldPassword = string.Empty;
        private string m_ConfirmOldPassword = string.Empty;
        private string m_NewPassword = string.Empty;
        private string m_ConfirmNewPassword = string.Empty;
        /// <summary>
        /// Keys are property names and values are messages; the map is rebuilt on each Validate.
        /// </summary>
        private Dictionary<string, string> m_Errors = new Dictionary<string, string>();
        #endregion

        #region Constructors
        public PasswordExpiredDialogViewModel()
        {
        }
        #endregion

        #region Properties
        public string Username { get; set; }

        public bool IsOkEnabled
        {
            get
            {
                // Reads the errors from the last Validate call; before the first call the map is
                // empty, so OK starts enabled.
                if (Errors.Count > 0)
                {
                    return false;
                }

                return true;
            }
        }

        public string OldPassword
        {
            get
            {
                return this.m_OldPassword;
            }
            set
            {
                // Unlike the other password setters, this one raises no change notification.
                this.m_OldPassword = value;
            }
        }

        public string ConfirmOldPassword
        {
            get
            {
                return this.m_ConfirmOldPassword;
            }
            set
            {
                if (value != ConfirmOldPassword)
                {
                    this.m_ConfirmOldPassword = value;
                    OnPropertyChanged("ConfirmOldPassword");
                }
            }
        }

        public string NewPassword
        {
            get
            {
                return this.m_NewPassword;
            }
            set
            {
                if (value != NewPassword)
                {
                    this.m_NewPassword = value;
                    OnPropertyChanged("NewPassword");
                }
            }
        }

        public string ConfirmNewPassword
        {
            get
            {
                return this.m_ConfirmNewPassword;
            }
            set
            {
                if (value != ConfirmNewPassword)
                {
                    this.m_ConfirmNewPassword = value;
                    OnPropertyChanged("ConfirmNewPassword");
                }
            }
        }

        public IDictionary<string, string> Errors
        {
            get
            {
                return this.m_Errors;
            }
        }
        #endregion

        #region Methods
        public bool Validate()
        {
            // Clearing first means errors that were fixed since the last call disappear.
            Errors.Clear();

            if (OldPassword != ConfirmOldPassword)
            {
                Errors["ConfirmOldPassword"] = "Invalid password.";
            }

            // Only a non-null new password is checked. For example, a new password "" gives the
            // mandatory error, and "x" with confirmation "y" gives the mismatch error, both under
            // the NewPassword key.
            if (NewPassword != null)
            {
                if (string.IsNullOrEmpty(NewPassword))
                {
                    Errors["NewPassword"] = "New password is mandatory.";
                }
                else if (NewPassword != ConfirmNewPassword)
                {
                    Errors["NewPassword"] = "New password does not match old password.";
                }
            }

            // IsOkEnabled is raised after the checks so the OK button state follows the new error
            // count.
            OnPropertyChanged("IsOkEnabled");
            if (ValidationOccurred != null)
            {
                ValidationOccurred(this, new ValidationArgs(Errors));
            }

            // Returns true only when no check added an error.
            return Errors.Count == 0;
        }
        #endregion
    }
}
