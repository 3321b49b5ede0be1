/*
 * Selection marker for a single designer control. It exposes the selection view model under its
 * concrete type and finds the target's parent element through the ControlDesigner that the
 * designer returns for the targeted view model.
 */
using System.Windows;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
  public class ControlSelectionControl : SingleSelectionControl
  {
    public ControlSelectionViewModel SelectionViewModel => (ControlSelectionViewModel) base.SelectionViewModel;

    public ControlViewModel TargetViewModel => SelectionViewModel.TargetViewModel;

    #region Constructors

    public ControlSelectionControl(ControlSelectionViewModel selection) : base(selection)
    {
    }

    #endregion

    #region Overridden methods
    internal override void UpdateTargetParent()
    {
      ControlDesigner controlDesigner = SelectionViewModel.Designer.GetControlDesigner(SelectionViewModel.TargetViewModel);
      TargetParent = controlDesigner.GetParent(TargetControl);
    }
    #endregion
  }
}
