/*
 * Adds text-box support to the designer: in-place editing of the Text property through the inner
 * TextBox, and a baseline smart guide for single-line text boxes on top of the base guides.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using ixrinia.Utilities.UI;
using ixrinia.WpfControls;

namespace ixrinia.Designer;

public class TextBoxControlDesigner : ControlDesigner {
	#region Constructors and Destructors

	public TextBoxControlDesigner(DesignerViewModel designer) : base(designer) {
	}

	#endregion

	#region Methods

	#region Public Methods

	public override InPlaceEditing GetInPlaceEditing(ControlViewModelBase controlViewModel) {
		LookTextBox textBox = VisualHelper.FindVisualChild<LookTextBox>(controlViewModel.Control);
		if (textBox != null) {
			return new InPlaceEditing("Text", textBox.TextBox);
		}

		return null;
	}

	public override List<SmartGuide> GetSmartGuides(ControlViewModelBase controlViewModel, Rect rect) {
		List<SmartGuide> smartGuides = base.GetSmartGuides(controlViewModel, rect);
		if (controlViewModel is TextBoxViewModel textBoxViewModel) {
			if (textBoxViewModel.MultiLine == false) {
				Control control = VisualHelper.FindVisualChild<LookTextBox>(controlViewModel.Control);
				control = ((LookTextBox)control)?.TextBox;
				if (control != null) {
					// The baseline is estimated as half the inner box height plus half the
					// baseline of an "X" in the box's font: height 20 and baseline 12 give y = 16.
					FormattedText formattedText = new FormattedText("X", CultureInfo.CurrentCulture, control.FlowDirection, new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch), control.FontSize, Brushes.Black, VisualTreeHelper.GetDpi(control).PixelsPerDip);
					double y = ((control.ActualHeight / 2) + (formattedText.Baseline / 2));
					Point p = new Point(0, y);
					// The point is translated into the outer control and offset by rect.Top:
					// rect.Top 100 and p.Y 16.4 round to a guide at 116.
					p = control.TranslatePoint(p, controlViewModel.Control);
					smartGuides.Add(new SmartGuide(SmartGuideType.Alignment, SmartGuideEdge.Baseline, Math.Round(rect.Top + p.Y)));
				}
			}
		}

		return smartGuides;
	}

	#endregion

	#endregion
}
