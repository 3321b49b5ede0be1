/*
 * Gives option buttons two design-time behaviours: in-place editing of the Caption through the
 * radio button's text block, and a baseline smart guide added to the base designer's guides. Both
 * methods cast the control to LookRadioButton, so they require that control type.
 */
using System.Collections.Generic;
using System.Windows;

using ixrinia.WpfControls;

namespace ixrinia.Designer
{
	public class OptionButtonControlDesigner : ControlDesigner
	{
		public OptionButtonControlDesigner(DesignerViewModel designer)
		: base(designer)
		{ }

		#region Implementation of IControlDesigner

		public override InPlaceEditing GetInPlaceEditing(ControlViewModelBase controlViewModel)
		{
			LookRadioButton radioButton = (LookRadioButton)controlViewModel.Control;
			return new InPlaceEditing("Caption", radioButton.TextBlockElement);
		}

		public override List<SmartGuide> GetSmartGuides(ControlViewModelBase controlViewModel, Rect rect)
		{
			List<SmartGuide> guides = base.GetSmartGuides(controlViewModel, rect);

			LookRadioButton radioButton = (LookRadioButton)controlViewModel.Control;
			LookTextBlock textBlock = radioButton.TextBlockElement;
			// The baseline offset is local to the text block. Translating it into radio button
			// coordinates and adding rect.Top places the guide, e.g. rect.Top 100 and a translated
			// Y of 12 give 112.
			Point location = new Point(0.0, textBlock.GetBaselineOffset());
			location = textBlock.TranslatePoint(location, radioButton);
			guides.Add(new SmartGuide(SmartGuideType.Alignment, SmartGuideEdge.Baseline, rect.Top + location.Y));
			return guides;
		}

		#endregion //IControlDesigner Implementation
	}
}
