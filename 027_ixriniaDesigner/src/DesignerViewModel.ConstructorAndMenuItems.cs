/*
 * Builds the form designer's view model: the constructor wires the screen, display settings,
 * dialog, clipboard and dispatcher services into child view models (presentation, property grid,
 * tab order, and a host database explorer for generated forms) and subscribes to property and
 * collection changes on the form's controls and function key bar. The menu and toolbar items are
 * declared as initialized properties, which C# creates before the constructor body runs, so
 * SetupMenuItems can use them. Copy serializes the selected fields to an XML string under a
 * designer-specific clipboard format; Paste reads that format back, finds a parent for the fields,
 * pastes them and commits one undo step; Cut is Copy followed by delete.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using ixrinia.ApplicationContext;
using ixrinia.Configuration;
using ixrinia.Controls;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Observables;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
    public partial class DesignerViewModel : ViewModelBase, IDesignerViewModel
    {
        /// <summary>
        /// Created once and never replaced, so the same collection instance serves for the whole
        /// life of the view model.
        /// </summary>
        private readonly ObservableRangedCollection<ControlSelectionViewModel> m_Selections = new ObservableRangedCollection<ControlSelectionViewModel>();

        /// <summary>
        /// The order matters: the undo manager must exist before the property grid receives it, the
        /// selectable item collection before PopulateSelectableItems fills it, and every event
        /// subscription before the closing UpdateProperties and CheckSelections calls, which then
        /// run against a fully wired designer.
        /// </summary>
        public DesignerViewModel(IScreen screen, IDisplaySettings displaySettings, IModalDialogService modalDialogService, IClipboard clipboard, IDispatcher dispatcher)
        {
            Clipboard = clipboard;
            m_DeviceList = new DeviceList();

            m_SelectableItems = new ObservableCollection<ControlViewModelBase>();

            m_ScreenPropertyObserver = new PropertyObserver<IScreen>(screen);
            // Re-evaluates the device menu whenever the screen's Resizable property changes, so
            // the menu stays in step with the screen without the designer polling it.
            m_ScreenPropertyObserver.RegisterHandler(p => p.Resizable, arg => EnableDeviceMenu());

            m_ModalDialogService = modalDialogService;
            Screen = screen;

            // Created before the property grid because the grid takes this instance, so property
            // edits and designer actions go through one undo history.
            UndoManager = new UndoManager();

            ControlDesigners = new Dictionary<Type, ControlDesigner>();

            // The presentation runs in designer mode and shows the same screen this view model
            // edits.
            Presentation = new PresentationContainerViewModel(displaySettings)
            {
                IsDesigner = true,
                ActiveScreen = screen
            };

            // Linked properties are allowed only when the screen is a generated form, the same
            // condition that creates the host database explorer below.
            PropertyGrid = new PropertyGridViewModel(UndoManager)
            {
                AllowLinkedProperties = screen.IsGeneratedForm
            };

            // Each can-execute delegate reads CanZoomIn or CanZoomOut at the moment it is queried,
            // so the commands follow the current zoom state rather than the state at construction.
            ZoomInCommand = new DelegateCommand(DoZoomIn, () => CanZoomIn);
            ZoomOutCommand = new DelegateCommand(DoZoomOut, () => CanZoomOut);

            // Receives this view model while the constructor is still running, so it must not
            // depend on members assigned further down.
            TabOrder = new TabOrderViewModel(this);

            // For screens that are not generated forms, HostDatabase is never assigned here.
            if (screen.IsGeneratedForm)
            {
                HostDatabase = new HostDatabaseExplorerViewModel(this, displaySettings, dispatcher);
            }

            PopulateSelectableItems();

            SmartGuides = new List<SmartGuide>();
            RulerGuides = new ObservableCollection<RulerGuide>();

            // The grid's category, refresh and value-change events are routed back to this view
            // model, which is how edits made in the grid reach the designer.
            PropertyGrid.CategoryExpanded += OnPropertyGridCategoryExpanded;
            PropertyGrid.PropertiesRefreshed += OnPropertyGridPropertiesRefreshed;
            PropertyGrid.ValueChanged += OnPropertyItemValueChanged;

            // Both the preview reload and the completed reload of the screen are observed, so the
            // designer can react before and after the screen content is replaced.
            Screen.PreviewReloaded += OnScreenPreviewReloaded;
            Screen.Reloaded += OnScreenReloaded;

            // observe the controls and functionkey bar collections
            ObservableControlItemCollection = new ObservableItemPropertyChangedCollection<ControlViewModelBase>(Form.ControlViewModels);
            // Each property change on any control view model in the form is turned into a standard
            // PropertyChangedEventArgs and passed to OnControlPropertyChanged along with the
            // control that raised it.
            ObservableControlItemCollection.CollectionItemPropertyChanged += (sender, args) => OnControlPropertyChanged(args.Item, new PropertyChangedEventArgs(args.PropertyName));

            ObservableFunctionKeyItemCollection =
                new ObservableItemPropertyChangedCollection<ControlViewModelBase>(FunctionKeyBar.Children);
            // Function key bar children go to the same handler as form controls, so both kinds of
            // control are treated alike when their properties change.
            ObservableFunctionKeyItemCollection.CollectionItemPropertyChanged += (sender, args) => OnControlPropertyChanged(args.Item, new PropertyChangedEventArgs(args.PropertyName));

            ((System.Collections.Specialized.INotifyCollectionChanged)Form.ControlViewModels).CollectionChanged += OnControlsCollectionChanged;
            // One handler serves additions and removals in both the form's controls and the
            // function key bar; the form collection is reached through the
            // INotifyCollectionChanged cast above.
            FunctionKeyBar.Children.CollectionChanged += OnControlsCollectionChanged;

            // Commands are registered before the menu items are set up, so the items can find
            // their commands when they are built.
            RegisterCommands();
            SetupMenuItems();

            UpdateProperties();
            // Runs last so the initial selection state is checked with every collection and
            // handler already in place.
            CheckSelections();
        }

        /// <summary>
        /// The only public toolbar item here; it shares its command with the context menu item
        /// below, so both invoke the same control painter action.
        /// </summary>
        public ToggleToolBarItemViewModel ControlPainterToolBarItem { get; } = new ToggleToolBarItemViewModel
        {
            Name = "tbControlPainter",
            Text = UIStrings.MenuControlPainter,
            Command = DesignerCommands.ControlPainter,
            IconSource = "{lookPaintImage}"
        };
        /// <summary>
        /// Uses the same text, command and icon as the toolbar toggle, so the menu and the toolbar
        /// stay consistent.
        /// </summary>
        private MenuItemViewModel ControlPainterMenuItem { get; } = new MenuItemViewModel
        {
            Text = UIStrings.MenuControlPainter,
            Command = DesignerCommands.ControlPainter,
            IconSource = "{lookPaintImage}"
        };
        /// <summary>
        /// The parent item and all six children use the one ConvertControl command; only the
        /// children set a CommandParameter, which tells the command the target control type.
        /// </summary>
        private MenuItemViewModel ConvertControlSubMenu { get; } = new MenuItemViewModel
        {
            Text = UIStrings.MenuConvertControl,
            IconSource = "{lookConvertControlImage}",
            Command = DesignerCommands.ConvertControl,
            Children = new ObservableCollection<IMenuItemViewModel>
            {
                new MenuItemViewModel
                {
                    // For example, choosing this entry runs ConvertControl with
                    // ControlType.CheckBox as its parameter.
                    Text = UIStrings.CheckBox,
                    Command = DesignerCommands.ConvertControl,
                    CommandParameter = ControlType.CheckBox,
                    IconSource = "{lookCheckBoxImage}"
                },
                new MenuItemViewModel
                {
                    Text = UIStrings.ComboBox,
                    Command = DesignerCommands.ConvertControl,
                    CommandParameter = ControlType.ComboBox,
                    IconSource = "{lookComboBoxImage}"
                },
                new MenuItemViewModel
                {
                    Text = UIStrings.DateCombo,
                    Command = DesignerCommands.ConvertControl,
                    CommandParameter = ControlType.DateCombo,
                    IconSource = "{lookDateComboImage}"
                },
                new MenuItemViewModel
                {
                    Text = UIStrings.Label,
                    Command = DesignerCommands.ConvertControl,
                    CommandParameter = ControlType.Label,
                    IconSource = "{lookLabelImage}"
                },
                new MenuItemViewModel
                {
                    Text = UIStrings.NumericCombo,
                    Command = DesignerCommands.ConvertControl,
                    CommandParameter = ControlType.NumericCombo,
                    IconSource = "{lookNumericComboImage}"
                },
                new MenuItemViewModel
                {
                    Text = UIStrings.TextBox,
                    Command = DesignerCommands.ConvertControl,
                    CommandParameter = ControlType.TextBox,
                    IconSource = "{lookTextBoxImage}"
                }
            }
        };
        /// <summary>
        /// Checkable, so the item can show whether the properties panel is on or off; the same
        /// holds for the other Show items below.
        /// </summary>
        private MenuItemViewModel ShowPropertiesMenuItem { get; } = new MenuItemViewModel
        {
            Text = UIStrings.MenuShowProperties,
            Command = DesignerCommands.ShowProperties,
            IsCheckable = true,
            IconSource = "{lookPropertiesImage}"
        };
        private MenuItemViewModel ShowHiddenFieldsMenuItem { get; } = new MenuItemViewModel
        {
            Text = UIStrings.MenuShowHiddenFields,
            Command = DesignerCommands.ShowHiddenFields,
            IsCheckable = true,
            IconSource = "{lookShowHiddenImage}"
        };
        private MenuItemViewModel ShowRulersMenuItem { get; } = new MenuItemViewModel
        {
            Text = UIStrings.MenuShowRulers,
            Command = DesignerCommands.ShowRulers,
            IsCheckable = true,
            IconSource = "{lookRulerImage}"
        };
        private MenuItemViewModel ShowTabOrderMenuItem { get; } = new MenuItemViewModel
        {
            Text = UIStrings.MenuShowTabOrder,
            Command = DesignerCommands.ShowTabOrder,
            IsCheckable = true,
            IconSource = "{lookTabOrderImage}"
        };
        private MenuItemViewModel ShowHostDatabaseMenuItem { get; } = new MenuItemViewModel
        {
            Text = UIStrings.MenuShowHostDatabase,
            Command = DesignerCommands.ShowHostDatabase,
            IsCheckable = true,
            IconSource = "{lookHostDatabaseImage}"
        };
        private MenuItemViewModel ShowToolBoxMenuItem { get; } = new MenuItemViewModel
        {
            Text = UIStrings.MenuShowToolBox,
            Command = DesignerCommands.ShowToolBox,
            IsCheckable = true,
            IconSource = "{lookToolBoxImage}"
        };
        /// <summary>
        /// The snap options are checkable toggles with no icon, unlike the show options above.
        /// </summary>
        private MenuItemViewModel SnapToEdgesMenuItem { get; } = new MenuItemViewModel
        {
            Text = UIStrings.MenuSnapToEdges,
            Command = DesignerCommands.SnapToEdges,
            IsCheckable = true
        };
        private MenuItemViewModel SnapToCenterMenuItem { get; } = new MenuItemViewModel
        {
            Text = UIStrings.MenuSnapToCenter,
            Command = DesignerCommands.SnapToCenter,
            IsCheckable = true
        };
        private MenuItemViewModel SnapToBaselineMenuItem { get; } = new MenuItemViewModel
        {
            Text = UIStrings.MenuSnapToBaseline,
            Command = DesignerCommands.SnapToBaseline,
            IsCheckable = true
        };
        private MenuItemViewModel SnapToEvenSpacingMenuItem { get; } = new MenuItemViewModel
        {
            Text = UIStrings.MenuSnapToEvenSpacing,
            Command = DesignerCommands.SnapToEvenSpacing,
            IsCheckable = true
        };
        private MenuItemViewModel SnapToRulerGuidesMenuItem { get; } = new MenuItemViewModel
        {
            Text = UIStrings.MenuSnapToRulerGuides,
            Command = DesignerCommands.SnapToRulerGuides,
            IsCheckable = true
        };
        /// <summary>
        /// The parent has no command and only holds the six alignment entries; it opens a submenu
        /// and does not act itself.
        /// </summary>
        private MenuItemViewModel AlignSubMenu { get; } = new MenuItemViewModel
        {
            Text = UIStrings.MenuAlign,
            Children = new ObservableCollection<IMenuItemViewModel>
            {
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuAlignLeft,
                    Command = DesignerCommands.AlignLeft,
                    IconSource = "{lookAlignLeftImage}"
                },
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuAlignCenter,
                    Command = DesignerCommands.AlignCenter,
                    IconSource = "{lookAlignCenterImage}"
                },
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuAlignRight,
                    Command = DesignerCommands.AlignRight,
                    IconSource = "{lookAlignRightImage}"
                },
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuAlignTop,
                    Command = DesignerCommands.AlignTop,
                    IconSource = "{lookAlignTopImage}"
                },
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuAlignMiddle,
                    Command = DesignerCommands.AlignMiddle,
                    IconSource = "{lookAlignMiddleImage}"
                },
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuAlignBottom,
                    Command = DesignerCommands.AlignBottom,
                    IconSource = "{lookAlignBottomImage}"
                }
            }
        };
        /// <summary>
        /// Three sizing entries that make the selected controls the same width, height or both.
        /// </summary>
        private MenuItemViewModel SizeSubMenu { get; } = new MenuItemViewModel
        {
            Text = UIStrings.MenuSize,
            Children = new ObservableCollection<IMenuItemViewModel>
            {
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuSizeSameWidth,
                    Command = DesignerCommands.SizeSameWidth,
                    IconSource = "{lookSizeSameWidthImage}"
                },
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuSizeSameHeight,
                    Command = DesignerCommands.SizeSameHeight,
                    IconSource = "{lookSizeSameHeightImage}"
                },
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuSizeSameBoth,
                    Command = DesignerCommands.SizeSameBoth,
                    IconSource = "{lookSizeSameBothImage}"
                },
            }
        };
        /// <summary>
        /// Four horizontal spacing actions: make equal, increase, decrease, remove.
        /// </summary>
        private MenuItemViewModel HorizontalSpacingSubMenu { get; } = new MenuItemViewModel
        {
            Text = UIStrings.MenuHorzSpacing,
            Children = new ObservableCollection<IMenuItemViewModel>
            {
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuHorzSpacingMakeEqual,
                    Command = DesignerCommands.HorizontalSpacingMakeEqual,
                    IconSource = "{lookHorzSpaceEqualImage}"
                },
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuHorzSpacingIncrease,
                    Command = DesignerCommands.HorizontalSpacingIncrease,
                    IconSource = "{lookHorzSpaceIncreaseImage}"
                },
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuHorzSpacingDecrease,
                    Command = DesignerCommands.HorizontalSpacingDecrease,
                    IconSource = "{lookHorzSpaceDecreaseImage}"
                },
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuHorzSpacingRemove,
                    Command = DesignerCommands.HorizontalSpacingRemove,
                    IconSource = "{lookHorzSpaceRemoveImage}"
                }
            }
        };
        /// <summary>
        /// Mirrors the horizontal spacing submenu for the vertical direction, with the same four
        /// actions in the same order.
        /// </summary>
        private MenuItemViewModel VerticalSpacingSubMenu { get; } = new MenuItemViewModel
        {
            Text = UIStrings.MenuVertSpacing,
            Children = new ObservableCollection<IMenuItemViewModel>
            {
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuVertSpacingMakeEqual,
                    Command = DesignerCommands.VerticalSpacingMakeEqual,
                    IconSource = "{lookVertSpaceEqualImage}"
                },
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuVertSpacingIncrease,
                    Command = DesignerCommands.VerticalSpacingIncrease,
                    IconSource = "{lookVertSpaceIncreaseImage}"
                },
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuVertSpacingDecrease,
                    Command = DesignerCommands.VerticalSpacingDecrease,
                    IconSource = "{lookVertSpaceDecreaseImage}"
                },
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuVertSpacingRemove,
                    Command = DesignerCommands.VerticalSpacingRemove,
                    IconSource = "{lookVertSpaceRemoveImage}"
                }
            }
        };
        /// <summary>
        /// Two entries that center the selection horizontally or vertically within its parent.
        /// </summary>
        private MenuItemViewModel CenterInParentSubMenu { get; } = new MenuItemViewModel
        {
            Text = UIStrings.MenuCenterInParent,
            Children = new ObservableCollection<IMenuItemViewModel>
            {
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuCenterHorizontally,
                    Command = DesignerCommands.CenterHorizontally,
                    IconSource = "{lookCenterHorizontallyImage}"
                },
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuCenterVertically,
                    Command = DesignerCommands.CenterVertically,
                    IconSource = "{lookCenterVerticallyImage}"
                }
            }
        };
        /// <summary>
        /// The separator splits the four manual stacking moves from the single entry that reorders
        /// controls by their layout.
        /// </summary>
        private MenuItemViewModel OrderSubMenu { get; } = new MenuItemViewModel
        {
            Text = UIStrings.MenuOrder,
            Children = new ObservableCollection<IMenuItemViewModel>
            {
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuOrderToFront,
                    Command = DesignerCommands.OrderToFront,
                    IconSource = "{lookOrderToFrontImage}"
                },
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuOrderForward,
                    Command = DesignerCommands.OrderForwards,
                    IconSource = "{lookOrderForwardsImage}"
                },
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuOrderBackward,
                    Command = DesignerCommands.OrderBackwards,
                    IconSource = "{lookOrderBackwardsImage}"
                },
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuOrderToBack,
                    Command = DesignerCommands.OrderToBack,
                    IconSource = "{lookOrderToBackImage}"
                },
                new SeparatorViewModel(), // SEPARATOR
                new MenuItemViewModel
                {
                    Text = UIStrings.MenuOrderBasedOnLayout,
                    Command = DesignerCommands.OrderBasedOnLayout,
                    IconSource = "{lookOrderBasedOnLayoutImage}"
                }
            }
        };

        #region Cut / Copy / Paste

        /// <summary>
        /// Cut needs at least one selected field whose IsAdded flag is set, while Copy accepts any
        /// selection, so a selection with no such field can be copied but not cut; an empty
        /// selection gives false.
        /// </summary>
        public bool CanCut => Selections.Where(sel => sel.Field.IsAdded).Any();

        private void DoCut()
        {
            // Copy has to run first: once the controls are deleted there would be no selection
            // left to serialize.
            DoCopy();

            DoDeleteControl("Cut");
        }

        /// <summary>
        /// Any non-empty selection can be copied, whatever the state of its fields.
        /// </summary>
        public bool CanCopy => Selections.Count > 0;

        private void DoCopy()
        {
            // Each selected field is wrapped in an XmlFieldSerializer, and the list keeps the
            // order of Selections, so the fields paste back in that same order.
            var fieldList = Selections.Select(selection => new XmlFieldSerializer(selection.Field, true, true)).ToList();

            using (var stringWriter = new StringWriter())
            {
                // Disposing the XML writer at the end of this block flushes its output into the
                // string writer, so ToString below returns the complete document.
                using (var textWriter = new XmlTextWriter(stringWriter))
                {
                    // The runtime type is List<XmlFieldSerializer>, the same type DoPaste passes
                    // to its serializer, so the two formats match.
                    var serializer = new XmlSerializer(fieldList.GetType());
                    serializer.Serialize(textWriter, fieldList);
                }
                stringWriter.Flush();

                var value = stringWriter.ToString();

                // Stored under the designer's own clipboard format, which is the format CanPaste
                // and DoPaste look for.
                Clipboard.SetData(ClipboardFormat, value);
            }
        }

        /// <summary>
        /// Only checks that the designer format is present, not that its content is usable; DoPaste
        /// handles empty or unusable content.
        /// </summary>
        public bool CanPaste => Clipboard.ContainsData(DesignerViewModel.ClipboardFormat);

        private void DoPaste()
        {
            // convert a text string formatted
            // for the designer to a field list type object

            var value = (string)Clipboard.GetData(DesignerViewModel.ClipboardFormat);

            // Returns before the commit at the end, so an empty clipboard entry records no undo
            // step.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            using (var reader = new StringReader(value))
            {
                // DTD processing is prohibited and no resolver is set, so clipboard XML containing
                // a DTD fails to read and no external resources are fetched; XmlSerializer reports
                // malformed content by throwing, and that exception is not caught here.
                using (XmlReader textReader = new XmlTextReader(reader) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
                {
                    var serializer = new XmlSerializer(typeof(List<XmlFieldSerializer>));

                    // A null result or an empty list skips the paste but still reaches the Paste
                    // commit below.
                    if (serializer.Deserialize(textReader) is List<XmlFieldSerializer> fieldList && fieldList.Count > 0)
                    {
                        // The parent is chosen from the first field's control type alone, so every
                        // pasted field goes into the parent that suits that first field.
                        if (!GetPasteParent(fieldList[0].ControlType, out var parent))
                        {
                            // Reached only when no parent was found; the meta info says what
                            // parent type this control needs.
                            var metaInfo = ObjectMetaInfoRegistry.Get(fieldList[0].ControlType);

                            // An Unknown parent type means no specific parent is required, so the
                            // paste is dropped without a message; otherwise the user is told which
                            // parent type to paste into.
                            if (metaInfo.ControlParentType != ControlType.Unknown)
                            {
                                HintAssistant.Current.ShowWarning($"Clipboard contents must be pasted into a '{metaInfo.ControlParentType}'.");
                            }

                            // Leaves before the commit, so a failed paste adds no undo entry.
                            return;
                        }

                        // PasteFields returns the fields actually created under the parent, and
                        // the undo record below is built from these together with the original
                        // clipboard list.
                        var pastedFields = PasteFields(parent, fieldList);

                        CreateUndoForPasteControls(pastedFields, fieldList);
                    }
                }
            }

            // Groups the paste into one undo step named Paste; it runs after a successful paste
            // and also when the clipboard held an empty field list.
            UndoManager.Commit("Paste");
        }

        #endregion
    }
}
