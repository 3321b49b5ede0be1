/*
 * Supplies a view-model base that follows a model's lock and validation state and shows it as a
 * record state with an image and tooltip. It also runs a one-time static setup that reads a
 * debugging port from app settings and the command line before configuring the embedded Chromium
 * browser. Debugger breakpoints are kept per runnable in the current user's registry. The
 * breakpoint collection loads every runnable's saved breakpoints when it is built, writes a
 * runnable's set back when one of its breakpoints is added or removed, and drops them when the
 * runnable is removed. It and the breakpoint source both read through the same binary store, and
 * the source adds in-memory temporary breakpoints.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Windows.Controls;
using System.Windows.Media;
using CefSharp;
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Utilities.Logging;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// Caches the model's ILockState when it has one, and raises LockState and RecordStateImage
	/// notifications only when the computed state differs from the last value recorded, so bound
	/// views refresh their lock icon on real changes.
	/// </summary>
	public class PersistentViewBase<TModel> : ViewModelBase<TModel>
		where TModel : class
	{
		public PersistentViewBase()
			: base(null)
		{
			// Unnecessary, here to resolve pseudo-ambiguous method call.
			Expression.Empty();
		}

		/// <summary>
		/// Captures the lock state of the initial model; the Model setter override does the same
		/// for models assigned later.
		/// </summary>
		public PersistentViewBase(TModel model)
			: base(model)
		{
			UpdateModel(model);
		}

		protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			base.OnModelPropertyChanged(sender, args);

			// An empty property name means all properties changed, so it returns here before the
			// LockState check.
			if (args.PropertyName == String.Empty)
			{
				return;
			}

			// Assigning PreviousLockState raises LockState only when the value differs, and it
			// always recomputes PreviousRecordState.
			if (args.PropertyName == "LockState" && ModelLockState != null)
			{
				PreviousLockState = LockState;
			}
		}

		/// <summary>
		/// A validation change can move the record into or out of an error state, so the cached
		/// record state is refreshed, which raises RecordStateImage if it changed.
		/// </summary>
		protected override void OnModelValidationChanged(object sender, ValidationArgs args)
		{
			PreviousRecordState = RecordState;
		}

		public virtual LockStates LockState
		{
			// A model without ILockState is reported as unlocked.
			get { return ModelLockState != null ? ModelLockState.LockState : LockStates.Unlocked; }
		}

		/// <summary>
		/// A failed lock outranks validation errors; otherwise errors and locking combine, e.g. one
		/// error while locked gives ErrorLocked, and no errors while unlocked gives Unlocked.
		/// </summary>
		public virtual RecordStates RecordState
		{
			get
			{
				if (LockState == LockStates.LockFailed)
				{
					return RecordStates.LockFailed;
				}

				if (Errors.Count > 0)
				{
					return LockState == LockStates.Locked ? RecordStates.ErrorLocked : RecordStates.Error;
				}

				return LockState == LockStates.Locked ? RecordStates.Locked : RecordStates.Unlocked;
			}
		}

		public virtual ImageSource RecordStateImage
		{
			get
			{
				String imageName = null;

				// Unlocked shows no image; a state not listed here leaves imageName null when it
				// reaches LoadImage, which also receives a second resource name.
				switch (RecordState)
				{
					case RecordStates.Unlocked:
					{
						return null;
					}

					case RecordStates.Locked:
					{
						imageName = "lookLockedImage";
						break;
					}

					case RecordStates.LockFailed:
					{
						imageName = "lookLockFailedImage";
						break;
					}

					case RecordStates.Error:
					{
						imageName = "lookErrorImage";
						break;
					}

					case RecordStates.ErrorLocked:
					{
						imageName = "lookErrorLockedImage";
						break;
					}
				}

				return ResourceHelper.LoadImage(imageName, "lookUnknownImage");
			}
		}

		public virtual string RecordStateToolTip
		{
			get
			{
				// Joins the error messages with newlines, e.g. errors "A" and "B" give "A\nB";
				// with no errors the tooltip is null.
				if (Errors.Count > 0)
				{
					var errorMessages = new StringBuilder();

					foreach (var message in Errors.Values)
					{
						if (errorMessages.Length > 0)
						{
							errorMessages.Append("\n");
						}
						errorMessages.Append(message);
					}

					return errorMessages.ToString();
				}

				return null;
			}
		}

		/// <summary>
		/// A lock is attempted only on a persisted IDbItem that also implements ILockState and is
		/// not already locked; in every other case nothing is tried and true is returned.
		/// </summary>
		public virtual bool Lock()
		{
			var result = true;
			var dbItem = Model as IDbItem;

			if (dbItem != null)
			{
				var lockableItem = Model as ILockState;

				if (lockableItem != null)
				{
					try
					{
						if (dbItem.IsPersistent && lockableItem.LockState != LockStates.Locked)
						{
							result = lockableItem.Lock();
							if (result)
							{
								// After a successful lock the item is reloaded, and an empty
								// property name is raised so bindings re-read every value,
								// including the reloaded data.
								dbItem.Load();
								OnPropertyChanged(String.Empty);
							}
						}
					}
					finally
					{
						// Runs even if Lock or Load throws, so the cached lock state and its
						// notifications match the state the item was left in.
						PreviousLockState = LockState;
					}
				}
			}

			// Returns false when a lock attempt on a persisted item fails; otherwise true.
			return result;
		}

		private ILockState ModelLockState { get; set; }

		/// <summary>
		/// Holds the last lock state announced to bindings; the setter raises LockState only on a
		/// change and always refreshes PreviousRecordState, which raises RecordStateImage on its
		/// own change.
		/// </summary>
		protected LockStates PreviousLockState
		{
			get { return m_PreviousLockState ?? LockState; }
			set
			{
				if (value != PreviousLockState)
				{
					m_PreviousLockState = value;
					OnPropertyChanged("LockState");
				}

				PreviousRecordState = RecordState;
			}
		}
		/// <summary>
		/// Starts at Unlocked, the same state reported for a model with no lock support.
		/// </summary>
		private LockStates? m_PreviousLockState = LockStates.Unlocked;

		protected virtual RecordStates PreviousRecordState
		{
			get
			{
				return m_PreviousRecordState;
			}
			set
			{
				if (value != m_PreviousRecordState)
				{
					m_PreviousRecordState = value;
					OnPropertyChanged("RecordStateImage");
				}
			}
		}
		private RecordStates m_PreviousRecordState;

		/// <summary>
		/// Marks a persistent model as changed only on the first call. OnChangedCompleted runs if
		/// the flag is still set after the assignment, and always for a model that is not an
		/// IDbItem. Validation runs on every call.
		/// </summary>
		protected virtual void OnChanged()
		{
			var dbItem = Model as IDbItem;

			if (dbItem != null)
			{
				if (!dbItem.IsChanged)
				{
					_ = Model as ILockState;

					dbItem.IsChanged = true;
					PreviousLockState = LockState;

					if (dbItem.IsChanged)
					{
						OnChangedCompleted();
					}
				}
			}
			else
			{
				OnChangedCompleted();
			}

			Validate();
		}

		/// <summary>
		/// Hook for derived views, called by OnChanged once a change has been recorded.
		/// </summary>
		protected virtual void OnChangedCompleted()
		{
		}

		/// <summary>
		/// Every model assignment re-captures the lock state through UpdateModel.
		/// </summary>
		protected override TModel Model
		{
			get { return base.Model; }
			set
			{
				base.Model = value;

				UpdateModel(value);
			}
		}

		public virtual void Close()
		{
			UnbindModel();
		}

		private void UpdateModel(TModel model)
		{
			var lockableItem = model as ILockState;

			if (lockableItem != null)
			{
				ModelLockState = lockableItem;
				PreviousLockState = ModelLockState.LockState;
			}
		}

		/// <summary>
		/// Recomputes the record state after the base fills the error dictionary, so the image
		/// follows the new error count.
		/// </summary>
		protected override void InnerValidate(IDictionary<string, string> errors)
		{
			base.InnerValidate(errors);

			PreviousRecordState = RecordState;
		}
	}

	/// <summary>
	/// Non-generic form for views whose model is typed only as object.
	/// </summary>
	public class PersistentViewBase : PersistentViewBase<Object>
	{
		public PersistentViewBase() : base()
		{
			// Unnecessary, here to resolve pseudo-ambiguous method call.
			Expression.Empty();
		}

		public PersistentViewBase(object model) : base(model)
		{
			Expression.Empty();
		}
	}

	/// <summary>
	/// The static constructor runs before Initialise is first used, so the debugging port is
	/// already resolved when the Cef settings are built.
	/// </summary>
	public static class ProgramStaticInitialization
	{
		private static int? ChromeRemoteDebuggingPort { get; set; }

		static ProgramStaticInitialization()
		{
			if (Assembly.GetEntryAssembly() != null)
			{
				ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly()?.Location);
			}

			// App settings are read first, so a port from the command line, parsed next, overrides
			// the configured one.
			LoadFromAppConfig(ConfigurationManager.AppSettings);

			// Matches any argument after the executable path that contains the switch name,
			// ignoring case. The value is the text after the first '=', so
			// "--ChromeRemoteDebuggingPort=9222" gives 9222. A switch without '=' parses the whole
			// argument, which fails and leaves any configured port in place.
			var portArg = Environment.GetCommandLineArgs()
				.Skip(1)
				.ToArray()
				.FirstOrDefault(arg =>
					arg.IndexOf("--ChromeRemoteDebuggingPort", StringComparison.OrdinalIgnoreCase) >= 0);
			if (!string.IsNullOrEmpty(portArg) && Int32.TryParse(portArg.Substring(portArg.IndexOf('=') + 1), out var port))
			{
				ChromeRemoteDebuggingPort = port;
			}
		}

		private static void LoadFromAppConfig(NameValueCollection nameValueCollection)
		{
			var config = nameValueCollection["chrome:remote-debugging-port"];
			// A blank or non-numeric setting is ignored and leaves the port unset.
			if (!string.IsNullOrWhiteSpace(config) && int.TryParse(config, out var port))
			{
				ChromeRemoteDebuggingPort = port;
			}
		}

		/// <summary>
		/// Registers object meta information and then configures Cef; CefSharp accepts
		/// Cef.Initialize only once per process, so this belongs at startup.
		/// </summary>
		public static void Initialise()
		{
			ObjectMetaInfoExtensions.RegisterApplicationObjectMetaInfo(ObjectMetaInfoRegistry.Current);

			InitializeCefSettings();
		}

		private static void InitializeCefSettings()
		{
			CefSharpSettings.WcfEnabled = true;

			// The browser cache is placed under the machine-wide common application data folder
			// rather than a per-user folder.
			var cachePath = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				"Newlook",
				"BrowserCache"
			);

			var settings = new CefSharp.Wpf.CefSettings
			{
				CachePath = cachePath,
				LogSeverity = LogSeverity.Disable
			};

			// These switches let pages loaded from file URLs read other local files, and turn off
			// the browser's local storage.
			settings.CefCommandLineArgs.Add("allow-universal-access-from-files", "1");
			settings.CefCommandLineArgs.Add("allow-file-access-from-files", "1");
			settings.CefCommandLineArgs.Add("disable-local-storage", string.Empty);

			// Remote debugging is enabled only when a port came from app settings or the command
			// line.
			if (ChromeRemoteDebuggingPort.HasValue)
			{
				settings.RemoteDebuggingPort = ChromeRemoteDebuggingPort.Value;
			}

			settings.DisableGpuAcceleration();
			settings.SetOffScreenRenderingBestPerformanceArgs();

			Cef.Initialize(settings);
		}
	}

	/// <summary>
	/// Hidden from designer toolboxes by DesignTimeVisible(false).
	/// </summary>
	[DesignTimeVisible(false)]
	public class PropertiesViewBase : UserControl
	{
		#region Constructor
		/// <summary>
		///  Constructor
		/// </summary>
		public PropertiesViewBase()
		{
		}
		#endregion
	}

	/// <summary>
	/// Keeps one in-memory list of breakpoints for all runnables. Saving each runnable is triggered
	/// by the list's own change events, and IgnoreModificationsToBreakpoints suppresses that saving
	/// during the bulk loads and removals this class performs itself.
	/// </summary>
	public class RegistryBreakPointCollection: IBreakPointCollection
	{
		public RegistryBreakPointCollection(IRegistry registry, IRunnableManager runnableManager)
		{
			RunnableManager = runnableManager;
			m_BreakPointStore = new RegistryBreakPointStore(registry);

			m_BreakPoints = new ObservableRangedCollection<BreakPoint>();
			// Loading runs before any handlers are attached, so the initial fill neither writes
			// back to the registry nor reaches external CollectionChanged subscribers.
			LoadAllBreakPoints(RunnableManager.Runnables);

			m_BreakPoints.CollectionChanged += OnBreakPointsCollectionChanged;
			// External subscribers see every list change with this collection as sender, including
			// changes made while saving is suppressed.
			m_BreakPoints.CollectionChanged += (sender, args) => m_CollectionChanged?.Invoke(this, args);

			((INotifyCollectionChanged) RunnableManager.Runnables).CollectionChanged += OnRunnablesCollectionChanged;
		}

		private void OnBreakPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			if (IgnoreModificationsToBreakpoints)
			{
				return;
			}

			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Add:
				{
					// The save rewrites the runnable's whole set from the current list, not just
					// the item carried by the event.
					var breakPoint = (BreakPoint) args.NewItems[0];
					var runnable = RunnableManager.Find(breakPoint.RunnableName);

					if (null != runnable)
					{
						SaveBreakPointCollection(runnable);
					}

					break;
				}

				case NotifyCollectionChangedAction.Remove:
				{
					var breakPoint = (BreakPoint) args.OldItems[0];
					var runnable = RunnableManager.Find(breakPoint.RunnableName);

					if (null != runnable)
					{
						SaveBreakPointCollection(runnable);
					}

					break;
				}

				case NotifyCollectionChangedAction.Reset:
				{
					break;
				}

				// Replace and Move actions are not handled and throw here.
				default:
					throw new NotImplementedException();
			}
		}

		private void OnRunnablesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Remove:
				{
					try
					{
						// Saving is suppressed while the removed runnable's breakpoints are
						// pruned, and then that runnable's value is rewritten once; with none
						// left, the store deletes it.
						IgnoreModificationsToBreakpoints = true;

						var runnable = (IRunnable) args.OldItems[0];

						m_BreakPoints.RemoveWhere(breakPoint => String.CompareOrdinal(breakPoint.RunnableName, runnable.Name) == 0);
						SaveBreakPointCollection(runnable);
					}
					finally
					{
						IgnoreModificationsToBreakpoints = false;
					}

					break;
				}

				// A newly added runnable's stored breakpoints are not loaded here; only a Reset
				// reloads from the store.
				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Replace:
				{
					break;
				}

				case NotifyCollectionChangedAction.Reset:
				{
					// On Reset the sender is cast to the runnable sequence, and every breakpoint
					// is reloaded from the store, replacing the in-memory list.
					var runnables = (IEnumerable<IRunnable>) sender;
					LoadAllBreakPoints(runnables);

					break;
				}

				default:
					throw new NotImplementedException();
			}
		}

		private readonly RegistryBreakPointStore m_BreakPointStore;

		private IRunnableManager RunnableManager { get; set; }

		private bool IgnoreModificationsToBreakpoints { get; set; }

		private void LoadAllBreakPoints(IEnumerable<IRunnable> runnables)
		{
			try
			{
				IgnoreModificationsToBreakpoints = true;

				// SetCollection replaces the whole list; the flag is cleared afterwards even if
				// reading the store throws.
				m_BreakPoints.SetCollection(runnables.SelectMany(runnable => m_BreakPointStore.LoadRunnableBreakPoints(runnable.Name, runnable.IsScript)));
			}
			finally
			{
				IgnoreModificationsToBreakpoints = false;
			}
		}

		private void SaveBreakPointCollection(IRunnable runnable)
		{
			// Picks the runnable's breakpoints by exact name and rewrites that runnable's entire
			// registry value.
			m_BreakPointStore.SaveBreakPointCollection(m_BreakPoints.Where(item => item.RunnableName == runnable.Name), runnable.Name, runnable.IsScript);
		}

		public IEnumerator<BreakPoint> GetEnumerator()
		{
			return m_BreakPoints.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		bool ICollection<BreakPoint>.Remove(BreakPoint item)
		{
			return m_BreakPoints.Remove(item);
		}

		public int Count => m_BreakPoints.Count;

		public bool IsReadOnly => false;

		public BreakPoint this[int index] => m_BreakPoints[index];

		private readonly ObservableRangedCollection<BreakPoint> m_BreakPoints;

		private NotifyCollectionChangedEventHandler m_CollectionChanged;

		public void Add(BreakPoint breakPoint)
		{
			m_BreakPoints.Add(breakPoint);
		}

		public void Clear()
		{
			// Clearing the in-memory list raises only Reset, which saves nothing, so the store is
			// wiped here for every runnable, including ones not currently loaded; first, so the
			// runtime that reloads its breakpoints on that Reset finds none.
			m_BreakPointStore.Clear();
			m_BreakPoints.Clear();
		}

		public bool Contains(BreakPoint item)
		{
			return m_BreakPoints.Contains(item);
		}

		public void CopyTo(BreakPoint[] array, int arrayIndex)
		{
			m_BreakPoints.CopyTo(array, arrayIndex);
		}

		public void Remove(BreakPoint breakPoint)
		{
			m_BreakPoints.Remove(breakPoint);
		}

		public int IndexOf(BreakPoint item)
		{
			return m_BreakPoints.IndexOf(item);
		}

		public void Insert(int index, BreakPoint item)
		{
			m_BreakPoints.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			m_BreakPoints.RemoveAt(index);
		}

		BreakPoint IList<BreakPoint>.this[int index]
		{
			get { return m_BreakPoints[index]; }
			set { m_BreakPoints[index] = value; }
		}

		/// <summary>
		/// Explicit add and remove route subscribers to the private handler that the constructor
		/// forwards list changes to.
		/// </summary>
		public event NotifyCollectionChangedEventHandler CollectionChanged
		{
			add
			{
				m_CollectionChanged += value;
			}
			remove
			{
				m_CollectionChanged -= value;
			}
		}
	}

	/// <summary>
	/// Temporary breakpoints live only in memory and are never written to the registry by this
	/// class; they are returned after the stored ones for the matching runnable.
	/// </summary>
	public class RegistryBreakPointSource: IBreakPointSource
	{
		private readonly RegistryBreakPointStore m_BreakPointStore;
		
		private readonly List<BreakPoint> m_TemporaryBreakPoints = new List<BreakPoint>();

		public RegistryBreakPointSource(IRegistry registry)
		{
			m_BreakPointStore = new RegistryBreakPointStore(registry);
		}

		public void AddTemporary(BreakPoint breakPoint)
		{
			m_TemporaryBreakPoints.Add(breakPoint);
		}

		public void ClearTemporary()
		{
			m_TemporaryBreakPoints.Clear();
		}

		public IEnumerable<BreakPoint> ForRunnable(string runnableName, bool isScript)
		{
			// The temporary list is filtered by exact name when the result is enumerated, so
			// temporaries added before enumeration are included.
			return
				m_BreakPointStore.LoadRunnableBreakPoints(runnableName, isScript).Concat(
				m_TemporaryBreakPoints.Where(temp => temp.RunnableName == runnableName));
		}
	}

	/// <summary>
	/// Each runnable's breakpoints are stored as one binary value, named after the runnable, under
	/// a fixed key in the current user's section.
	/// </summary>
	public class RegistryBreakPointStore
	{
		public static readonly string REGKEY_DEBUGGERBREAKPOINTS = @"Software\ixrinia\newlook\11.1\Macro Editor\Debugger\BreakPoints";

		private IRegistry Registry { get; }

		public RegistryBreakPointStore(IRegistry registry)
		{
			Registry = registry;
		}

		public IEnumerable<BreakPoint> LoadRunnableBreakPoints(string name, bool isScript)
		{
			object value;

			// A missing value, or one that is not a byte array, yields no breakpoints.
			if (!Registry.TryGetValue(RegistrySection.CURRENT_USER, REGKEY_DEBUGGERBREAKPOINTS, name, RegistryType.BINARY, out value) || !(value is byte[]))
			{
				return Enumerable.Empty<BreakPoint>();
			}

			var results = new List<BreakPoint>();

			try
			{
				using (var buffer = new MemoryStream((byte[]) value))
				using (var reader = new BinaryReader(buffer))
				{
					// Records are 4 bytes for a non-script (line number) or 12 bytes for a script
					// (line number, offset, length), read until the stream ends; e.g. a 24-byte
					// script value gives two breakpoints.
					while (buffer.Length > buffer.Position)
					{
						var lineNumber = reader.ReadInt32();
						if (isScript)
						{
							var lineOffset = reader.ReadInt32();
							var lineLength = reader.ReadInt32();

							results.Add(new BreakPoint(name, lineNumber, lineOffset, lineLength, false));
						}
						else
						{
							results.Add(new BreakPoint(name, lineNumber, false));
						}
					}
				}
			}
			catch (Exception exception)
			{
				// A truncated or malformed value is logged, and the breakpoints read before the
				// failure are still returned.
				DebugSingleton.Trace(LogCategory.Error, "Exception reading breakpoints in runnable='{0}': {1}.", name, exception.Message);
			}

			// Duplicates are removed using BreakPoint's equality.
			return results.Distinct();
		}

		public void SaveBreakPointCollection(IEnumerable<BreakPoint> breakPoints, string name, bool isScript)
		{
			using (var buffer = new MemoryStream())
			using (var writer = new BinaryWriter(buffer))
			{
				foreach (var breakPoint in breakPoints)
				{
					// Temporary breakpoints are skipped, so they never reach the registry.
					if (!breakPoint.Temporary)
					{
						writer.Write((UInt32)breakPoint.LineNumber);

						if (isScript)
						{
							writer.Write(breakPoint.LineOffset);
							writer.Write(breakPoint.LineLength);
						}
					}
				}

				writer.Flush();

				// An empty result deletes the value instead of storing zero bytes, so a runnable
				// with no breakpoints leaves no entry.
				if (buffer.Position > 0)
				{
					Registry.SetValue(RegistrySection.CURRENT_USER, REGKEY_DEBUGGERBREAKPOINTS, name, RegistryType.BINARY, buffer.ToArray());
				}
				else
				{
					Registry.DeleteValue(RegistrySection.CURRENT_USER, REGKEY_DEBUGGERBREAKPOINTS, name);
				}
			}
		}

		public void Clear()
		{
			// Removes each value found under the breakpoint key, while the key itself remains.
			foreach (var registryValue in Registry.EnumerateValues(RegistrySection.CURRENT_USER, REGKEY_DEBUGGERBREAKPOINTS))
			{
				Registry.DeleteValue(RegistrySection.CURRENT_USER, REGKEY_DEBUGGERBREAKPOINTS, registryValue.Name);
			}
		}
	}
}
