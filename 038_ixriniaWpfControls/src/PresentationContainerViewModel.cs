/*
 * Hosts one screen at a time for a WPF view. Assigning ActiveScreen wraps the screen in a new
 * FormViewModel and announces again every property derived from it, such as caption, message,
 * background, close key and function key bar. Weak property-change subscriptions on the screen and
 * on the form pass on active-control and back-color changes. An observer on the display settings
 * passes on scaling, Material color and skin changes. The previous form is unsubscribed and
 * disposed before the next one is built.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;

using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Fields;
using ixrinia.Configuration;
using ixrinia.Communications;

namespace ixrinia.WpfControls
{
	/// <summary>
	/// An extensibility hook for hosting <c>ixrinia</c> forms.
	/// </summary>
	public class PresentationContainerViewModel : ObservableObject
	{
		#region overhead

		public PresentationContainerViewModel(IDisplaySettings displaySettings, bool hideFunctionKeyBar = false, LookColor functionKeyBarBackColor = null)
		{
			IsEnabled = true;
			m_DisplaySettings = displaySettings;
			m_HideFunctionKeyBar = hideFunctionKeyBar;
			m_FunctionKeyBarBackColor = functionKeyBarBackColor;

			m_DisplaySettingsObserver = new PropertyObserver<IDisplaySettings>(displaySettings);
			m_DisplaySettingsObserver.RegisterHandler(m => m.ScalingType, value => OnPropertyChanged(nameof(ScalingType)));
			m_DisplaySettingsObserver.RegisterHandler(m => m.ScalingPercentage, value => OnPropertyChanged(nameof(ScalingPercentage)));

			m_DisplaySettingsObserver.RegisterHandler(m => m.MaterialPrimaryColor, value => OnPropertyChanged(nameof(MaterialPrimaryColor)));
			m_DisplaySettingsObserver.RegisterHandler(m => m.MaterialSecondaryColor, value => OnPropertyChanged(nameof(MaterialSecondaryColor)));

			m_DisplaySettingsObserver.RegisterHandler(m => m.Skin, value =>
			{
				// A skin change first updates the shared SkinHelper skin. It then raises
				// PropertyChanged with an empty name, which WPF treats as all properties changed,
				// so every binding refreshes.
				SkinHelper.Skin = value.Skin;
				OnPropertyChanged(string.Empty);
			});
		}

		#endregion

		#region implementation


		/// <summary>
		/// Falls back to the form itself when the form has no active control, and is null when
		/// there is no form.
		/// </summary>
		public virtual ControlViewModelBase ActiveControl => DisplayForm?.ActiveControl ?? DisplayForm;

		public virtual IScreen ActiveScreen
		{
			get { return m_Screen; }
			set
			{
				// Assigning the same screen again does nothing, so the form is not rebuilt.
				if (ReferenceEquals(value, m_Screen)) { return; }

				// The form is rebuilt before these notifications are raised, so bindings read the
				// new form and not the disposed one.
				SetActiveScreen(value);

				OnPropertyChanged(nameof(ActiveControl));
				OnPropertyChanged(nameof(ActiveScreen));
				OnPropertyChanged(nameof(DisplayForm));
				OnPropertyChanged(nameof(FunctionKeyBar));
				OnPropertyChanged(nameof(BackgroundBrush));
				OnPropertyChanged(nameof(Caption));
				OnPropertyChanged(nameof(Message));
				OnPropertyChanged(nameof(Visible));
				OnPropertyChanged(nameof(CloseKey));
				OnPropertyChanged(nameof(IsCloseable));
			}
		}

		/// <summary>
		/// With no form, a new transparent brush is returned.
		/// </summary>
		[Browsable(false)] public Brush BackgroundBrush => DisplayForm == null ? new SolidColorBrush(Colors.Transparent) : DisplayForm.BackColor;

		public virtual string Caption
		{
			get
			{
				string caption = null;
				if(m_Screen!=null)
				{
					caption = m_Screen.Caption;
				}
				// A null or empty caption becomes a single space, so the bound text is never
				// empty.
				return string.IsNullOrEmpty(caption) ? " " : caption;
			}
		}

		/// <summary>
		/// With no form, CloseKey is the enum default.
		/// </summary>
		public virtual AidKey CloseKey => DisplayForm?.CloseKey ?? default(AidKey);
		public LookPresentationContainer Control { get; set; }
		public bool IsDesigner { get; set; }


		public virtual FormViewModel DisplayForm
		{
			get { return m_DisplayForm; }
			protected set
			{
				// The getter still returns the old form at this point, and the handler removal
				// relies on that. The old form is unsubscribed and disposed before the field is
				// replaced.
				if (m_DisplayForm != null)
				{
					PropertyChangedEventManager.RemoveHandler(DisplayForm, OnDisplayFormPropertyChanged, string.Empty);
					m_DisplayForm.Dispose();
				}
				m_DisplayForm = value;
			}
		}

		protected virtual void OnDisplayFormPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// An empty property name means all properties changed, so the background is refreshed
			// in that case too.
			if(args.PropertyName == nameof(FormViewModel.BackColor) ||
				string.IsNullOrEmpty(args.PropertyName))
			{
					OnPropertyChanged(nameof(BackgroundBrush));
			}
			// Active-control changes on the form are raised again under the same name on this
			// object.
			if(args.PropertyName== nameof(ActiveControl))
			{
				OnPropertyChanged(args.PropertyName);
			}
		}

		public virtual FunctionKeyBarViewModel FunctionKeyBar => DisplayForm?.FunctionKeyBar;

		/// <summary>
		/// Without an explicit color, the brush comes from the application resource
		/// lookFunctionKeyBarBrush. FindResource throws if that resource is missing.
		/// </summary>
		public virtual Brush FunctionKeyBarBackColor => m_FunctionKeyBarBackColor is null ? (Brush)Application.Current.FindResource("lookFunctionKeyBarBrush") : m_FunctionKeyBarBackColor.ToSolidColorBrush();

		/// <summary>
		/// True when a form exists and its close key, read as an integer, is zero or more.
		/// </summary>
		public bool IsCloseable => DisplayForm != null && (int)DisplayForm.CloseKey >= 0;

		public bool IsEnabled
		{
			get { return m_IsEnabled; }
			set { SetProperty(ref m_IsEnabled, value); }
		}

		public virtual string Message
		{
			get
			{
				string message = null;
				if (DisplayForm != null) { message = DisplayForm.Message; }
				// As with Caption, a null or empty message becomes a single space.
				return string.IsNullOrEmpty(message) ? " " : message;
			}
		}

		public double PopupFrameLeft
		{
			get { return m_PopupFrameLeft; }
			// The popup frame setters raise a change on every assignment, without comparing
			// against the old value.
			set
			{
				m_PopupFrameLeft = value;
				OnPropertyChanged(nameof(PopupFrameLeft));
			}
		}


		public double PopupFrameTop
		{
			get { return m_PopupFrameTop; }
			set
			{
				m_PopupFrameTop = value;
				OnPropertyChanged(nameof(PopupFrameTop));
			}
		}


		public double PopupFrameWidth
		{
			get { return m_PopupFrameWidth; }
			set
			{
				m_PopupFrameWidth = value;
				OnPropertyChanged(nameof(PopupFrameWidth));
			}
		}


		public double PopupFrameHeight
		{
			get { return m_PopupFrameHeight; }
			set
			{
				m_PopupFrameHeight = value;
				OnPropertyChanged(nameof(PopupFrameHeight));
			}
		}

		/// <summary>
		/// Designer mode ignores the display settings and always uses proportional stretch at 100
		/// percent.
		/// </summary>
		public virtual DisplayScalingType ScalingType => IsDesigner ? DisplayScalingType.StretchProportionally : m_DisplaySettings.ScalingType;

		public virtual int ScalingPercentage => IsDesigner ? 100 : m_DisplaySettings.ScalingPercentage;

		public virtual string Skin => m_DisplaySettings.Skin;

		public virtual Color MaterialPrimaryColor => m_DisplaySettings.MaterialPrimaryColor.ToMediaColor();

		public virtual Color MaterialSecondaryColor => m_DisplaySettings.MaterialSecondaryColor.ToMediaColor();

		/// <summary>
		/// Collapsed when there is no form to show.
		/// </summary>
		public virtual Visibility Visible => DisplayForm?.Visible ?? Visibility.Collapsed;

		public virtual Visibility FunctionKeyBarVisibility => m_HideFunctionKeyBar ? Visibility.Collapsed : Visibility.Visible;

		public virtual void Close()
		{
			var form = DisplayForm;
			// Submits the close key to the form's screen as a host key. This happens only when a
			// form exists and the key's integer value is above zero.
			if (form != null && (int)form.CloseKey > 0) { form.Screen.SubmitEvent((HostKey)form.CloseKey); }
		}

		protected virtual void SetActiveScreen(IScreen screen)
		{
			// The old screen is unsubscribed first. Assigning null to DisplayForm then
			// unsubscribes and disposes the old form.
			if (m_Screen != null)
			{
				PropertyChangedEventManager.RemoveHandler(m_Screen, OnScreenActiveControlPropertyChanged, "ActiveControl");
			}
			DisplayForm = null;
			m_Screen = screen;
			if (m_Screen != null)
			{
				PropertyChangedEventManager.AddHandler(m_Screen, OnScreenActiveControlPropertyChanged, "ActiveControl");
				// The field is written directly because the old form has already been cleared. The
				// new form is subscribed with an empty name filter, so the handler receives every
				// property change.
				m_DisplayForm = new FormViewModel(ActiveScreen, IsDesigner);
				PropertyChangedEventManager.AddHandler(m_DisplayForm, OnDisplayFormPropertyChanged, string.Empty);
			}

			// Receives only the screen's ActiveControl changes and announces the container's
			// ActiveControl again.
			void OnScreenActiveControlPropertyChanged(object sender, PropertyChangedEventArgs args)
			{
				OnPropertyChanged(nameof(ActiveControl));
			}
		}

		private IScreen m_Screen;
		private bool m_IsEnabled;
		private readonly IDisplaySettings m_DisplaySettings;
		private readonly PropertyObserver<IDisplaySettings> m_DisplaySettingsObserver;

		/// <summary>
		/// The background color of the function key bar.
		/// </summary>
		/// <remarks>
		/// Set FunctionKeyBarBackColor to <see langword="null"/> to specify the default color.
		/// </remarks>
		private readonly LookColor m_FunctionKeyBarBackColor;

		/// <summary>
		/// Indicates whether to hide or display the <see cref="FunctionKeyBarViewModel"/>
		/// </summary>
		private readonly bool m_HideFunctionKeyBar;

		private FormViewModel m_DisplayForm;

		/// <summary>
		/// The popup frame bounds start as NaN until a view assigns them.
		/// </summary>
		private double m_PopupFrameLeft = double.NaN;
		private double m_PopupFrameTop = double.NaN;
		private double m_PopupFrameWidth = double.NaN;
		private double m_PopupFrameHeight = double.NaN;

		#endregion
	}
}
