/*
 * Holds the designer window's view-model state: the screen being edited, the form and function key
 * bar reached through Presentation, the current selection, the interaction mode with its cursor,
 * the zoom level and the view and snap toggles. Toggle and zoom values live in
 * DesignerSettings.Current rather than in fields, so each read goes to the shared settings object,
 * and each setter writes it, calls Save and then raises change notifications. Menu and toolbar
 * lists are built on first read and cached in their backing fields, so every later read returns
 * the same instances. The toggle setters also write IsChecked on the matching menu item
 * properties, which appear in those lists. Selection state comes from m_Selections, which feeds
 * Selections, SelectedInstance and the mode-dependent status bar updates.
 */
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Utilities.Observables;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Application = System.Windows.Application;
using Cursor = System.Windows.Input.Cursor;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using ixrinia.Resources;

namespace ixrinia.Designer
{
    /// <summary>
    /// Provides the main view model for the designer window.
    /// </summary>
    public partial class DesignerViewModel : ViewModelBase, IDesignerViewModel
    {
        #region Fields
        /// <summary>
        /// Being const, this value is copied into every assembly that references it at compile
        /// time, so changing it only reaches those assemblies after they are rebuilt.
        /// </summary>
        public const string ClipboardFormat = "ixrinia.Designer";
        private Guid m_SelectedActiveXClsid;
        private string m_SelectedActiveXName;
        /// <summary>
        /// These readonly fields can only be assigned during construction and stay fixed for the
        /// lifetime of the view model.
        /// </summary>
        private readonly PropertyObserver<IScreen> m_ScreenPropertyObserver;
        private readonly DeviceList m_DeviceList;
        private readonly IModalDialogService m_ModalDialogService;
        #endregion
        #region Public Properties
        /// <summary>
        /// This get-only property can only be set during construction.
        /// </summary>
        private IClipboard Clipboard { get; }

        /// <summary>
        /// The user's persisted designer settings.
        /// </summary>
        /// <value>
        /// The designer settings.
        /// </value>
        private DesignerSettings DesignerSettings => DesignerSettings.Current;

        /// <summary>
        /// Gets the item observable collection.
        /// </summary>
        /// <value>
        /// The item observable collection.
        /// </value>
        private ObservableItemPropertyChangedCollection<ControlViewModelBase>
            ObservableControlItemCollection { get; }

        /// <summary>
        /// Gets the item observable collection.
        /// </summary>
        /// <value>
        /// The item observable collection.
        /// </value>
        private ObservableItemPropertyChangedCollection<ControlViewModelBase>
            ObservableFunctionKeyItemCollection { get; }

        /// <summary>
        /// Gets the screen being managed by this designer.
        /// </summary>
        /// <value>
        /// The screen.
        /// </value>
        public IScreen Screen { get; }

        /// <summary>
        /// Gets or sets an optional header occupying the space above the designer controls.        
        /// </summary>
        /// <value>
        /// The header.
        /// </value>
        public ViewModelBase DesignHeader { get; set; }

        /// <summary>
        /// Gets the property grid.
        /// </summary>
        /// <value>The property grid.</value>
        public PropertyGridViewModel PropertyGrid { get; }

        /// <summary>
        /// Gets the tab order view model.
        /// </summary>
        /// <value>The tab order.</value>
        public TabOrderViewModel TabOrder { get; }

        /// <summary>
        /// Gets the host database view model.
        /// </summary>
        /// <value>The host database.</value>
        public HostDatabaseExplorerViewModel HostDatabase { get; }

        /// <summary>
        /// Form and FunctionKeyBar are not cached. Each read goes through Presentation, so they
        /// reflect whatever it holds at that moment, but this class raises no change notification
        /// when those objects change.
        /// </summary>
        public PresentationContainerViewModel Presentation { get; }

        public FormViewModel Form => Presentation.DisplayForm;

        public FunctionKeyBarViewModel FunctionKeyBar => Presentation.FunctionKeyBar;

