/*
 * Hosts the active session view inside a content presenter, keeps this control's DesiredClientSize
 * in step with that session's own desired client size, and points the shell menu's commands at the
 * active session. A second class wraps a session provider and forwards session events from every
 * session to one set of subscribers. It passes an event on only if it came from the current
 * session or its type is in a configured filter. Subscriptions to the sessions are attached lazily
 * when handlers are added, kept single by removing before adding, and dropped once the last
 * handler goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ixrinia.ApplicationContext.Session;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	///     Interaction logic for MultiSessionView.xaml
	/// </summary>
	public partial class MultiSessionView : UserControl
	{
		#region DimPopupBackground dependency property
		/// <summary>
		/// Defaults to true when no value is set or bound.
		/// </summary>
		public static readonly DependencyProperty DimPopupBackgroundProperty =
			DependencyProperty.Register("DimPopupBackground", typeof(bool), typeof(MultiSessionView),
				new FrameworkPropertyMetadata(true));

		public bool DimPopupBackground
		{
			get { return (bool) GetValue(DimPopupBackgroundProperty); }
			set { SetValue(DimPopupBackgroundProperty, value); }
		}
		#endregion //DimPopupBackground dependency property

		#region DesiredClientSize dependency property
		/// <summary>
		/// Binds two-way by default, so a size written in OnRuntimeControlClientSizeValueChanged
		/// flows back to a bound source without the binding naming Mode=TwoWay.
		/// </summary>
		public static readonly DependencyProperty DesiredClientSizeProperty =
			DependencyProperty.Register("DesiredClientSize", typeof(Size), typeof(MultiSessionView),
				new FrameworkPropertyMetadata(default(Size), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public Size DesiredClientSize
		{
			get { return (Size) GetValue(DesiredClientSizeProperty); }
			set { SetValue(DesiredClientSizeProperty, value); }
		}
		#endregion //DesiredClientSize dependency property

		#region LoadedCommand dependency property
		public static readonly DependencyProperty LoadedCommandProperty =
			DependencyProperty.Register("LoadedCommand", typeof(ICommand), typeof(MultiSessionView),
				new FrameworkPropertyMetadata(null, OnLoadedCommandPropertyChangedCallback));

		/// <summary>
		/// Runs the new command at once only if the control is already loaded; before loading, the
		/// Loaded handler in the constructor runs whatever command is set by then.
		/// </summary>
		private static void OnLoadedCommandPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs args)
		{
			if (((MultiSessionView) d).IsLoaded && args.NewValue is ICommand command && command.CanExecute(null))
			{
				command.Execute(null);
			}
		}

		public ICommand LoadedCommand
		{
			get { return (ICommand) GetValue(LoadedCommandProperty); }
			set { SetValue(LoadedCommandProperty, value); }
		}
		#endregion //LoadedCommand dependency property

		#region RuntimeControlPropertyChangeNotifier Property

		/// <summary>
		/// The property change notifier for the runtime control.
		/// </summary>
		private PropertyChangeNotifier RuntimeControlPropertyChangeNotifier { get; set; }

		#endregion //RuntimeControlPropertyChangeNotifier Property


		/// <summary>
		/// Searched anew on each read rather than cached, so it follows whatever the presenter
		/// currently shows.
		/// </summary>
		public SessionView ActiveRuntimeControl
		{
			get { return MultiSessionContentPresenter.FindVisualChild<SessionView>(); }
		}


		public MultiSessionView()
		{
			InitializeComponent();
			// Commands the active session does not handle reach the shell's sink (bound in RuntimeWindow.xaml).
			CommandBindings.AddRange(RuntimeCommands.CreateCommandSinkBindings());
			// Loaded can fire again after the control is unloaded and reloaded, so both the
			// command and the menu redirection may run more than once.
			this.Loaded += (sender, args) => 
			{
				if (LoadedCommand != null && LoadedCommand.CanExecute(null))
				{
					LoadedCommand.Execute(null);
				}
				this.RedirectMenuCommands(RuntimeShellView.RuntimeMenu);
			};

			this.MultiSessionContentPresenter.ContentChanged += OnMultiSessionContentPresenterContentChanged;
		}

		/// <summary>
		/// A presenter with no visual child yet has not built its content, so setup is retried at
		/// Loaded dispatcher priority, after layout has had a chance to create the child.
		/// </summary>
		private void OnMultiSessionContentPresenterContentChanged(object sender, DependencyPropertyChangedEventArgs args)
		{
			if (VisualTreeHelper.GetChildrenCount(this.MultiSessionContentPresenter) > 0)
			{
				this.SetupClientSizeNotifier();
				
				return;
			}

			this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action) this.SetupClientSizeNotifier);
		}

		/// <summary>
		/// Only the presenter's direct first child is watched, unlike ActiveRuntimeControl, which
		/// searches deeper.
		/// </summary>
		private void SetupClientSizeNotifier()
		{
			if (VisualTreeHelper.GetChildrenCount(this.MultiSessionContentPresenter) == 0)
			{
				return;
			}

			if (!(VisualTreeHelper.GetChild(this.MultiSessionContentPresenter, 0) is SessionView    runtimeControl))
			{
				return;
			}

			// Re-entry for the same session view is a no-op, so repeated content changes do not
			// stack handlers.
			if (RuntimeControlPropertyChangeNotifier != null && runtimeControl == RuntimeControlPropertyChangeNotifier.PropertySource)
			{
				return;
			}

			// Detaching first stops the previous session from still driving this control's size.
			if (RuntimeControlPropertyChangeNotifier != null)
			{
				this.RuntimeControlPropertyChangeNotifier.ValueChanged -= this.OnRuntimeControlClientSizeValueChanged;
			}

			this.RuntimeControlPropertyChangeNotifier = new PropertyChangeNotifier(runtimeControl, SessionView.DesiredClientSizeProperty);
			this.RuntimeControlPropertyChangeNotifier.ValueChanged += this.OnRuntimeControlClientSizeValueChanged;
		}

		/// <summary>
		/// Grows this control by however much the session wants beyond its current area, never
		/// shrinking it. Example: this 1000x700, session 980x650, so the deltas are 20x50; a
		/// session desire of 1200x600 gives max(1000,1220)=1220 by max(700,650)=700.
		/// </summary>
		private void OnRuntimeControlClientSizeValueChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var runtimeControl = (SessionView) sender;
			var widthDelta = this.ActualWidth - runtimeControl.ActualWidth;
			var heightDelta = this.ActualHeight - runtimeControl.ActualHeight;
			var desiredWidth = Math.Max(this.ActualWidth, runtimeControl.DesiredClientSize.Width + widthDelta);
			var desiredHeight = Math.Max(this.ActualHeight, runtimeControl.DesiredClientSize.Height + heightDelta);
			// Ceiling rounds fractional sizes up; SetCurrentValue changes the value without
			// replacing a binding on the property.
			this.SetCurrentValue(DesiredClientSizeProperty, new Size(Math.Ceiling(desiredWidth), Math.Ceiling(desiredHeight)));
		}

		/// <summary>
		/// Leaves items with an explicit CommandTarget alone and recurses into submenus only once
		/// their containers have been generated.
		/// </summary>
		private void RedirectMenuCommands(ItemsControl itemsControl)
		{
			var applicationControl = ActiveRuntimeControl;
			// These names match the WPF ApplicationCommands, which should keep routing to the
			// focused element such as a text box rather than to the session.
			var pureInputCommands = new [] {"Undo", "Redo", "Cut", "Copy", "Paste", "Delete", "SelectAll"};
			foreach (var item in itemsControl.Items)
			{
				// Items whose containers are not generated yet give null and are skipped here; the
				// StatusChanged hook on the parent covers them later.
				var container = itemsControl.ItemContainerGenerator.ContainerFromItem(item);
				var menuItem = container as MenuItem;
				if (menuItem == null)
				{
					continue;
				}
				var routedCommand = menuItem.Command as RoutedUICommand;
				if (routedCommand != null && pureInputCommands.Contains(routedCommand.Name))
				{
					continue;
				}
				if (menuItem.CommandTarget == null)
				{
					menuItem.CommandTarget = applicationControl;
					menuItem.ItemContainerGenerator.StatusChanged += (s, e) =>
					{
						this.RedirectMenuCommands(menuItem);
					};
				}
			}
		}
	}

	#region MultiSessionEvents

	/// <summary>
	/// Merges the events of all sessions from a provider into single SessionEventTriggered and
	/// SessionExternalEventTriggered events.
	/// </summary>
	public class MultiSessionEvents : ISessionEvents
	{
		private ISessionProvider SessionProvider { get; }

		/// <summary>
		/// Event types forwarded from any session, not only the current one.
		/// </summary>
		public List<SessionEventType> MultiSessionEventsFilter { get; }

		/// <summary>
		/// Raises only the external event, with this object as sender and an empty second argument.
		/// </summary>
		public void TriggerCustomEvent(string name, object value)
		{
			this.OnSessionExternalEventTriggered(this, new SessionExternalEventArgs(name, string.Empty, value));
		}

		private event EventHandler<SessionEventArgs> m_SessionEventTriggered;

		/// <summary>
		/// Raised when a session has triggered an event.
		/// </summary>
		public event EventHandler<SessionEventArgs> SessionEventTriggered
		{
			// Removing before adding keeps each session subscribed at most once, even if it was
			// already hooked when it was added to the provider.
			add
			{
				this.SessionProvider.Where(item => item is ISessionEvents).Cast<ISessionEvents>().ForEach(session =>
				{
					session.SessionEventTriggered -= this.OnSessionEventTriggered;
					session.SessionEventTriggered += this.OnSessionEventTriggered;
				});

				// A handler that is already subscribed is not added a second time.
				if (m_SessionEventTriggered == null || m_SessionEventTriggered.GetInvocationList().Contains(value) == false)
				{
					this.m_SessionEventTriggered += value;
				}
			}
			remove
			{
				this.m_SessionEventTriggered -= value;
				// After the last handler goes the delegate is null, null > 0 is false, and every
				// session is detached.
				if (m_SessionEventTriggered?.GetInvocationList().Length > 0)
					return;

				this.SessionProvider.Cast<ISessionEvents>().ForEach(session =>
				{
					session.SessionEventTriggered -= this.OnSessionEventTriggered;
				});
			}
		}

		private void OnSessionEventTriggered(object sender, SessionEventArgs e)
		{
			// && binds tighter than ||: the event passes if the sender is the current session, or
			// if its type is in the filter whatever session raised it.
			if (sender is ISession session && session == this.SessionProvider.CurrentSession || this.MultiSessionEventsFilter.Contains(e.Type))
			{
				m_SessionEventTriggered?.Invoke(sender, e);
			}
		}

		/// <summary>
		/// Raised when a session has an externally triggered an event.
		/// </summary>
		public event EventHandler<SessionExternalEventArgs> SessionExternalEventTriggered
		{
			add
			{
				// Unlike the add accessor above, this one casts every session without filtering by
				// type first.
				this.SessionProvider.Cast<ISessionEvents>().ForEach(session =>
				{
					session.SessionExternalEventTriggered -= this.OnSessionExternalEventTriggered;
					session.SessionExternalEventTriggered += this.OnSessionExternalEventTriggered;
				});

				if (m_SessionExternalEventTriggered == null || m_SessionExternalEventTriggered.GetInvocationList().Contains(value) == false)
				{
					this.m_SessionExternalEventTriggered += value;
				}
			}
			remove
			{
				this.m_SessionExternalEventTriggered -= value;
				if (m_SessionExternalEventTriggered?.GetInvocationList().Length > 0)
					return;

				this.SessionProvider.Cast<ISessionEvents>().ForEach(session =>
				{
					session.SessionExternalEventTriggered -= this.OnSessionExternalEventTriggered;
				});
			}
		}

		private event EventHandler<SessionExternalEventArgs> m_SessionExternalEventTriggered;

		/// <summary>
		/// External events are forwarded from every session without filtering.
		/// </summary>
		private void OnSessionExternalEventTriggered(object sender, SessionExternalEventArgs e)
		{
			m_SessionExternalEventTriggered?.Invoke(sender, e);
		}

		/// <summary>
		/// The filter is a comma list; " OnFoo , Bar" yields "Foo" and "Bar", each kept only if it
		/// names a SessionEventType.
		/// </summary>
		public MultiSessionEvents(ISessionProvider sessionProvider, string multiSessionEventsFilter)
		{
			var eventList = new List<SessionEventType>();
			if (!string.IsNullOrWhiteSpace(multiSessionEventsFilter))
			{
				var eventNames = multiSessionEventsFilter.Split(',');
				foreach (var eventName in eventNames)
				{
					var sanitizedEventName = eventName.Trim();
					// The prefix test ignores case, so a name like "Online" becomes "line".
					if (sanitizedEventName.StartsWith("On", StringComparison.OrdinalIgnoreCase))
					{
						sanitizedEventName = sanitizedEventName.Substring(2); // Remove the first two characters
					}
					// This overload of TryParse is case-sensitive; names that do not parse are
					// dropped silently.
					if (Enum.TryParse(sanitizedEventName, out SessionEventType eventType))
					{
						eventList.Add(eventType);
					}
				}
			}
			this.MultiSessionEventsFilter = eventList;

			this.SessionProvider = sessionProvider;
			// Sessions added later are hooked at once, even before anyone subscribes here; removed
			// ones are unhooked.
			this.SessionProvider.SessionAdded += this.OnSessionProviderSessionAdded;
			this.SessionProvider.SessionRemoved += this.OnSessionProviderSessionRemoved;
        }

		private void OnSessionProviderSessionAdded(object sender, SessionAddedEventArgs args)
		{
			((ISessionEvents) args.AddedSession).SessionEventTriggered += this.OnSessionEventTriggered;
			((ISessionEvents) args.AddedSession).SessionExternalEventTriggered += this.OnSessionExternalEventTriggered;
		}

		private void OnSessionProviderSessionRemoved(object sender, SessionRemoveEventArgs args)
		{
			((ISessionEvents) args.RemovedSession).SessionEventTriggered -= this.OnSessionEventTriggered;
			((ISessionEvents) args.RemovedSession).SessionExternalEventTriggered -= this.OnSessionExternalEventTriggered;
		}
    }

    #endregion MultiSessionEvents
}
