using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using ixrinia.License;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient.Dialogs
{
	/// <summary>
	/// The support information of the runtime client: what to quote when asking for support
	/// (product, version, build, licence, machine), with a command that copies it.
	/// </summary>
	public class SupportDialogViewModel
	{
		public SupportDialogViewModel(ILicense license)
		{
			var version = new VersionInformation(license);
			var text = new StringBuilder();
			text.AppendLine($"{version.ProductName} version {version.Version} ({version.BuildDate})");
			text.AppendLine($"Licence: {license.ProductName}");
			text.AppendLine($"Machine: {Environment.MachineName}");
			text.AppendLine($"Operating system: {Environment.OSVersion}");
			text.Append($".NET: {Environment.Version}");
			SupportInformation = text.ToString();
			Title = version.ProductName;
			CopyCommand = new DelegateCommand(() => Clipboard.SetText(SupportInformation));
		}

		public string Title { get; }

		public string SupportInformation { get; }

		public ICommand CopyCommand { get; }
	}
}
