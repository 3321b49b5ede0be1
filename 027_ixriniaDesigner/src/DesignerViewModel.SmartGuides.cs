/*
 * Computes alignment guides for the control being dragged or resized in the designer, and applies
 * the nearest ones to its proposed bounds. Guides come from the parent's edges and gutter, from
 * visible sibling controls, from even spacing between siblings, and from ruler guides.
 * SnapToSmartGuides first gathers guides at the configured sensitivity and keeps the nearest per
 * axis. It then snaps the rectangle and rebuilds the guide list at the final position. The same
 * partial class also handles selection notifications, field references picked from the canvas,
 * reparenting, and tab order changes, recording undo steps for the last two.
 */
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.WpfControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Orientation = System.Windows.Controls.Orientation;

namespace ixrinia.Designer
{
    public partial class DesignerViewModel : ViewModelBase, IDesignerViewModel
    {
        /// <summary>
        /// Raises change notifications for the three selection-related properties together, so
        /// bindings on the selected instance, its image and the selection list refresh in one step.
        /// </summary>
        private void TriggerSelectionEvents()
        {
            OnPropertyChanged("SelectedInstance");
            OnPropertyChanged("SelectedInstanceImage");
            OnPropertyChanged("Selections");
        }

        /// <summary>
        /// Walks from the given control up through every Parent until null, so each ancestor's
        /// designer is told as well. Each designer receives its own control, not the one originally
        /// selected.
        /// </summary>
        private void NotifyControlSelected(ControlViewModelBase controlViewModel)
        {
            // Controls whose GetControlDesigner result is null are skipped by the null-conditional
            // call, but the walk still continues to their parents.
            for (var i = controlViewModel; i != null; i = i.Parent)
            {
                GetControlDesigner(i)?.OnControlSelected(i);
            }
        }

        /// <summary>
        /// Unlike selection, deselection is reported only to the designer of the control itself;
        /// ancestors are not notified.
        /// </summary>
        private void NotifyControlDeselected(ControlViewModelBase controlViewModel)
        {
            var i = controlViewModel;
            GetControlDesigner(i)?.OnControlDeselected(i);
        }

        /// <summary>
        /// Writes a field reference to the control into the property grid's selected property. The
        /// finally block returns the designer to SelectingControls on every path, including the
        /// early returns.
        /// </summary>
        public void PickControl(ControlViewModelBase controlViewModel)
        {
            try
            {
                // With no selected property there is nowhere to write the reference, so nothing is
                // picked, but the mode is still reset.
                if (PropertyGrid.SelectedProperty == null)
                {
                    return;
                }

                if (controlViewModel is ControlViewModel ctrl)
                {
                    var field = ctrl.Field;

                    // A missing field, or one flagged IsAdded that has no name, cannot be
                    // referenced, so the property is left unchanged.
                    if (field is null || (field.IsAdded && string.IsNullOrEmpty(field.Name)))
                    {
                        return;
                    }

                    // A named field is referenced by its name passed through AddQuotes with a
                    // double-quote character. An unnamed field is referenced by its 1-based host
                    // position: HostRow 2 and HostColumn 0 give "3,1", so the value becomes
                    // "=Field(3,1)".
                    var fieldRef = !string.IsNullOrEmpty(field.Name) ? field.Name.AddQuotes('\"') : $"{field.HostRow + 1},{field.HostColumn + 1}";
                    PropertyGrid.SelectedProperty.Value = "=Field(" + fieldRef + ")";
                }
            }
            finally
            {
                Mode = DesignerMode.SelectingControls;
            }
        }

