using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using ixrinia.Runtime;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Objects;
using ixrinia.Utilities.UI;
namespace ixrinia.Designer
{
    //This class is the base class for the ComboBox editing.
    //This editing is started in the ComboBoxPropertyEditorControl.
    //This class is not used directly.  It is used by the
    //  "ComboBoxPropertyEditorControl", which is XAML.

    //This class simply overrides the "GetEditor" method in the
    //  base clase.
    //It sets the "DataContext" to itself.
    public abstract class ComboBoxPropertyEditor : PropertyEditor
    {
        /// <summary>
        /// Subclasses supply the list of choices shown in the drop-down.
        /// </summary>
        public abstract IEnumerable ItemsSource { get; }
        
        protected ComboBoxPropertyEditor(PropertyItem item) : base(item)
        {
            
        }

        public override Control GetEditor()
        {
            return new ComboBoxPropertyEditorControl() { DataContext = this};
        }

        public override object SelectedItem
        {
            get
            {
                // Make sure the "Value" is in the list before we return it.
                foreach (Object obj in this.ItemsSource)
                {
                    // Only an item from the list is returned, so a value that is not in it leaves
                    // the selection unchanged.
                    if (obj.Equals(this.Value))
                        return obj;
                }

                // Ignore the default case.
                return Binding.DoNothing;
            }
        }

		public virtual string Text
        {
            // Null shows as empty text, and typed text is stored as a string value.
            get { return this.Value == null ? string.Empty : this.Value.ToString(); }
            set { this.Value = value; }
        }
 
		protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Text comes from Value, so a Value change must also notify bindings to Text.
            if (propertyName == "Value")
                OnPropertyChanged("Text");
        }
	}
}
