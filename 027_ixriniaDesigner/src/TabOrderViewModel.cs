/*
 * Keeps a flat, depth-first list of tab-order nodes for the form's controls, with the root node
 * left out, and keeps each node's selection flag matched to the designer's selections. The
 * constructor builds the tree from Designer.Form, subscribes to selection changes, fills the list
 * and normalises z-orders. Node trees then call AddItem, RemoveItem or LoadItems as their children
 * change. ChangeTabOrder swaps two z-orders, renumbers, restores the selection and commits one
 * undo step.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
  public class TabOrderViewModel : ViewModelBase
  {
    private ObservableCollection<TabOrderItemViewModel> m_Items;

    public TabOrderViewModel(DesignerViewModel designer)
    {
      Designer = designer;
      Items = new ObservableCollection<TabOrderItemViewModel>();
      RootItem = new TabOrderItemViewModel(this, null, Designer.Form);
      ((INotifyCollectionChanged) Designer.Selections).CollectionChanged += OnDesignerSelectionsCollectionChanged;
      LoadItems();
      ReSequence();
    }

    #region Public properties

    public DesignerViewModel Designer { get; internal set; }

    public ObservableCollection<TabOrderItemViewModel> Items
    {
      get { return m_Items; }
      set
      {
        if (value != m_Items)
        {
          m_Items = value;
          OnPropertyChanged("Items");
        }
      }
    }

    private TabOrderItemViewModel RootItem { get; }

    internal bool IgnoreSelectionChanges { get; set; }

    #endregion

    #region Event handlers

    /// <summary>
    /// Added selections mark their node selected and removed ones clear it. A reset clears every
    /// node, replace and move are ignored, and controls without a listed node are skipped.
    /// </summary>
    private void OnDesignerSelectionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      switch (e.Action)
      {
        case NotifyCollectionChangedAction.Add:
          foreach (ControlSelectionViewModel selection in e.NewItems)
          {
            TabOrderItemViewModel tabOrderItem = FindItem(selection.TargetViewModel);
            if (tabOrderItem != null)
              tabOrderItem.IsSelected = true;
          }
          break;
        case NotifyCollectionChangedAction.Remove:
          foreach (ControlSelectionViewModel selection in e.OldItems)
          {
            TabOrderItemViewModel tabOrderItem = FindItem(selection.TargetViewModel);
            if (tabOrderItem != null)
              tabOrderItem.IsSelected = false;
          }
          break;
        case NotifyCollectionChangedAction.Reset:
          foreach (TabOrderItemViewModel tabOrderItem in Items)
            tabOrderItem.IsSelected = false;
          break;
        case NotifyCollectionChangedAction.Replace:
        case NotifyCollectionChangedAction.Move:
          break;
      }
    }

    #endregion
    #region Public methods

    /// <summary>
    /// Judged against the parent of the first selected control; with nothing selected the answer is
    /// false. An index equal to Items.Count means dropping at the end.
    /// </summary>
    public bool CanDragTo(int index)
    {
      if (Designer.Selections.Count == 0)
        return false;

      ControlViewModelBase controlParent = ((ControlViewModelBase)Designer.Selections[0].TargetViewModel).Parent;

      // Can always swap within the parent
      if ((index < Items.Count) && (Items[index].Control.Parent == controlParent))
        return true;

      // If dropping to a control below source index need to make sure 
      // source control is pushed so we can drop between targets
      // source control cannot have children
      // target is not index 0 and parents must match
      if (index > 0)
      {
        ControlViewModelBase firstTargetControl = Items[index - 1].Control;
        if (firstTargetControl.Children.Count > 0)
          return false;

        // Now try to push the source to below the target
        ControlViewModelBase control = firstTargetControl;
        // Climbs from the item above while each step is the last child of its parent; reaching the
        // selection's parent means the drop lands right after a whole sibling subtree. Example: P
        // has A and B, and B has B1 and B2. At the index after B2 the walk goes from B2 (last of
        // B) to B (last of P), whose parent is P, so the result is true.
        while (control.Parent != null)
        {
          int count = control.Parent.Children.Count - 1;
          if (control.Parent.Children.IndexOf((ControlViewModel) control) != count)
            break;

          if (control.Parent == controlParent)
            return true;

          control = control.Parent;
        }
      }

      return false;
    }

    public void ReSequence()
    {
      // Makes z-orders strictly increasing in list order without lowering any value: each item
      // takes the larger of its own value and the running counter, so 3, 1, 5 become 3, 4, 5.
      int maxZOrder = 0;
      foreach (TabOrderItemViewModel tabOrderItem in Items)
      {
        maxZOrder = Math.Max(maxZOrder, tabOrderItem.Control.ZOrder);
        tabOrderItem.Control.ZOrder = maxZOrder++;
      }
    }

    #endregion

    #region Internal methods

    internal void LoadItems()
    {
      // The flag is raised only around Clear, so code reading IgnoreSelectionChanges sees true
      // while the list empties; the rebuild then starts at position 0 from the root.
      IgnoreSelectionChanges = true;

      Items.Clear();

      IgnoreSelectionChanges = false;

      int index = 0;
      AddItem(RootItem, ref index);
    }

    private TabOrderItemViewModel FindItem(ControlViewModelBase control)
    {
      foreach (TabOrderItemViewModel item in Items)
      {
        if (item.Control == control)
          return item;
      }
      return null;
    }

    internal void AddItem(TabOrderItemViewModel item, ref int index)
    {
      // The root is not listed, but its children are walked. The index advances after each insert,
      // so descendants follow their node directly in depth-first order. An index of -1 is resolved
      // once from the tree, and a node already selected in the designer starts selected.
      if (item.Parent != null) // Don't insert the root item
      {
        if (Designer.FindSelection(item.Control) != null)
          item.IsSelected = true;

        if (index == -1)
          index = CalculateIndex(item);

        Items.Insert(index, item);
        ++index;
      }
     
      foreach (TabOrderItemViewModel childItem in item.Children)
        AddItem(childItem, ref index);
    }

    internal void RemoveItem(TabOrderItemViewModel item)
    {
      // Descendants leave the list first; removing a node that is not listed does nothing.
      foreach (TabOrderItemViewModel childItem in item.Children)
        RemoveItem(childItem);

      Items.Remove(item);
    }

    internal void ChangeTabOrder(TabOrderItemViewModel parentTabOrderItemViewModel, int oldIndex, int newIndex)
    {
      CreateUndoForTabOrderChange(parentTabOrderItemViewModel, oldIndex, newIndex);

      // Selected field IDs are captured before the swap and looked up again afterwards with
      // FindControl; IDs no longer found are not reselected.
      List<int> selections =
        (from selection in Designer.Selections select
           selection.TargetViewModel.Field.ID).ToList();

      // The swap applies to the form's screen children or to an IControlCanvas field's children;
      // any other parent leaves the order unchanged.
      FormViewModel formViewModel = parentTabOrderItemViewModel.Control as FormViewModel;
      if (formViewModel != null)
        formViewModel.Screen.Children.SwapZOrder(oldIndex, newIndex);
      else
      {
        ControlViewModel parentControlViewModel = parentTabOrderItemViewModel.Control as ControlViewModel;
        if (parentControlViewModel != null)
        {
          var canvasParentField = parentControlViewModel.Field as Fields.IControlCanvas;
          if (canvasParentField != null)
              canvasParentField.Children.SwapZOrder(oldIndex, newIndex);
        }
      }

      ReSequence();

      foreach (int sid in selections)
      {
        ControlViewModel controlVM = ((ControlViewModelBase) Designer.Form).FindControl(sid);
        if (controlVM != null)
          Designer.AddSelection(controlVM, true);
      }

      Designer.UndoManager.Commit("Tab Order");
    }

    private void CreateUndoForTabOrderChange(TabOrderItemViewModel parentTabOrderItemViewModel, 
      int oldChildIndex, int newChildIndex)
    {
      // Undo and redo both call ChangeTabOrder with the indexes reversed; swapping two positions
      // is its own inverse.
      Undoable undoable =
        new Undoable(() =>
        {
          ChangeTabOrder(parentTabOrderItemViewModel, newChildIndex, oldChildIndex);
          return true;
        },
        () =>
        {
          ChangeTabOrder(parentTabOrderItemViewModel, newChildIndex, oldChildIndex);
          return true;
        }, "", false);

      Designer.UndoManager.Add(undoable);
    }

    private int CalculateIndex(TabOrderItemViewModel item)
    {
      int index = 0;
      CalculateIndex(RootItem, item, ref index);
      return index;
    }

    /// <summary>
    /// Counts nodes before item in depth-first order, skipping the root. Example: a root with A
    /// (child A1) and B gives B the position 2. An item not in the tree gets the total count, which
    /// places it last.
    /// </summary>
    private bool CalculateIndex(TabOrderItemViewModel parent, TabOrderItemViewModel item, ref int index)
    {
      if (parent == item)
        return true;

      if (parent != RootItem)
        ++index;

      foreach (TabOrderItemViewModel childItem in parent.Children)
      {
        if (CalculateIndex(childItem, item, ref index))
          return true;
      }
      return false;
    }

    #endregion
  }
}