        /// <summary>
        /// Moves a control under a different parent, doing nothing unless both ends exist and
        /// newParent is not reported as a descendant by control.IsAncestorOf.
        /// </summary>
        public void ChangeParent(ControlViewModel control, ControlViewModelBase newParent)
        {
            if (newParent is null || control?.Field is null || control.Parent is null || control.IsAncestorOf(newParent))
            {
                return;
            }

            try
            {
                // Selection change handling is suppressed while the children collections are
                // edited and is restored in finally, even if the move throws.
                IgnoreSelectionChanges = true;
                var oldParentChildren = control.Parent.Children as ChildControlCollection;
                var newParentChildren = newParent.Children as ChildControlCollection;
                // newParentField stays null when the new parent is not a ControlViewModel, such as
                // the form itself. The undo entry is created before the collections change.
                var newParentField = (newParent as ControlViewModel)?.Field;
                CreateUndoForParentChange(control.Field, newParentField);
                ChildControlCollection.ChangeParent(oldParentChildren, newParentChildren, control);
            }
            finally
            {
                IgnoreSelectionChanges = false;
            }
        }
        
        /// <summary>
        /// Moves a child from oldChildIndex to newChildIndex in its parent's children and commits
        /// one "Tab Order" undo step. Only oldChildIndex is range-checked here.
        /// </summary>
        public void ChangeTabOrder(ControlViewModelBase parent, int oldChildIndex, int newChildIndex)
        {
            if (oldChildIndex < 0 || oldChildIndex >= parent.Children.Count)
            {
                return;
            }

            // The field is null when the parent is not a ControlViewModel. The undo record is
            // created before the move and committed after it.
            var field = (parent as ControlViewModel)?.Field;
            CreateUndoForTabOrderChange(field, oldChildIndex, newChildIndex);
            // Collections implementing IMove reorder in place. Otherwise the child is removed and
            // reinserted, so newChildIndex counts positions after removal: [A,B,C] moved from 0 to
            // 2 gives [B,C,A].
            if (parent.Children is IMove cc)
            {
                cc.Move(oldChildIndex, newChildIndex);
            }
            else
            {
                var cvm = parent.Children[oldChildIndex];
                parent.Children.Remove(cvm);
                parent.Children.Insert(newChildIndex, cvm);
            }
            UndoManager.Commit("Tab Order");
        }

        /// <summary>
        /// Uses the control's current bounds and a sensitivity of 1, so only guides that already
        /// line up within less than one unit are reported.
        /// </summary>
        public List<SmartGuide> CalculateSmartGuides(ControlViewModelBase control)
        {
            var targetRect = new Rect(control.Left, control.Top, control.ActualSize.Width, control.ActualSize.Height);
            return CalculateSmartGuides(control, targetRect, 1);
        }

