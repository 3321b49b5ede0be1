/*
 * Design-time behavior for group-box frames. In-place editing edits the Caption property through
 * the frame's text block, and an extra baseline guide lets other controls line up with the caption
 * text.
 */
namespace ixrinia.Designer
{
	using System.Collections.Generic;
	using System.Windows;

	using ixrinia.WpfControls;

	public class FrameControlDesigner : ControlDesigner
	{
		public FrameControlDesigner(DesignerViewModel designer)
		:	base(designer)
		{
		}

		public override InPlaceEditing GetInPlaceEditing(ControlViewModelBase controlViewModel)
		{
			var frame = (LookGroupBox)controlViewModel.Control;
			return new InPlaceEditing("Caption", frame.TextBlockElement);
		}

		public override List<SmartGuide> GetSmartGuides(ControlViewModelBase controlViewModel, Rect rect)
		{
			var smartGuides = base.GetSmartGuides(controlViewModel, rect);

			var frame = (LookGroupBox)controlViewModel.Control;

			var textblock = frame.TextBlockElement;
			// The baseline offset is measured inside the text block and then translated into frame
			// coordinates so it can be added to rect.Top. For example, a baseline 14 below the
			// frame's top with rect.Top 100 gives a guide at 114.
			var point = new Point(0.0f, textblock.GetBaselineOffset());
			point = textblock.TranslatePoint(point, frame);
			smartGuides.Add(new SmartGuide(SmartGuideType.Alignment, SmartGuideEdge.Baseline, rect.Top + point.Y));

			return smartGuides;
		}
	}
}
