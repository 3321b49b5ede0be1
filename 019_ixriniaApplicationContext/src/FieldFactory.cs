/*
 * Turns a HostField description into a concrete Field for a Screen, choosing the subclass from the
 * host field's FieldType or from its FieldClass. The overloads that take only a type or a class
 * first build a fresh HostField on the screen's HostScreen. When a type is given, DefaultClass
 * fills in its class, and the result is flagged with IsAdded. Both dispatch switches and every
 * per-kind creator are virtual, so a derived factory can replace any single kind. The injected
 * navigator delegate and logger factory are handed on only to data and data-grid fields.
 */
using System;
using ixrinia.Fields;
using ixrinia.Recognition;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities.Logging;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Several kinds share a creator. Time display, API and the many legacy static classes all
    /// become LabelField; password and plain text both become TextBoxField; grid headers and cells
    /// both become DataGridCellField.
    /// </summary>
    public class FieldFactory : IFieldFactory
    {
        /// <summary>
        /// Stored and never invoked in this class; CreateDataField and CreateDataGridField hand the
        /// delegate itself to the fields they build.
        /// </summary>
        private Func<DBServerType, DbNavigator> CreateDbNavigator { get; }
        /// <summary>
        /// Only CreateDataGridField passes this on.
        /// </summary>
        private ILoggerFactory LoggerFactory { get; }

        public FieldFactory(Func<DBServerType, DbNavigator> createDbNavigator, ILoggerFactory loggerFactory)
        {
            CreateDbNavigator = createDbNavigator;
            LoggerFactory = loggerFactory;
        }

        /// <summary>
        /// Maps a type to the class its new HostField gets in CreateFieldByType(Screen, FieldType).
        /// ftUnknown, ftAllFields, ftStaticTextField and any unlisted type give fc_Unknown. Fed to
        /// InternalCreateFieldByClass, the result mostly leads back to the same kind. For example,
        /// ftTimeDisplay gives fc_Time, which builds a LabelField typed ftTimeDisplay, and
        /// ftStaticTextField gives fc_Unknown, which builds a LabelField typed ftStaticTextField.
        /// </summary>
        public virtual FieldClass DefaultClass(FieldType fieldType)
        {
            switch (fieldType)
            {
                case FieldType.ftUnknown:
                    return FieldClass.fc_Unknown;
                case FieldType.ftAllFields:
                    return FieldClass.fc_Unknown;
                case FieldType.ftMenuItem:
                    return FieldClass.fc_MenuBox;
                case FieldType.ftStaticTextField:
                    return FieldClass.fc_Unknown;
                case FieldType.ftTimeDisplay:
                    return FieldClass.fc_Time;
                case FieldType.ftGroupBox:
                    return FieldClass.fc_GroupBox;
                case FieldType.ftRadioButton:
                    return FieldClass.fc_OptionButton;
                case FieldType.ftCheckBox:
                    return FieldClass.fc_CheckBox;
                case FieldType.ftButton:
                    return FieldClass.fc_CommandButton;
                case FieldType.ftEntryField:
                    return FieldClass.fc_TextBox;
                case FieldType.ftPassword:
                    return FieldClass.fc_TextBoxPassword;
                case FieldType.ftDropList:
                    return FieldClass.fc_ComboBox;
                // ftErrorMessage maps to fc_MsgStrip, which the class switch builds as an
                // UnknownField. The type switch has no ftErrorMessage case, so it builds a plain
                // Field through CreateDefaultField.
                case FieldType.ftErrorMessage:
                    return FieldClass.fc_MsgStrip;
                case FieldType.ftDataGrid:
                    return FieldClass.fc_DataGrid;
                case FieldType.ftDataGridColumnHeader:
                    return FieldClass.fc_DataGridHeader;
                case FieldType.ftDataGridCell:
                    return FieldClass.fc_DataGridCell;
                case FieldType.ftSubfileOption:
                    return FieldClass.fc_DataGridSubfileOption;
                case FieldType.ftAPI:
                    return FieldClass.fc_DataGridMenu;
                case FieldType.ftSpinButton:
                    return FieldClass.fc_SpinButton;
                case FieldType.ftDate:
                    return FieldClass.fc_DateField;
                case FieldType.ftPictureBox:
                    return FieldClass.fc_PictureBox;
                case FieldType.ftList:
                    return FieldClass.fc_ListBox;
                case FieldType.ftFunctionKey:
                    return FieldClass.fc_FunctionKeys;
                case FieldType.ftDataField:
                    return FieldClass.fc_Data;
                case FieldType.ftPC_AbbrComboBox:
                    return FieldClass.fc_NumericCombo;
                case FieldType.ftListView:
                    return FieldClass.fc_ListView;
                case FieldType.ftImageList:
                    return FieldClass.fc_ImageList;
                case FieldType.ftActiveX:
                    return FieldClass.fc_ActiveX;
                case FieldType.ftTreeView:
                    return FieldClass.fc_TreeView;
                case FieldType.ftProgressBar:
                    return FieldClass.fc_ProgressBar;
                case FieldType.ftScrollBar:
                    return FieldClass.fc_Scrollbar;
                case FieldType.ftTrackBar:
                    return FieldClass.fc_Trackbar;
                case FieldType.ftTabControl:
                    return FieldClass.fc_TabControl;
                case FieldType.ftTabPage:
                    return FieldClass.fc_TabPage;
                case FieldType.ftPanel:
                    return FieldClass.fc_Panel;
                case FieldType.ftCommandEntry:
                    return FieldClass.fc_CommandEntry;
                case FieldType.ftSmartSpace:
                    return FieldClass.fc_Navigation;
                case FieldType.ftSmartGroup:
                    return FieldClass.fc_NavigationGroup;
                case FieldType.ftPlaceHolder:
                    return FieldClass.fc_PlaceHolder;
                case FieldType.ftGoogleMap:
                    return FieldClass.fc_GoogleMap;
                case FieldType.ftGoogleBarChart:
                    return FieldClass.fc_BarChart;
                case FieldType.ftGooglePieChart:
                    return FieldClass.fc_PieChart;
                case FieldType.ftHtmlControl:
                    return FieldClass.fc_HtmlControl;
                case FieldType.ftIframeControl:
                    return FieldClass.fc_Iframe;
                default:
                    return FieldClass.fc_Unknown;
            }
        }

        /// <summary>
        /// Looks up metadata by control type in ObjectMetaInfoRegistry; a derived factory can
        /// override this to supply other metadata.
        /// </summary>
        public virtual ObjectMetaInfo GetObjectMetaInfo(ControlType controlType)
        {
            return ObjectMetaInfoRegistry.Get(controlType);
        }

        /// <summary>
        /// Example: ftCheckBox gets class fc_CheckBox, the type switch builds a CheckBoxField, its
        /// type is written back, and IsAdded is then set to true. The HostField overload below
        /// never touches IsAdded.
        /// </summary>
        public Field CreateFieldByType(Screen screen, FieldType fieldType)
        {
            // The new host field belongs to the screen's HostScreen and carries both the type and
            // its default class.
            var hostField = new HostField(screen.HostScreen)
            {
                Class = DefaultClass(fieldType),
                Type = fieldType
            };

            var field = CreateFieldByType(screen, hostField);
            field.IsAdded = true;

            return field;
        }

        public Field CreateFieldByType(Screen screen, HostField hostField)
        {
            // The type is read before creation because a creator, including an override, may
            // rewrite hostField.Type. Unless IsDefaultField reports the result as generic, the
            // saved type is then written back onto field.HostField.
            var fieldType = hostField.Type;
            var field = InternalCreateFieldByType(screen, hostField);

            if (!IsDefaultField(field))
            {
                field.HostField.Type = fieldType;
            }

            return field;
        }

        /// <summary>
        /// Only Class is set, so Type keeps the HostField default unless the chosen creator writes
        /// one, as the label and password branches do; IsAdded is set to true afterwards.
        /// </summary>
        public Field CreateFieldByClass(Screen screen, FieldClass fieldClass)
        {
            var hostField = new HostField(screen.HostScreen)
            {
                Class = fieldClass
            };

            var field = CreateFieldByClass(screen, hostField);
            field.IsAdded = true;

            return field;
        }

        /// <summary>
        /// Unlike the type overload, nothing is restored after creation, so any type written by the
        /// creator stays on the host field.
        /// </summary>
        public Field CreateFieldByClass(Screen screen, HostField hostField)
        {
            return InternalCreateFieldByClass(screen, hostField);
        }

        /// <summary>
        /// Decides whether CreateFieldByType restores the saved type; the base answer is the
        /// field's IsGeneric flag.
        /// </summary>
        protected virtual bool IsDefaultField(Field field)
        {
            return field.IsGeneric;
        }

        /// <summary>
        /// Some types share a creator without changing the type. ftTimeDisplay and ftAPI both reach
        /// CreateStaticTextField with no type argument, and ftPassword reaches CreateEntryField the
        /// same way, so the host field keeps the type it came with. ftUnknown, ftAllFields,
        /// ftErrorMessage and any unlisted value fall to CreateDefaultField.
        /// </summary>
        protected virtual Field InternalCreateFieldByType(Screen screen, HostField hostField)
        {
            switch (hostField.Type)
            {
                case FieldType.ftMenuItem:
                    return CreateMenuItemField(screen, hostField);
                case FieldType.ftStaticTextField:
                    return CreateStaticTextField(screen, hostField);
                case FieldType.ftTimeDisplay:
                    return CreateStaticTextField(screen, hostField);
                case FieldType.ftGroupBox:
                    return CreateGroupBoxField(screen, hostField);
                case FieldType.ftRadioButton:
                    return CreateRadioButtonField(screen, hostField);
                case FieldType.ftCheckBox:
                    return CreateCheckBoxField(screen, hostField);
                case FieldType.ftButton:
                    return CreatePushButtonField(screen, hostField);
                case FieldType.ftEntryField:
                    return CreateEntryField(screen, hostField);
                case FieldType.ftPassword:
                    return CreateEntryField(screen, hostField);
                case FieldType.ftDropList:
                    return CreateComboBoxField(screen, hostField);
                case FieldType.ftDataGrid:
                    return CreateDataGridField(screen, hostField);
                case FieldType.ftDataGridColumnHeader:
                    return CreateDataGridHeaderField(screen, hostField);
                case FieldType.ftDataGridCell:
                    return CreateDataGridCellField(screen, hostField);
                case FieldType.ftSubfileOption:
                    return CreateGridOptionField(screen, hostField);
                case FieldType.ftAPI:
                    return CreateStaticTextField(screen, hostField);
                case FieldType.ftSpinButton:
                    return CreateSpinButtonField(screen, hostField);
                case FieldType.ftDate:
                    return CreateDateField(screen, hostField);
                case FieldType.ftPictureBox:
                    return CreateImageField(screen, hostField);
                case FieldType.ftList:
                    return CreateListBoxField(screen, hostField);
                case FieldType.ftFunctionKey:
                    return CreateFunctionKeyField(screen, hostField);
                case FieldType.ftDataField:
                    return CreateDataField(screen, hostField);
                case FieldType.ftPC_AbbrComboBox:
                    return CreateNumericComboField(screen, hostField);
                case FieldType.ftListView:
                    return CreateListViewField(screen, hostField);
                case FieldType.ftImageList:
                    return CreateImageListField(screen, hostField);
                case FieldType.ftActiveX:
                    return CreateActiveXField(screen, hostField);
                case FieldType.ftTreeView:
                    return CreateTreeViewField(screen, hostField);
                case FieldType.ftProgressBar:
                    return CreateProgressBarField(screen, hostField);
                case FieldType.ftScrollBar:
                    return CreateScrollBarField(screen, hostField);
                case FieldType.ftTrackBar:
                    return CreateTrackBarField(screen, hostField);
                case FieldType.ftTabControl:
                    return CreateTabControlField(screen, hostField);
                case FieldType.ftTabPage:
                    return CreateTabPageField(screen, hostField);
                case FieldType.ftPanel:
                    return CreatePanelField(screen, hostField);
                case FieldType.ftCommandEntry:
                    return CreateCommandEntryField(screen, hostField);
                case FieldType.ftSmartSpace:
                    return CreateNavigationField(screen, hostField);
                case FieldType.ftSmartGroup:
                    return CreateNavigationGroupField(screen, hostField);
                case FieldType.ftPlaceHolder:
                    return CreatePlaceHolderField(screen, hostField);
                case FieldType.ftGoogleMap:
                    return CreateGoogleMapField(screen, hostField);
                case FieldType.ftGooglePieChart:
                    return CreateGooglePieChartField(screen, hostField);
                case FieldType.ftGoogleBarChart:
                    return CreateGoogleBarChartField(screen, hostField);
                case FieldType.ftHtmlControl:
                    return CreateHtmlField(screen, hostField);
                case FieldType.ftIframeControl:
                    return CreateIframeField(screen, hostField);
                // Also reached by type values that DefaultClass knows but this switch does not
                // list, such as ftErrorMessage.
                default:
                    {
                        return CreateDefaultField(screen, hostField);
                    }
            }
        }
        /// <summary>
        /// Unlike the type switch, some branches here also set the type. The static-text group
        /// writes ftStaticTextField, fc_Time writes ftTimeDisplay, fc_DataGridMenu writes ftAPI and
        /// fc_TextBoxPassword writes ftPassword. Every other branch leaves hostField.Type as it
        /// was, and unlisted classes fall to CreateDefaultField.
        /// </summary>
        protected virtual Field InternalCreateFieldByClass(Screen screen, HostField hostField)
        {
            switch (hostField.Class)
            {
                // fc_Unknown and these classes all collapse to a LabelField typed
                // ftStaticTextField. That group includes lines, boxes, hyperlinks, two picture
                // boxes and the case-forcing and numeric text boxes, so an fc_TextBoxNumeric host
                // field yields a LabelField, not a TextBoxField.
                case FieldClass.fc_Unknown:
                case FieldClass.fc_AdvPictureBox:
                case FieldClass.fc_CnPictureBox:
                case FieldClass.fc_TextBoxLowerCase:
                case FieldClass.fc_TextBoxNumeric:
                case FieldClass.fc_TextBoxUpperCase:
                case FieldClass.fc_StatusIndicator:
                case FieldClass.fc_PictureButton:
                case FieldClass.fc_TextBoxAutoBeforeUpper:
                case FieldClass.fc_NumberField:
                case FieldClass.fc_ImageViewer:
                case FieldClass.fc_ListBighorn:
                case FieldClass.fc_StaticText:
                case FieldClass.fc_Label:
                case FieldClass.fc_Hyperlink:
                case FieldClass.fc_Line:
                case FieldClass.fc_Box:
                    return CreateStaticTextField(screen, hostField, FieldType.ftStaticTextField);

                case FieldClass.fc_FunctionKeys:
                    return CreateFunctionKeyField(screen, hostField);

                // fc_MsgStrip builds an UnknownField, not the plain Field that the default branch
                // gives.
                case FieldClass.fc_MsgStrip:
                    return CreateErrorMessageField(screen, hostField);

                case FieldClass.fc_MenuBox:
                    return CreateMenuItemField(screen, hostField);

                case FieldClass.fc_Time:
                    return CreateStaticTextField(screen, hostField, FieldType.ftTimeDisplay);

                // fc_TextBoxAutoAfterUpper joins fc_TextBox here, while fc_TextBoxAutoBeforeUpper
                // went to the label group above.
                case FieldClass.fc_TextBoxAutoAfterUpper:
                case FieldClass.fc_TextBox:
                    return CreateEntryField(screen, hostField);

                case FieldClass.fc_TextBoxPassword:
                    return CreateEntryField(screen, hostField, FieldType.ftPassword);

                case FieldClass.fc_ComboBox:
                    return CreateComboBoxField(screen, hostField);

                case FieldClass.fc_CheckBox:
                    return CreateCheckBoxField(screen, hostField);

                case FieldClass.fc_OptionButton:
                    return CreateRadioButtonField(screen, hostField);

                case FieldClass.fc_CommandEntry:
                    return CreateCommandEntryField(screen, hostField);

                case FieldClass.fc_DataGrid:
                    return CreateDataGridField(screen, hostField);

                case FieldClass.fc_DataGridHeader:
                    return CreateDataGridHeaderField(screen, hostField);

                case FieldClass.fc_DataGridCell:
                    return CreateDataGridCellField(screen, hostField);

                case FieldClass.fc_DataGridSubfileOption:
                    return CreateGridOptionField(screen, hostField);

                case FieldClass.fc_DataGridMenu:
                    return CreateStaticTextField(screen, hostField, FieldType.ftAPI);

                case FieldClass.fc_CommandButton:
                    return CreatePushButtonField(screen, hostField);

                case FieldClass.fc_DateField:
                    return CreateDateField(screen, hostField);

                case FieldClass.fc_GroupBox:
                    return CreateGroupBoxField(screen, hostField);

                case FieldClass.fc_PictureBox:
                    return CreateImageField(screen, hostField);

                case FieldClass.fc_HiLiteButton:
                    return CreatePushButtonField(screen, hostField);

                case FieldClass.fc_SpinButton:
                    return CreateSpinButtonField(screen, hostField);

                case FieldClass.fc_ListBox:
                    return CreateListBoxField(screen, hostField);

                case FieldClass.fc_Data:
                    return CreateDataField(screen, hostField);

                case FieldClass.fc_ActiveX:
                    return CreateActiveXField(screen, hostField);

                case FieldClass.fc_NumericCombo:
                    return CreateNumericComboField(screen, hostField);

                case FieldClass.fc_ListView:
                    return CreateListViewField(screen, hostField);

                case FieldClass.fc_ImageList:
                    return CreateImageListField(screen, hostField);

                case FieldClass.fc_TreeView:
                    return CreateTreeViewField(screen, hostField);

                case FieldClass.fc_ProgressBar:
                    return CreateProgressBarField(screen, hostField);

                case FieldClass.fc_Scrollbar:
                    return CreateScrollBarField(screen, hostField);

                case FieldClass.fc_Trackbar:
                    return CreateTrackBarField(screen, hostField);

                case FieldClass.fc_TabControl:
                    return CreateTabControlField(screen, hostField);

                case FieldClass.fc_TabPage:
                    return CreateTabPageField(screen, hostField);

                case FieldClass.fc_Panel:
                    return CreatePanelField(screen, hostField);

                case FieldClass.fc_Navigation:
                    return CreateNavigationField(screen, hostField);

                case FieldClass.fc_NavigationGroup:
                    return CreateNavigationGroupField(screen, hostField);

                case FieldClass.fc_PlaceHolder:
                    return CreatePlaceHolderField(screen, hostField);

                case FieldClass.fc_GoogleMap:
                    return CreateGoogleMapField(screen, hostField);

                case FieldClass.fc_BarChart:
                    return CreateGoogleBarChartField(screen, hostField);

                case FieldClass.fc_PieChart:
                    return CreateGooglePieChartField(screen, hostField);

                case FieldClass.fc_HtmlControl:
                    return CreateHtmlField(screen, hostField);

                case FieldClass.fc_Iframe:
                    return CreateIframeField(screen, hostField);

                // Unlisted classes get the base Field through the public, overridable
                // CreateDefaultField.
                default:

                    {
                        return CreateDefaultField(screen, hostField);
                    }
            }
        }

        /// <summary>
        /// Fallback for any type or class that the switches do not list; it builds the base Field
        /// class itself.
        /// </summary>
        public virtual Field CreateDefaultField(Screen screen, HostField hostField)
        {
            return new Field(screen, hostField);
        }

        /// <summary>
        /// Both ftActiveX and fc_ActiveX land here.
        /// </summary>
        protected virtual Field CreateActiveXField(Screen screen, HostField hostField)
        {
            return new ActiveXField(screen, hostField);
        }

        protected virtual Field CreateCheckBoxField(Screen screen, HostField hostField)
        {
            return new CheckBoxField(screen, hostField);
        }

        /// <summary>
        /// ftDropList and fc_ComboBox both build a ComboBoxField.
        /// </summary>
        protected virtual Field CreateComboBoxField(Screen screen, HostField hostField)
        {
            return new ComboBoxField(screen, hostField);
        }

        /// <summary>
        /// ftCommandEntry and fc_CommandEntry both land here.
        /// </summary>
        protected virtual Field CreateCommandEntryField(Screen screen, HostField hostField)
        {
            return new CommandEntryField(screen, hostField);
        }

        /// <summary>
        /// HostField is set by an object initializer, which runs after the DataField constructor,
        /// so that constructor sees only the screen and the navigator delegate. CreateDataGridField
        /// follows the same pattern.
        /// </summary>
        protected virtual Field CreateDataField(Screen screen, HostField hostField)
        {
            return new DataField(screen, CreateDbNavigator)
            {
                HostField = hostField
            };
        }

        protected virtual Field CreateDataGridCellField(Screen screen, HostField hostField)
        {
            return new DataGridCellField(screen, hostField);
        }

        /// <summary>
        /// Column headers are built as DataGridCellField, the same type that
        /// CreateDataGridCellField returns.
        /// </summary>
        protected virtual Field CreateDataGridHeaderField(Screen screen, HostField hostField)
        {
            return new DataGridCellField(screen, hostField);
        }

        /// <summary>
        /// Data grids are the only fields that also receive the logger factory.
        /// </summary>
        protected virtual Field CreateDataGridField(Screen screen, HostField hostField)
        {
            return new DataGridField(screen, CreateDbNavigator, LoggerFactory)
            {
                HostField = hostField
            };
        }

        /// <summary>
        /// ftDate and fc_DateField both build a DateComboField.
        /// </summary>
        protected virtual Field CreateDateField(Screen screen, HostField hostField)
        {
            return new DateComboField(screen, hostField);
        }

        /// <summary>
        /// The optional type is written through the new field's HostField after construction, so
        /// the TextBoxField constructor sees the incoming type. The by-class password branch uses
        /// this to set ftPassword; the by-type path passes no type.
        /// </summary>
        protected virtual Field CreateEntryField(Screen screen, HostField hostField, FieldType? fieldType = null)
        {
            var textBoxField = new TextBoxField(screen, hostField);

            if (fieldType != null)
            {
                textBoxField.HostField.Type = fieldType.Value;
            }

            return textBoxField;
        }

        /// <summary>
        /// Reached only from the class switch, for fc_MsgStrip.
        /// </summary>
        protected virtual Field CreateErrorMessageField(Screen screen, HostField hostField)
        {
            return new UnknownField(screen, hostField);
        }

        /// <summary>
        /// ftFunctionKey and fc_FunctionKeys both land here.
        /// </summary>
        protected virtual Field CreateFunctionKeyField(Screen screen, HostField hostField)
        {
            return new FunctionKeyField(screen, hostField);
        }

        /// <summary>
        /// ftGoogleMap and fc_GoogleMap both land here.
        /// </summary>
        protected virtual Field CreateGoogleMapField(Screen screen, HostField hostField)
        {
            return new GoogleMapField(screen, hostField);
        }

        /// <summary>
        /// Reached from ftGoogleBarChart or fc_BarChart.
        /// </summary>
        protected virtual Field CreateGoogleBarChartField(Screen screen, HostField hostField)
        {
            return new GoogleBarChartField(screen, hostField);
        }

        /// <summary>
        /// Reached from ftGooglePieChart or fc_PieChart.
        /// </summary>
        protected virtual Field CreateGooglePieChartField(Screen screen, HostField hostField)
        {
            return new GooglePieChartField(screen, hostField);
        }

        /// <summary>
        /// ftHtmlControl and fc_HtmlControl both land here.
        /// </summary>
        protected virtual Field CreateHtmlField(Screen screen, HostField hostField)
        {
            return new HtmlField(screen, hostField);
        }

        /// <summary>
        /// ftIframeControl and fc_Iframe both land here.
        /// </summary>
        protected virtual Field CreateIframeField(Screen screen, HostField hostField)
        {
            return new IframeField(screen, hostField);
        }

        /// <summary>
        /// ftSubfileOption and fc_DataGridSubfileOption both build a DataGridSubfileOptionField.
        /// </summary>
        protected virtual Field CreateGridOptionField(Screen screen, HostField hostField)
        {
            return new DataGridSubfileOptionField(screen, hostField);
        }

        /// <summary>
        /// Group boxes from ftGroupBox or fc_GroupBox are built as FrameField.
        /// </summary>
        protected virtual Field CreateGroupBoxField(Screen screen, HostField hostField)
        {
            return new FrameField(screen, hostField);
        }

        /// <summary>
        /// Only ftPictureBox and fc_PictureBox land here; fc_AdvPictureBox and fc_CnPictureBox go
        /// to the label group instead.
        /// </summary>
        protected virtual Field CreateImageField(Screen screen, HostField hostField)
        {
            return new PictureBoxField(screen, hostField);
        }

        /// <summary>
        /// ftImageList and fc_ImageList both land here.
        /// </summary>
        protected virtual Field CreateImageListField(Screen screen, HostField hostField)
        {
            return new ImageListField(screen, hostField);
        }

        /// <summary>
        /// ftList and fc_ListBox both build a ListBoxField.
        /// </summary>
        protected virtual Field CreateListBoxField(Screen screen, HostField hostField)
        {
            return new ListBoxField(screen, hostField);
        }

        /// <summary>
        /// ftListView and fc_ListView both land here.
        /// </summary>
        protected virtual Field CreateListViewField(Screen screen, HostField hostField)
        {
            return new ListViewField(screen, hostField);
        }

        /// <summary>
        /// Menu items from ftMenuItem or fc_MenuBox become MenuButtonField.
        /// </summary>
        protected virtual Field CreateMenuItemField(Screen screen, HostField hostField)
        {
            return new MenuButtonField(screen, hostField);
        }

        /// <summary>
        /// ftSmartSpace and fc_Navigation both build a SmartNavField.
        /// </summary>
        protected virtual Field CreateNavigationField(Screen screen, HostField hostField)
        {
            return new SmartNavField(screen, hostField);
        }

        /// <summary>
        /// ftSmartGroup and fc_NavigationGroup both build a SmartNavGroupField.
        /// </summary>
        protected virtual Field CreateNavigationGroupField(Screen screen, HostField hostField)
        {
            return new SmartNavGroupField(screen, hostField);
        }

        /// <summary>
        /// ftPC_AbbrComboBox and fc_NumericCombo both build a NumericComboField.
        /// </summary>
        protected virtual Field CreateNumericComboField(Screen screen, HostField hostField)
        {
            return new NumericComboField(screen, hostField);
        }

        /// <summary>
        /// ftPanel and fc_Panel both land here.
        /// </summary>
        protected virtual Field CreatePanelField(Screen screen, HostField hostField)
        {
            return new PanelField(screen, hostField);
        }

        /// <summary>
        /// ftPlaceHolder and fc_PlaceHolder both build a ContentPlaceholderField.
        /// </summary>
        protected virtual Field CreatePlaceHolderField(Screen screen, HostField hostField)
        {
            return new ContentPlaceholderField(screen, hostField);
        }

        /// <summary>
        /// ftProgressBar and fc_ProgressBar both land here.
        /// </summary>
        protected virtual Field CreateProgressBarField(Screen screen, HostField hostField)
        {
            return new ProgressBarField(screen, hostField);
        }

        /// <summary>
        /// Shared by ftButton, fc_CommandButton and fc_HiLiteButton.
        /// </summary>
        protected virtual Field CreatePushButtonField(Screen screen, HostField hostField)
        {
            return new CommandButtonField(screen, hostField);
        }

        /// <summary>
        /// ftRadioButton and fc_OptionButton both build an OptionButtonField.
        /// </summary>
        protected virtual Field CreateRadioButtonField(Screen screen, HostField hostField)
        {
            return new OptionButtonField(screen, hostField);
        }

        /// <summary>
        /// ftScrollBar and fc_Scrollbar both land here.
        /// </summary>
        protected virtual Field CreateScrollBarField(Screen screen, HostField hostField)
        {
            return new ScrollBarField(screen, hostField);
        }

        /// <summary>
        /// ftSpinButton and fc_SpinButton both build an UpDownField.
        /// </summary>
        protected virtual Field CreateSpinButtonField(Screen screen, HostField hostField)
        {
            return new UpDownField(screen, hostField);
        }

        /// <summary>
        /// Unlike CreateEntryField, this writes the type onto hostField before the LabelField is
        /// constructed, so its constructor already sees the new type. For example, fc_Time arrives
        /// here with ftTimeDisplay, and the type is set before construction.
        /// </summary>
        protected virtual Field CreateStaticTextField(Screen screen, HostField hostField, FieldType? fieldType = null)
        {
            if (fieldType != null)
            {
                hostField.Type = fieldType.Value;
            }

            return new LabelField(screen, hostField);
        }

        /// <summary>
        /// ftTabControl and fc_TabControl both land here.
        /// </summary>
        protected virtual Field CreateTabControlField(Screen screen, HostField hostField)
        {
            return new TabControlField(screen, hostField);
        }

        /// <summary>
        /// ftTabPage and fc_TabPage both land here.
        /// </summary>
        protected virtual Field CreateTabPageField(Screen screen, HostField hostField)
        {
            return new TabPageField(screen, hostField);
        }

        /// <summary>
        /// ftTrackBar and fc_Trackbar both land here.
        /// </summary>
        protected virtual Field CreateTrackBarField(Screen screen, HostField hostField)
        {
            return new TrackBarField(screen, hostField);
        }

        /// <summary>
        /// ftTreeView and fc_TreeView both land here.
        /// </summary>
        protected virtual Field CreateTreeViewField(Screen screen, HostField hostField)
        {
            return new TreeViewField(screen, hostField);
        }
    }
}
