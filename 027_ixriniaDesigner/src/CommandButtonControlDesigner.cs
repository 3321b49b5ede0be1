/*
 * Gives the designer behaviour for a LookPushButton-backed control. Its caption text block is the
 * in-place editing target, and an extra baseline smart guide computed from that text block is
 * appended to the base guides.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
    public class CommandButtonControlDesigner : ControlDesigner
    {
        public CommandButtonControlDesigner(DesignerViewModel designer)
            : base(designer)
        {
        }

        public override InPlaceEditing GetInPlaceEditing(ControlViewModelBase controlViewModel)
        {
            // Editing binds the "Caption" property to the button's text block element.
            var commandButton = (LookPushButton)controlViewModel.Control;
            return new InPlaceEditing("Caption", commandButton.TextBlockElement);
        }

        public override List<SmartGuide> GetSmartGuides(ControlViewModelBase controlViewModel, Rect rect)
        {
            var smartGuides = base.GetSmartGuides(controlViewModel, rect);
            var lookCommandButton = (LookPushButton)controlViewModel.Control;
            var lookTextBlock = lookCommandButton.TextBlockElement;
            // The baseline point is converted from text-block to button coordinates, so adding its
            // Y to rect.Top puts the guide in the same space as rect.
            var lookTextBasePoint = new Point(0, lookTextBlock.GetBaselineOffset());
            lookTextBasePoint = lookTextBlock.TranslatePoint(lookTextBasePoint, lookCommandButton);
            smartGuides.Add(new SmartGuide(SmartGuideType.Alignment, SmartGuideEdge.Baseline, rect.Top + lookTextBasePoint.Y));
            return smartGuides;
        }
    }
}
