/*
 * Registers a fixed list of object, screen, field and collection types with ObjectMetaInfoRegistry
 * in one locked pass. The method can be called more than once. It uses the registry entry for
 * ApplicationObject as a marker, so only a call that finds no entry adds the types, and later
 * calls return at once. The lock makes the check and the additions a single step for callers of
 * this method, so two threads cannot both find the marker missing and register every type twice.
 */
using ixrinia.Controls;
using ixrinia.Objects;

namespace ixrinia.ApplicationContext
{
    public static class Initialiser
    {
        /// <summary>
        /// This private lock is shared by every call to InitializeObjectMetaInfoRegistry. It only
        /// serializes this method, not other code that calls ObjectMetaInfoRegistry directly.
        /// </summary>
        static readonly object LockObject = new object();

        public static void InitializeObjectMetaInfoRegistry()
        {
            lock (LockObject)
            {
                // A non-null entry for ApplicationObject is taken to mean the whole list is
                // already registered. If other code registers ApplicationObject first, this method
                // adds none of the remaining types.
                if (ObjectMetaInfoRegistry.Get(typeof(ApplicationObject)) != null)
                    return;

                // ApplicationObject must stay in this list because the check above uses it as the
                // marker. Without it, every call would add all the types again. If any Add below
                // throws, ApplicationObject is already registered, so later calls return early and
                // the types after the failing one stay unregistered.
                ObjectMetaInfoRegistry.Add(typeof(ApplicationObject));
                ObjectMetaInfoRegistry.Add(typeof(SystemObject));
                ObjectMetaInfoRegistry.Add(typeof(ClipboardObject));
                ObjectMetaInfoRegistry.Add(typeof(ErrorObject));

                ObjectMetaInfoRegistry.Add(typeof(ConnectObject));
                ObjectMetaInfoRegistry.Add(typeof(RpcObject));

                ObjectMetaInfoRegistry.Add(typeof(OpenAccessObject));
                ObjectMetaInfoRegistry.Add(typeof(RepositoryObject));
                ObjectMetaInfoRegistry.Add(typeof(TransactionObject));
                ObjectMetaInfoRegistry.Add(typeof(DbConnectionObject));
                ObjectMetaInfoRegistry.Add(typeof(DbRecordSetObject));
                ObjectMetaInfoRegistry.Add(typeof(DbFieldObject));

                ObjectMetaInfoRegistry.Add(typeof(Screen));

                // Field classes are registered together with their parts, such as grid cells, rows
                // and columns, list view items and headers, and tree nodes. A new field type needs
                // its own line here to be registered by this method.
                ObjectMetaInfoRegistry.Add(typeof(UnknownField));
                ObjectMetaInfoRegistry.Add(typeof(ActiveXField));
                ObjectMetaInfoRegistry.Add(typeof(CheckBoxField));
                ObjectMetaInfoRegistry.Add(typeof(ComboBoxField));
                ObjectMetaInfoRegistry.Add(typeof(CommandButtonField));
                ObjectMetaInfoRegistry.Add(typeof(ContentPlaceholderField));
                ObjectMetaInfoRegistry.Add(typeof(DataField));
                ObjectMetaInfoRegistry.Add(typeof(DataGridField));
                ObjectMetaInfoRegistry.Add(typeof(DataGridHeaderField));
                ObjectMetaInfoRegistry.Add(typeof(DataGridCellField));
                ObjectMetaInfoRegistry.Add(typeof(DataGridSubfileOptionField));
                ObjectMetaInfoRegistry.Add(typeof(DataGridCell));
                ObjectMetaInfoRegistry.Add(typeof(DataGridRow));
                ObjectMetaInfoRegistry.Add(typeof(DataGridColumn));
                ObjectMetaInfoRegistry.Add(typeof(DateComboField));
                ObjectMetaInfoRegistry.Add(typeof(FrameField));
                ObjectMetaInfoRegistry.Add(typeof(FunctionKeyField));
                ObjectMetaInfoRegistry.Add(typeof(GoogleMapField));
                ObjectMetaInfoRegistry.Add(typeof(GoogleBarChartField));
                ObjectMetaInfoRegistry.Add(typeof(GooglePieChartField));
                ObjectMetaInfoRegistry.Add(typeof(HtmlField));
                ObjectMetaInfoRegistry.Add(typeof(IframeField));
                ObjectMetaInfoRegistry.Add(typeof(ImageListField));
                ObjectMetaInfoRegistry.Add(typeof(LabelField));
                ObjectMetaInfoRegistry.Add(typeof(ListBoxField));
                ObjectMetaInfoRegistry.Add(typeof(ListViewField));
                ObjectMetaInfoRegistry.Add(typeof(ListViewColumnHeader));
                ObjectMetaInfoRegistry.Add(typeof(ListViewColumnHeaderCollection));
                ObjectMetaInfoRegistry.Add(typeof(ListViewItem));
                ObjectMetaInfoRegistry.Add(typeof(ListViewItem.ListViewSubItem));
                ObjectMetaInfoRegistry.Add(typeof(ListViewItemCollection));
                ObjectMetaInfoRegistry.Add(typeof(MenuButtonField));
                ObjectMetaInfoRegistry.Add(typeof(NumericComboField));
                ObjectMetaInfoRegistry.Add(typeof(OptionButtonField));
                ObjectMetaInfoRegistry.Add(typeof(PanelField));
                ObjectMetaInfoRegistry.Add(typeof(PictureBoxField));
                ObjectMetaInfoRegistry.Add(typeof(ProgressBarField));
                ObjectMetaInfoRegistry.Add(typeof(ScrollBarField));
                ObjectMetaInfoRegistry.Add(typeof(SmartNavField));
                ObjectMetaInfoRegistry.Add(typeof(SmartNavGroupField));
                ObjectMetaInfoRegistry.Add(typeof(TabControlField));
                ObjectMetaInfoRegistry.Add(typeof(TabPageField));
                ObjectMetaInfoRegistry.Add(typeof(TextBoxField));
                ObjectMetaInfoRegistry.Add(typeof(TrackBarField));
                ObjectMetaInfoRegistry.Add(typeof(TreeViewNodeCollection));
                ObjectMetaInfoRegistry.Add(typeof(TreeViewField));
                ObjectMetaInfoRegistry.Add(typeof(TreeViewNode));
                ObjectMetaInfoRegistry.Add(typeof(UpDownField));

                // The collection types come last. Their position in the list does not matter to
                // the marker check, which looks only at ApplicationObject.
                ObjectMetaInfoRegistry.Add(typeof(Collection));
                ObjectMetaInfoRegistry.Add(typeof(ControlCollection));
                ObjectMetaInfoRegistry.Add(typeof(FunctionKeyCollection));
            }
        }
    }
}
