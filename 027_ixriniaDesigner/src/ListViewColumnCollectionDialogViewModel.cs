/*
 * Collection editor for a list view's column headers, taken from the first object the property
 * editor is editing. New headers get a unique text based on "Column" and are appended; removal and
 * reordering act directly on the header collection.
 */
using System.Linq;
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Designer
{
    public class ListViewColumnCollectionDialogViewModel : CollectionEditorDialogViewModel
    {
        private ListViewField ListView
        {
            get { return CollectionEditor.PropertyItem.Objects.First() as ListViewField; }
        }

        public ListViewColumnCollectionDialogViewModel(CollectionPropertyEditor editor)
            : base(editor)
        {
        }

        public override string DisplayMemberPath
        {
            get { return "Text"; }
        }

        protected override object AddItem()
        {
            var items = ListView.ColumnHeaders;
            var existingNames = items.Cast<ListViewColumnHeader>().Select(columnHeader => columnHeader.Text);
            // The new header is taken to be the last entry after appending, and it becomes the
            // selection.
            items.Add(items.Count, UniqueNameGenerator.NextUniqueControlName(existingNames, "Column"), 0, 50);
            return items.Cast<ListViewColumnHeader>().Last();
        }

        protected override void RemoveItem(object item)
        {
            ListView.ColumnHeaders.Remove(item);
        }

        public override void ReorderItem(object item, int newIndex)
        {
            var collection = (Collection)ListView.ColumnHeaders;
            int index = collection.IndexOf(item);
            collection.Move(index, newIndex);
        }
    }
}