        /// <summary>
        /// A plain List raises no collection change events, unlike the ObservableCollection used
        /// for RulerGuides. Replacing either collection through its setter raises no
        /// PropertyChanged.
        /// </summary>
        public List<SmartGuide> SmartGuides { get; set; }

        public ObservableCollection<RulerGuide> RulerGuides { get; set; }

        /// <summary>
        /// Occurs when [controls lock state changed].
        /// </summary>
        public event EventHandler ControlsLockStateChanged;

        /// <summary>
        /// Called when [controls lock state changed].
        /// </summary>
        protected virtual void OnControlsLockStateChanged()
        {
            // The null-conditional call does nothing when no handler is attached, so raising the
            // event with no subscribers is safe to call.
            ControlsLockStateChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Occurs when [controls visibility changed].
        /// </summary>
        public event EventHandler ControlsVisibilityChanged;

        /// <summary>
        /// Called when [controls visibility changed].
        /// </summary>
        protected virtual void OnControlsVisibilityChanged()
        {
            // Of all the toggles in this class, only the ShowHiddenFields setter raises this
            // event.
            ControlsVisibilityChanged?.Invoke(this, new EventArgs());
        }

        Cursor m_ControlCursor;
        public Cursor ControlCursor
        {
            get => m_ControlCursor;
            // The value goes through SetProperty. ControlCreationParent and
            // ControlCreationRectangle below assign their fields directly instead, so bindings to
            // those two are not notified when they change.
            set => SetProperty(ref m_ControlCursor, value);
        }

        ControlViewModelBase m_ControlCreationParent;
        public ControlViewModelBase ControlCreationParent
        {
            // DebuggerStepThrough makes the debugger step over this trivial getter instead of
            // stopping in it.
            [DebuggerStepThrough] get => m_ControlCreationParent;
            // This is a direct assignment with no change notification. Code that binds to this
            // property must re-read it on its own.
            set => m_ControlCreationParent = value;
        }

        Rect m_ControlCreationRectangle;
        public Rect ControlCreationRectangle
        {
            [DebuggerStepThrough] get => m_ControlCreationRectangle;
            // Like ControlCreationParent, this setter raises no PropertyChanged.
            set => m_ControlCreationRectangle = value;
        }

        /// <summary>
        /// Gets a list of designer classes for a particular control type.
        /// </summary>
        public Dictionary<Type, ControlDesigner> ControlDesigners { get; }

        ControlType m_ControlType;
        public ControlType ControlType
        {
            get => m_ControlType;
            // The Mode setter reads ControlType to pick the insert cursor. Changing ControlType
            // while Mode is already InsertingControl does not reload the cursor, because the Mode
            // setter returns early when the mode is unchanged.
            set => SetProperty(ref m_ControlType, value);
        }

        string m_StatusBarPosition;
        public string StatusBarPosition
        {
            get => m_StatusBarPosition;
            // This is display text for the status bar. UpdateStatusBarLocation is called from the
            // MousePosition setter.
            set => SetProperty(ref m_StatusBarPosition, value);
        }

        string m_StatusBarSize;
        public string StatusBarSize
        {
            get => m_StatusBarSize;
            set => SetProperty(ref m_StatusBarSize, value);
        }

        DesignerMode m_Mode;
        public DesignerMode Mode
        {
            get => m_Mode;
            set
            {
                // Setting the mode it already has returns at once, so neither UpdateMenuItems nor
                // the cursor reload runs.
                if (value != m_Mode)
                {
                    // UpdateMenuItems runs before m_Mode is assigned, so it receives both the old
                    // and new modes, and Mode still reads the old value inside it.
                    UpdateMenuItems(m_Mode, value);

                    m_Mode = value;
                    // The notification is raised before the cursor is reloaded. Handlers of this
                    // event see the new Mode while ControlCursor still holds the previous cursor.
                    OnPropertyChanged(nameof(Mode));

                    string otherCursor = null;

                    switch (value)
                    {

                        case DesignerMode.InsertingControl:
                        // The cursor file name is the ControlType enum member's name, so a member
                        // named X loads X.cur from the cursors folder.
                        otherCursor = ControlType.ToString();
                        break;

                        case DesignerMode.PickingControl:
                        otherCursor = "PickControl";
                        break;

                        case DesignerMode.ControlPainter:
                        otherCursor = "Painter";
                        break;
                    }

                    if (otherCursor != null)
                    {
                        // This pack URI points at a .cur file inside the ixrinia.IDE.Resources
                        // assembly, under Graphics/Designer/Cursors, named by the otherCursor
                        // value chosen above.
                        var uri = new Uri($@"pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/Designer/Cursors/{otherCursor}.cur");
                        var streamInfo = Application.GetResourceStream(uri);
                        // When GetResourceStream returns null, the ?. and the null check below
                        // leave ControlCursor null instead of throwing.
                        var stream = streamInfo?.Stream;

                        ControlCursor = stream != null ? new Cursor(stream) : null;
                    }
                    else
                    {
                        // Every mode without a named cursor clears the custom cursor.
                        ControlCursor = null;
                    }
                }
            }
        }

        Point m_MousePosition;
        public Point MousePosition
        {
            get => m_MousePosition;
            set
            {
                // The raw incoming point is compared with the stored, already rounded one. For
                // example, if (10, 20) is stored and (10.3, 20) arrives, the two differ, the value
                // rounds back to (10, 20), and PropertyChanged is still raised.
                if (value != m_MousePosition)
                {
                    // Math.Round's default rounds midpoints to the nearest even number, so 2.5
                    // becomes 2 and 3.5 becomes 4.
                    m_MousePosition = new Point(Math.Round(value.X), Math.Round(value.Y));
                    OnPropertyChanged(nameof(MousePosition));

                    // update the status bar
                    if (Mode == DesignerMode.InsertingControl
                        || Mode == DesignerMode.DraggingRuler
                        || (Mode == DesignerMode.None && Selections.Count == 0))
                    {
                        // The status bar position follows the mouse only in these cases: while
                        // inserting a control, while dragging a ruler, or when idle with nothing
                        // selected.
                        UpdateStatusBarLocation();
                    }
                }
            }
        }

        ReadOnlyObservableCollection<ControlSelectionViewModel> m_ReadOnlySelections;

        /// <summary>
        /// The wrapper is created on first read and then reused. Because it wraps m_Selections
        /// rather than copying it, later additions and removals show through the same instance.
        /// </summary>
        public ReadOnlyObservableCollection<ControlSelectionViewModel> Selections => m_ReadOnlySelections ?? (m_ReadOnlySelections = new ReadOnlyObservableCollection<ControlSelectionViewModel>(m_Selections));

        /// <summary>
        /// The explicit interface member returns the same cached wrapper as the public property.
        /// </summary>
        IReadOnlyList<ControlSelectionViewModel> IDesignerViewModel.Selections => Selections;

        private FormSelectionViewModel m_FormSelection;
        public FormSelectionViewModel FormSelection
        {
            get => m_FormSelection;
            // The private setter means only this class can replace the form selection. SetProperty
            // handles the notification.
            private set => SetProperty(ref m_FormSelection, value);
        }

        GroupSelectionViewModel m_GroupSelection;
        public GroupSelectionViewModel GroupSelection
        {
            get => m_GroupSelection;
            private set => SetProperty(ref m_GroupSelection, value);
        }

        private bool IgnoreSelectionChanges { get; set; }

        private readonly ObservableCollection<ControlViewModelBase> m_SelectableItems;

        /// <summary>
        /// A new wrapper is created on every read, unlike Selections, so two reads never return the
        /// same reference. Both still reflect the current contents of m_SelectableItems.
        /// </summary>
        public ReadOnlyObservableCollection<ControlViewModelBase> SelectableItems => new ReadOnlyObservableCollection<ControlViewModelBase>(m_SelectableItems);

        IReadOnlyList<ControlViewModelBase> IDesignerViewModel.SelectableItems => SelectableItems;

        /// <summary>
        /// This setter has no equality check. Assigning the current value still calls Save and
        /// raises both notifications.
        /// </summary>
        public bool ShowHiddenFields
        {
            get => DesignerSettings.ShowHiddenFields;
            set
            {
                DesignerSettings.ShowHiddenFields = value;
                // This keeps the View menu's check mark in step with the setting. The same pattern
                // appears in each toggle setter below.
                ShowHiddenFieldsMenuItem.IsChecked = value;
                DesignerSettings.Save();

                OnPropertyChanged(nameof(ShowHiddenFields));
                // Changing hidden-field visibility is the only toggle that raises
                // ControlsVisibilityChanged.
                OnControlsVisibilityChanged();
            }
        }

        public bool ShowRulers
        {
            get => DesignerSettings.ShowRulers;
            set
            {
                DesignerSettings.ShowRulers = value;
                ShowRulersMenuItem.IsChecked = value;
                DesignerSettings.Save();

                OnPropertyChanged(nameof(ShowRulers));
            }
        }

        public bool ShowTabOrder
        {
            get => DesignerSettings.ShowTabOrder;
            set
            {
                DesignerSettings.ShowTabOrder = value;
                ShowTabOrderMenuItem.IsChecked = value;
                DesignerSettings.Save();

                OnPropertyChanged(nameof(ShowTabOrder));
                // TabOrderVisibility is derived from ShowTabOrder, so it needs its own
                // notification or bindings to it would go stale.
                OnPropertyChanged(nameof(TabOrderVisibility));
            }
        }

        public Visibility TabOrderVisibility => ShowTabOrder ? Visibility.Visible : Visibility.Collapsed;

        public bool ShowHostDatabase
        {
            get
            {
                // When the database cannot be shown, the getter reports false whatever is stored.
                // The setter still stores the value, so a true saved while CanShowHostDatabase is
                // false takes effect once it becomes true.
                if (!CanShowHostDatabase)
                {
                    return false;
                }
                return DesignerSettings.ShowHostDatabase;
            }
            set
            {
                DesignerSettings.ShowHostDatabase = value;
                ShowHostDatabaseMenuItem.IsChecked = value;
                DesignerSettings.Save();

                OnPropertyChanged(nameof(ShowHostDatabase));
                // HostDatabaseVisibility is derived from ShowHostDatabase, so it is notified
                // alongside it.
                OnPropertyChanged(nameof(HostDatabaseVisibility));
            }
        }

        public Visibility HostDatabaseVisibility
        {
            get
            {
                // This repeats the CanShowHostDatabase gate already applied inside
                // ShowHostDatabase, so either check alone collapses the panel.
                if (!CanShowHostDatabase)
                {
                    return Visibility.Collapsed;
                }
                return ShowHostDatabase ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool ShowToolBox
        {
            get => DesignerSettings.ShowToolBox;
            set
            {
                DesignerSettings.ShowToolBox = value;
                ShowToolBoxMenuItem.IsChecked = value;
                DesignerSettings.Save();

                OnPropertyChanged(nameof(ShowToolBox));
            }
        }

        public bool SnapToEdges
        {
            get => DesignerSettings.SnapToEdges;
            set
            {
                DesignerSettings.SnapToEdges = value;
                SnapToEdgesMenuItem.IsChecked = value;
                DesignerSettings.Save();

                OnPropertyChanged(nameof(SnapToEdges));
            }
        }

        public bool SnapToCenter
        {
            get => DesignerSettings.SnapToCenter;
            set
            {
                DesignerSettings.SnapToCenter = value;
                SnapToCenterMenuItem.IsChecked = value;
                DesignerSettings.Save();

                OnPropertyChanged(nameof(SnapToCenter));
            }
        }

        public bool SnapToBaseline
        {
            get => DesignerSettings.SnapToBaseline;
            set
            {
                DesignerSettings.SnapToBaseline = value;
                SnapToBaselineMenuItem.IsChecked = value;
                DesignerSettings.Save();
                
                OnPropertyChanged(nameof(SnapToBaseline));
            }
        }

        public bool SnapToEvenSpacing
        {
            get => DesignerSettings.SnapToEvenSpacing;
            set
            {
                DesignerSettings.SnapToEvenSpacing = value;
                SnapToEvenSpacingMenuItem.IsChecked = value;
                DesignerSettings.Save();

                OnPropertyChanged(nameof(SnapToEvenSpacing));
            }
        }

        public bool SnapToRulerGuides
        {
            get => DesignerSettings.SnapToRulerGuides;
            set
            {
                DesignerSettings.SnapToRulerGuides = value;
                SnapToRulerGuidesMenuItem.IsChecked = value;
                DesignerSettings.Save();

                OnPropertyChanged(nameof(SnapToRulerGuides));
            }
        }

        public ControlViewModelBase SelectedInstance
        {
            get
            {
                // ResetSelectedInstance sets this flag briefly so that the first of its two
                // notifications reads null.
                if (m_ReturnNullSelectedInstance)
                {
                    return null;
                }

                // With no selection, the form itself is reported as the selected instance. With
                // one selection, it is that selection's target. With two or more, it is null. For
                // example, three selected controls give null.
                switch (m_Selections.Count)
                {
                    case 0:
                    return Form;

                    case 1:
                    return m_Selections[0].TargetViewModel;

                    default:
                    {
                        return null;
                    }
                }
            }
            set
            {
                // The comparison is against the getter, not m_Selections. With three controls
                // selected, the getter returns null, so assigning null matches it and leaves all
                // three selected.
                if (value != SelectedInstance)
                {
                    // Only a ControlViewModel is added as a selection. Any other value, including
                    // Form or null, clears every selection, which makes the getter return Form.
                    if (value is ControlViewModel controlViewModel)
                    {
                        AddSelection(controlViewModel, false);
                    }
                    else
                    {
                        RemoveAllSelections();
                    }
                }
            }
        }

        private bool m_ReturnNullSelectedInstance;

        /// <summary>
        /// Two notifications are raised: the first while the getter returns null, the second with
        /// the real value. A consumer that ignores an unchanged reference still sees a change, even
        /// when the same instance is selected again.
        /// </summary>
        private void ResetSelectedInstance()
        {
            m_ReturnNullSelectedInstance = true;
            OnPropertyChanged(nameof(SelectedInstance));

            m_ReturnNullSelectedInstance = false;
            OnPropertyChanged(nameof(SelectedInstance));
        }

        public ImageSource SelectedInstanceImage
        {
            get
            {
                string resourceKey = null;

                // The image follows PropertyGrid.Instance, not the selection list. IEnumerable is
                // tested first, so an instance that is both enumerable and an IScreen gets the
                // multiple-controls image.
                if (PropertyGrid.Instance != null)
                {
                    if (PropertyGrid.Instance is IEnumerable)
                    {
                        resourceKey = @"lookMultipleControlsImage";
                    }
                    else if (PropertyGrid.Instance is IScreen)
                    {
                        resourceKey = @"lookFormImage";
                    }
                    else if (PropertyGrid.Instance is IField field)
                    {
                        // The key is built from the field's Type. A Type value of TextBox gives
                        // lookTextBoxImage, matching the keys used in the Insert menu icons.
                        resourceKey = @"look" + field.Type + @"Image";
                    }
                }

                // LoadImage receives lookUnknownImage as its fallback key. When there is no
                // instance, or its type matches none of the cases above, no key is set and null is
                // returned without loading anything.
                return resourceKey != null ? ResourceHelper.LoadImage(resourceKey, @"lookUnknownImage") : null;
            }
        }

        /// <summary>
        /// These constants set the zoom range to 50–200 percent. The increment of 25 gives the
        /// steps 50, 75, 100, 125, 150, 175 and 200.
        /// </summary>
        public const int MinZoomPercentage = 50;
        public const int MaxZoomPercentage = 200;
        public const int ZoomPercentageIncrement = 25;

        public int ZoomPercentage
        {
            get => DesignerSettings.ZoomPercentage;
            set
            {
                // The value is clamped before comparison, so 250 is stored as 200 and 30 as 50. If
                // the clamped value equals the current setting, nothing is saved or notified.
                value = Math.Max(value, MinZoomPercentage);
                value = Math.Min(value, MaxZoomPercentage);

                if (value != DesignerSettings.ZoomPercentage)
                {
                    DesignerSettings.ZoomPercentage = value;
                    DesignerSettings.Save();

                    OnPropertyChanged(nameof(ZoomPercentage));
                    // ZoomTransform is computed from ZoomPercentage, so it must be notified
                    // whenever the percentage changes.
                    OnPropertyChanged(nameof(ZoomTransform));
                }
            }
        }

        public ScaleTransform ZoomTransform
        {
            get
            {
                // Dividing by 100.0 keeps the result fractional, so 125 gives a scale of 1.25 on
                // both axes. A new ScaleTransform is created on each read.
                var scaleFactor = ZoomPercentage / 100.0;
                return new ScaleTransform(scaleFactor, scaleFactor);
            }
        }

        #region Menu Items

        private List<MenuItemViewModel> m_MainToolBarItems;
        public List<MenuItemViewModel> MainToolBarItems
        {
            get
            {
                // The list is built once and then the same instance is returned. Any caller that
                // modifies it changes it for every later reader.
                if (m_MainToolBarItems != null)
                {
                    return m_MainToolBarItems;
                }

                // This list starts with a separator, placed ahead of the painter toolbar item.
                m_MainToolBarItems = new List<MenuItemViewModel>
                {
                    new SeparatorViewModel(),
                    ControlPainterToolBarItem
                };

                return m_MainToolBarItems;
            }
        }

        private List<MenuItemViewModel> m_EditMenuItems;
        public List<MenuItemViewModel> EditMenuItems
        {
            get
            {
                if (m_EditMenuItems != null)
                {
                    return m_EditMenuItems;
                }

                // The Edit menu items are built once on first read, in this order: a separator,
                // the painter item, another separator, then the convert-control submenu.
                m_EditMenuItems = new List<MenuItemViewModel>
                {
                    new SeparatorViewModel(),
                    ControlPainterMenuItem,
                    new SeparatorViewModel(),
                    ConvertControlSubMenu
                };

                return m_EditMenuItems;
            }
        }

        private List<MenuItemViewModel> m_ViewMenuItems;
        public List<MenuItemViewModel> ViewMenuItems
        {
            get
            {
                if (m_ViewMenuItems != null)
                {
                    return m_ViewMenuItems;
                }

                // The toggle setters above write IsChecked on these same menu item properties, so
                // changing ShowRulers in code also updates the check mark shown here.
                m_ViewMenuItems = new List<MenuItemViewModel>
                {
                    new SeparatorViewModel(),
                    ShowPropertiesMenuItem,
                    new SeparatorViewModel(),
                    ShowHiddenFieldsMenuItem,
                    ShowRulersMenuItem,
                    ShowTabOrderMenuItem,
                    ShowHostDatabaseMenuItem,
                    ShowToolBoxMenuItem
                };

                return m_ViewMenuItems;
            }
        }

        MenuItemViewModel m_InsertMenu;
        public MenuItemViewModel InsertMenu
        {
            get
            {
                if (m_InsertMenu != null)
                {
                    return m_InsertMenu;                    
                }

                // The Insert menu is built once on first read. It has a cancel entry and a
                // separator, then the common controls, then a nested Other submenu for the rest.
                m_InsertMenu = new MenuItemViewModel
                {
                    Name = "insertMenu",
                    Text = UIStrings.MenuInsert,
                    Children = new ObservableCollection<IMenuItemViewModel>
                    {
                        new MenuItemViewModel
                        {
                            // Command names do not always match the labels. For example, Label
                            // runs InsertStaticText, TextBox runs InsertEntryField and PictureBox
                            // runs InsertImage, so look a command up by its Command value when
                            // changing it.
                            Text = UIStrings.MenuCancelInsert,
                            Command = DesignerCommands.CancelInsert,
                            IconSource = @"{lookPointerImage}"
                        },
                        new SeparatorViewModel(),
                        new MenuItemViewModel
                        {
                            Text = UIStrings.CheckBox,
                            Command = DesignerCommands.InsertCheckBox,
                            IconSource = @"{lookCheckBoxImage}"
                        },
                        new MenuItemViewModel
                        {
                            Text = UIStrings.ComboBox,
                            Command = DesignerCommands.InsertComboBox,
                            IconSource = @"{lookComboBoxImage}"
                        },
                        new MenuItemViewModel
                        {
                            Text = UIStrings.CommandButton,
                            Command = DesignerCommands.InsertPushButton,
                            IconSource = @"{lookCommandButtonImage}"
                        },
                        new MenuItemViewModel
                        {
                            Text = UIStrings.DataGrid,
                            Command = DesignerCommands.InsertDataGrid,
                            IconSource = @"{lookDataGridImage}"
                        },
                        new MenuItemViewModel
                        {
                            Text = UIStrings.DateCombo,
                            Command = DesignerCommands.InsertDateField,
                            IconSource = @"{lookDateComboImage}"
                        },
                        new MenuItemViewModel
                        {
                            Text = UIStrings.GoogleBarChart,
                            Command = DesignerCommands.InsertGoogleBarChart,
                            IconSource = @"{lookGoogleBarChartImage}"
                        },
                        new MenuItemViewModel
                        {
                            Text = UIStrings.GoogleMap,
                            Command = DesignerCommands.InsertGoogleMap,
                            IconSource = @"{lookGoogleMapImage}"
                        },
                        new MenuItemViewModel
                        {
                            Text = UIStrings.GooglePieChart,
                            Command = DesignerCommands.InsertGooglePieChart,
                            IconSource = @"{lookGooglePieChartImage}"
                        },
                        new MenuItemViewModel
                        {
                            Text = UIStrings.Html,
                            Command = DesignerCommands.InsertHtml,
                            IconSource = @"{lookHtmlImage}"
                        },
                        new MenuItemViewModel
                        {
                            Text = UIStrings.IFrame,
                            Command = DesignerCommands.InsertIFrame,
                            IconSource = @"{lookIFrameImage}"
                        },
                        new MenuItemViewModel
                        {
                            Text = UIStrings.ImageList,
                            Command = DesignerCommands.InsertImageList,
                            IconSource = @"{lookImageListImage}"
                        },
                        new MenuItemViewModel
                        {
                            Text = UIStrings.Label,
                            Command = DesignerCommands.InsertStaticText,
                            IconSource = @"{lookLabelImage}"
                        },
                        new MenuItemViewModel
                        {
                            Text = UIStrings.ListBox,
                            Command = DesignerCommands.InsertListBox,
                            IconSource = @"{lookListBoxImage}"
                        },
                        new MenuItemViewModel
                        {
                            Text = UIStrings.MenuButton,
                            Command = DesignerCommands.InsertMenuItem,
                            IconSource = @"{lookMenuButtonImage}"
                        },
                        new MenuItemViewModel
                        {
                            Text = UIStrings.OptionButton,
                            Command = DesignerCommands.InsertRadioButton,
                            IconSource = @"{lookOptionButtonImage}"
                        },
                        new MenuItemViewModel
                        {
                            Text = UIStrings.Panel,
                            Command = DesignerCommands.InsertPanel,
                            IconSource = @"{lookPanelImage}"
                        },
                        new MenuItemViewModel
                        {
                            Text = UIStrings.PictureBox,
                            Command = DesignerCommands.InsertImage,
                            IconSource = @"{lookPictureBoxImage}"
                        },
                        new MenuItemViewModel
                        {
                            Text = UIStrings.SmartNav,
                            Command = DesignerCommands.InsertNavigation,
                            IconSource = @"{lookSmartNavImage}"
                        },
                        new MenuItemViewModel
                        {
                            Text = UIStrings.TabControl,
                            Command = DesignerCommands.InsertTabControl,
                            IconSource = @"{lookTabControlImage}"
                        },
                        new MenuItemViewModel
                        {
                            Text = UIStrings.TextBox,
                            Command = DesignerCommands.InsertEntryField,
                            IconSource = @"{lookTextBoxImage}"
                        },
                        new MenuItemViewModel
                        {
                            Text = UIStrings.UpDown,
                            Command = DesignerCommands.InsertSpinButton,
                            IconSource = @"{lookUpDownImage}"
                        },
                        new SeparatorViewModel(),
                        new MenuItemViewModel
                        {
                            Name = "insertMenuOther",
                            Text = UIStrings.MenuInsertOther,
                            Children = new ObservableCollection<IMenuItemViewModel>
                            {
                                new MenuItemViewModel
                                {
                                    // The ActiveX entry is separated from the other less common
                                    // controls inside the Other submenu.
                                    Text = UIStrings.MenuInsertActiveX,
                                    Command = DesignerCommands.InsertActiveX,
                                    IconSource = @"{lookActiveXImage}"
                                },
                                new SeparatorViewModel(),
                                new MenuItemViewModel
                                {
                                    Text = UIStrings.Data,
                                    Command = DesignerCommands.InsertData,
                                    IconSource = @"{lookDataImage}"
                                },
                                new MenuItemViewModel
                                {
                                    Text = UIStrings.Frame,
                                    Command = DesignerCommands.InsertGroupBox,
                                    IconSource = @"{lookFrameImage}"
                                },
                                new MenuItemViewModel
                                {
                                    Text = UIStrings.ListView,
                                    Command = DesignerCommands.InsertListView,
                                    IconSource = @"{lookListViewImage}"
                                },
                                new MenuItemViewModel
                                {
                                    Text = UIStrings.NumericCombo,
                                    Command = DesignerCommands.InsertNumericCombo,
                                    IconSource = @"{lookNumericComboImage}"
                                },
                                new MenuItemViewModel
                                {
                                    Text = UIStrings.ProgressBar,
                                    Command = DesignerCommands.InsertProgressBar,
                                    IconSource = @"{lookProgressBarImage}"
                                },
                                new MenuItemViewModel
                                {
                                    Text = UIStrings.TrackBar,
                                    Command = DesignerCommands.InsertTrackBar,
                                    IconSource = @"{lookTrackBarImage}"
                                },
                                new MenuItemViewModel
                                {
                                    Text = UIStrings.TreeView,
                                    Command = DesignerCommands.InsertTreeView,
                                    IconSource = @"{lookTreeViewImage}"
                                }
                            }
                        }
                    }
                };
                
                return m_InsertMenu;
            }
        }

        MenuItemViewModel m_SnapToSubMenu;
        private MenuItemViewModel SnapToSubMenu
        {
            get
            {
                if (m_SnapToSubMenu != null)
                {
                    return m_SnapToSubMenu;
                }

                // This submenu groups the five snap toggles. Like the other menus, it is created
                // once and cached, so the toggle setters' IsChecked writes reach the items shown
                // here.
                m_SnapToSubMenu = new MenuItemViewModel
                {
                    Text = UIStrings.MenuSnapTo,
                    IconSource = @"{lookSnapImage}",
                    Children = new ObservableCollection<IMenuItemViewModel>
                    {
                        SnapToEdgesMenuItem,
                        SnapToCenterMenuItem,
                        SnapToBaselineMenuItem,
                        SnapToEvenSpacingMenuItem,
                        SnapToRulerGuidesMenuItem
                    }
                };

                return m_SnapToSubMenu;
            }
        }

        MenuItemViewModel m_DevicesSubMenu;

        MenuItemViewModel m_FormatMenu;

        private List<MenuItemViewModel> m_ToolsMenuItems;

        private List<MenuItemViewModel> m_ContextMenuItems;

        private List<MenuItemViewModel> m_DefaultContextMenuItems;

        #endregion

        #endregion

        #region Organized Public Properties

        /// <summary>
        /// The zoom commands are get-only, so they are assigned during construction and never
        /// replaced.
        /// </summary>
        public ICommand ZoomInCommand { get; }

        public ICommand ZoomOutCommand { get; }

        #endregion

        int m_FieldID;
    }
}
