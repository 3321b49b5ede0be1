/*
 * Holds the form designer's commands as static readonly fields, grouped by region: inserting
 * controls; alignment, size, spacing and centering; z-order and tab order; snapping; view; and
 * editing. Each command is built from a readable label and the field's own identifier. Static
 * initialization creates each instance once, before the first field is read, and every reference
 * to a field yields that same object. So a menu item, a tool bar button and a handler that name
 * the same field all meet on one instance. No initializer reads another field, so their textual
 * order does not affect initialization.
 */
using System.Windows.Input;

namespace ixrinia.Designer;

/// <summary>
/// The routed commands of the form designer. DesignerViewModel registers their handlers with its
/// command sink; menus, tool bars and the designer view refer to these shared instances.
/// </summary>
public static class DesignerCommands {
	#region Insert

	/// <summary>
	/// nameof is evaluated at compile time to the field's identifier, here "CancelInsert", so the
	/// second argument always follows a rename of the field while the label in the first stays
	/// unchanged.
	/// </summary>
	public static readonly DesignerCommand CancelInsert = new DesignerCommand("Cancel Insert", nameof(CancelInsert));
	/// <summary>
	/// The label is the identifier split into words with acronyms kept whole: InsertActiveX gives
	/// "Insert ActiveX", not "Insert Active X".
	/// </summary>
	public static readonly DesignerCommand InsertActiveX = new DesignerCommand("Insert ActiveX", nameof(InsertActiveX));
	public static readonly DesignerCommand InsertCheckBox = new DesignerCommand("Insert Check Box", nameof(InsertCheckBox));
	public static readonly DesignerCommand InsertComboBox = new DesignerCommand("Insert Combo Box", nameof(InsertComboBox));
	public static readonly DesignerCommand InsertData = new DesignerCommand("Insert Data", nameof(InsertData));
	public static readonly DesignerCommand InsertDataGrid = new DesignerCommand("Insert Data Grid", nameof(InsertDataGrid));
	public static readonly DesignerCommand InsertDateField = new DesignerCommand("Insert Date Field", nameof(InsertDateField));
	public static readonly DesignerCommand InsertEntryField = new DesignerCommand("Insert Entry Field", nameof(InsertEntryField));
	public static readonly DesignerCommand InsertGoogleBarChart = new DesignerCommand("Insert Google Bar Chart", nameof(InsertGoogleBarChart));
	public static readonly DesignerCommand InsertGoogleMap = new DesignerCommand("Insert Google Map", nameof(InsertGoogleMap));
	public static readonly DesignerCommand InsertGooglePieChart = new DesignerCommand("Insert Google Pie Chart", nameof(InsertGooglePieChart));
	public static readonly DesignerCommand InsertGroupBox = new DesignerCommand("Insert Group Box", nameof(InsertGroupBox));
	/// <summary>
	/// The label keeps the identifier's casing, "Html", rather than an upper-case form.
	/// </summary>
	public static readonly DesignerCommand InsertHtml = new DesignerCommand("Insert Html", nameof(InsertHtml));
	/// <summary>
	/// "Insert IFrame" keeps IFrame as one word, following the same rule as ActiveX.
	/// </summary>
	public static readonly DesignerCommand InsertIFrame = new DesignerCommand("Insert IFrame", nameof(InsertIFrame));
	public static readonly DesignerCommand InsertImage = new DesignerCommand("Insert Image", nameof(InsertImage));
	public static readonly DesignerCommand InsertImageList = new DesignerCommand("Insert Image List", nameof(InsertImageList));
	public static readonly DesignerCommand InsertListBox = new DesignerCommand("Insert List Box", nameof(InsertListBox));
	public static readonly DesignerCommand InsertListView = new DesignerCommand("Insert List View", nameof(InsertListView));
	public static readonly DesignerCommand InsertMenuItem = new DesignerCommand("Insert Menu Item", nameof(InsertMenuItem));
	public static readonly DesignerCommand InsertNavigation = new DesignerCommand("Insert Navigation", nameof(InsertNavigation));
	public static readonly DesignerCommand InsertNumericCombo = new DesignerCommand("Insert Numeric Combo", nameof(InsertNumericCombo));
	public static readonly DesignerCommand InsertPanel = new DesignerCommand("Insert Panel", nameof(InsertPanel));
	public static readonly DesignerCommand InsertProgressBar = new DesignerCommand("Insert Progress Bar", nameof(InsertProgressBar));
	public static readonly DesignerCommand InsertPushButton = new DesignerCommand("Insert Push Button", nameof(InsertPushButton));
	public static readonly DesignerCommand InsertRadioButton = new DesignerCommand("Insert Radio Button", nameof(InsertRadioButton));
	public static readonly DesignerCommand InsertScrollBar = new DesignerCommand("Insert Scroll Bar", nameof(InsertScrollBar));
	public static readonly DesignerCommand InsertSpinButton = new DesignerCommand("Insert Spin Button", nameof(InsertSpinButton));
	public static readonly DesignerCommand InsertStaticText = new DesignerCommand("Insert Static Text", nameof(InsertStaticText));
	public static readonly DesignerCommand InsertTabControl = new DesignerCommand("Insert Tab Control", nameof(InsertTabControl));
	public static readonly DesignerCommand InsertTrackBar = new DesignerCommand("Insert Track Bar", nameof(InsertTrackBar));
	/// <summary>
	/// Fields in this region are in alphabetical order of identifier, CancelInsert first and this
	/// one last.
	/// </summary>
	public static readonly DesignerCommand InsertTreeView = new DesignerCommand("Insert Tree View", nameof(InsertTreeView));

