/*
 * Base for editors that run a custom editing action from a button. Subclasses implement
 * PerformCustomAction, which CustomActionCommand runs while CanCustomEdit is true.
 */
using System.Windows;
using System.Windows.Controls;
using ixrinia.Utilities.UI;
namespace ixrinia.Designer
{
    public abstract class CustomPropertyEditor : PropertyEditor
    {
        protected abstract void PerformCustomAction();

        public DelegateCommand CustomActionCommand { get; private set; }
	
		public CustomPropertyEditor(PropertyItem item) : base(item)
		{
			// By default the text box is hidden and the action is enabled; subclasses change these
			// protected setters in their own constructors.
			TextBoxVisibility = Visibility.Collapsed;
			CanCustomEdit = true;

			CustomActionCommand = new DelegateCommand((obj) => { InternalPerformCustomAction(); }, (obj) => { return CanCustomEdit; });
		}
 
		public Visibility TextBoxVisibility { get; protected set; }
 
		public bool CanCustomEdit { get; protected set; }

        public override Control GetEditor()
        {
            return new CustomPropertyEditorControl() { DataContext = this };
        }

        private void InternalPerformCustomAction()
        {
            // Any exception from the subclass action is caught and dropped, so it does not reach
            // the command caller.
            try
            {
                PerformCustomAction();
            }
            catch (System.Exception)
            {
                // Catch exception 
            }
        }
    }
}