        /// <summary>
        /// Builds three lists: alignment guides against parent edges, gutter and siblings;
        /// even-spacing guides; and ruler guides. Alignment guides are pruned so that one line per
        /// edge survives. The lists are then filtered by the SnapTo* switches. A guide matches when
        /// its distance is strictly less than snapSensitivity.
        /// </summary>
        private List<SmartGuide> CalculateSmartGuides(ControlViewModelBase targetControl, Rect targetRect, double snapSensitivity)
        {
            var smartGuides = new List<SmartGuide>();
            var smartGuidesB = new List<SmartGuide>();
            var rulerSmartGuides = new List<SmartGuide>();
            var designer = GetControlDesigner(targetControl);
            // The designer supplies the control's own candidate guides, each with an Edge, a Type
            // and a SnapTo value. Every later comparison starts from these.
            var controlSmartGuides = designer.GetSmartGuides(targetControl, targetRect);
            Rect alignRect;
            // For a control placed directly on the form, the alignment area is the form's full
            // size, shifted by the negative client margin. Coordinates then share the client
            // area's origin, so the margin edges can lie at negative values. Other controls align
            // to their parent's actual size from (0,0).
            if (targetControl.Parent is FormViewModel)
            {
                alignRect = new Rect(-Form.ClientMargin.Left, -Form.ClientMargin.Top, Form.ActualSize.Width, Form.ActualSize.Height);
            }
            else
            {
                var parentControl = designer.GetParent(targetControl.Control);
                alignRect = new Rect(0, 0, parentControl.ActualWidth, parentControl.ActualHeight);
            }

            // Only Left, Right, Top and Bottom candidates can match a parent edge; Center,
            // Baseline and other edges skip the loop body through the default branch. Example:
            // with sensitivity 5, a Left candidate at 3 matches alignRect.Left 0 and produces a
            // ParentEdge guide at 0.
            foreach (var srcGuide in controlSmartGuides)
            {
                double destValue = double.MinValue;
                switch (srcGuide.Edge)
                {
                    case SmartGuideEdge.Left:
                        destValue = alignRect.Left;
                        break;

                    case SmartGuideEdge.Right:
                        destValue = alignRect.Right;
                        break;

                    case SmartGuideEdge.Top:
                        destValue = alignRect.Top;
                        break;

                    case SmartGuideEdge.Bottom:
                        destValue = alignRect.Bottom;
                        break;

                    default:
                        continue;
                }

                if (Math.Abs(srcGuide.SnapTo - destValue) < snapSensitivity)
                {
                    var smartGuide = new SmartGuide(SmartGuideType.ParentEdge, srcGuide.Edge, destValue)
                    {
                        TargetRect = targetRect,
                        AlignRect = alignRect
                    };

                    smartGuides.Add(smartGuide);
                }
            }

            // same as above, but for the gutter
            Rect gutterRect;
            if (targetControl.Parent is FormViewModel)
            {
                // The form gutter is the form area inset by FormGutter on each side, with width
                // and height clamped at zero. Example: form width 400, client margin left 10,
                // gutter 8 on both sides gives Left -2, width 384 and Right 382.
                gutterRect = new Rect(DesignerSettings.FormGutter.Left - Form.ClientMargin.Left, DesignerSettings.FormGutter.Top - Form.ClientMargin.Top, Math.Max(0, Form.ActualSize.Width - DesignerSettings.FormGutter.Left - DesignerSettings.FormGutter.Right), Math.Max(0, Form.ActualSize.Height - DesignerSettings.FormGutter.Top - DesignerSettings.FormGutter.Bottom));
            }
            else
            {
                gutterRect = new Rect(DesignerSettings.ControlGutter.Left, DesignerSettings.ControlGutter.Top, Math.Max(0, alignRect.Width - DesignerSettings.ControlGutter.Left - DesignerSettings.ControlGutter.Right), Math.Max(0, alignRect.Height - DesignerSettings.ControlGutter.Top - DesignerSettings.ControlGutter.Bottom));
            }

            // Gutters two units wide or high, or smaller, produce no gutter guides.
            if (gutterRect.Width > 2 && gutterRect.Height > 2)
            {
                foreach (var srcGuide in controlSmartGuides)
                {
                    double destValue = double.MinValue;
                    switch (srcGuide.Edge)
                    {
                        case SmartGuideEdge.Left:
                            destValue = gutterRect.Left;
                            break;

                        case SmartGuideEdge.Right:
                            destValue = gutterRect.Right;
                            break;

                        case SmartGuideEdge.Top:
                            destValue = gutterRect.Top;
                            break;

                        case SmartGuideEdge.Bottom:
                            destValue = gutterRect.Bottom;
                            break;

                        default:
                            continue;
                    }

                    if (Math.Abs(srcGuide.SnapTo - destValue) < snapSensitivity)
                    {
                        var smartGuide = new SmartGuide(SmartGuideType.ParentGutter, srcGuide.Edge, destValue)
                        {
                            TargetRect = targetRect,
                            AlignRect = gutterRect
                        };
                        smartGuides.Add(smartGuide);
                    }
                }
            }

            // Sibling candidates must share the target's parent, be visible, and not use Fixed
            // sizing. The target itself and any currently selected control are also excluded.
            foreach (var controlViewModel in Form.ControlViewModels)
            {
                if (controlViewModel == targetControl || controlViewModel.Parent != targetControl.Parent || controlViewModel.Visible == Visibility.Collapsed || ObjectMetaInfoRegistry.Get(controlViewModel.Field).ControlSizing == ControlSizingMode.Fixed)
                {
                    continue;
                }

                var selected = false;
                foreach (var s in Selections)
                {
                    if (controlViewModel == s.TargetViewModel)
                    {
                        selected = true;
                        break;
                    }
                }

                if (selected)
                {
                    continue;
                }
                
                designer = GetControlDesigner(controlViewModel);
                var siblingRect = new Rect(controlViewModel.Left, controlViewModel.Top, controlViewModel.ActualSize.Width, controlViewModel.ActualSize.Height);
                var sibling = designer.GetSmartGuides(controlViewModel, siblingRect);
                // A sibling guide matches only when its Type and Edge are the same as a
                // candidate's and its SnapTo lies within the sensitivity. The new guide snaps to
                // the sibling's value, not the target's.
                foreach (var srcGuide in controlSmartGuides)
                {
                    foreach (var siblingGuide in sibling)
                    {
                        if (srcGuide.Type != siblingGuide.Type || srcGuide.Edge != siblingGuide.Edge ||
                            Math.Abs(siblingGuide.SnapTo - srcGuide.SnapTo) >= snapSensitivity)
                        {
                            continue;
                        }

                        var smartGuide = new SmartGuide(siblingGuide.Type, siblingGuide.Edge, siblingGuide.SnapTo)
                        {
                            TargetRect = targetRect,
                            AlignRect = siblingRect
                        };

                        // Coord1 to Coord4 span from the target's far end to the sibling's far end
                        // along the guide line. For vertical lines (Left, Right, Center) they are
                        // top and bottom values; for Top, Bottom and Baseline they are left and
                        // right values. The order flips depending on which rectangle comes first.
                        switch (smartGuide.Edge)
                        {
                            case SmartGuideEdge.Left:
                            case SmartGuideEdge.Right:
                            case SmartGuideEdge.Center:
                                if (siblingRect.Top < targetRect.Top)
                                {
                                    smartGuide.Coord1 = targetRect.Bottom;
                                    smartGuide.Coord2 = targetRect.Top;
                                    smartGuide.Coord3 = siblingRect.Bottom;
                                    smartGuide.Coord4 = siblingRect.Top;
                                }
                                else
                                {
                                    smartGuide.Coord1 = targetRect.Top;
                                    smartGuide.Coord2 = targetRect.Bottom;
                                    smartGuide.Coord3 = siblingRect.Top;
                                    smartGuide.Coord4 = siblingRect.Bottom;
                                }

                                break;

                            case SmartGuideEdge.Top:
                            case SmartGuideEdge.Bottom:
                            case SmartGuideEdge.Baseline:
                                if (siblingRect.Left < targetRect.Left)
                                {
                                    smartGuide.Coord1 = targetRect.Right;
                                    smartGuide.Coord2 = targetRect.Left;
                                    smartGuide.Coord3 = siblingRect.Right;
                                    smartGuide.Coord4 = siblingRect.Left;
                                }
                                else
                                {
                                    smartGuide.Coord1 = targetRect.Left;
                                    smartGuide.Coord2 = targetRect.Right;
                                    smartGuide.Coord3 = siblingRect.Left;
                                    smartGuide.Coord4 = siblingRect.Right;
                                }

                                break;
                        }

                        smartGuides.Add(smartGuide);
                    }
                }
            }

            var snapHorz = false;
            var snapVert = false;

            // Pairs alignment guides that share an edge. A guide whose Edge is set to Unknown
            // takes no further part and is dropped by the final filter, which has no Unknown case.
            // After guideA loses, the Unknown check skips the rest of its inner loop.
            smartGuides.Sort();
            foreach (var guideA in smartGuides)
            {
                foreach (var guideB in smartGuides)
                {
                    if (guideA == guideB || guideA.Edge != guideB.Edge || guideA.Edge == SmartGuideEdge.Unknown)
                    {
                        continue;
                    }

                    // When two guides on one edge point at different lines, the one nearer to the
                    // target's matching coordinate is kept. Center compares against the horizontal
                    // middle and Baseline against the vertical middle. On a tie takeA is false, so
                    // guideA is discarded.
                    if (guideA.SnapTo != guideB.SnapTo)
                    {
                        var takeA = false;
                        switch (guideA.Edge)
                        {
                            case SmartGuideEdge.Left:
                                takeA = Math.Abs(guideA.SnapTo - targetRect.Left) < Math.Abs(guideB.SnapTo - targetRect.Left);
                                break;

                            case SmartGuideEdge.Right:
                                takeA = Math.Abs(guideA.SnapTo - targetRect.Right) < Math.Abs(guideB.SnapTo - targetRect.Right);
                                break;

                            case SmartGuideEdge.Center:
                                takeA = Math.Abs(guideA.SnapTo - (targetRect.Left + targetRect.Width / 2)) < Math.Abs(guideB.SnapTo - (targetRect.Left + targetRect.Width / 2));
                                break;

                            case SmartGuideEdge.Top:
                                takeA = Math.Abs(guideA.SnapTo - targetRect.Top) < Math.Abs(guideB.SnapTo - targetRect.Top);
                                break;

                            case SmartGuideEdge.Bottom:
                                takeA = Math.Abs(guideA.SnapTo - targetRect.Bottom) < Math.Abs(guideB.SnapTo - targetRect.Bottom);
                                break;

                            case SmartGuideEdge.Baseline:
                                takeA = Math.Abs(guideA.SnapTo - (targetRect.Top + targetRect.Height / 2)) < Math.Abs(guideB.SnapTo - (targetRect.Top + targetRect.Height / 2));
                                break;
                        }

                        if (takeA)
                        {
                            guideB.Edge = SmartGuideEdge.Unknown;
                        }
                        else
                        {
                            guideA.Edge = SmartGuideEdge.Unknown;
                        }
                    }
                    else
                    {
                        // Two guides on the same line come from two aligned siblings. Instead of
                        // duplicating the line, the code checks whether the target would continue
                        // their gap. Guides that repeat the spacing go into the even-spacing list.
                        switch (guideA.Edge)
                        {
                            case SmartGuideEdge.Left:
                            case SmartGuideEdge.Right:
                            case SmartGuideEdge.Center:
                                {
                                    double spacing;
                                    SmartGuide evenSpacing;
                                    // Both siblings above the target: spacing is the gap from A's
                                    // bottom to B's top. Example: A spans 0–20 and B spans 30–50,
                                    // giving spacing 10. A target top of 60 then matches, and the
                                    // coordinates 59, 51, 29 and 21 mark both gaps inset by one.
                                    if (guideA.AlignRect.Top < targetRect.Top)
                                    {
                                        // evensly spaced above
                                        if (guideB.AlignRect.Top < targetRect.Top)
                                        {
                                            guideA.Edge = SmartGuideEdge.Unknown;

                                            spacing = guideB.AlignRect.Top -
                                                    guideA.AlignRect.Bottom;
                                            if (Math.Abs(guideB.AlignRect.Bottom + spacing - targetRect.Top) < snapSensitivity)
                                            {
                                                evenSpacing = new SmartGuide(SmartGuideType.EvenSpacing, SmartGuideEdge.Top, guideB.AlignRect.Bottom + spacing)
                                                {
                                                    Coord1 = guideB.AlignRect.Bottom + spacing - 1,
                                                    Coord2 = guideB.AlignRect.Bottom + 1,
                                                    Coord3 = guideB.AlignRect.Top - 1,
                                                    Coord4 = guideA.AlignRect.Bottom + 1
                                                };
                                                smartGuidesB.Add(evenSpacing);
                                                snapHorz = true;
                                            }
                                        }
                                    }

                                    // evenly space below
                                    if (guideA.AlignRect.Bottom > targetRect.Bottom && guideB.AlignRect.Bottom > targetRect.Bottom)
                                    {
                                        guideB.Edge = SmartGuideEdge.Unknown;

                                        spacing = guideB.AlignRect.Top - guideA.AlignRect.Bottom;
                                        if (Math.Abs(guideA.AlignRect.Top - spacing - targetRect.Bottom) < snapSensitivity)
                                        {
                                            evenSpacing = new SmartGuide(SmartGuideType.EvenSpacing, SmartGuideEdge.Bottom, guideA.AlignRect.Top - spacing)
                                            {
                                                Coord1 = guideA.AlignRect.Top - spacing + 1,
                                                Coord2 = guideA.AlignRect.Top - 1,
                                                Coord3 = guideA.AlignRect.Bottom + 1,
                                                Coord4 = guideB.AlignRect.Top - 1
                                            };
                                            smartGuidesB.Add(evenSpacing);
                                            snapHorz = true;
                                        }
                                    }
                                }

                                break;

                            case SmartGuideEdge.Top:
                            case SmartGuideEdge.Bottom:
                            case SmartGuideEdge.Baseline:
                                {
                                    double spacing;
                                    SmartGuide evenSpacing;
                                    // Same rule as the vertical-line case, rotated: siblings to
                                    // the left project their gap rightward from B's right edge.
                                    // Siblings to the right project it leftward from A's left
                                    // edge. A match sets snapVert instead of snapHorz.
                                    if (guideA.AlignRect.Left < targetRect.Left)
                                    {
                                        // evenly spaced to the left
                                        if (guideB.AlignRect.Left < targetRect.Left)
                                        {
                                            guideA.Edge = SmartGuideEdge.Unknown;

                                            spacing = guideB.AlignRect.Left - guideA.AlignRect.Right;
                                            if (Math.Abs(guideB.AlignRect.Right + spacing - targetRect.Left) < snapSensitivity)
                                            {
                                                evenSpacing = new SmartGuide(SmartGuideType.EvenSpacing, SmartGuideEdge.Left, guideB.AlignRect.Right + spacing)
                                                {
                                                    Coord1 = guideB.AlignRect.Right + spacing - 1,
                                                    Coord2 = guideB.AlignRect.Right + 1,
                                                    Coord3 = guideB.AlignRect.Left - 1,
                                                    Coord4 = guideA.AlignRect.Right + 1
                                                };
                                                smartGuidesB.Add(evenSpacing);
                                                snapVert = true;
                                            }
                                        }
                                    }

                                    // evenly spaced to the right
                                    if (guideA.AlignRect.Right > targetRect.Right && guideB.AlignRect.Right > targetRect.Right)
                                    {
                                        guideB.Edge = SmartGuideEdge.Unknown;

                                        spacing = guideB.AlignRect.Left - guideA.AlignRect.Right;
                                        if (Math.Abs(guideA.AlignRect.Left - spacing - targetRect.Right) < snapSensitivity)
                                        {
                                            evenSpacing = new SmartGuide(SmartGuideType.EvenSpacing, SmartGuideEdge.Right, guideA.AlignRect.Left - spacing)
                                            {
                                                Coord1 = guideA.AlignRect.Left - spacing + 1,
                                                Coord2 = guideA.AlignRect.Left - 1,
                                                Coord3 = guideA.AlignRect.Right + 1,
                                                Coord4 = guideB.AlignRect.Left - 1
                                            };
                                            smartGuidesB.Add(evenSpacing);
                                            snapVert = true;
                                        }
                                    }
                                }

                                break;
                        }
                    }
                }
            }

            // Second pass: centres the target between one sibling before it and one after it on
            // the same line. Each axis is skipped once the previous pass, or an earlier match
            // here, has already found even spacing on it.
            foreach (var guideA in smartGuides)
            {
                foreach (var guideB in smartGuides)
                {
                    if (guideA == guideB || guideA.Edge != guideB.Edge)
                    {
                        continue;
                    }

                    switch (guideA.Edge)
                    {
                        case SmartGuideEdge.Left:
                        case SmartGuideEdge.Right:
                        case SmartGuideEdge.Center:

                            if (snapHorz)
                            {
                                break;
                            }

                            if (guideA.AlignRect.Top < targetRect.Top && guideB.AlignRect.Bottom > targetRect.Bottom)
                            {
                                // The free space left after the target is halved and truncated
                                // toward zero by the int cast. Example: A's bottom at 20, B's top
                                // at 100 and target height 40 give spacing 20, so a target top
                                // near 40 matches. Coordinates 40, 21, 80 and 99 mark both gaps.
                                var spacing = (int)((guideB.AlignRect.Top - guideA.AlignRect.Bottom - targetRect.Height) / 2);
                                if (Math.Abs(guideA.AlignRect.Bottom + spacing - targetRect.Top) >= snapSensitivity)
                                {
                                    break;
                                }

                                var evenSpacing = new SmartGuide(SmartGuideType.EvenSpacing, SmartGuideEdge.Top, guideA.AlignRect.Bottom + spacing)
                                {
                                    Coord1 = guideA.AlignRect.Bottom + spacing,
                                    Coord2 = guideA.AlignRect.Bottom + 1,
                                    Coord3 = guideB.AlignRect.Top - spacing,
                                    Coord4 = guideB.AlignRect.Top - 1
                                };
                                smartGuidesB.Add(evenSpacing);
                                snapHorz = true;
                            }

                            break;

                        case SmartGuideEdge.Top:
                        case SmartGuideEdge.Bottom:
                        case SmartGuideEdge.Baseline:

                            if (snapVert)
                            {
                                break;
                            }

                            if (guideA.AlignRect.Left < targetRect.Left && guideB.AlignRect.Right > targetRect.Right)
                            {
                                var spacing = (int)((guideB.AlignRect.Left - guideA.AlignRect.Right - targetRect.Width) / 2);
                                if (Math.Abs(guideA.AlignRect.Right + spacing - targetRect.Left) >= snapSensitivity)
                                {
                                    break;
                                }

                                var evenSpacing = new SmartGuide(SmartGuideType.EvenSpacing, SmartGuideEdge.Left, guideA.AlignRect.Right + spacing)
                                {
                                    Coord1 = guideA.AlignRect.Right + spacing,
                                    Coord2 = guideA.AlignRect.Right + 1,
                                    Coord3 = guideB.AlignRect.Left - spacing,
                                    Coord4 = guideB.AlignRect.Left - 1
                                };
                                smartGuidesB.Add(evenSpacing);
                                snapVert = true;
                            }

                            break;
                    }
                }
            }

            // Vertical ruler guides are compared with the target's left and right sides; all other
            // orientations are compared with its top and bottom. These guides carry no TargetRect,
            // AlignRect or Coord values.
            foreach (var cvmGuide in RulerGuides)
            {
                if (cvmGuide.Orientation == Orientation.Vertical)
                {
                    if (Math.Abs(targetRect.Left - cvmGuide.Coord) < snapSensitivity)
                    {
                        var smartGuide = new SmartGuide(SmartGuideType.Ruler, SmartGuideEdge.Left, cvmGuide.Coord);
                        rulerSmartGuides.Add(smartGuide);
                    }

                    if (Math.Abs(targetRect.Right - cvmGuide.Coord) < snapSensitivity)
                    {
                        var smartGuide = new SmartGuide(SmartGuideType.Ruler, SmartGuideEdge.Right, cvmGuide.Coord);
                        rulerSmartGuides.Add(smartGuide);
                    }
                }
                else
                {
                    if (Math.Abs(targetRect.Top - cvmGuide.Coord) < snapSensitivity)
                    {
                        var smartGuide = new SmartGuide(SmartGuideType.Ruler, SmartGuideEdge.Top, cvmGuide.Coord);
                        rulerSmartGuides.Add(smartGuide);
                    }

                    if (Math.Abs(targetRect.Bottom - cvmGuide.Coord) < snapSensitivity)
                    {
                        var smartGuide = new SmartGuide(SmartGuideType.Ruler, SmartGuideEdge.Bottom, cvmGuide.Coord);
                        rulerSmartGuides.Add(smartGuide);
                    }
                }
            }

            // Keeps only the kinds the user has enabled. The result lists alignment guides first,
            // then even-spacing guides, then ruler guides. Unknown edges fall through the switch
            // and are dropped.
            var guides = new List<SmartGuide>();
            foreach (var g in smartGuides)
            {
                switch (g.Edge)
                {
                    case SmartGuideEdge.Left:
                    case SmartGuideEdge.Right:
                    case SmartGuideEdge.Top:
                    case SmartGuideEdge.Bottom:
                        if (SnapToEdges)
                        {
                            guides.Add(g);
                        }

                        break;

                    case SmartGuideEdge.Center:
                        if (SnapToCenter)
                        {
                            guides.Add(g);
                        }

                        break;

                    case SmartGuideEdge.Baseline:
                        if (SnapToBaseline)
                        {
                            guides.Add(g);
                        }

                        break;
                }
            }

            if (SnapToEvenSpacing)
            {
                guides.AddRange(smartGuidesB);
            }

            if (SnapToRulerGuides)
            {
                guides.AddRange(rulerSmartGuides);
            }

            return guides;
        }

