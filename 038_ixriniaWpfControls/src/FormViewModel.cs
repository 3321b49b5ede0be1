/*
 * Wraps a screen model as a bindable WPF form view model. It exposes the screen's caption,
 * colours, picture, padding and size, with the size multiplied by ScaleRatio. It builds one view
 * model per field through CreateControl and turns commands into screen events or submitted host
 * keys. Screen property changes reach this object through weak event subscriptions and are raised
 * again under the same names. Some property changes and screen events restart a timer that runs
 * through TimerQueue and the form's Dispatcher. The active control is stored on the screen as a
 * field, and a child form, when set, takes over that role; Dispose stops the timer and removes the
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Communications;
using System.Windows.Threading;
using ixrinia.Repository.Interfaces;

namespace ixrinia.WpfControls
{
    public sealed class FormViewModel : ControlViewModelBase
    {
        /// <summary>
        /// The screen model that almost every property reads from and writes to; it is set once in
        /// the constructor.
        /// </summary>
        private readonly IScreen m_Screen;
        /// <summary>
        /// Backing list for ControlViewModels, filled only through InsertControl and RemoveControl.
        /// It is created only when a screen is supplied.
        /// </summary>
        private readonly ObservableCollection<ControlViewModel> m_ControlViewModels;
        /// <summary>
        /// Width and height multipliers between screen units and displayed size; (1, 1) means
        /// unscaled.
        /// </summary>
        private Size m_ScaleRatio = new Size(1, 1);
        private FormViewModel m_ChildForm;
        /// <summary>
        /// The most recent content placeholder created by CreateControl, so later ChildForm
        /// assignments can be pushed into it.
        /// </summary>
        private ContentPlaceholderViewModel m_ContentPlaceholderViewModel;
        private FunctionKeyBarViewModel m_FunctionKeyBar;
        private ixrinia.Utilities.IDispatcher m_Dispatcher;
        private bool m_IsDesigner;

        // Commands
        public DelegateCommand LoadedCommand { get; }

        /// <summary>
        /// Submits the AID_F14 host key to the screen.
        /// </summary>
        public DelegateCommand PageUpCommand { get; }

        /// <summary>
        /// Submits the AID_F15 host key to the screen.
        /// </summary>
        public DelegateCommand PageDownCommand { get; }
        
        public FormViewModel(IScreen screen, bool isDesigner = false)
        {
            IsDesigner = isDesigner;
            // Without a running WPF Application, for example in tests or design tools, there is no
            // UI dispatcher, so NullDispatcher.Instance is used instead.
            Dispatcher = System.Windows.Application.Current == null ? NullDispatcher.Instance : new ApplicationDispatcher(System.Windows.Application.Current.Dispatcher);

            m_Screen = screen;

            if (m_Screen != null)
            {
                m_ControlViewModels = new ObservableCollection<ControlViewModel>();
                ControlViewModels = new ReadOnlyObservableCollection<ControlViewModel>(m_ControlViewModels);

                // The weak event managers keep this view model from being held alive by the
                // screen. The empty property name subscribes to every property change, and Dispose
                // must remove each handler with the same arguments.
                PropertyChangedEventManager.AddHandler(m_Screen, OnScreenPropertyChanged, string.Empty);
                WeakEventManager<IScreen, ReloadedEventArgs>.AddHandler(m_Screen, "Reloaded", OnScreenReloaded);
                WeakEventManager<INotifyEventTriggered, EventTriggeredEventArgs>.AddHandler(m_Screen, "EventTriggered", OnScreenEventTriggered);
            }

            Children = new ChildControlCollection(this, this, screen.Children);

            // Loading the view restarts the screen timer under the current timer settings.
            LoadedCommand = new DelegateCommand(p => { ResetTimer(); });

            PageUpCommand = new DelegateCommand(p => { Screen.SubmitEvent(HostKey.AID_F14); });

            PageDownCommand = new DelegateCommand(p =>
            {
                Screen.SubmitEvent(HostKey.AID_F15);
            });

            OnClick = new DelegateCommand(p => { FireOnClick(); });

            OnDblClick = new DelegateCommand(p => { TriggerEvent("OnDblClick", Screen.OnDblClick); });

            OnDrop = new DelegateCommand(FireOnDrop);

            OnGotFocus = new DelegateCommand(p => { TriggerEvent("OnGotFocus", Screen.OnGotFocus); });

            OnLostFocus = new DelegateCommand(p => { TriggerEvent("OnLostFocus", Screen.OnLostFocus); });
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public FunctionKeyBarViewModel FunctionKeyBar => m_FunctionKeyBar ?? (m_FunctionKeyBar = new FunctionKeyBarViewModel(this));

        /// <summary>
        /// Resolves the active control by finding the view model whose Field is the screen's
        /// ActiveControl, since the screen stores only fields.
        /// </summary>
        public ControlViewModelBase ActiveControl
        {
            get
            {
                if (ChildForm != null)
                {
                    // The child form's active control wins. If it has none, this form's own match
                    // is used.
                    return ChildForm.ActiveControl ?? m_ControlViewModels.FirstOrDefault(x => m_Screen.ActiveControl == x.Field);
                }

                return m_Screen.ActiveControl == null ? null : m_ControlViewModels.FirstOrDefault(x => m_Screen.ActiveControl == x.Field);
            }
            set
            {
                if (ChildForm != null)
                {
                    ChildForm.ActiveControl = value;
                }
                else
                {
                    // Any value that is not a ControlViewModel, including null, becomes a null
                    // field, which clears the screen's active control.
                    var newField = (value as ControlViewModel)?.Field;

                    // A change is raised only when the screen's field actually changes, so
                    // assigning the current control again does nothing.
                    if (newField != m_Screen.ActiveControl)
                    {
                        m_Screen.ActiveControl = newField;

                        OnPropertyChanged("ActiveControl");
                    }
                }
            }
        }

        public FormViewModel ChildForm
        {
            get { return m_ChildForm; }
            set
            {
                // No equality check: every assignment raises both notifications.
                m_ChildForm = value;

                // A placeholder created later by CreateControl receives the current child form
                // through its constructor instead.
                if (m_ContentPlaceholderViewModel != null)
                {
                    m_ContentPlaceholderViewModel.ContentForm = m_ChildForm;
                }

                OnPropertyChanged("ChildForm");
                // ActiveControl's getter depends on ChildForm, so bindings to it must refresh as
                // well.
                OnPropertyChanged("ActiveControl");
            }
        }

        public bool AllowDrop => m_Screen.AllowDrop;

        public Brush BackColor
        {
            get
            {
                // The designer always shows the screen's back colour. At run time a colour is used
                // only if the screen has one explicitly set; otherwise the form is transparent.
                if (IsDesigner || m_Screen.HasPropertyValue((ushort)ScreenPropertyCodes.BackColor))
                {
                    var lookColor = m_Screen.BackColor;

                    // A null look colour gives a null brush rather than the transparent one.
                    return lookColor?.ToSolidColorBrush();
                }

                return Brushes.Transparent;
            }
        }

        public Visibility CanPageDownVisibility
        {
            get
            {
                if (m_Screen.HasScrollDown == false)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public Visibility CanPageUpVisibility
        {
            get
            {
                if (m_Screen.HasScrollUp == false)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public string Caption => m_Screen.Caption;

        public Thickness ClientMargin
        {
            get
            {
                // A null screen falls back to a uniform margin of 6; otherwise the margin copies
                // the screen layout's padding.
                return m_Screen == null ? new Thickness(6) : new Thickness(m_Screen.ScreenLayout.Padding.Left, m_Screen.ScreenLayout.Padding.Top, m_Screen.ScreenLayout.Padding.Right, m_Screen.ScreenLayout.Padding.Bottom);
            }
        }

        /// <summary>
        /// The designer does not clip, so controls placed past the form edges stay visible while
        /// editing.
        /// </summary>
        public bool ClipToBounds => !IsDesigner;

        public AidKey CloseKey => m_Screen.CloseKey;

        public ReadOnlyObservableCollection<ControlViewModel> ControlViewModels { get; }

        public override FormViewModel Form => this;

        public override ixrinia.Utilities.IDispatcher Dispatcher
        {
            get
            {
                return m_Dispatcher;
            }
            protected set
            {
                // Assigns only on change; setting a value raises no notification.
                if (m_Dispatcher != value)
                {
                    m_Dispatcher = value;
                }
            }
        }

        public FontStretch FontStretch
        {
            get
            {
                // Condensed text is used only for a 132-column screen that is not Added and whose
                // layout may stretch. For example, a 132-column screen without a ScreenID is
                // condensed, while one whose ScreenID has the Use24x80 flag stays Normal.
                if (m_Screen != null && m_Screen.Added == false && 
                    m_Screen.PS.Columns == 132 && m_Screen.ScreenLayout.MaintainAspectRatio == false)
                {
                    if (m_Screen.ScreenID == null || (m_Screen.ScreenID.Flags & ScreenIDFlags.Use24x80) == 0)
                    {
                        return FontStretches.Condensed;
                    }
                }

                return FontStretches.Normal;
            }
        }

        public override bool IsDesigner
        {
            get
            {
                return m_IsDesigner;
            }
            protected set
            {
                if (m_IsDesigner != value)
                {
                    m_IsDesigner = value;
                }
            }
        }

        public bool IsPopup => m_Screen.Popup;

        public override double Height
        {
            // Screen units times ScaleY, never below zero. For example, a height of 200 with
            // ScaleY 1.5 gives 300.
            get { return Math.Max(0D, m_Screen.Height * ScaleY); }
            set
            {
                // Converts back to screen units and drops any fraction. For example, 301 with
                // ScaleY 1.5 gives 200.67, which is stored as 200.
                var formHeight = (int)(value / ScaleY);

                if (m_Screen.Height != formHeight)
                {
                    m_Screen.Height = formHeight;
                }
            }
        }

        public double UnscaledHeight => m_Screen.Height;

        /// <summary>
        /// The form is the origin of its own coordinate space, so its position is always 0 and
        /// cannot be set.
        /// </summary>
        public override double Left
        {
            get { return 0D; }
            set { throw new NotSupportedException(); }
        }

        public string Message => m_Screen.Message;

        public Brush MessageColor => m_Screen.MessageColor.ToSolidColorBrush();

        public string Name => m_Screen.Name;

        public DelegateCommand OnClick { get; }

        public DelegateCommand OnDblClick { get; }

        public DelegateCommand OnDrop { get; }

        public DelegateCommand OnGotFocus { get; }

        public DelegateCommand OnLostFocus { get; }

        public string Picture => MakeImage(m_Screen.Picture, string.Empty);

        public PictureAlignment PictureAlignment => m_Screen.PictureAlignment;

        public PictureColor PictureColor => m_Screen.PictureColor;

        /// <summary>
        /// Converts the screen's percentage to the 0 to 1 range WPF uses. For example, 75 becomes
        /// 0.75.
        /// </summary>
        public double PictureOpacity => m_Screen.PictureOpacity / 100D;

        public PictureQuality PictureQuality => m_Screen.PictureQuality;

        public PictureSize PictureSize => m_Screen.PictureSize;

        public PictureTile PictureTile => m_Screen.PictureTile;

        public Size ScaleRatio
        {
            get { return m_ScaleRatio; }
            set
            {
                // Only a real change raises notifications and rescales. Size.Equals compares both
                // width and height.
                if (!m_ScaleRatio.Equals(value))
                {
                    m_ScaleRatio = value;

                    OnPropertyChanged("ScaleRatio");
                    OnPropertyChanged("ScaleX");
                    OnPropertyChanged("ScaleY");

                    // Runs after ScaleX and ScaleY have been raised, so bindings and controls see
                    // the new ratio together.
                    ScaleForm();
                }
            }
        }

        public double ScaleX => m_ScaleRatio.Width;

        public double ScaleY => m_ScaleRatio.Height;

        public IScreen Screen => m_Screen;

        public override double Top
        {
            get { return 0D; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Collapsed rather than Hidden, so a hidden form takes no layout space.
        /// </summary>
        public override Visibility Visible => m_Screen.Visible == false ? Visibility.Collapsed : Visibility.Visible;

        public override double Width
        {
            get { return Math.Max(0D, m_Screen.Width * ScaleX); }
            set
            {
                // Same truncating conversion as Height, using ScaleX. For example, 250 with ScaleX
                // 2 gives 125.
                var formWidth = (int)(value / ScaleX);

                if (m_Screen.Width != formWidth)
                {
                    m_Screen.Width = formWidth;
                }
            }
        }

        public double UnscaledWidth => m_Screen.Width;

        protected override TriggerResult TriggerEvent(string propertyName, string runnableName)
        {
            // Forwards to the screen with no extra argument. The caller supplies both the event
            // property name and the name of the handler configured on the screen.
            return m_Screen.TriggerEvent(propertyName, runnableName, null);
        }

        public override object Model => m_Screen;

        protected override ImageSource CreateControlImage()
        {
            return ResourceHelper.LoadImage("lookFormImage", "lookUnknownImage");
        }

        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only Up and Down are acted on. Other keys pass through unhandled.
            HandleUpDownKeys(e);
        }

        private void OnScreenPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every screen property change is raised again under the same name, so view properties
            // that reuse screen property names refresh automatically.
            OnPropertyChanged(e.PropertyName);

            switch (e.PropertyName)
            {
                // A change to any timer setting restarts the timer so the new interval, count or
                // handler takes effect.
                case "TimerCount":
                case "TimerInterval":
                case "OnTimer":
                    ResetTimer();
                    return;
                // An empty name means all screen properties changed. The timer is restarted and
                // every binding on this view model is refreshed.
                case "":
                    ResetTimer();
                    OnPropertyChanged(string.Empty);
                    return;
            }
        }

        private void OnScreenReloaded(object sender, ReloadedEventArgs e)
        {
            // Looks up the view model for the screen's current active field and assigns it through
            // the ActiveControl setter. Without a child form, a found match leaves the screen
            // unchanged. If no view model matches, the null value clears the screen's active
            // control.
            ActiveControl = m_ControlViewModels.FirstOrDefault(x => m_Screen.ActiveControl == x.Field);
        }

        private void OnScreenEventTriggered(object sender, EventTriggeredEventArgs e)
        {
            switch (e.EventName)
            {
                // These screen events restart the timer and reset its remaining count.
                case "OnReceive":
                case "OnOpen":
                case "OnRefresh":
                    ResetTimer();
                    break;
            }
        }

        /// <summary>
        /// Runs once per timer expiry on the form's Dispatcher. A TimerCount of 0 fires on every
        /// interval and re-arms without end. Otherwise it fires while CurrentTimerCount is above 0,
        /// then stops once the screen reports 0.
        /// </summary>
        private void OnTimer(object sender, EventArgs e)
        {
            if (m_Screen.TimerCount == 0)
            {
                // A TimerCount of 0 means no limit, so the timer fires and is re-armed each time.
                m_Screen.TriggerTimer();
                StartTimer();
            }
            else
            {
                // This method never changes CurrentTimerCount itself. The countdown ends only when
                // the screen reports the value as 0.
                if (m_Screen.CurrentTimerCount > 0)
                {
                    m_Screen.TriggerTimer();
                }

                if (m_Screen.CurrentTimerCount == 0)
                {
                    // Once the count reaches 0 the timer is not re-armed, and only ResetTimer can
                    // start it again. For example, a TimerCount of 3 fires on each expiry until
                    // the screen's counter reaches 0.
                    StopTimer();
                }
                else
                {
                    StartTimer();
                }
            }
        }

        public override string ToString()
        {
            return m_Screen.ToString();
        }

        private void FireOnClick()
        {
            m_Screen.Click();
        }

        private void FireOnDrop(object parameter)
        {
            // A string array is taken as the list of dropped file paths. Any other parameter
            // clears the files left on the screen from an earlier drop.
            if (parameter is string[] files)
            {
                m_Screen.DroppedFiles = new Collection(files);
            }
            else
            {
                m_Screen.DroppedFiles.Clear();
            }

            // The event fires in both cases, after DroppedFiles has been updated.
            TriggerEvent("OnDrop", m_Screen.OnDrop);
        }

        public void ScaleForm()
        {
            // Width and Height are computed from the scale, so raising them makes bindings read
            // the new scaled values.
            OnPropertyChanged("Width");
            OnPropertyChanged("Height");

            foreach (var control in ControlViewModels)
            {
                // Null entries are skipped. The list can hold them because CreateControl returns
                // null for unknown field types.
                if (control != null)
                {
                    control.ScaleControl();
                }
            }
        }

        /// <summary>
        /// Chooses the view model type from the field's interface. Cases are checked in order and
        /// the first match wins, so a field implementing several of these interfaces gets the
        /// earliest listed type. An unmatched field returns null.
        /// </summary>
        internal ControlViewModel CreateControl(IField field)
        {
            ControlViewModel viewModel = null;

            switch (field)
            {
                case IActiveXField activeX: viewModel = new ActiveXViewModel(this, activeX); break;
                case ICheckBoxField checkBox: viewModel = new CheckBoxViewModel(this, checkBox); break;
                case IComboBoxField comboBox: viewModel = new ComboBoxViewModel(this, comboBox);  break;
                case ICommandButtonField commandButton: viewModel = new CommandButtonViewModel(this, commandButton); break;
                case IDataField data: viewModel = new DataViewModel(this, data); break;
                case IDataGridField dataGrid: viewModel = new DataGridViewModel(this, dataGrid, null); break;
                case IDateComboField dateCombo: viewModel = new DateComboViewModel(this, dateCombo); break;
                case IFrameField frame: viewModel = new FrameViewModel(this, frame); break;
                case IGoogleMapField googleMap: viewModel = new GoogleMapViewModel(this, googleMap); break;
                case IGoogleBarChartField googleBar: viewModel = new GoogleBarChartViewModel(this, googleBar); break;
                case IGooglePieChartField googlePie: viewModel = new GooglePieChartViewModel(this, googlePie); break;
                case IHtmlField html: viewModel = new HtmlViewModel(this, html); break;
                case IIframeField iframe: viewModel = new IframeViewModel(this, iframe); break;
                case IImageListField imageList: viewModel = new ImageListViewModel(this, imageList); break;
                case ILabelField label: viewModel = new LabelViewModel(this, label); break;
                case IListBoxField listBox: viewModel = new ListBoxViewModel(this, listBox); break;
                case IListViewField listView: viewModel = new ListViewViewModel(this, listView); break;
                case IMenuButtonField menuButton: viewModel = new MenuButtonViewModel(this, menuButton); break;
                case INumericComboField numericCombo: viewModel = new NumericComboViewModel(this, numericCombo); break;
                case IOptionButtonField optionButton: viewModel = new OptionButtonViewModel(this, optionButton); break;
                case IPanelField panel: viewModel = new PanelViewModel(this, panel); break;
                case IPictureBoxField pictureBox: viewModel = new PictureBoxViewModel(this, pictureBox); break;
                case IProgressBarField progressBar: viewModel = new ProgressBarViewModel(this, progressBar); break;
                case IScrollBarField scrollBar: viewModel = new ScrollBarViewModel(this, scrollBar); break;
                case ISmartNavField smartNav: viewModel = new SmartNavViewModel(this, smartNav); break;
                case ISmartNavGroupField smartNavGroup: viewModel = new SmartNavGroupViewModel(this, smartNavGroup); break;
                case ITabControlField tabControl: viewModel = new TabControlViewModel(this, tabControl); break;
                case ITabPageField tabPage: viewModel = new TabPageViewModel(this, tabPage); break;
                case ITextBoxField textBox: viewModel = new TextBoxViewModel(this, textBox); break;
                case ITrackBarField trackBar: viewModel = new TrackBarViewModel(this, trackBar); break;
                case ITreeViewField treeView: viewModel = new TreeViewViewModel(this, treeView); break;
                case IUpDownField upDown: viewModel = new UpDownViewModel(this, upDown); break;
                // The placeholder starts with the current child form and is remembered so later
                // ChildForm assignments update it. Only the most recently created placeholder is
                // kept.
                case IContentPlaceholderField contentPlaceholder: viewModel = new ContentPlaceholderViewModel(this, contentPlaceholder, m_ChildForm); m_ContentPlaceholderViewModel = (ContentPlaceholderViewModel)viewModel; break;
            }

            return viewModel;
        }

        internal void InsertControl(int insertIndex, ControlViewModel viewModel)
        {
            // The control is in the collection before AttachedToForm runs, so the attach logic
            // already sees it as part of the form.
            m_ControlViewModels.Insert(insertIndex, viewModel);

            viewModel.AttachedToForm();
        }

        internal void RemoveControl(ControlViewModel viewModel)
        {
            // The control is removed from the collection before DetachedFromForm runs.
            m_ControlViewModels.Remove(viewModel);

            viewModel.DetachedFromForm();
        }

        #region Move control using Arrow Keys

        /// <summary>
        /// Moves focus vertically to the nearest suitable control. The key is marked Handled only
        /// when focus actually moves, so other handlers still get it otherwise.
        /// </summary>
        private bool HandleUpDownKeys(KeyEventArgs keyArgs)
        {
            if (keyArgs.Key != Key.Up && keyArgs.Key != Key.Down)
            {
                return false;
            }

            // Only field-backed controls have a Position to search from. The form itself or a null
            // active control leaves the key unhandled.
            if (ActiveControl is ControlViewModel activeControl)
            {
                ControlViewModel nextControl = FindNextFocusableControl(keyArgs.Key, activeControl);

                if (nextControl != null)
                {
                    ActiveControl = nextControl;
                    keyArgs.Handled = true;
                    return true;
                }
            }

            return false;
        }

        private ControlViewModel FindNextFocusableControl(Key key, ControlViewModel activeControl)
        {
                                      // Canvas and container fields only hold other controls and
                                      // are never focus targets.
                                      bool FilterControlByType(ControlViewModel control)
                                      {
                                          switch (control.Field)
                                          { // filter ControlCanvas, ControlContainer.
                                              case IControlCanvas _:
                                              case IControlContainerField _:
                                                  return false;
                                          }

                                          return true;
                                      }

                                      // A lower number is preferred. A control of the same type as
                                      // the active one is always 1, even if its type is also
                                      // listed below, so focus tends to stay within one kind of
                                      // control.
                                      int PickFocusPriority(ControlType controlType)
                                      {
                                          if (controlType == activeControl.Field.Type)
                                          {
                                              return 1;
                                          }

                                          switch (controlType)
                                          {
                                              case ControlType.Editor:
                                              case ControlType.GoogleSnippet:
                                              case ControlType.ListBox:
                                              case ControlType.TreeView:
                                              case ControlType.wtViewer:
                                              case ControlType.WorkbenchViewer:
                                                  return 2;
                                              case ControlType.CheckBox:
                                              case ControlType.DropDown:
                                              case ControlType.DateCombo:
                                                  return 3;
                                              default:
                                                  return 4;
                                          }
                                      }

                                      // A candidate must be another visible, enabled control that
                                      // overlaps the active one horizontally. For example, with
                                      // the active control spanning Left 10 to Right 30, a control
                                      // at 25 to 50 or 0 to 12 qualifies, but one at 30 to 50 does
                                      // not, because touching an edge is not overlap.
                                      IEnumerable<ControlViewModel> eligibleControls = ControlViewModels
                                                                                       .Where(control =>
                                                                                              {
                                                                                                  if (control == activeControl)
                                                                                                  {
                                                                                                      return false;
                                                                                                  }

                                                                                                  if (control.Field.Visible == false
                                                                                                      ||
                                                                                                      control.Field.Enabled ==
                                                                                                      false)
                                                                                                  {
                                                                                                      return false;
                                                                                                  }

                                                                                                  if (control.Position.Left >= activeControl.Position.Left &&
                                                                                                      control.Position.Left < activeControl.Position.Right)
                                                                                                  {
                                                                                                      return true;
                                                                                                  }

                                                                                                  if (control.Position.Right > activeControl.Position.Left &&
                                                                                                      control.Position.Right <= activeControl.Position.Right)
                                                                                                  {
                                                                                                      return true;
                                                                                                  }

                                                                                                  if (control.Position.Left >= activeControl.Position.Left &&
                                                                                                      control.Position.Right <= activeControl.Position.Right)
                                                                                                  {
                                                                                                      return true;
                                                                                                  }

                                                                                                  if (control.Position.Left <= activeControl.Position.Left &&
                                                                                                      control.Position.Right >= activeControl.Position.Right)
                                                                                                  {
                                                                                                      return true;
                                                                                                  }

                                                                                                  return false;
                                                                                              })
                                                                                       .Where(FilterControlByType);

            ControlViewModel nextControl = null;

            switch (key)
            {
                case Key.Down:
                    // Picks the best priority first and then the nearest row below: the smallest
                    // Top at or below the active Bottom, with ties going to the smallest Left. A
                    // same-type control far below therefore wins over a different-type control
                    // just below.
                    nextControl = eligibleControls.OrderBy(control => PickFocusPriority(control.Field.Type))
                                                  .ThenBy(control => control.Position.Top)
                                                  .ThenBy(control => control.Position.Left)
                                                  .FirstOrDefault(control => control.Position.Top >= activeControl.Position.Bottom);
                    break;
                case Key.Up:
                    // Mirrors the Down case. With the priority ordered in reverse, the last match
                    // has the best priority, the largest Top that still ends above the active
                    // control, and the smallest Left among ties.
                    nextControl = eligibleControls.OrderByDescending(control => PickFocusPriority(control.Field.Type))
                                                  .ThenBy(control => control.Position.Top)
                                                  .ThenByDescending(control => control.Position.Left)
                                                  .LastOrDefault(control => control.Position.Bottom <= activeControl.Position.Top);
                    break;
            }
            return nextControl;
        }
        #endregion

        #region Timer Methods

        /// <summary>
        /// Always stops any pending timer first, so a restart never leaves an earlier registration
        /// queued.
        /// </summary>
        private void ResetTimer()
        {
            StopTimer();

            // The timer stays off in the designer, when the interval is 0 or less, when the count
            // is negative, or when no OnTimer handler is named.
            if (IsDesigner || m_Screen.TimerInterval <= 0 || m_Screen.TimerCount < 0 || string.IsNullOrEmpty(m_Screen.OnTimer))
            {
                return;
            }

            // Starts the countdown from the full count. A count of 0 leaves CurrentTimerCount at
            // 0, which OnTimer treats as unlimited through the TimerCount check.
            m_Screen.CurrentTimerCount = m_Screen.TimerCount;

            StartTimer();
        }

        private async Task OnTimerAsync()
        {
            // The queued callback runs OnTimer through the form's Dispatcher at Normal priority,
            // so screen calls go through the same dispatcher as the rest of the view model.
            await Dispatcher.InvokeAsync(() => OnTimer(this, EventArgs.Empty), DispatcherPriority.Normal, CancellationToken.None);
        }

        private void StartTimer()
        {
            // Registers the method group OnTimerAsync. Delegates for the same method on the same
            // instance compare equal, which lets StopTimer find and remove this registration.
            TimerQueue.Default.AddTimer(TimeSpan.FromMilliseconds(m_Screen.TimerInterval), OnTimerAsync);
        }

        private void StopTimer()
        {
            TimerQueue.Default.RemoveTimer(OnTimerAsync);
        }

        #endregion

        /// <summary>
        /// Removes the queued timer callback, which refers back to this instance, and unsubscribes
        /// from the screen with the same arguments used in the constructor.
        /// </summary>
        public void Dispose()
        {
            StopTimer();

            if (m_Screen != null)
            {
                PropertyChangedEventManager.RemoveHandler(m_Screen, OnScreenPropertyChanged, string.Empty);

                WeakEventManager<IScreen, ReloadedEventArgs>.RemoveHandler(m_Screen, "Reloaded", OnScreenReloaded);
                WeakEventManager<INotifyEventTriggered, EventTriggeredEventArgs>.RemoveHandler(m_Screen, "EventTriggered", OnScreenEventTriggered);
            }
        }
    }
}
