/*
 * Maps control types to field classes and field types. ToFieldClass uses an explicit table, while
 * ToFieldType relies on both enums sharing numeric values. CanChange answers true for a fixed set
 * of nine types.
 */
using System;
using System.Collections.Generic;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;

namespace ixrinia.ApplicationContext
{
    public static class ControlTypeHelper
    {
        /// <summary>
        /// Several control types share a class. Unknown and Character give Unknown, and Button and
        /// ToggleButton give ToggleButton. Check and CheckBox give CheckBox, Scroll and
        /// ScrollControl give Scroll, and Combo and ComboBox give ComboBox.
        /// </summary>
        public static FieldClass ToFieldClass(ControlType controlType)
        {
            switch (controlType)
            {
                case ControlType.Unknown:
                    return FieldClass.Unknown;
                case ControlType.Character:
                    return FieldClass.Unknown;
                // Cases that break instead of returning, like this one, reach the exception after
                // the switch, as does any value not listed.
                case ControlType.Password:
                    break;
                case ControlType.WebView:
                    break;
                case ControlType.Text:
                    return FieldClass.Protected;
                case ControlType.Area:
                    return FieldClass.Area;
                case ControlType.Box:
                    return FieldClass.Box;
                case ControlType.Button:
                    return FieldClass.ToggleButton;
                case ControlType.Check:
                    return FieldClass.CheckBox;
                case ControlType.Combo:
                    return FieldClass.ComboBox;
                case ControlType.Data:
                    return FieldClass.DataGrid;
                case ControlType.Date:
                    return FieldClass.DateField;
                case ControlType.Option:
                    return FieldClass.MasterDetailToggler;
                case ControlType.List:
                    break;
                case ControlType.Help:
                    return FieldClass.HelpHotspot;
                case ControlType.Passive:
                    break;
                case ControlType.Number:
                    return FieldClass.Numeric;
                case ControlType.Bar:
                    break;
                case ControlType.ListBox:
                    return FieldClass.ListBox;
                case ControlType.Table:
                    break;
                case ControlType.Window:
                    return FieldClass.Window;
                case ControlType.Scroll:
                    return FieldClass.Scroll;
                case ControlType.Chart:
                    return FieldClass.ChartView;
                case ControlType.Function:
                    return FieldClass.FunctionKeyButton;
                case ControlType.Session:
                    return FieldClass.SessionHotspot;
                case ControlType.Web:
                    return FieldClass.WebPageHotspot;
                case ControlType.Protocol:
                    return FieldClass.ProtocolButton;
                case ControlType.ProgressBar:
                    break;
                case ControlType.Gauge:
                    return FieldClass.Gauge;
                case ControlType.TimeOut:
                    return FieldClass.TimeoutHotspot;
                case ControlType.Map:
                    return FieldClass.MapView;
                case ControlType.Dial:
                    return FieldClass.Dial;
                case ControlType.Radial:
                    return FieldClass.RadialGauge;
                case ControlType.COM:
                    return FieldClass.COMObject;
                case ControlType.DataViewer:
                    return FieldClass.DataViewer;
                case ControlType.TextArea:
                    return FieldClass.TextArea;
                case ControlType.TextBox:
                    return FieldClass.TextBox;
                case ControlType.PostcodeAnywhere:
                    return FieldClass.PostcodeTable;
                case ControlType.CheckBox:
                    return FieldClass.CheckBox;
                case ControlType.ToggleButton:
                    return FieldClass.ToggleButton;
                case ControlType.ScrollControl:
                    return FieldClass.Scroll;
                case ControlType.ComboBox:
                    return FieldClass.ComboBox;
                case ControlType.WebForm:
                    return FieldClass.WebForm;
                case ControlType.QRCode:
                    return FieldClass.QRCode;
                case ControlType.Swipe:
                    break;
                case ControlType.CustomControl:
                    return FieldClass.CustomControl;
                case ControlType.MaleFemaleButton:
                    return FieldClass.MaleFemaleButton;
                case ControlType.TaskBarEntry:
                    return FieldClass.TaskBarEntry;
                case ControlType.Keyboard:
                    return FieldClass.Keyboard;
            }

            // Reached for Password, WebView, List, Passive, Bar, Table, ProgressBar and Swipe, and
            // for any value without a case.
            throw new Exception("Unknown control type");
        }

        /// <summary>
        /// Converts by number, not by name: the control type's integer value becomes the field
        /// type. It throws when no field type has that number, and returns whichever member has it,
        /// whatever its name.
        /// </summary>
        public static Objects.FieldType ToFieldType(ControlType controlType)
        {
            if (!Enum.IsDefined(typeof(Objects.FieldType), (int)controlType))
                throw new Exception("Unknown control type");
            return (Objects.FieldType)controlType;
        }

        /// <summary>
        /// Only these nine types give true; every other value, such as Button, gives false.
        /// </summary>
        public static bool CanChange(ControlType type)
        {
            switch (type)
            {
                case ControlType.WebView:
                case ControlType.QRCode:
                case ControlType.Text:
                case ControlType.Check:
                case ControlType.Box:
                case ControlType.Data:
                case ControlType.CheckBox:
                case ControlType.ListBox:
                case ControlType.ComboBox:
                    return true;
            }

            return false;
        }
    }
}