	#endregion

	#region Align, size, spacing and centering

	/// <summary>
	/// This region is also alphabetical by identifier, so the Align, Center, HorizontalSpacing,
	/// SizeSame and VerticalSpacing families sit in separate blocks.
	/// </summary>
	public static readonly DesignerCommand AlignBottom = new DesignerCommand("Align Bottom", nameof(AlignBottom));
	public static readonly DesignerCommand AlignCenter = new DesignerCommand("Align Center", nameof(AlignCenter));
	public static readonly DesignerCommand AlignLeft = new DesignerCommand("Align Left", nameof(AlignLeft));
	public static readonly DesignerCommand AlignMiddle = new DesignerCommand("Align Middle", nameof(AlignMiddle));
	public static readonly DesignerCommand AlignRight = new DesignerCommand("Align Right", nameof(AlignRight));
	public static readonly DesignerCommand AlignTop = new DesignerCommand("Align Top", nameof(AlignTop));
	public static readonly DesignerCommand CenterHorizontally = new DesignerCommand("Center Horizontally", nameof(CenterHorizontally));
	public static readonly DesignerCommand CenterVertically = new DesignerCommand("Center Vertically", nameof(CenterVertically));
	/// <summary>
	/// The HorizontalSpacing family has Decrease, Increase, MakeEqual and Remove, and the
	/// VerticalSpacing family below has the same four suffixes.
	/// </summary>
	public static readonly DesignerCommand HorizontalSpacingDecrease = new DesignerCommand("Horizontal Spacing Decrease", nameof(HorizontalSpacingDecrease));
	public static readonly DesignerCommand HorizontalSpacingIncrease = new DesignerCommand("Horizontal Spacing Increase", nameof(HorizontalSpacingIncrease));
	public static readonly DesignerCommand HorizontalSpacingMakeEqual = new DesignerCommand("Horizontal Spacing Make Equal", nameof(HorizontalSpacingMakeEqual));
	public static readonly DesignerCommand HorizontalSpacingRemove = new DesignerCommand("Horizontal Spacing Remove", nameof(HorizontalSpacingRemove));
	/// <summary>
	/// The SizeSame family comes in three variants: Both, Height and Width.
	/// </summary>
	public static readonly DesignerCommand SizeSameBoth = new DesignerCommand("Size Same Both", nameof(SizeSameBoth));
	public static readonly DesignerCommand SizeSameHeight = new DesignerCommand("Size Same Height", nameof(SizeSameHeight));
	public static readonly DesignerCommand SizeSameWidth = new DesignerCommand("Size Same Width", nameof(SizeSameWidth));
	public static readonly DesignerCommand VerticalSpacingDecrease = new DesignerCommand("Vertical Spacing Decrease", nameof(VerticalSpacingDecrease));
	public static readonly DesignerCommand VerticalSpacingIncrease = new DesignerCommand("Vertical Spacing Increase", nameof(VerticalSpacingIncrease));
	public static readonly DesignerCommand VerticalSpacingMakeEqual = new DesignerCommand("Vertical Spacing Make Equal", nameof(VerticalSpacingMakeEqual));
	public static readonly DesignerCommand VerticalSpacingRemove = new DesignerCommand("Vertical Spacing Remove", nameof(VerticalSpacingRemove));

