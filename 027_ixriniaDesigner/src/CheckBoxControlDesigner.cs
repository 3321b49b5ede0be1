/*
 * Gives the designer behaviour for a LookCheckBox-backed control. In-place editing targets the
 * caption text block. The smart guides add a text-baseline guide to the edge and centre guides
 * inherited from the base designer.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
    public class CheckBoxControlDesigner : ControlDesigner
    {
        public CheckBoxControlDesigner(DesignerViewModel designer)
            : base(designer)
        {
        }

        public override InPlaceEditing GetInPlaceEditing(ControlViewModelBase controlViewModel)
        {
            // The cast assumes the view model's control is a LookCheckBox; any other control type
            // throws InvalidCastException here.
            var checkBox = (LookCheckBox)controlViewModel.Control;
            return new InPlaceEditing("Caption", checkBox.TextBlockElement);
        }

        public override List<SmartGuide> GetSmartGuides(ControlViewModelBase controlViewModel, Rect rect)
        {
            var smartGuides = base.GetSmartGuides(controlViewModel, rect);
            var lookCheckBox = (LookCheckBox)controlViewModel.Control;
            LookTextBlock lookTextBlock = lookCheckBox.TextBlockElement;
            // With no text block, only the base edge and centre guides are returned.
            if (lookTextBlock != null)
            {
                // The baseline offset is measured inside the text block, then translated into
                // check box coordinates so it can be added to rect.Top; e.g. an offset of 12 in a
                // text block placed 3 below the box top gives a guide at rect.Top + 15.
                Point lookTextBasePoint = new Point(0, lookTextBlock.GetBaselineOffset());
                lookTextBasePoint = lookTextBlock.TranslatePoint(lookTextBasePoint, lookCheckBox);
                smartGuides.Add(new SmartGuide(SmartGuideType.Alignment, SmartGuideEdge.Baseline, rect.Top + lookTextBasePoint.Y));
            }
            return smartGuides;
        }
    }
}
