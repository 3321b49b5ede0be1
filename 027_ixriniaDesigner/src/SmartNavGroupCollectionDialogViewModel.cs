using System.Linq;
using ixrinia.Fields;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
    /// <summary>
    /// Edits the groups of the selected SmartNav control. Adding, removing and moving go through the
    /// SmartNavControlDesigner, so each step is undoable like the same action on the design surface.
    /// The SmartNav control is looked up by ID each time, because undo may rebuild its view model.
    /// </summary>
    public class SmartNavGroupCollectionDialogViewModel : CollectionEditorDialogViewModel
    {
        private readonly int m_SmartNavID;

        public SmartNavGroupCollectionDialogViewModel(CollectionPropertyEditor editor)
            : base(editor)
        {
            m_SmartNavID = (Designer.SelectedInstance as SmartNavViewModel)?.ID ?? -1;
        }

        internal SmartNavViewModel SmartNav
        {
            get { return Designer.Form.FindControl(m_SmartNavID) as SmartNavViewModel; }
        }

        private SmartNavControlDesigner SmartNavControlDesigner
        {
            get { return SmartNav == null ? null : Designer.GetControlDesigner(SmartNav) as SmartNavControlDesigner; }
        }

        private SmartNavGroupViewModel Find(object item)
        {
            return SmartNav?.Groups.FirstOrDefault(group => (object)group.Field == item);
        }

        protected override bool CanAddItem
        {
            get { return SmartNavControlDesigner != null; }
        }

        protected override object AddItem()
        {
            return SmartNavControlDesigner?.AddSmartNavGroup(SmartNav, false)?.Field;
        }

        protected override void RemoveItem(object item)
        {
            SmartNavGroupViewModel group = Find(item);
            if (group != null)
                SmartNavControlDesigner?.RemoveSmartNavGroup(SmartNav, group);
        }

        public override void ReorderItem(object item, int newIndex)
        {
            SmartNavGroupViewModel group = Find(item);
            if (group != null && newIndex >= 0 && newIndex < SmartNav.Groups.Count)
                SmartNavControlDesigner?.ReorderSmartNavGroup(SmartNav, SmartNav.Groups.IndexOf(group), newIndex);
        }
    }
}
