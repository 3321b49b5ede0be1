/*
 * Holds the state of the Add Session dialog. The constructor proposes the first free "SessionN"
 * name, taken from the sessions the provider holds, and the startup type defaults to Connection.
 * Each input setter also raises IsValid, so anything bound to it refreshes as the user types or
 * picks. OK only sets DialogResult to true, and Browse fills StartupValue from a file dialog for
 * the File type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ixrinia.ApplicationContext.Session;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// The Add Session dialog: the new session's name (unique among the open sessions), what it
	/// starts with (a connection, a host file, a form or a runnable) and whether it becomes the
	/// active session.
	/// </summary>
	public class NewSessionDialogViewModel : ObservableObject
	{
		private string m_NewSessionName;
		private SessionStartupType m_SelectedStartupType = SessionStartupType.Connection;
		private string m_StartupValue;
		private bool? m_DialogResult;

		private ISolution Solution { get; }
		private ISessionProvider SessionProvider { get; }
		private IFileDialogService FileDialogService { get; }

		public NewSessionDialogViewModel(ISolution solution, ISessionProvider sessionProvider, IFileDialogService fileDialogService)
		{
			Solution = solution;
			SessionProvider = sessionProvider;
			FileDialogService = fileDialogService;

			// Names are matched ignoring case, as IsValid does. For example, with sessions
			// Session1, session4 and Session5 open, the count gives 4; "Session4" matches
			// "session4", then Session5 is taken, so the name proposed is Session6.
			var names = new HashSet<string>(SessionProvider.Select(session => session.Name), System.StringComparer.OrdinalIgnoreCase);
			int number = SessionProvider.SessionCount + 1;
			while (names.Contains("Session" + number))
			{
				number++;
			}

			m_NewSessionName = "Session" + number;
			// Browse is enabled only when the startup type is File, where the value is a host file
			// path rather than a name from a list.
			BrowseCommand = new DelegateCommand(Browse, () => SelectedStartupType == SessionStartupType.File);
			OkCommand = new DelegateCommand(() => DialogResult = true, () => IsValid);
		}

		public string NewSessionName
		{
			get => m_NewSessionName;
			// The name is trimmed before it is stored, so "  Orders " becomes "Orders". A null
			// stays null, and IsValid is then false.
			set => SetProperty(ref m_NewSessionName, value?.Trim(), nameof(NewSessionName), nameof(IsValid));
		}

		public IEnumerable<SessionStartupType> StartupTypes { get; } = new[]
		{
			SessionStartupType.None, SessionStartupType.Connection, SessionStartupType.File, SessionStartupType.Form, SessionStartupType.Runnable,
		};

		public SessionStartupType SelectedStartupType
		{
			get => m_SelectedStartupType;
			// StartupValues is raised too so the list reloads for the new type. StartupValue is
			// not cleared, so a value chosen under another type stays until it is changed.
			set => SetProperty(ref m_SelectedStartupType, value, nameof(SelectedStartupType), nameof(StartupValues), nameof(IsValid));
		}

		/// <summary>
		/// The connection, form or runnable names to choose from for the selected startup type.
		/// </summary>
		public IEnumerable<string> StartupValues
		{
			get
			{
				switch (SelectedStartupType)
				{
					case SessionStartupType.Connection:
						// Each manager may be null, and then the list is empty; names are sorted.
						return Solution.ConnectionManager?.Connections.Select(connection => connection.Name).OrderBy(name => name) ?? Enumerable.Empty<string>();
					case SessionStartupType.Runnable:
						return Solution.RunnableManager?.Runnables.Select(runnable => runnable.Name).OrderBy(name => name) ?? Enumerable.Empty<string>();
					case SessionStartupType.Form:
						return Solution.Repository?.ScreenIDs.Select(form => form.Name).OrderBy(name => name) ?? Enumerable.Empty<string>();
					default:
						return Enumerable.Empty<string>();
				}
			}
		}

		public string StartupValue
		{
			get => m_StartupValue;
			set => SetProperty(ref m_StartupValue, value, nameof(StartupValue), nameof(IsValid));
		}

		public bool MakeActive { get; set; } = true;

		/// <summary>
		/// A name not used by an open session, and a startup value unless the session starts with
		/// nothing.
		/// </summary>
		public bool IsValid => !string.IsNullOrEmpty(NewSessionName)
			&& !SessionProvider.Any(session => string.Equals(session.Name, NewSessionName, System.StringComparison.OrdinalIgnoreCase))
			&& (SelectedStartupType == SessionStartupType.None || !string.IsNullOrWhiteSpace(StartupValue));

		public bool? DialogResult
		{
			get => m_DialogResult;
			set => SetProperty(ref m_DialogResult, value);
		}

		public ICommand BrowseCommand { get; }

		public ICommand OkCommand { get; }

		private void Browse()
		{
			var file = FileDialogService.ShowOpenDialog(UIStrings.MenuOpen,
				new[] { new FileDialogFilter(UIStrings.AllHostFiles, "*.nll;*.nl"), new FileDialogFilter(UIStrings.NlFileFilter, "*.nl") }, ".nl");
			// A null or empty result from the file dialog leaves the previous value in place.
			if (!string.IsNullOrEmpty(file))
			{
				StartupValue = file;
			}
		}
	}
}
