/*
 * Collection editor for a list view's items, with a second selection for one sub-item of the
 * selected item. The property grid shows the selected sub-item when there is one and falls back to
 * the selected item otherwise. Items can be added only once the list view has at least one column
 * header, and new items get a unique text based on "Item".
 */
using System.Linq;
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Designer
{
    public class ListViewItemCollectionDialogViewModel : CollectionEditorDialogViewModel
    {
        private ListViewItem.ListViewSubItem m_SelectedSubItem;

        public ListViewField Model
        {
            get { return CollectionEditor.PropertyItem.Objects.First() as ListViewField; }
        }

        public ListViewItem.ListViewSubItem SelectedSubItem
        {
            get { return m_SelectedSubItem; }
            set
            {
                if (value != m_SelectedSubItem)
                {
                    m_SelectedSubItem = value;
                    OnPropertyChanged("SelectedSubItem");
                    // Clearing the sub-item puts the selected item back in the property grid
                    // instead of leaving it empty.
                    PropertyGrid.SetInstance(value ?? SelectedItem);
                }
            }
        }

        public ListViewItemCollectionDialogViewModel(CollectionPropertyEditor editor)
            : base(editor)
        {
        }

        public override string DisplayMemberPath
        {
            get { return "Text"; }
        }

        protected override bool CanAddItem
        {
            get { return Model.ColumnHeaders.Count > 0; }
        }

        protected override object AddItem()
        {
            var items = Model.ListItems;
            var existingNames = items.Cast<ListViewItem>().Select(item => item.Text);
            items.Add(items.Count, UniqueNameGenerator.NextUniqueControlName(existingNames, "Item"), -1, -1);
            // The last item after the add is returned as the new one and becomes the selection.
            return items.Cast<ListViewItem>().Last();
        }

        protected override void RemoveItem(object item)
        {
            Model.ListItems.Remove(item);
        }

        public override void ReorderItem(object item, int newIndex)
        {
            var collection = (Collection)Model.ListItems;
            int index = collection.IndexOf(item);
            collection.Move(index, newIndex);
        }
    }
}
