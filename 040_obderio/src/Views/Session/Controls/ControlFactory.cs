/*
 * Maps a field's control type to the path of the Razor partial view that renders it. Each path is
 * relative to the application root, as the leading tilde shows. Listed visual types get their own
 * view, two types get no view at all, and any other type falls back to a placeholder view.
 */
namespace obderio.Views.Session.Controls
{
    using ixrinia.Fields;
    using ixrinia.Objects;

	public class ControlFactory
	{
		/// <summary>
		/// Returns null for CFumkNone and CFumkFunctionKey, so a null result means no view exists
		/// for that field.
		/// </summary>
		public static string ResolveUserControl(IField field)
		{
		    switch (field.Type)
		    {
		        // CFumkItem and CFumkPanel share the label view, while CFumkPanel3D has a view of
		        // its own further down.
		        case ControlType.CFumkItem:
		        case ControlType.CFumkPanel:
                    return "~/Views/Session/Controls/LabelControl.cshtml";
		        case ControlType.CFumkComboControl:
                    return "~/Views/Session/Controls/DropDownComboBoxControl.cshtml";
		        case ControlType.CFumkButton:
                    return "~/Views/Session/Controls/CommandButtonControl.cshtml";
		        case ControlType.CFumkCheckBox:
                    return "~/Views/Session/Controls/CheckBoxControl.cshtml";
                case ControlType.CFumkDataControl:
                    return "~/Views/Session/Controls/DataControl.cshtml";
                case ControlType.CFumkDataGrid:
                    return "~/Views/Session/Controls/DataGridControl.cshtml";
                case ControlType.CFumkDateControl:
                    return "~/Views/Session/Controls/DateComboBoxControl.cshtml";
                case ControlType.CFumkFrame:
                    return "~/Views/Session/Controls/FrameControl.cshtml";
                // The map, vertical bar chart and pie chart types each have a dedicated view.
                case ControlType.CFumkMap:
					return "~/Views/Session/Controls/GoogleMapControl.cshtml";
		        case ControlType.CFumkVerticalBarChart:
					return "~/Views/Session/Controls/GoogleBarChartControl.cshtml";
                case ControlType.CFumkPieChart:
					return "~/Views/Session/Controls/GooglePieChartControl.cshtml";
                case ControlType.CFumkHtml:
					return "~/Views/Session/Controls/HtmlControl.cshtml";
                case ControlType.CFumkIframe:
                    return "~/Views/Session/Controls/IframeControl.cshtml";
                case ControlType.CFumkListBox:
                    return "~/Views/Session/Controls/ListBoxControl.cshtml";
                case ControlType.CFumkMenuButton:
                    return "~/Views/Session/Controls/MenuButtonControl.cshtml";
                case ControlType.CFumkNumericControl:
                    return "~/Views/Session/Controls/NumericComboControl.cshtml";
                // Several view names differ from the type names: radio buttons use
                // OptionButtonControl, step controls use TabControl, numeric controls use
                // NumericComboControl and picture place holders use ContentPlaceHolder.
                case ControlType.CFumkRadioButton:
                    return "~/Views/Session/Controls/OptionButtonControl.cshtml";
                case ControlType.CFumkPanel3D:
                    return "~/Views/Session/Controls/PanelControl.cshtml";
                case ControlType.CFumkPictureBox:
                    return "~/Views/Session/Controls/PictureBoxControl.cshtml";
                case ControlType.CFumkPicturePlaceHolder:
					return "~/Views/Session/Controls/ContentPlaceHolder.cshtml";
				case ControlType.CFumkProgressBar:
					return "~/Views/Session/Controls/ProgressBarControl.cshtml";
                case ControlType.CFumkSmartNav:
		            return "~/Views/Session/Controls/SmartNavControl.cshtml";
                case ControlType.CFumkStepControl:
                    return "~/Views/Session/Controls/TabControl.cshtml";
                case ControlType.CFumkTextControl:
                    return "~/Views/Session/Controls/TextBoxControl.cshtml";
                case ControlType.CFumkTrackBarControl:
                    return "~/Views/Session/Controls/TrackBarControl.cshtml";
                case ControlType.CFumkUpDownButton:
                    return "~/Views/Session/Controls/UpDownControl.cshtml";
                // These two types get no view path and return null.
                case ControlType.CFumkNone:
                case ControlType.CFumkFunctionKey:
		            return null;
		    }
			// Any type not listed above resolves to NullControl, unlike the two types that return
			// null.
			return "~/Views/Session/Controls/NullControl.cshtml";
		}
	}
}
