/*
 * Solution loaded from a settings file, with breakpoints, ini and user settings and change
 * notification; Load takes the file name that SettingsFileName reports, Unload releases it, and
 * load failures arrive through RepositoryLoadError.
 */
using System;
using System.ComponentModel;
using ixrinia.Runtime;
using ixrinia.ApplicationContext;
using ixrinia.Utilities;
using ixrinia.Configuration;

namespace ixrinia.RuntimeClient
{
	public interface IRuntimeSolution : ISolution, INotifyPropertyChanged
	{
		event EventHandler<RepositoryLoadErrorArgs> RepositoryLoadError;
		IBreakPointCollection BreakPoints { get; }
		IIniSettings Settings { get; }
		IUserSettings UserSettings { get; }
		string SettingsFileName { get; }
		void Load(string settingsFileName);
		void Unload();
	}
}
