/*
 * Registers the application object model's types with an ObjectMetaInfoRegistry once per registry.
 * A static lock serializes callers. The presence of ApplicationObject marks a registry as already
 * populated, so repeated calls return without adding anything.
 */
using System;
using System.Linq;

namespace ixrinia.ApplicationContext
{
    public static class ObjectMetaInfoExtensions
    {
        /// <summary>
        /// Shared by every registry, so registrations into different registries also wait on each
        /// other.
        /// </summary>
        private static readonly object LockObject = new object();

        public static void RegisterApplicationObjectMetaInfo(this ixrinia.Objects.ObjectMetaInfoRegistry registry)
        {
            lock (LockObject)
            {
                // Checking this one type is enough because it is the first one added inside the
                // same locked block.
                if (registry.Contains(typeof(ApplicationObject)))
                {
                    return;
                }

                // Items must be registered in order of dependency
                registry.Add(typeof(ApplicationObject)); // identifier is application

                registry.Add(typeof(SystemObject));
                registry.Add(typeof(ClipboardObject));
                registry.Add(typeof(ErrorObject));
                registry.Add(typeof(ConnectObject));
                registry.Add(typeof(FtpObject));
                registry.Add(typeof(FtpFileObject));
                registry.Add(typeof(RpcObject));
                registry.Add(typeof(OpenAccessObject));
                registry.Add(typeof(RepositoryObject));
                registry.Add(typeof(TransactionObject));
                registry.Add(typeof(Session.SessionsObject));
                registry.Add(typeof(HttpObject));
                registry.Add(typeof(Session.ChildSessionObject));
                registry.Add(typeof(DbConnectionObject));
                registry.Add(typeof(DbRecordSetObject));
                registry.Add(typeof(DbFieldObject));
                // Screen comes before every field type. When adding a field, keep it after the
                // types it relies on rather than simply inserting it alphabetically.
                registry.Add(typeof(Screen));
                registry.Add(typeof(UnknownField));
                registry.Add(typeof(ActiveXField));
                registry.Add(typeof(CheckBoxField));
                registry.Add(typeof(ComboBoxField));
                registry.Add(typeof(CommandButtonField));
                registry.Add(typeof(ContentPlaceholderField));
                registry.Add(typeof(DataField));
                registry.Add(typeof(DataGridField));
                registry.Add(typeof(DataGridHeaderField));
                registry.Add(typeof(DataGridCellField));
                registry.Add(typeof(DataGridSubfileOptionField));
                registry.Add(typeof(DataGridCell));              
                registry.Add(typeof(DataGridRow));
                registry.Add(typeof(DataGridColumn));
                // The nested DataGridCells collection type follows DataGridField and the cell, row
                // and column types above it.
                registry.Add(typeof(DataGridField.DataGridCells));
                registry.Add(typeof(DateComboField));
                registry.Add(typeof(FrameField));
                registry.Add(typeof(FunctionKeyField));
                registry.Add(typeof(GoogleMapField));
                registry.Add(typeof(GoogleBarChartField));
                registry.Add(typeof(GooglePieChartField));
                registry.Add(typeof(HtmlField));
                registry.Add(typeof(IframeField));
                registry.Add(typeof(ImageListField));
                registry.Add(typeof(LabelField));
                registry.Add(typeof(ListBoxField));
                registry.Add(typeof(ListViewField));
                registry.Add(typeof(ListViewColumnHeader));
                registry.Add(typeof(ListViewColumnHeaderCollection));
                registry.Add(typeof(ListViewItem));
                // The nested ListViewSubItem type follows its containing ListViewItem.
                registry.Add(typeof(ListViewItem.ListViewSubItem));
                registry.Add(typeof(ListViewItemCollection));
                registry.Add(typeof(MenuButtonField));
                registry.Add(typeof(NumericComboField));
                registry.Add(typeof(OptionButtonField));
                registry.Add(typeof(PanelField));
                registry.Add(typeof(PictureBoxField));
                registry.Add(typeof(ProgressBarField));
                registry.Add(typeof(ScrollBarField));

                // SmartNav controls
                registry.Add(typeof(SmartNavField));
                registry.Add(typeof(SmartNavGroupField));

                registry.Add(typeof(TabControlField));
                registry.Add(typeof(TabPageField));
                registry.Add(typeof(TextBoxField));
                registry.Add(typeof(TrackBarField));
                // TreeViewNodeCollection is added before TreeViewField and TreeViewNode, unlike
                // the ListView group where the collections follow their items.
                registry.Add(typeof(TreeViewNodeCollection));
                registry.Add(typeof(TreeViewField));
                registry.Add(typeof(TreeViewNode));
                registry.Add(typeof(UpDownField));
                // The general collection types come last, after every field type.
                registry.Add(typeof(Objects.Collection));
                registry.Add(typeof(ControlCollection));
                registry.Add(typeof(FunctionKeyCollection));
            }
        }
    }
}
