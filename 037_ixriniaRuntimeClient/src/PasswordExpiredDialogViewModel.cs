/*
 * Holds the expired-password form's fields and validates them on request. Validate rebuilds
 * Errors, raises change notification for IsOkEnabled and then ValidationOccurred, so the OK state
 * changes only after Validate runs.
 */
namespace ixrinia.RuntimeClient
{
	using System.Collections.Generic;
	using Utilities;

	public class PasswordExpiredDialogViewModel : ObservableObject, IDataValidator, ISupportsTitlePrefix
	{
		public string Username { get; set; }

		/// <summary>
		/// Computed from Errors and reported only by Validate. Until Validate first runs, Errors is
		/// empty, so OK starts enabled.
		/// </summary>
		public bool IsOkEnabled => Errors.Count == 0;

		/// <summary>
		/// Plain auto property with no change notification, unlike the confirm and new-password
		/// properties.
		/// </summary>
		public string OldPassword { get; set; } = string.Empty;
		public string ConfirmOldPassword
		{
			get => m_ConfirmOldPassword;
			set => SetProperty(ref m_ConfirmOldPassword, value);
		}
		public string NewPassword
		{
			get => m_NewPassword;
			set => SetProperty(ref m_NewPassword, value);
		}
		public string ConfirmNewPassword
		{
			get => m_ConfirmNewPassword;
			set => SetProperty(ref m_ConfirmNewPassword, value);
		}

		public string Title
		{
			// The stored m_Title is raw. The getter passes it through DeriveTitleWithPrefix, so
			// the value read can differ from the value set.
			get => this.DeriveTitleWithPrefix(m_Title);
			set => m_Title = value;
		}

		public string TitlePrefix { get; set; }

		private readonly Dictionary<string, string> m_Errors = new Dictionary<string, string>();
		private string m_ConfirmOldPassword = string.Empty;
		private string m_NewPassword = string.Empty;
		private string m_ConfirmNewPassword = string.Empty;
		private string m_Title;

		public PasswordExpiredDialogViewModel()
		{
			Title = "Password Expired";
		}

		#region IDataValidator Members

		public IDictionary<string, string> Errors => m_Errors;

		public bool Validate()
		{
			// Cleared first so Errors holds only the problems found in this pass.
			Errors.Clear();

			// Ordinal string inequality. Both fields start as empty strings, so they match until
			// one of them is edited.
			if (OldPassword != ConfirmOldPassword) Errors["ConfirmOldPassword"] = "Invalid password.";

			if (NewPassword != null)
			{
				// An empty value is reported before the confirm check. Both cases use the same
				// key, so there is at most one NewPassword error.
				if (string.IsNullOrEmpty(NewPassword)) Errors["NewPassword"] = "New password is mandatory.";
				else if (NewPassword != ConfirmNewPassword) Errors["NewPassword"] = "New password does not match old password.";
			}

			// IsOkEnabled has no setter, so this explicit notification is what makes bound
			// controls re-read it.
			OnPropertyChanged(nameof(IsOkEnabled));

			ValidationOccurred?.Invoke(this, new ValidationArgs(Errors));

			// True only when this pass recorded no errors.
			return Errors.Count == 0;
		}

		public event System.EventHandler<ValidationArgs> ValidationOccurred;

		#endregion
	}
}
