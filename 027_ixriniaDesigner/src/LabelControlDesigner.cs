/*
 * Design-time behavior for labels. In-place editing edits the Caption property through the label's
 * text block, and the smart guides gain a baseline entry so neighbouring controls can align with
 * the label's text.
 */
namespace ixrinia.Designer
{
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;

	using ixrinia.WpfControls;

	public class LabelControlDesigner : ControlDesigner
	{
		public LabelControlDesigner(DesignerViewModel designer)
		:	base(designer)
		{
		}

		public override InPlaceEditing GetInPlaceEditing(ControlViewModelBase controlViewModel)
		{
			var label = (LookLabel)controlViewModel.Control;
			return new InPlaceEditing("Caption", label.TextBlockElement);
		}

		public override List<SmartGuide> GetSmartGuides(ControlViewModelBase controlViewModel, Rect rect)
		{
			var smartGuides = base.GetSmartGuides(controlViewModel, rect);

			var label = (LookLabel)controlViewModel.Control;

			var textblock = label.TextBlockElement;
			// The text block's baseline offset is translated into label coordinates before
			// rect.Top is added. For example, rect.Top 40 plus an offset of 12 puts the guide at
			// 52.
			var point = new Point(0.0f, textblock.GetBaselineOffset());
			point = textblock.TranslatePoint(point, label);
			smartGuides.Add(new SmartGuide(SmartGuideType.Alignment, SmartGuideEdge.Baseline, rect.Top + point.Y));

			return smartGuides;
		}
	}
}
