/*
 * Base for editors that edit a Collection value in a modal dialog. The subclass supplies the
 * dialog view model through CreateCollectionEditorViewModel. ShowCollectionEditor first runs
 * PreShowModelDialog as a gate, then shows the dialog through the modal dialog service, then
 * passes the result to PostShowModelDialog. The post step commits the designer's undo manager and,
 * unless the dialog returned true, asks the view model to undo all its changes.
 */
using System.Windows;
using System.Windows.Controls;
using ixrinia.Objects;
using ixrinia.Utilities.UI;
using ixrinia.Utilities;
namespace ixrinia.Designer
{
    public abstract class CollectionPropertyEditor : PropertyEditor
    {
        private IDesignerViewModel m_Designer;
        private readonly IModalDialogService m_ModalDialogService;

		public abstract string Title {get;}

        protected abstract CollectionEditorDialogViewModel CreateCollectionEditorViewModel();
 
		public IDesignerViewModel Designer
        {
            get
            {
                if(m_Designer == null)
                {
                    // The designer is found by walking up from the editor control to its
                    // DesignerView, so this depends on the control sitting under one in the visual
                    // tree; the result is cached, and the setter can supply one directly.
                    DesignerView designerView = VisualHelper.FindParent<DesignerView>(this.PropertyItem.PropertyEditorControl);
                    m_Designer = designerView.DataContext as DesignerViewModel;
                }
                return m_Designer;
            }
        
            set
            {
                m_Designer = value;
            }
        }
 
		public IUndoManager UndoManager
        {
            get
            {
                return Designer.UndoManager;
            }
        }
 
		public virtual string CommitMessage
        {
            get
            {
                return "Collection Editor";
            }
        }
 
		public virtual Collection Collection
        {
            get
            {
                return this.PropertyItem.Value as Collection;
            }
        }
 
		public DelegateCommand ShowCollectionEditorCommand
        {
            get;
            private set;
        }

        protected CollectionPropertyEditor(PropertyItem item) : base(item)
        {
            // The editor opens only when exactly one object is selected, so a collection is edited
            // for a single owner at a time.
            ShowCollectionEditorCommand = new DelegateCommand((param) => { ShowCollectionEditor();}, (param) => { return this.PropertyItem.Objects.Count == 1;});
            m_ModalDialogService = ServiceProvider.Current.GetService<IModalDialogService>();
        }

        public override Control GetEditor()
        {
            return new CollectionPropertyEditorControl() { DataContext = this};
        }

        protected virtual bool PreShowModelDialog(CollectionEditorDialogViewModel viewModel)
        {
            return true;
        }

        protected virtual void PostShowModelDialog(CollectionEditorDialogViewModel viewModel, bool? result)
        {
            // Commit runs before the result is checked, so it happens for both accepted and
            // cancelled dialogs; a false or null result then triggers UndoAllChanges.
            UndoManager.Commit(CommitMessage);

            if (result != true)
                viewModel.UndoAllChanges();
        }

        public void ShowCollectionEditor()
        {
            var viewModel = CreateCollectionEditorViewModel();

            // A subclass can return false to stop before the dialog opens; PostShowModelDialog is
            // then skipped as well, so nothing is committed.
            if (!PreShowModelDialog(viewModel))
                return;

			bool? result = m_ModalDialogService.ShowDialog<CollectionEditorDialogViewModel>(viewModel);

            PostShowModelDialog(viewModel, result);
        }
    }
}