        /// <summary>
        /// Returns the rectangle moved onto the nearest guides, and stores the guides for the final
        /// position in SmartGuides.
        /// </summary>
        public Rect SnapToSmartGuides(ControlViewModelBase control, SelectionMode mode, Rect rect)
        {
            var sgs = CalculateSmartGuides(control, rect, DesignerSettings.SnapSensitivity);
            // Each guide is tried against its own copy of the unsnapped rect and the snapped
            // result is discarded. Only what the call leaves on the guide, such as the SnapChange
            // values read below, carries over.
            foreach (var guide in sgs)
            {
                var rect2 = new Rect(rect.TopLeft, rect.Size);
                SnapToSmartGuide(control, guide, mode, rect2);
            }

            SmartGuide closestH = null;
            SmartGuide closestV = null;
            int count;
            // Repeats until a full pass removes nothing. The list is walked from the end, so
            // removing the current item or a later closest guide does not shift indexes still to
            // be visited. closestH and closestV persist across passes.
            do
            {
                count = sgs.Count;
                for (var i = sgs.Count - 1; i >= 0; --i)
                {
                    var sg = sgs[i];
                    // A guide whose SnapChange is NaN cannot be applied and is removed.
                    if (double.IsNaN(sg.SnapChange))
                    {
                        sgs.Remove(sg);
                        continue;
                    }
                    else if (sg.SnapChange == 0 &&
                        ((mode.IsSizingLeft && sg.Edge == SmartGuideEdge.Right) ||
                         (mode.IsSizingRight && sg.Edge == SmartGuideEdge.Left) ||
                         (mode.IsSizingTop && sg.Edge == SmartGuideEdge.Bottom) ||
                         (mode.IsSizingBottom && sg.Edge == SmartGuideEdge.Top)))
                    {
                        continue;
                    }


                    // Left, Right and Center guides compete as one axis; every other edge competes
                    // as the other. SnapChange values are compared as stored, with no absolute
                    // value taken. With values 2 and 5 on one axis, the 5 is removed. Equal values
                    // keep both guides.
                    if (sg.Edge == SmartGuideEdge.Left || sg.Edge == SmartGuideEdge.Right || sg.Edge == SmartGuideEdge.Center)
                    {
                        if (closestH != null)
                        {
                            if (sg.SnapChange > closestH.SnapChange)
                            {
                                sgs.Remove(sg);
                                continue;
                            }
                            else if (sg.SnapChange < closestH.SnapChange)
                            {
                                sgs.Remove(closestH);
                            }
                        }

                        closestH = sg;
                    }
                    else
                    {
                        if (closestV != null)
                        {
                            if (sg.SnapChange > closestV.SnapChange)
                            {
                                sgs.Remove(sg);
                                continue;
                            }
                            else if (sg.SnapChange < closestV.SnapChange)
                            {
                                sgs.Remove(closestV);
                            }
                        }

                        closestV = sg;
                    }
                }
            }
            while (sgs.Count != count);

            // Surviving guides are applied in list order, each one to the rectangle already
            // adjusted by the guides before it.
            var orig = new Rect(rect.Left, rect.Top, rect.Width, rect.Height);
            foreach (var guide in sgs)
            {
                rect = SnapToSmartGuide(control, guide, mode, rect);
            }

            // When snapping moved or resized the rectangle, the guides are recomputed at
            // sensitivity 1. The stored list then shows only lines the final position actually
            // touches. Otherwise the pruned list is kept.
            if (!rect.Equals(orig))
            {
                sgs = CalculateSmartGuides(control, rect, 1);
            }

            SmartGuides = sgs;
            return rect;
        }
    }
}
