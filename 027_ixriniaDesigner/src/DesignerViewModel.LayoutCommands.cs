using System;
using System.Collections.Generic;
using ixrinia.ApplicationContext;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;


namespace ixrinia.Designer
{
    /*
     * Object that provides the capabilities behind the look-in designer.
     */
    public partial class DesignerViewModel : ViewModelBase, IDesignerViewModel
    {
        /**
         * Align the selections centered over each other.
         */
        public void DoAlignCenter() 
        {
            // The variable right holds the smallest Left and left holds the largest right edge, so
            // together they span the whole selection. Locked controls count toward this span but
            // are not moved.
            double right = Double.MaxValue;
            double left = Double.MinValue;

            foreach (ControlSelectionViewModel selection in this.Selections)
            {
                ControlViewModel controlViewModel = selection.TargetViewModel;
                right = Math.Min(right, controlViewModel.Left);
                left = Math.Max(left, (controlViewModel.Left + controlViewModel.ActualSize.Width));
            }

            // Both roundings use Math.Round's default round-half-to-even. Example: a span of
            // 10..115 gives a half-width of 52.5, which rounds to 52, so the center is 62. A
            // control of width 25 then gets round(49.5) = 50.
            double center = Math.Round(right + Math.Round((left - right) / 2.0));

            foreach (ControlSelectionViewModel selection in this.Selections)
            {
                ControlViewModel controlViewModel = selection.TargetViewModel;

                if (!controlViewModel.IsLocked)
                {
                    double newLeft = Math.Round(center - (controlViewModel.ActualSize.Width / 2.0));
                    CreateUndoForPropertyChange(controlViewModel.Field, "Left", controlViewModel.Left, newLeft);
                    controlViewModel.Left = newLeft;
                }
            }

            // Commit is reached even when every control is locked and nothing moved.
            UndoManager.Commit("Align Center");
        }
        /**
        * Align the right edges of the selections with the rightmost selection.
        */
        public bool CanAlignRight
        {
            get 
            { 
                return AreSelectionsMoveable(2); 
            }
        }
        /// <summary>
        /// The reference is the control with the largest right edge, the first in selection order
        /// on ties. It never moves. Every other unlocked control gets Left = reference right edge -
        /// own width, unrounded. Example: with a reference at Left 100 and width 50, a control of
        /// width 30 moves to Left 120.
        /// </summary>
        public void DoAlignRight() 
        {
            ControlViewModelBase controlViewModel1 = null;

            foreach (ControlSelectionViewModel selection in this.Selections)
            {
                ControlViewModel controlViewModel2 = selection.TargetViewModel;

                if (controlViewModel1 == null)
                {
                    controlViewModel1 = controlViewModel2;
                    continue;
                }
                else if ((controlViewModel2.Left + controlViewModel2.ActualSize.Width) > (controlViewModel1.Left + controlViewModel1.ActualSize.Width))
                {
                    controlViewModel1 = controlViewModel2;
                }
            }

            // This is null only when Selections is empty, and returning here skips Commit.
            if (controlViewModel1 == null)
            {
                return;
            }

            foreach (ControlSelectionViewModel selection in this.Selections)
            {
                ControlViewModel controlViewModel2 = selection.TargetViewModel;

                if ((controlViewModel2 != controlViewModel1) && !controlViewModel2.IsLocked)
                {
                    double newLeft = controlViewModel1.Left + controlViewModel1.ActualSize.Width - controlViewModel2.ActualSize.Width;
                    CreateUndoForPropertyChange(controlViewModel2.Field, "Left", controlViewModel2.Left, newLeft);
                    controlViewModel2.Left = newLeft;
                }
            }

            UndoManager.Commit("Align Right");
        }
        /*
         * Align the selection tops with the top of the topmost selection.
         */
        public bool CanAlignTop
        {
            get 
            { 
                return AreSelectionsMoveable(2); 
            }
        }
        /// <summary>
        /// The reference is the topmost control, the first in selection order on ties. Every other
        /// unlocked control takes its Top.
        /// </summary>
        public void DoAlignTop()
        {
            ControlViewModelBase controlViewModel1 = null;

            foreach (ControlSelectionViewModel selection in this.Selections)
            {
                ControlViewModel controlViewModel2 = selection.TargetViewModel;

                if (controlViewModel1 == null)
                {
                    controlViewModel1 = controlViewModel2;
                    continue;
                }
                else if (controlViewModel2.Top < controlViewModel1.Top)
                {
                    controlViewModel1 = controlViewModel2;
                }
            }

            if (controlViewModel1 == null)
            {
                return;
            }

            foreach (ControlSelectionViewModel selection in this.Selections)
            {
                ControlViewModel controlViewModel2 = selection.TargetViewModel;

                if ((controlViewModel2 != controlViewModel1) && !controlViewModel2.IsLocked)
                {
                    CreateUndoForPropertyChange(controlViewModel2.Field, "Top", controlViewModel2.Top, controlViewModel1.Top);
                    controlViewModel2.Top = controlViewModel1.Top;
                }
            }

            UndoManager.Commit("Align Top");
        }
        /**
        * Align the selections middle centered over each other.
        */
        public bool CanAlignMiddle
        {
            get 
            { 
                return AreSelectionsMoveable(2); 
            }
        }
        public void DoAlignMiddle()
        {
            double top = double.MaxValue;
            double bottom = double.MinValue;

            foreach (ControlSelectionViewModel selection in this.Selections)
            {
                ControlViewModel controlViewModel = selection.TargetViewModel;
                top = Math.Min(top, controlViewModel.Top);
                bottom = Math.Max(bottom, (controlViewModel.Top + controlViewModel.Height));
            }

            // Uses the same rounding scheme as DoAlignCenter, applied to Top and Height.
            double center = Math.Round(top + Math.Round((bottom - top) / 2.0));

            foreach (ControlSelectionViewModel selection in this.Selections)
            {
                ControlViewModel controlViewModel = selection.TargetViewModel;

                if (!controlViewModel.IsLocked)
                {
                    double newTop = Math.Round(center - (controlViewModel.Height / 2.0));
                    CreateUndoForPropertyChange(controlViewModel.Field, "Top", controlViewModel.Top, newTop);
                    controlViewModel.Top = newTop;
                }
            }

            UndoManager.Commit("Align Middle");
        }
        /**
        * Align the selections bottom with the bottom of the lowest selection
        */
        public bool CanAlignBottom
        {
            get 
            { 
                return AreSelectionsMoveable(2); 
            }
        }
        /// <summary>
        /// The reference is the control with the lowest bottom edge. Heights use Height rather than
        /// ActualSize.
        /// </summary>
        public void DoAlignBottom()
        {
            ControlViewModelBase controlViewModel1 = null;

            foreach (ControlSelectionViewModel selection in this.Selections)
            {
                ControlViewModel controlViewModel2 = selection.TargetViewModel;

                if (controlViewModel1 == null)
                {
                    controlViewModel1 = controlViewModel2;
                    continue;
                }
                else if ((controlViewModel2.Top + controlViewModel2.Height) > (controlViewModel1.Top + controlViewModel1.Height))
                {
                    controlViewModel1 = controlViewModel2;
                }
            }

            if (controlViewModel1 == null)
            {
                return;
            }

            foreach (ControlSelectionViewModel selection in this.Selections)
            {
                ControlViewModel controlViewModel2 = selection.TargetViewModel;

                if ((controlViewModel2 != controlViewModel1) && !controlViewModel2.IsLocked)
                {
                    double newTop = controlViewModel1.Top + controlViewModel1.Height - controlViewModel2.Height;
                    CreateUndoForPropertyChange(controlViewModel2.Field, "Top", controlViewModel2.Top, newTop);
                    controlViewModel2.Top = newTop;
                }
            }

            UndoManager.Commit("Align Bottom");
        }
        public bool CanSizeSameWidth
        {
            get
            {
                return AreSelectionsSizeable(2);
            }
        }
        /// <summary>
        /// The reference width comes from the topmost selection, the first on ties, not from the
        /// widest one. The undo entry records ActualSize.Width as the old value, while Width is
        /// what gets set.
        /// </summary>
        public void DoSizeSameWidth()
        {
            ControlViewModelBase controlViewModel1 = null;

            foreach (ControlSelectionViewModel selection in this.Selections)
            {
                ControlViewModel controlViewModel2 = selection.TargetViewModel;

                if (controlViewModel1 == null)
                {
                    controlViewModel1 = controlViewModel2;
                    continue;
                }
                else if (controlViewModel2.Top < controlViewModel1.Top)
                {
                    controlViewModel1 = controlViewModel2;
                }
            }

            if (controlViewModel1 == null)
            {
                return;
            }

            foreach (ControlSelectionViewModel selection in this.Selections)
            {
                ControlViewModel controlViewModel2 = selection.TargetViewModel;

                if ((controlViewModel2 != controlViewModel1) && !controlViewModel2.IsLocked)
                {
                    CreateUndoForPropertyChange(controlViewModel2.Field, "Width", controlViewModel2.ActualSize.Width, controlViewModel1.ActualSize.Width);
                    controlViewModel2.Width = controlViewModel1.ActualSize.Width;
                }
            }

            UndoManager.Commit("Size Same Width");
        }
        public bool CanSizeSameHeight
        {
            get 
            {
                return AreSelectionsSizeable(2);
            }
        }
        /// <summary>
        /// The reference is the leftmost selection, and its Height is copied rather than
        /// ActualSize.Height.
        /// </summary>
        public void DoSizeSameHeight()
        {
            ControlViewModelBase controlViewModel1 = null;

            foreach (ControlSelectionViewModel selection in this.Selections)
            {
                ControlViewModel controlViewModel2 = selection.TargetViewModel;

                if (controlViewModel1 == null)
                {
                    controlViewModel1 = controlViewModel2;
                    continue;
                }
                else if (controlViewModel2.Left < controlViewModel1.Left)
                {
                    controlViewModel1 = controlViewModel2;
                }
            }

            if (controlViewModel1 == null)
            {
                return;
            }

            foreach (ControlSelectionViewModel selection in this.Selections)
            {
                ControlViewModel controlViewModel2 = selection.TargetViewModel;

                if ((controlViewModel2 != controlViewModel1) && !controlViewModel2.IsLocked)
                {
                    CreateUndoForPropertyChange(controlViewModel2.Field, "Height", controlViewModel2.Height, controlViewModel1.Height);
                    controlViewModel2.Height = controlViewModel1.Height;
                }
            }

            UndoManager.Commit("Size Same Height");
        }
        public bool CanSizeSameBoth
        {
            get 
            {
                return AreSelectionsSizeable(2);
            }
        }
        /// <summary>
        /// The reference is the top-left selection: the smallest Top, then the smallest Left among
        /// equal Tops. Both undo entries are recorded before either size changes, and both values
        /// come from ActualSize.
        /// </summary>
        public void DoSizeSameBoth()
        {
            ControlViewModelBase controlViewModel1 = null;

            foreach (ControlSelectionViewModel selection in this.Selections)
            {
                ControlViewModel controlViewModel2 = selection.TargetViewModel;

                if (controlViewModel1 == null)
                {
                    controlViewModel1 = controlViewModel2;
                    continue;
                }
                else if (controlViewModel2.Top < controlViewModel1.Top)
                {
                    controlViewModel1 = controlViewModel2;
                }
                else if ((controlViewModel2.Top == controlViewModel1.Top) && (controlViewModel2.Left < controlViewModel1.Left))
                {
                    controlViewModel1 = controlViewModel2;
                }
            }

            if (controlViewModel1 == null)
            {
                return;
            }

            foreach (ControlSelectionViewModel selection in this.Selections)
            {
                ControlViewModel controlViewModel2 = selection.TargetViewModel;

                if ((controlViewModel2 != controlViewModel1) && !controlViewModel2.IsLocked)
                {
                    CreateUndoForPropertyChange(controlViewModel2.Field, "Width", controlViewModel2.ActualSize.Width, controlViewModel1.ActualSize.Width);
                    CreateUndoForPropertyChange(controlViewModel2.Field, "Height", controlViewModel2.ActualSize.Height, controlViewModel1.ActualSize.Height);
                    controlViewModel2.Width = controlViewModel1.ActualSize.Width;
                    controlViewModel2.Height = controlViewModel1.ActualSize.Height;
                }
            }

            UndoManager.Commit("Size Same");
        }
        /**
        * Equalize the horizontal spacing between selections.
        */
        public bool CanHorizontalSpacingMakeEqual
        {
            get 
            { 
                // Three is the minimum. With two controls there is one gap, and the result equals
                // the current gap. With one control, selections.Count - 1 would be zero.
                return AreSelectionsMoveable(3); 
            }
        }
        public void DoHorizontalSpacingMakeEqual()
        {
            List<ControlSelectionViewModel> selections = GetSelectionsSortedHorizontally();

            double right = double.MaxValue;
            double left = double.MinValue;
            double width = 0;

            foreach (ControlSelectionViewModel selection in selections)
            {
                ControlViewModel controlViewModel = selection.TargetViewModel;
                right = Math.Min(right, controlViewModel.Left);
                left = Math.Max(left, (controlViewModel.Left + controlViewModel.ActualSize.Width));
                width += controlViewModel.ActualSize.Width;
            }

            // The spacing is the free space inside the selection's overall extent, divided among
            // the Count - 1 gaps. Example: Left/width of 0/10, 30/10 and 100/20 give an extent of
            // 0..120 and a total width of 40. The spacing is (120 - 0 - 40) / 2 = 40, so the
            // controls land at 0, 50 and 100.
            double spacing = (left - right - width) / (selections.Count - 1);
            double newLeft = double.NaN;

            // The first unlocked control in sorted order is the anchor and never moves. Locked
            // controls still count toward the extent and the total width, but they are neither
            // moved nor used as the anchor for the next control.
            foreach (ControlSelectionViewModel selection in selections)
            {
                ControlViewModel controlViewModel = selection.TargetViewModel;

                if (!controlViewModel.IsLocked)
                {
                    if (!Double.IsNaN(newLeft))
                    {
                        double newValue = Math.Round(newLeft + spacing);
                        CreateUndoForPropertyChange(controlViewModel.Field, "Left", controlViewModel.Left, newValue);
                        controlViewModel.Left = newValue;
                    }

                    // This is taken after any move, so each gap is measured from the repositioned
                    // predecessor.
                    newLeft = controlViewModel.Left + controlViewModel.ActualSize.Width;
                }
            }

            UndoManager.Commit("Equal Horizontal Spacing");
        }
        /**
        * Increase the horizontal spacing between selections.
        */
        public bool CanHorizontalSpacingIncrease
        {
            get 
            { 
                return AreSelectionsMoveable(2); 
            }
        }
        /// <summary>
        /// Each gap between neighbouring unlocked controls grows by exactly one. The increment
        /// rises by one per control because the predecessor has already been shifted. Example: with
        /// gaps of 5 and 8, the second control moves right by 1 and the third by 2, leaving gaps of
        /// 6 and 9.
        /// </summary>
        public void DoHorizontalSpacingIncrease()
        {
            List<ControlSelectionViewModel> selections = GetSelectionsSortedHorizontally();
            ControlViewModelBase controlViewModel1 = null;
            int spacingIncrease = 1;

            foreach (ControlSelectionViewModel selection in selections)
            {
                ControlViewModel controlViewModel2 = selection.TargetViewModel;

                if (!controlViewModel2.IsLocked)
                {
                    if (controlViewModel1 != null)
                    {
                        double spacing = controlViewModel2.Left - (controlViewModel1.Left + controlViewModel1.ActualSize.Width);
                        double newLeft = Math.Round(controlViewModel1.Left + controlViewModel1.ActualSize.Width + spacing + spacingIncrease);
                        CreateUndoForPropertyChange(controlViewModel2.Field, "Left", controlViewModel2.Left, newLeft);
                        controlViewModel2.Left = newLeft;
                        spacingIncrease++;
                    }

                    controlViewModel1 = controlViewModel2;
                }
            }

            UndoManager.Commit("Increase Horizontal Spacing");
        }
        /**
        * Decrease the horizontal spacing between selections.
        */
        public bool CanHorizontalSpacingDecrease
        {
            get 
            { 
                return AreSelectionsMoveable(2); 
            }
        }
        /// <summary>
        /// This mirrors the increase. The second control moves left by 1 and the third by 2, so
        /// gaps of 5 and 8 become 4 and 7.
        /// </summary>
        public void DoHorizontalSpacingDecrease()
        {
            List<ControlSelectionViewModel> selections = GetSelectionsSortedHorizontally();
            ControlViewModelBase controlViewModel1 = null;
            int spacingDecrease = 1;

            foreach (ControlSelectionViewModel selection in selections)
            {
                ControlViewModel controlViewModel2 = selection.TargetViewModel;

                if (!controlViewModel2.IsLocked)
                {
                    if (controlViewModel1 != null)
                    {
                        double spacing = controlViewModel2.Left - (controlViewModel1.Left + controlViewModel1.ActualSize.Width);
                        // The clamp means a gap never ends below zero. A gap that already touches
                        // or overlaps is set to exactly zero, so the two controls touch.
                        spacing = Math.Max(0, spacing - spacingDecrease);
                        double newLeft = controlViewModel1.Left + controlViewModel1.ActualSize.Width + spacing;
                        CreateUndoForPropertyChange(controlViewModel2.Field, "Left", controlViewModel2.Left, newLeft);
                        controlViewModel2.Left = newLeft;
                        spacingDecrease++;
                    }

                    controlViewModel1 = controlViewModel2;
                }
            }

            UndoManager.Commit("Decrease Horizontal Spacing");
        }
        /**
        * Remove the horizontal spacing between selections.
        */
        public bool CanHorizontalSpacingRemove
        {
            get 
            { 
                return AreSelectionsMoveable(2); 
            }
        }
        /// <summary>
        /// Each unlocked control is butted against the updated right edge of the previous unlocked
        /// control, so the row closes up from the leftmost unlocked control. Locked controls are
        /// skipped and are never used as the left neighbour.
        /// </summary>
        public void DoHorizontalSpacingRemove()
        {
            List<ControlSelectionViewModel> selections = GetSelectionsSortedHorizontally();
            ControlViewModelBase controlViewModel1 = null;

            foreach (ControlSelectionViewModel selection in selections)
            {
                ControlViewModel controlViewModel2 = selection.TargetViewModel;

                if (!controlViewModel2.IsLocked)
                {
                    if (controlViewModel1 != null)
                    {
                        double newLeft = controlViewModel1.Left + controlViewModel1.ActualSize.Width;
                        CreateUndoForPropertyChange(controlViewModel2.Field, "Left", controlViewModel2.Left, newLeft);
                        controlViewModel2.Left = newLeft;
                    }

                    controlViewModel1 = controlViewModel2;
                }
            }

            UndoManager.Commit("Remove Horizontal Spacing");
        }
        /**
        * Equalize the vertical spacing between selections.
        */
        public bool CanVerticalSpacingMakeEqual
        {
            get 
            { 
                return AreSelectionsMoveable(3); 
            }
        }
        public void DoVerticalSpacingMakeEqual()
        {
            List<ControlSelectionViewModel> selections = GetSelectionsSortedVertically();

            // The top comes from selections[0], which the vertical sort makes the smallest Top. An
            // empty list would throw here, so this relies on CanVerticalSpacingMakeEqual requiring
            // three selections. Heights use Height rather than ActualSize.Height.
            double top = selections[0].TargetViewModel.Top;
            double bottom = top;
            double height = 0;

            foreach (ControlSelectionViewModel selection in selections)
            {
                ControlViewModel controlViewModel = selection.TargetViewModel;
                bottom = Math.Max(bottom, (controlViewModel.Top + controlViewModel.Height));
                height += controlViewModel.Height;
            }

            double spacing = (bottom - top - height) / (selections.Count - 1);
            double newTop = double.NaN;

            foreach (ControlSelectionViewModel selection in selections)
            {
                ControlViewModel controlViewModel = selection.TargetViewModel;

                if (!controlViewModel.IsLocked)
                {
                    if (!Double.IsNaN(newTop))
                    {
                        double newValue = Math.Round(newTop + spacing);
                        CreateUndoForPropertyChange(controlViewModel.Field, "Top", controlViewModel.Top, newValue);
                        controlViewModel.Top = newValue;
                    }

                    newTop = controlViewModel.Top + controlViewModel.Height;
                }
            }

            UndoManager.Commit("Equal Vertical Spacing");
        }
        /**
        * Increase the vertical spacing between selections.
        */
        public bool CanVerticalSpacingIncrease
        {
            get 
            { 
                return AreSelectionsMoveable(2); 
            }
        }
        /// <summary>
        /// Same scheme as the horizontal increase, but the result is not rounded.
        /// </summary>
        public void DoVerticalSpacingIncrease()
        {
            List<ControlSelectionViewModel> selections = GetSelectionsSortedVertically();
            ControlViewModelBase controlViewModel1 = null;
            int spacingIncrease = 1;

            foreach (ControlSelectionViewModel selection in selections)
            {
                ControlViewModel controlViewModel2 = selection.TargetViewModel;

                if (!controlViewModel2.IsLocked)
                {
                    if (controlViewModel1 != null)
                    {
                        double spacing = controlViewModel2.Top - (controlViewModel1.Top + controlViewModel1.Height);
                        double newTop = controlViewModel1.Top + controlViewModel1.Height + spacing + spacingIncrease;
                        CreateUndoForPropertyChange(controlViewModel2.Field, "Top", controlViewModel2.Top, newTop);
                        controlViewModel2.Top = newTop;
                        spacingIncrease++;
                    }

                    controlViewModel1 = controlViewModel2;
                }
            }

            UndoManager.Commit("Increase Vertical Spacing");
        }
        /**
        * Decrease the vertical spacing between selections.
        */
        public bool CanVerticalSpacingDecrease
        {
            get 
            {
                return AreSelectionsMoveable(2);
            }
        }
        /// <summary>
        /// Same scheme as the horizontal decrease, with the same clamp at zero.
        /// </summary>
        public void DoVerticalSpacingDecrease()
        {
            List<ControlSelectionViewModel> selections = GetSelectionsSortedVertically();
            ControlViewModelBase controlViewModel1 = null;
            int spacingDecrease = 1;

            foreach (ControlSelectionViewModel selection in selections)
            {
                ControlViewModel controlViewModel2 = selection.TargetViewModel;

                if (!controlViewModel2.IsLocked)
                {
                    if (controlViewModel1 != null)
                    {
                        double spacing = controlViewModel2.Top - (controlViewModel1.Top + controlViewModel1.Height);
                        spacing = Math.Max(0, spacing - spacingDecrease);
                        double newTop = controlViewModel1.Top + controlViewModel1.Height + spacing;
                        CreateUndoForPropertyChange(controlViewModel2.Field, "Top", controlViewModel2.Top, newTop);
                        controlViewModel2.Top = newTop;
                        spacingDecrease++;
                    }

                    controlViewModel1 = controlViewModel2;
                }
            }

            UndoManager.Commit("Decrease Vertical Spacing");
        }
        /**
        * Remove the vertical spacing between selections.
        */
        public bool CanVerticalSpacingRemove
        {
            get 
            { 
                return AreSelectionsMoveable(2); 
            }
        }
        /// <summary>
        /// Same scheme as the horizontal removal, using Height as the extent.
        /// </summary>
        public void DoVerticalSpacingRemove()
        {
            List<ControlSelectionViewModel> selections = GetSelectionsSortedVertically();
            ControlViewModelBase controlViewModel1 = null;

            foreach (ControlSelectionViewModel selection in selections)
            {
                ControlViewModel controlViewModel2 = selection.TargetViewModel;

                if (!controlViewModel2.IsLocked)
                {
                    if (controlViewModel1 != null)
                    {
                        double newTop = controlViewModel1.Top + controlViewModel1.Height;
                        CreateUndoForPropertyChange(controlViewModel2.Field, "Top", controlViewModel2.Top, newTop);
                        controlViewModel2.Top = newTop;
                    }

                    controlViewModel1 = controlViewModel2;
                }
            }

            UndoManager.Commit("Remove Vertical Spacing");
        }
        /**
        * Center the selections horizontally within their container.
        */
        public bool CanCenterHorizontally
        {
            get 
            { 
                return AreSelectionsMoveable(1);
            }
        }
        /// <summary>
        /// Each unlocked control is centred in its own parent's ActualSize width, independently of
        /// the other selections. The result is not rounded: a parent of 101 and a control of 20
        /// give Left 40.5.
        /// </summary>
        public void DoCenterHorizontally()
        {
            foreach (ControlSelectionViewModel selection in Selections)
            {
                ControlViewModel controlViewModel = selection.TargetViewModel;

                if (!controlViewModel.IsLocked)
                {
                    double newLeft = (controlViewModel.Parent.ActualSize.Width / 2.0) - (controlViewModel.ActualSize.Width / 2.0);
                    CreateUndoForPropertyChange(controlViewModel.Field, "Left", controlViewModel.Left, newLeft);
                    controlViewModel.Left = newLeft;
                }
            }

            UndoManager.Commit("Center Horizontally");
        }
        /**
        * Center the selections vertically within their container.
        */
        public bool CanCenterVertically
        {
            get 
            { 
                return AreSelectionsMoveable(1);
            }
        }

