/*
 * Builds render state for an option button from an IOptionButtonField. The outer Attributes carry
 * class, position, colours, border and tooltip. OptionAttributes carry the input's disabled,
 * checked and tab-index state, and SpanAttributes carry the caption's blink class, font and text
 * style. The caption is exposed only as encoded HtmlText, and reading Text throws. Events are
 * attached only when enabled, with a buddy event taking the place of click events when a
 * BuddyControl is named.
 */
using ixrinia.Fields;
using obderio.Web.Configuration;
using obderio.Web.Extensions;
using obderio.Web.Helpers;
using ixrinia.Utilities;
using System;
using System.Web;
using System.Web.UI;

namespace obderio.ViewModels.Session.Controls
{

    public class OptionButtonViewModel : FieldViewModelBase<IOptionButtonField>
    {
        /// <summary>
        /// True when BuddyControl is not blank; SetEvents uses it to choose between the buddy event
        /// and click events.
        /// </summary>
        public bool BuddyHandlerInstalled => !string.IsNullOrWhiteSpace(Field.BuddyControl);

        public AttributeCollection OptionAttributes { get; private set; }

        public AttributeCollection SpanAttributes { get; private set; }

        /// <summary>
        /// The name of the group this option belongs to.
        /// </summary>
        private string m_GroupName = null;
        /// <summary>
        /// Read lazily and cached on first use, so later changes to Field.GroupName are not seen. A
        /// null group name is reread on every access, since ?? finds nothing cached.
        /// </summary>
        public string GroupName
        {
            get
            {
                return m_GroupName ?? (m_GroupName = Field.GroupName);
            }
        }

        /// <summary>
        /// Encode all html text, unless mnumonic support requires encoding.
        /// </summary>
        public override HtmlString HtmlText { get { return new HtmlString((UseMnemonic
                                                            ? HtmlStringHelper.EncodeTextWithMnumonic(Field.Caption,HttpUtility.HtmlEncode)
                                                            : HttpUtility.HtmlEncode(Field.Caption)));
            } }

        /// <summary>
        /// Goes with HtmlText, which is already encoded; Text throws InvalidOperationException, so
        /// callers have to read HtmlText.
        /// </summary>
        public override bool RawText { get { return true; } }

        public override string Text { get { throw new InvalidOperationException("Use the 'HtmlText' property."); } }

        public bool UseMnemonic { get { return Field.UseMnemonic ; } }

        /// <summary>
        /// Empty when UseMnemonic is off; otherwise whatever HtmlStringHelper.GetMnumonic takes
        /// from the caption.
        /// </summary>
        public string Mnemonic
        {
            get
            {
                if (!UseMnemonic)
                {
                    return string.Empty;
                }
                return HtmlStringHelper.GetMnumonic(Field.Caption);
            }
        }

        public static OptionButtonViewModel FromContext(HttpContextBase httpContext, IOptionButtonField field)
        {
            return new OptionButtonViewModel(httpContext.Request.Browser, httpContext.Session.HttpSettings(), field);
        }

        public OptionButtonViewModel(HttpBrowserCapabilitiesBase browserCapabilities, IHttpSettings httpSettings, IOptionButtonField field) : base(browserCapabilities, httpSettings, field)
        {
            Attributes.AppendCssClass(Field.CssDisplayCategoryName);
            Attributes.CssStyle["left"] = Field.Left + "px";
            Attributes.CssStyle["top"] = Field.Top + "px";
            Attributes.CssStyle["width"] = Field.Width + "px";
            Attributes.CssStyle["height"] = Field.Height + "px";
            // A max-width equal to the width keeps the element from growing past Field.Width.
            Attributes.CssStyle["max-width"] = Field.Width + "px";

            OptionAttributes = new AttributeCollection(new StateBag());
            SpanAttributes = new AttributeCollection(new StateBag());

            if (Field.Blink)
            {
                SpanAttributes.AppendCssClass("blink");
            }

            // Apply the Fore Color.
            Attributes.CssStyle.ApplyForegroundColor(Field);

            // Apply the Back Color.
            Attributes.CssStyle.ApplyBackgroundColor(Field);

            Attributes.ApplyBackStyle(Field.BackStyle);

            if (!Field.Enabled)
            {
                OptionAttributes.Disabled();
            }
            // The caption is made unselectable when the button is disabled or should not take
            // focus on click.
            if (!Field.TakeFocusOnClick || !Field.Enabled)
            {
                SpanAttributes["unselectable"] = "on";
            }
            OptionAttributes.ApplyTabIndex(Field);
            Attributes.SetToolTip(Field.ToolTipText);
            SpanAttributes.CssStyle.ApplyFont(Field);
            Attributes.CssStyle.SetBorder(Field);
            SpanAttributes.CssStyle.SetTextStyle(Field);
            SetValue();
            SetEvents();
        }

        /// <summary>
        /// Field.Value is parsed through its string form, and any non-zero integer checks the
        /// button. So "1" and "-1" check it, while "0" or a non-numeric string such as "True"
        /// leaves it unchecked.
        /// </summary>
        private void SetValue()
        {
            int value = 0;
            if (int.TryParse(Field.Value.ToString(),out value))
            {
                if (Convert.ToBoolean(value))
                {
                    OptionAttributes.Checked();
                }
            }
        }



        /// <summary>
        /// Uses the base Enabled flag. A named buddy control gets the buddy event instead of click
        /// events; change and focus events are attached either way.
        /// </summary>
        private void SetEvents()
        {
            if (Enabled)
            {
                if (BuddyHandlerInstalled)
                {
                    Field.BuddyControl.CallActionWhenNotEmpty(() =>
                    {
                        Attributes.AppendEvent("buddy");
                    });
                }
                else
                {
                    SetClickEvents(Attributes);
                }
                SetChangeEvents(Attributes);
                SetFocusEvents(Attributes);
            }

        }
    }
}
