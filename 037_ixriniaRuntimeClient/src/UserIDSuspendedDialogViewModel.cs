/*
 * Copies the two product-name parts from the license, plus the user name, into read-only values
 * for the suspended-user dialog.
 */
namespace ixrinia.RuntimeClient
{
	using ixrinia.License;
	using Utilities;

	public class UserIDSuspendedDialogViewModel : SupportsTitlePrefix
	{
		public string ProductNameBold { get; }
		public string ProductNameNonBold { get; }
		public string UserID { get; }

		/// <summary>
		/// The license is dereferenced directly, so it must not be null. Title is set through the
		/// base class.
		/// </summary>
		public UserIDSuspendedDialogViewModel(ILicense license, string username)
		{
			this.ProductNameBold = license.ProductNameBold;
			this.ProductNameNonBold = license.ProductNameNonBold;
			this.UserID = username;
			this.Title = "User ID Suspended";
		}
	}
}