        /// <summary>
        /// Uses Parent.Height and Height rather than ActualSize, and the result is not rounded.
        /// </summary>
        public void DoCenterVertically()
        {
            foreach (ControlSelectionViewModel selection in Selections)
            {
                ControlViewModel controlViewModel = selection.TargetViewModel;

                if (!controlViewModel.IsLocked)
                {
                    double newTop = (controlViewModel.Parent.Height / 2.0) - (controlViewModel.Height / 2.0);
                    CreateUndoForPropertyChange(controlViewModel.Field, "Top", controlViewModel.Top, newTop);
                    controlViewModel.Top = newTop;
                }
            }

            UndoManager.Commit("Center Vertically");
        }

        /// <summary>
        /// Requires at least count selections and consults CanMove of the first selection only.
        /// Each command handles locked controls itself.
        /// </summary>
        private bool AreSelectionsMoveable(int count)
        {
            if (this.Selections.Count < count)
            {
                return false;
            }

            if (!this.Selections[0].CanMove)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Requires at least count selections and consults CanSize of the first selection only.
        /// </summary>
        private bool AreSelectionsSizeable(int count)
        {
            if (this.Selections.Count < count)
            {
                return false;
            }

            if (!this.Selections[0].CanSize)
            {
                return false;
            }

            return true;
        }

        private List<ControlSelectionViewModel> GetSelectionsSortedHorizontally()
        {
            // Sorting a copy leaves Selections in its own order. List.Sort is unstable, so
            // controls with an equal Left come back in no guaranteed order, and that order decides
            // which of them anchors or moves.
            List<ControlSelectionViewModel> selections = new List<ControlSelectionViewModel>(this.Selections);

            selections.Sort((s1, s2) =>
            {
                ControlViewModel controlViewModel1 = s1.TargetViewModel;
                ControlViewModel controlViewModel2 = s2.TargetViewModel;

                if (controlViewModel1.Left < controlViewModel2.Left)
                {
                    return -1;
                }
                else if (controlViewModel1.Left > controlViewModel2.Left)
                {
                    return 1;
                }

                return 0;
            });

            return selections;
        }
        private List<ControlSelectionViewModel> GetSelectionsSortedVertically()
        {
            List<ControlSelectionViewModel> selections = new List<ControlSelectionViewModel>(this.Selections);

            selections.Sort((s1, s2) =>
            {
                ControlViewModel controlViewModel1 = s1.TargetViewModel;
                ControlViewModel controlViewModel2 = s2.TargetViewModel;

                if (controlViewModel1.Top < controlViewModel2.Top)
                {
                    return -1;
                }
                else if (controlViewModel1.Top > controlViewModel2.Top)
                {
                    return 1;
                }

                return 0;
            });

            return selections;
        }
        /// <summary>
        /// One control precedes another when it lies wholly above it. If their vertical ranges
        /// overlap, it precedes when it lies wholly to the left. Controls that overlap both ways
        /// compare equal, and touching edges count as overlap because the tests use strict
        /// less-than.
        /// </summary>
        private List<ControlSelectionViewModel> GetSelectionsSortedByLayout()
        {
            List<ControlSelectionViewModel> selections = new List<ControlSelectionViewModel>(this.Selections);

            selections.Sort((s1, s2) =>
            {
                ControlViewModel controlViewModel1 = s1.TargetViewModel;
                ControlViewModel controlViewModel2 = s2.TargetViewModel;
                if ((controlViewModel1.Top + controlViewModel1.ActualSize.Height) < controlViewModel2.Top)
                {
                    return -1;
                }
                else if ((controlViewModel2.Top + controlViewModel2.ActualSize.Height) < controlViewModel1.Top)
                {
                    return 1;
                }

                if ((controlViewModel1.Left + controlViewModel1.ActualSize.Width) < controlViewModel2.Left)
                {
                    return -1;
                }
                else if ((controlViewModel2.Left + controlViewModel2.ActualSize.Width) < controlViewModel1.Left)
                {
                    return 1;
                }

                return 0;
            });

            return selections;
        }

        public bool CanConvertControl
        {
            get
            {
                if (this.Selections.Count == 0)
                {
                    return false;
                }

                // This mirrors the guards in ChangeControlType: every selection must be an added
                // field of a changeable type. The container check is not repeated here because it
                // depends on the target type.
                foreach (ControlSelectionViewModel selection in this.Selections)
                {
                    if (!selection.Field.IsAdded)
                    {
                        return false;
                    }

                    if (!ControlTypeHelper.CanChange(selection.Field.Type))
                    {
                        return false;
                    }
                }

                return true;
            }
        }
        /// <summary>
        /// Each field is converted independently. An exception from ChangeControlType, including
        /// its own guard exceptions, is traced and the remaining fields still convert. One Commit
        /// covers every conversion that succeeded. The wait cursor is disposed when the using block
        /// ends, even if Commit throws.
        /// </summary>
        public void DoConvertControl(ControlType newControlType)
        {
            using (new WaitCursor())
            {
                List<IField> fields = new List<IField>();

                // get the fields first, t0 prevent enumeration errors
                foreach (ControlSelectionViewModel selection in this.Selections)
                {
                    fields.Add(selection.Field);
                }

                foreach (IField field in fields)
                {
                    try
                    {
                        ChangeControlType((Field)field, newControlType);
                    }
                    catch (Exception ex)
                    {
                        DebugSingleton.Trace(ex.Message);
                    }
                }

                UndoManager.Commit("Convert Control");
            }
        }

        /// <summary>
        /// Replaces oldField with a field of newControlType at the same index on the same screen,
        /// keeping its position and size. A field already of that type returns before any change or
        /// undo entry. Throws for host controls and for types ControlTypeHelper will not change. A
        /// container type can only become another container type.
        /// </summary>
        private void ChangeControlType(Field oldField, ControlType newControlType) 
        {
            Screen screen = oldField.Screen;

            if (oldField.Type == newControlType)
            {
                return;
            }

            if (!oldField.IsAdded)
            {
                throw new Exception("Cannot change host controls");
            }

            if (!ControlTypeHelper.CanChange(oldField.Type))
            {
                throw new Exception("Current control type cannot be changed");
            }

            ObjectMetaInfo oldInfo = ObjectMetaInfoRegistry.Get(oldField.Type);
            ObjectMetaInfo newInfo = ObjectMetaInfoRegistry.Get(newControlType);

            if (oldInfo.IsControlContainer && !newInfo.IsControlContainer)
            {
                throw new Exception("Cannot change to a non-container control type");
            }

            // Geometry is captured before the property loop resets anything on oldField. It is
            // reapplied to newField after that field is created.
            int left = oldField.Left;
            int top = oldField.Top;
            int width = oldField.Width;
            int height = oldField.Height;
            string mappedProperty = null;
            string mappedPropertyValue = String.Empty;

            // For every property the new type lacks, Text and Caption are mapped onto each other
            // when the new type has the counterpart, and the property is reset on oldField. The
            // two branches cannot both produce a mapping: each needs the new type to have the
            // property the other needs it to lack. The (String) cast requires the value to be a
            // string or null.
            foreach (PropertyMetaInfo info in oldInfo.Properties)
            {
                string propertyName = info.Name;

                PropertyMetaInfo newPropertyInfo = newInfo.Properties.Find(propertyName);

                if (newPropertyInfo == null)
                {
                    if (propertyName == "Text")
                    {
                        newPropertyInfo = newInfo.Properties.Find("Caption");

                        if (newPropertyInfo != null)
                        {
                            mappedProperty = "Caption";
                            mappedPropertyValue = (String) info.GetValue(oldField);
                        }
                    }
                    else if (propertyName == "Caption")
                    {
                        newPropertyInfo = newInfo.Properties.Find("Text");

                        if (newPropertyInfo != null)
                        {
                            mappedProperty = "Text";
                            mappedPropertyValue = (String)info.GetValue(oldField);
                        }
                    }

                    // Reset failures are swallowed so that one property which cannot be reset does
                    // not abort the whole conversion.
                    try
                    {
                        if (oldField.HasPropertyValue((ushort)info.PropertyCode))
                        {
                            oldField.ResetPropertyValue((ushort)info.PropertyCode);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
           
            // The new host field starts as a copy of the old one, so its host attributes carry
            // over. Only Class and Type are switched to the new control type.
            HostField hostField = new HostField(oldField.HostField.Screen);
            hostField.Copy(oldField.HostField, true);

            hostField.Class = ControlTypeHelper.ToFieldClass(newControlType);
            hostField.Type = ControlTypeHelper.ToFieldType(newControlType);

            Field newField = screen.FieldFactory.CreateFieldByType(screen, hostField);
            // The index is carried over so that ReplaceField puts the new field in the old field's
            // slot.
            newField.HostField.Index = oldField.Index;

            newField.Left = left;
            newField.Top = top;
            newField.Width = width;
            newField.Height = height;

            if (mappedProperty != null)
            {
                ObjectMetaInfo.SetProperty(newField, mappedProperty, mappedPropertyValue);
            }

            // The old view model is looked up before ReplaceField, while oldField is still on the
            // screen. When OnControlDeleted returns true, this method neither removes the
            // selection nor records a remove undo.
            ControlViewModel oldControlViewModel = this.Form.FindControl(oldField);

            if (!GetControlDesigner(oldControlViewModel).OnControlDeleted(oldControlViewModel))
            {
                ControlSelectionViewModel selection = FindSelection(oldControlViewModel);

                if (selection != null)
                {
                    RemoveSelection(selection);
                }

                // only create undo for original control type
                CreateUndoForRemoveControl(oldControlViewModel.Field);
            }

            screen.ReplaceField(oldField.Index, newField);

            // FindControl may return null for the new field. In that case no add undo is recorded
            // and nothing is selected.
            ControlViewModel newControlViewModel = this.Form.FindControl(newField);

            if (newControlViewModel != null)
            {
                // only create undo for new control type
                CreateUndoForAddControl(newControlViewModel.Field);
                AddSelection(newControlViewModel, true);
            }
        }
        public bool CanOrderToFront
        {
            get 
            { 
                if (!AreSelectionsMoveable(1))
                {
                    return false;
                }

                // With a single selection already at the front, the command is disabled. With
                // several selections it stays enabled even if they are already frontmost.
                if ((Selections.Count == 1) && IsAtFront(Selections[0].TargetViewModel))
                {
                    return false;
                }

                return true;
            }
        }
        /// <summary>
        /// Selected controls are removed from the parent's child list and appended in the order
        /// GetSelectedControlsSortedByZOrder returns them. They end up above all unselected
        /// siblings while keeping that relative order. The parent is taken from the first
        /// selection.
        /// </summary>
        public void DoOrderToFront()
        {
            List<ControlViewModel> selectedControls = GetSelectedControlsSortedByZOrder();
            List<ControlViewModel> childControls = GetChildControlsSortedByZOrder(Selections[0].TargetViewModel.Parent);

            foreach (ControlViewModel controlViewModel in selectedControls)
            {
                childControls.Remove(controlViewModel);
                childControls.Add(controlViewModel);
            }

            ResequenceZOrder(childControls);
            UndoManager.Commit("Order to Front");
        }
        public bool CanOrderToBack
        {
            get 
            { 
                if (!AreSelectionsMoveable(1))
                {
                    return false;
                }

                // With a single selection already at the back, the command is disabled. With
                // several selections it stays enabled.
                if ((Selections.Count == 1) && IsAtBack(Selections[0].TargetViewModel))
                {
                    return false;
                }

                return true;
            }
        }
    }
}
