/*
 * Defines a text label field that can bind to data, act as a hyperlink with a hover color, show a
 * border and react to events. Each event has a String handler property and a matching method with
 * the same name minus the On prefix, such as OnClick and Click. Only Click returns a
 * TriggerResult.
 */
using System;

using ixrinia.Communications;
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Fields
{
    public interface ILabelField : IField, IExtendedBuddyFacet, IFontFacet, IColorsFacet, IBackColorFacet, ICaptionFacet, IVariableFacet, IMnemonicFacet,
        IObjectAccessor, IObjectMetaInfoAccessor
    {
        /// <summary>
        /// The type here is Alignment, not the SimpleAlignment used by the date combo field.
        /// </summary>
        Alignment Alignment { get; set; }

        String DataField { get; set; }
        String DataSource { get; set; }
        Boolean IsFixedWidth { get; }
        TextStyle TextStyle { get; set; }

		/// <summary>
		/// IsLine and IsFixedWidth are get-only; every other label setting declared here can be
		/// assigned.
		/// </summary>
		Boolean IsLine { get; }
        Boolean AllowHtml { get; set; }
        Boolean Blink { get; set; }
        LookColor BorderColor { get; set; }
        BorderStyle BorderStyle { get; set; }
        Int32 BorderWidth { get; set; }
        Boolean GroupStart { get; set; }
        LookColor HoverColor { get; set; }
        String Hyperlink { get; set; }
        String OnChange { get; set; }
        String OnClick { get; set; }
        String OnDblClick { get; set; }
        String OnGotFocus { get; set; }
        String OnLostFocus { get; set; }
        String OnMouseEnter { get; set; }
        String OnMouseExit { get; set; }
        Boolean TakeFocusOnClick { get; set; }
        String ToolTipText { get; set; }
        Boolean UseHoverColor { get; set; }
        Boolean WordWrap { get; set; }

        void Change();
        TriggerResult Click();
        void DblClick();
        void GotFocus();
        void LostFocus();
        void MouseEnter();
        void MouseExit();
    }
}
