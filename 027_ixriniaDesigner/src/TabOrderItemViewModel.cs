/*
 * Tree node for the tab-order view. Each node wraps one control view model and builds a child node
 * for each control in its Children. It reports changes to that child collection to the owning
 * TabOrderViewModel so the flat item list stays in step, and it carries an indent and a selection
 * flag for display.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
  public class TabOrderItemViewModel : ViewModelBase
  {
    private readonly TabOrderViewModel m_ViewModel;
    private readonly TabOrderItemViewModel m_Parent;
    private readonly IList<TabOrderItemViewModel> m_Children;
    private readonly ControlViewModelBase m_Control;
    private readonly double m_Indent;
    private bool m_IsSelected;

    #region Constructors

    public TabOrderItemViewModel(TabOrderViewModel viewModel, TabOrderItemViewModel parent, ControlViewModelBase control)
    {
      m_ViewModel = viewModel;
      m_Parent = parent;
      m_Control = control;

      // Indent grows by 20 per level below the root's direct children: the root and its children
      // get 0, grandchildren 20, and their children 40.
      m_Indent = 0;
      if ((parent != null) && (parent.m_Parent != null))
        m_Indent = parent.m_Indent + 20.0;

      m_Children = new MvvmObservableCollection<ControlViewModel, TabOrderItemViewModel>(control.Children,
        arg => new TabOrderItemViewModel(viewModel, this, arg));

      INotifyCollectionChanged notifyCollection = (INotifyCollectionChanged) m_Children;
      // The handler is attached through WeakEventHandler.Wrap, which is given a callback that
      // detaches it again.
      notifyCollection.CollectionChanged += WeakEventHandler.Wrap<NotifyCollectionChangedEventHandler>(OnChildrenCollectionChanged,
        eventHandler => notifyCollection.CollectionChanged -= eventHandler);
    }

    #endregion

    #region Public properties

    public TabOrderItemViewModel Parent => m_Parent;
    public IList<TabOrderItemViewModel> Children => m_Children;
    public ControlViewModelBase Control => m_Control;

    public ImageSource Image
    {
      get
      {
        // The icon key is built from the field type and falls back to the unknown image; controls
        // that are not a ControlViewModel get no image.
        ControlViewModel controlViewModel = m_Control as ControlViewModel;
        if (controlViewModel != null)
          return ResourceHelper.LoadImage(string.Format("look{0}Image", controlViewModel.Field.Type), "lookUnknownImage");
        return null;
      }
    }

    public double Indent => m_Indent;

    public bool IsSelected
    {
      get => m_IsSelected;
      set => SetProperty(ref m_IsSelected, value, "IsSelected");
    }

    #endregion

    #region Event handlers

    private void OnChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      switch (e.Action)
      {
        // Only the first added or removed node is forwarded. Index -1 tells AddItem to compute the
        // insertion position itself, and a reset rebuilds the whole list.
        case NotifyCollectionChangedAction.Add:
          int index = -1;
          m_ViewModel.AddItem(e.NewItems[0] as TabOrderItemViewModel, ref index);
          break;
        case NotifyCollectionChangedAction.Remove:
          m_ViewModel.RemoveItem(e.OldItems[0] as TabOrderItemViewModel);
          break;
        case NotifyCollectionChangedAction.Reset:
          m_ViewModel.LoadItems();
          break;
      }
    }

    #endregion
  }
}
