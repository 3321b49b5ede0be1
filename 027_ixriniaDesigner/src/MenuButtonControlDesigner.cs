/*
 * Design-time behavior for menu buttons. In-place editing edits the Caption property through the
 * button's text block, and a baseline guide is added to the default smart guides for text
 * alignment.
 */
namespace ixrinia.Designer
{
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;

	using ixrinia.WpfControls;

	public class MenuButtonControlDesigner : ControlDesigner
	{
		public MenuButtonControlDesigner(DesignerViewModel designer)
		:	base(designer)
		{
		}

		public override InPlaceEditing GetInPlaceEditing(ControlViewModelBase controlViewModel)
		{
			var menuButton = (LookMenuButton)controlViewModel.Control;
			return new InPlaceEditing("Caption", menuButton.TextBlockElement);
		}

		public override List<SmartGuide> GetSmartGuides(ControlViewModelBase controlViewModel, Rect rect)
		{
			var smartGuides = base.GetSmartGuides(controlViewModel, rect);

			var menuButton = (LookMenuButton)controlViewModel.Control;

			var textblock = menuButton.TextBlockElement;
			// The baseline is measured inside the text block and translated into button
			// coordinates, then offset by rect.Top. For example, a baseline 10 down with rect.Top
			// 200 puts the guide at 210.
			var point = new Point(0.0f, textblock.GetBaselineOffset());
			point = textblock.TranslatePoint(point, menuButton);
			smartGuides.Add(new SmartGuide(SmartGuideType.Alignment, SmartGuideEdge.Baseline, rect.Top + point.Y));

			return smartGuides;
		}
	}
}
