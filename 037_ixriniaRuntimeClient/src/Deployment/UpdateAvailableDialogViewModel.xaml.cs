/*
 * Backs the update dialog by showing the current and offered versions, and its install command
 * downloads and applies the update through the Squirrel update manager while reporting progress.
 * The state moves from ready, to busy with the buttons disabled and a progress bar, to completed
 * with either a restart message or an error. CompletedCommand then sets DialogResult, and the
 * caller reads ReleaseEntry to learn whether anything was installed.
 */
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Utilities.UI.MVVM.Async;
using ixrinia.Resources;

using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using Squirrel;

namespace ixrinia.RuntimeClient.Deployment
{
	public class UpdateAvailableDialogViewModel : ViewModelBase
	{
		private IUpdateManager UpdateManager { get; }
		private IDispatcher Dispatcher { get; }
		/// <summary>
		/// Set only when UpdateApp finishes without error; it stays null after a failure or if the
		/// install never ran.
		/// </summary>
		public ReleaseEntry? ReleaseEntry { get; private set; }

		private bool? m_DialogResult;
		public bool? DialogResult 
		{
			get => m_DialogResult;
			set 
			{
				if (value != m_DialogResult)
				{
					m_DialogResult = value;
					OnPropertyChanged(nameof(DialogResult));
				}
			}
		}

		private bool m_ButtonsEnabled = true;
		public bool ButtonsEnabled 
		{
			get => m_ButtonsEnabled;
			set 
			{
				if (value != m_ButtonsEnabled)
				{
					m_ButtonsEnabled = value;
					OnPropertyChanged(nameof(ButtonsEnabled));
					OnPropertyChanged(nameof(ThrobberVisibility));
				}
			}
		}

		public bool Completed { get; private set; }

		/// <summary>
		/// Derived from ButtonsEnabled, whose setter also raises this property's change, so the
		/// throbber shows exactly while the buttons are disabled.
		/// </summary>
		public Visibility ThrobberVisibility => !ButtonsEnabled ? Visibility.Visible : Visibility.Collapsed;

		public string PrimaryButtonText { get; private set; } = UIStrings.Install;

		public string CompletedMessage { get; private set; } = "";

		public string NewVersionMessage => string.Format(UIStrings.NewVersionDeploymentMessage, this.Title);
		public string Title { get;  }
		public string CurrentVersion { get; }
		public string FutureVersion { get; }

		private int m_Progress;
		public int Progress 
		{ 
			get => m_Progress;
			private set => SetProperty(ref m_Progress, value); 
		}

		private Visibility m_ProgressVisibility = Visibility.Collapsed;
		public Visibility ProgressVisibility 
		{ 
			get => m_ProgressVisibility;
			set => SetProperty(ref m_ProgressVisibility, value);
		}

		public Visibility ErrorVisibility { get; private set; } = Visibility.Collapsed;
		public string? ErrorMessage { get; private set; }

		public ICommand InstallCommand { get; }
		public ICommand CompletedCommand { get; }

		public UpdateAvailableDialogViewModel(IUpdateManager updateManager, IDispatcher dispatcher, UpdateInfo updateInfo, string title)
		{
			UpdateManager = updateManager ?? throw new ArgumentNullException(nameof(updateManager));
			Dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
			Title = title ?? throw new ArgumentNullException(nameof(title));
			CurrentVersion = updateInfo.CurrentlyInstalledVersion.Version.ToString();
			FutureVersion = updateInfo.FutureReleaseEntry.Version.ToString();

			InstallCommand = AsyncCommand.Create(p => InstallUpdateAsync());
			CompletedCommand = new DelegateCommand(() => 
			{ 
				// True unless the install failed and the error panel is visible.
				DialogResult = (ErrorVisibility != Visibility.Visible); 
			});


		}

		private async Task InstallUpdateAsync()
		{
			// PrimaryButtonText and ErrorVisibility have plain setters, so their changes are
			// announced with explicit OnPropertyChanged calls.
			ButtonsEnabled = false;
			ProgressVisibility = Visibility.Visible;
			PrimaryButtonText = UIStrings.UpdatingMessage;
			OnPropertyChanged(nameof(PrimaryButtonText));
			OnPropertyChanged(nameof(ProgressVisibility));

			try
			{
				// Progress reports from the update manager go to UpdateProgress. A final 100 is
				// sent afterwards so the bar ends full even if the last report was lower.
				ReleaseEntry = await UpdateManager.UpdateApp(UpdateProgress);
				UpdateProgress(100);
				CompletedMessage = UIStrings.RestartMessage;
				ProgressVisibility = Visibility.Collapsed;
			}
			catch (Exception ex)
			{
				ErrorMessage = ex.Message;
				CompletedMessage = UIStrings.Close;
				ErrorVisibility = Visibility.Visible;
				OnPropertyChanged(nameof(ErrorMessage));
				OnPropertyChanged(nameof(ErrorVisibility));
			}

			// Reached on both success and failure, so the completed state is always shown once the
			// install ends.
			Completed = true;
			OnPropertyChanged(nameof(Completed));
			OnPropertyChanged(nameof(CompletedMessage));
		}

		private void UpdateProgress(int progress)
		{
			// Sets Progress through the dispatcher, which queues the change without waiting,
			// wherever the update manager reports from.
			Dispatcher.BeginInvoke(new Action(() => Progress = progress));
		}
	}
}