	#endregion

	#region Z-order and tab order

	/// <summary>
	/// The five fields of this region share the Order prefix. "Order Based On Layout" shows that
	/// each word of a longer identifier becomes a separate word in the label.
	/// </summary>
	public static readonly DesignerCommand OrderBackwards = new DesignerCommand("Order Backwards", nameof(OrderBackwards));
	public static readonly DesignerCommand OrderBasedOnLayout = new DesignerCommand("Order Based On Layout", nameof(OrderBasedOnLayout));
	public static readonly DesignerCommand OrderForwards = new DesignerCommand("Order Forwards", nameof(OrderForwards));
	public static readonly DesignerCommand OrderToBack = new DesignerCommand("Order To Back", nameof(OrderToBack));
	public static readonly DesignerCommand OrderToFront = new DesignerCommand("Order To Front", nameof(OrderToFront));

	#endregion

	#region Snapping

	/// <summary>
	/// All five snapping fields share the "Snap To" label prefix.
	/// </summary>
	public static readonly DesignerCommand SnapToBaseline = new DesignerCommand("Snap To Baseline", nameof(SnapToBaseline));
	public static readonly DesignerCommand SnapToCenter = new DesignerCommand("Snap To Center", nameof(SnapToCenter));
	public static readonly DesignerCommand SnapToEdges = new DesignerCommand("Snap To Edges", nameof(SnapToEdges));
	public static readonly DesignerCommand SnapToEvenSpacing = new DesignerCommand("Snap To Even Spacing", nameof(SnapToEvenSpacing));
	public static readonly DesignerCommand SnapToRulerGuides = new DesignerCommand("Snap To Ruler Guides", nameof(SnapToRulerGuides));

	#endregion

	#region View

	/// <summary>
	/// SetRulerUnits sits beside ShowRulers, and ZoomIn and ZoomOut close the region as a pair.
	/// </summary>
	public static readonly DesignerCommand SetRulerUnits = new DesignerCommand("Set Ruler Units", nameof(SetRulerUnits));
	public static readonly DesignerCommand ShowHiddenFields = new DesignerCommand("Show Hidden Fields", nameof(ShowHiddenFields));
	public static readonly DesignerCommand ShowHostDatabase = new DesignerCommand("Show Host Database", nameof(ShowHostDatabase));
	public static readonly DesignerCommand ShowProperties = new DesignerCommand("Show Properties", nameof(ShowProperties));
	public static readonly DesignerCommand ShowRulers = new DesignerCommand("Show Rulers", nameof(ShowRulers));
	public static readonly DesignerCommand ShowTabOrder = new DesignerCommand("Show Tab Order", nameof(ShowTabOrder));
	public static readonly DesignerCommand ShowToolBox = new DesignerCommand("Show Tool Box", nameof(ShowToolBox));
	public static readonly DesignerCommand ZoomIn = new DesignerCommand("Zoom In", nameof(ZoomIn));
	public static readonly DesignerCommand ZoomOut = new DesignerCommand("Zoom Out", nameof(ZoomOut));

	#endregion

	#region Editing

	/// <summary>
	/// ControlPainter keeps the noun form of its identifier, giving the label "Control Painter".
	/// </summary>
	public static readonly DesignerCommand ControlPainter = new DesignerCommand("Control Painter", nameof(ControlPainter));
	public static readonly DesignerCommand ConvertControl = new DesignerCommand("Convert Control", nameof(ConvertControl));
	/// <summary>
	/// "Goto Runnable" splits the identifier only at its capital letters, so "Goto" stays one word.
	/// </summary>
	public static readonly DesignerCommand GotoRunnable = new DesignerCommand("Goto Runnable", nameof(GotoRunnable));
	public static readonly DesignerCommand LockControls = new DesignerCommand("Lock Controls", nameof(LockControls));

	#endregion
}
