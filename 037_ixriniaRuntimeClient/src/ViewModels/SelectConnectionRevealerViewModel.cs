/*
 * Wraps the connection picker for a panel that opens and closes: IsOpen tracks whether it is shown
 * and raises a change only when the value differs. Closing a panel that is not open succeeds at
 * once; otherwise the base prompt runs and the panel only closes if that succeeds. Connecting
 * hides the panel before raising the choice.
 */
using ixrinia.Configuration;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.RuntimeClient.Repository;
using ixrinia.License;
using ixrinia.Utilities;
using System.Windows;
using ixrinia.Resources;

namespace ixrinia.RuntimeClient.ViewModels
{
	public class SelectConnectionRevealerViewModel : SelectConnectionViewModel
	{
		private bool m_IsOpen = false;

		public SelectConnectionRevealerViewModel(SidRepository repository, ISettings settings, ILicenseProvider licenseProvider, IModalDialogService modalDialogService)
			: base(repository, settings, licenseProvider, modalDialogService)
		{

		}

		public bool IsOpen
		{
			get { return m_IsOpen; }
			set
			{
				if (value != m_IsOpen)
				{
					m_IsOpen = value;
					this.OnPropertyChanged("IsOpen");
				}
			}
		}

		public override bool Close()
		{
			// Nothing to check when the panel is already hidden, so unsaved-change prompts are
			// skipped.
			if (!this.IsOpen)
				return true;

			var closed = base.Close();
			if (closed)
			{
				// Stays open when the base Close returns false, for instance when the user cancels
				// the save prompt.
				this.IsOpen = false;
			}

			return closed;
		}

		public override void Connect()
		{
			// Hidden before the base raises ConnectionChosen, so handlers see the panel as closed.
			this.IsOpen = false;
			base.Connect();
		}

		public override bool IsConnectButtonDefault
		{
			// The connect button is the default only while the panel is open.
			get { return this.IsOpen; }
		}
	}
}
