/*
 * Holds the values bound by the credentials dialog, with the title defaulting to the localized
 * sign-on text.
 */
using System.Windows;

using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.Designer
{
	public class CredentialsDialogViewModel : SupportsTitlePrefix
	{
		public CredentialsDialogViewModel()
		{
			Description = "Unknown";
			Title = UIStrings.Signon;
		}

		public string Description { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }

		/// <summary>
		/// Reading builds a new Credentials from the current Username and Password each time.
		/// Assigning copies both fields in, so later edits here do not change the assigned object.
		/// </summary>
		public Credentials Credentials
		{
			get
			{
				return new Credentials(Username, Password);
			}

			set
			{
				Username = value.Username;
				Password = value.Password;
			}
		}

		public bool SavePassword { get; set; }
		public Visibility SaveCheckboxVisibility { get; set; }
		public bool UsesCaseSensitivePasswords { get; set; }

		// ReSharper disable once UnusedMember.Global
		public string CaseSensitiveNote
		{
			get
			{
				return UsesCaseSensitivePasswords
						? UIStrings.PasswordIsCaseSensitive
						: UIStrings.PasswordIsUpperCase;
			}
		}
	}
}
