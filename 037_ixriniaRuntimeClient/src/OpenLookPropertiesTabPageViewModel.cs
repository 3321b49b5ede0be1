/*
 * Shows the source and object details of an open access host screen on the Open Look tab. Every
 * value is read through the display manager's active screen on each access, cast to the
 * ApplicationContext Screen to reach its HostScreen and OA record. The tab appears only when that
 * host screen is flagged as an open access screen. Text values that are null or empty show the
 * Unknown label.
 */
using System.Windows;
using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.Fields;
using ixrinia.Recognition;
using ixrinia.Resources;
using ixrinia.Utilities;

using UIStrings = ixrinia.Resources.UIStrings;

namespace ixrinia.RuntimeClient
{
	using ixrinia.Repository.Interfaces;

	public class OpenLookPropertiesTabPageViewModel : PropertiesTabPageViewModelBase
	{
		IDisplayManager DisplayManager { get; }
		private IRepository Repository { get; }

		IScreen Screen => this.DisplayManager.ActiveScreen;
		/// <summary>
		/// Null when no screen is active or the active screen is not an ApplicationContext Screen.
		/// Then the tab is hidden, and the values read as Unknown or, for GeneratedForm, No.
		/// </summary>
		HostScreen HostScreen => (this.Screen as ixrinia.ApplicationContext.Screen)?.HostScreen;

		public OpenLookPropertiesTabPageViewModel(IDisplayManager displayManager, IRepository repository) : base(displayManager.DisplayHostSession)
		{
			this.DisplayManager = displayManager;
			this.Repository = repository;
		}

		public override string Header => UIStrings.OpenLook;
		public override Visibility Visibility => this.OpenLookTabVisibility;

		public Visibility OpenLookTabVisibility => HostScreen?.IsOpenAccessScreen ?? false ? Visibility.Visible : Visibility.Collapsed;

		public string SourceLibrary
		{
			get
			{
				var sourceLib = HostScreen?.OA.SourceLibrary;
				if (string.IsNullOrEmpty(sourceLib))
				{
					return UIStrings.Unknown;
				}
				return sourceLib;
			}
		}

		public string SourceFile
		{
			get
			{
				var sourceFile = HostScreen?.OA.SourceFile;
				if (string.IsNullOrEmpty(sourceFile))
				{
					return UIStrings.Unknown;
				}
				return sourceFile;
			}
		}

		public string ObjectLibrary
		{
			get
			{
				var objectLib = HostScreen?.OA.ObjectLibrary;
				if (string.IsNullOrEmpty(objectLib))
				{
					return UIStrings.Unknown;
				}
				return objectLib;
			}
		}

		public string ObjectFile
		{
			get
			{
				var objectFile = HostScreen?.OA.ObjectFile;
				if (string.IsNullOrEmpty(objectFile))
				{
					return UIStrings.Unknown;
				}
				return objectFile;
			}
		}

		public string RecordFormat
		{
			get
			{
				var recordFormat = HostScreen?.OA.RecordFormat;
				if (string.IsNullOrEmpty(recordFormat))
				{
					return UIStrings.Unknown;
				}
				return recordFormat;
			}
		}

		/// <summary>
		/// A missing host screen reads as No, not Unknown.
		/// </summary>
		public string GeneratedForm => HostScreen?.OA.IsGenerated ?? false ? UIStrings.PlainYes : UIStrings.PlainNo;

		/// <summary>
		/// Unlike the fields above, only null becomes Unknown here; an empty language string is
		/// returned as is.
		/// </summary>
		public string ProgrammingLanguage => HostScreen?.OA.ProgrammingLanguage ?? UIStrings.Unknown;
	}
}
