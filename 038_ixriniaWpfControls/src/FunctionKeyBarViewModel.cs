/*
 * Keeps Children as a list of FunctionKeyViewModel objects that mirrors the screen's function key
 * collection. The constructor fills the list once. If the collection raises change notifications,
 * it also registers through CollectionChangedEventManager, so each change reaches ReceiveWeakEvent
 * and then OnFunctionKeysChanged. That method patches Children in place for Add, Remove and Move,
 * or rebuilds it. FindControl matches children to fields by reference, and the Remove path relies
 * on that match.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using ixrinia.Fields;
using ixrinia.Utilities;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// View model of the function key bar of a form: one FunctionKeyViewModel per function key of
    /// the screen, in the order of the screen's function key list, kept in step with that list.
    /// The keys are not controls of the form's canvas, so the form's control list does not hold
    /// them.
    /// </summary>
    public class FunctionKeyBarViewModel : ObservableObject, IWeakEventListener
    {
        private readonly FormViewModel m_Form;
        private readonly IFunctionKeyCollection m_FunctionKeys;

        public FunctionKeyBarViewModel(FormViewModel form)
        {
            m_Form = form;
            Children = new ObservableCollection<ControlViewModel>();
            // A null form, screen or key list leaves the bar empty and never subscribed.
            m_FunctionKeys = form?.Screen?.FunctionKeys;

            if (m_FunctionKeys != null)
            {
                CreateChildren();

                if (m_FunctionKeys is INotifyCollectionChanged notifyCollection)
                {
                    // A weak listener: the key collection holds no strong reference to this view
                    // model, so the bar does not outlive its form because of it.
                    CollectionChangedEventManager.AddListener(notifyCollection, this);
                }
            }
        }

        /// <summary>
        /// The keys shown, as FunctionKeyViewModel.
        /// </summary>
        public ObservableCollection<ControlViewModel> Children { get; }

        public FormViewModel Form => m_Form;

        public IScreen Screen => m_Form?.Screen;

        /// <summary>
        /// The key view model of a function key field, or null.
        /// </summary>
        public ControlViewModel FindControl(IField field)
        {
            // Matches by reference, not Equals, and returns the first match.
            return field == null ? null : Children.FirstOrDefault(child => ReferenceEquals(child?.Field, field));
        }

        private void CreateChildren()
        {
            Children.Clear();
            // Null entries are skipped, so Children may hold fewer items than the collection, and
            // collection indexes may not line up with child indexes.
            foreach (IFunctionKeyField field in m_FunctionKeys)
            {
                if (field != null)
                {
                    Children.Add(CreateChild(field));
                }
            }
        }

        private ControlViewModel CreateChild(IFunctionKeyField field)
        {
            var viewModel = new FunctionKeyViewModel(m_Form, field);
            // The parent is the form's view model, not this bar.
            viewModel.Parent = m_Form;
            return viewModel;
        }

        private void OnFunctionKeysChanged(NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    int index = args.NewStartingIndex;
                    foreach (IFunctionKeyField field in args.NewItems.OfType<IFunctionKeyField>())
                    {
                        // Inserted items keep their order. For example, two keys at
                        // NewStartingIndex 2 go to 2 and then 3. An index of -1 or one past the
                        // end appends them instead.
                        if (index >= 0 && index <= Children.Count)
                        {
                            Children.Insert(index++, CreateChild(field));
                        }
                        else
                        {
                            Children.Add(CreateChild(field));
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Removal goes by field reference rather than OldStartingIndex, so it still
                    // works when skipped null entries have shifted the indexes.
                    foreach (IField field in args.OldItems.OfType<IField>())
                    {
                        ControlViewModel child = FindControl(field);
                        if (child != null)
                        {
                            Children.Remove(child);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    // Any index out of range means Children no longer matches the collection, so
                    // it is rebuilt from scratch.
                    if (args.OldStartingIndex >= 0 && args.OldStartingIndex < Children.Count &&
                        args.NewStartingIndex >= 0 && args.NewStartingIndex < Children.Count)
                    {
                        Children.Move(args.OldStartingIndex, args.NewStartingIndex);
                    }
                    else
                    {
                        CreateChildren();
                    }
                    break;
                default:
                    // Replace and Reset: the list is read again.
                    CreateChildren();
                    break;
            }
        }

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Events from any other sender are ignored. True is returned for every event.
            if (ReferenceEquals(sender, m_FunctionKeys) && e is NotifyCollectionChangedEventArgs args)
            {
                OnFunctionKeysChanged(args);
            }

            return true;
        }
    }
}
