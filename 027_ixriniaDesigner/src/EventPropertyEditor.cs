/*
 * Combo box editor for an event handler name, with two modes of choices. Normally it lists every
 * runnable from the repository's runnable manager, sorted by Name. Once the typed text contains a
 * dot, the part before it is looked up as a runnable, and that runnable's macro labels or script
 * functions become the choices instead. The Text setter switches between the modes and raises
 * ItemsSource and SelectedItem changes so the bound combo box refreshes. SelectedItem searches
 * whichever list is active.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities;
namespace ixrinia.Designer
{
    public class EventPropertyEditor : ComboBoxPropertyEditor
    {
        private IRunnableManager RunnableManager { get; }
        /// <summary>
        /// Non-null only while label mode is active, that is, after a dotted text whose prefix
        /// resolved to a macro or script.
        /// </summary>
        private List<string> LabelsOrFunctions { get; set; }
        
        public bool IsNotEmpty
        {
            get { return !string.IsNullOrEmpty(this.Text); }
        }

        /// <summary>
        /// Takes the repository from the global service provider; with a null repository there is
        /// no runnable manager, so no runnables are listed and none is found.
        /// </summary>
        public EventPropertyEditor(PropertyItem item) : this (item, ServiceProvider.Current.GetService<IRepository>())
        {
        }

        /// <summary>
        /// Creates a new <see cref="EventPropertyEditor"/>.
        /// </summary>
        public EventPropertyEditor(PropertyItem item, IRepository repository) : base(item)
        {
            RunnableManager = repository?.RunnableManager;
        }

        public override Control GetEditor()
        {
            return new EventPropertyEditorControl() { DataContext = this };
        }
        public override IEnumerable ItemsSource
        {
            get
            {
                // Return either any macro labels or refresh the sorted collection.
                if (LabelsOrFunctions != null)
                    return LabelsOrFunctions;
                
                // A new view is built on every read; with no runnable manager its source is null.
                CollectionViewSource collection = new CollectionViewSource();
                collection.Source = RunnableManager?.Runnables;
                collection.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                return collection.View;
            }
        }
        public override object SelectedItem
        {
            get
            {
                // If there's any text, search the collection.
                if (!string.IsNullOrEmpty(this.Text))
                {
                    // Find any macro label first.
                    if (LabelsOrFunctions != null)
                        return LabelsOrFunctions.Find(name => name.Equals(this.Text));

                    // Otherwise, find the model.
                    return RunnableManager?.Find(this.Text);
                }
                
                // Reset the selected item.
                return null;
            }
        }

        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;

                // Raised on every set, because IsNotEmpty depends on Text.
                OnPropertyChanged("IsNotEmpty");

                // We want to do smarter searching on the collection.
                if (value != null)
                {
                    // The mode changes only on a switch from one mode to the other. Text without a
                    // dot leaves label mode, and dotted text enters it only from runnable mode, so
                    // further edits after the dot keep the first runnable's list. For "Main.Lbl"
                    // the prefix "Main" is looked up.
                    int indexOf = value.IndexOf('.');

                    // Reset everything on full search
                    if (indexOf < 0 && LabelsOrFunctions != null)
                    {
                        LabelsOrFunctions = null;
                        OnPropertyChanged("ItemsSource");
                        OnPropertyChanged("SelectedItem");
                    }
                    else if (indexOf >= 0 && LabelsOrFunctions == null)
                    {
                        string macroName = value.Substring(0, indexOf);
                        IRunnable runnable = RunnableManager?.Find(macroName);

                        if (runnable != null)
                        {
                            // A runnable that is both a Macro and an IScript ends up with script
                            // functions, since that check comes second. If neither applies, or the
                            // lookup finds nothing, the mode stays unchanged and no notices are
                            // raised.
                            if (runnable is Macro macro)
                                LabelsOrFunctions = Runnable.GetMacroLabels(macro);
                            if (runnable is IScript script)
                                LabelsOrFunctions = Runnable.GetScriptFunctions(script);

                            if (LabelsOrFunctions != null)
                            {
                                OnPropertyChanged("ItemsSource");
                                OnPropertyChanged("SelectedItem");
                            }
                        }
                    }
                }
            }
        }
    }
}
