using System.Linq;
using ixrinia.Fields;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
    /// <summary>
    /// Edits the pages of the selected tab control. Adding, removing and moving go through the
    /// TabControlDesigner, so each step is undoable like the same action on the design surface.
    /// The tab control is looked up by ID each time, because undo may rebuild its view model.
    /// </summary>
    public class TabPageCollectionDialogViewModel : CollectionEditorDialogViewModel
    {
        private readonly int m_TabControlID;

        public TabPageCollectionDialogViewModel(CollectionPropertyEditor editor)
            : base(editor)
        {
            m_TabControlID = (Designer.SelectedInstance as TabControlViewModel)?.ID ?? -1;
        }

        internal TabControlViewModel TabControl
        {
            get { return Designer.Form.FindControl(m_TabControlID) as TabControlViewModel; }
        }

        private TabControlDesigner TabControlDesigner
        {
            get { return TabControl == null ? null : Designer.GetControlDesigner(TabControl) as TabControlDesigner; }
        }

        private TabPageViewModel Find(object item)
        {
            return TabControl?.TabPages.FirstOrDefault(tabPage => (object)tabPage.Field == item);
        }

        protected override bool CanAddItem
        {
            get { return TabControlDesigner != null; }
        }

        protected override object AddItem()
        {
            return TabControlDesigner?.AddTabPage(TabControl, false)?.Field;
        }

        protected override void RemoveItem(object item)
        {
            TabPageViewModel tabPage = Find(item);
            if (tabPage != null)
                TabControlDesigner?.RemoveTabPage(TabControl, tabPage);
        }

        public override void ReorderItem(object item, int newIndex)
        {
            TabPageViewModel tabPage = Find(item);
            if (tabPage != null && newIndex >= 0 && newIndex < TabControl.TabPages.Count)
                TabControlDesigner?.ReorderTabPage(TabControl, TabControl.TabPages.IndexOf(tabPage), newIndex);
        }
    }
}
