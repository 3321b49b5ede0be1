/*
 * Builds the view model for a positioned text label. The constructor sets position and size
 * styles, then appearance and tab order, then event hooks, and splits attributes between the outer
 * element (Attributes), an inner span (SpanAttributes) and an optional anchor (AnchorAttributes).
 * The caption is exposed only as pre-encoded HTML through HtmlText, and Text throws. When a
 * hyperlink is set and no buddy control is named, the label gets an anchor href and no click
 * events.
 */
using System;
using System.Diagnostics;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ixrinia.Fields;
using ixrinia.Utilities;
using obderio.Web.Configuration;
using obderio.Web.Extensions;
using obderio.Web.Helpers;
using VerticalAlign = System.Web.UI.WebControls.VerticalAlign;

namespace obderio.ViewModels.Session.Controls
{
    public class LabelViewModel : FieldViewModelBase<ILabelField>
    {
        /// <summary>
        /// Property id that Initialise checks with HasPropertyValue before applying a background
        /// color.
        /// </summary>
        private const ushort BackColorPropertyId = 106;

        #region constructors
        public LabelViewModel( HttpBrowserCapabilitiesBase browserCapabilities, IHttpSettings settings, ILabelField field )
            : base( browserCapabilities, settings, field )
        {
            Attributes.AppendCssClass( Field.CssDisplayCategoryName );
            Attributes.SetToolTip( Field.ToolTipText );
            SpanAttributes = new AttributeCollection( new StateBag() );
            AnchorAttributes = new AttributeCollection( new StateBag() );
            // AnchorVisible needs both an empty BuddyControl and a non-blank Hyperlink, as
            // resolved by AnchorUrl.
            if( AnchorVisible )
                AnchorAttributes.Add( "href", AnchorUrl );

            // Field.Width has the strange implication that it can only be specified for fields
            // with one specific type - label. Any other field type that also has width is setting
            // value of its width property as a label. Absolutely weird.
            if( Field.HasPropertyValue( "Width" ) ||
             Field.Alignment != Alignment.CenteredLeft ||
             Field.HasPropertyValue( "BackColor" ) ||
             Field.HasPropertyValue( "BorderStyle" ) )
            {
                m_Width = field.Width;
            }

            // m_Width must be settled before these calls, since Create and SetWordWrap both read
            // it; SetEvents runs last and relies on Enabled and the anchor state.
            Create( Field.Left, Field.Top, m_Width, Field.Height );
            Initialise();
            SetEvents();
        }
        #endregion

        public bool BuddyHandlerInstalled
        {
            get { return !string.IsNullOrEmpty( Field.BuddyControl );}
        }

        public AttributeCollection SpanAttributes { get; private set; }

        public AttributeCollection AnchorAttributes { get; private set; }

        public override HtmlString HtmlText
        {
            get
            {
                string encodedText;
                if( Field.AllowHtml )
                {
                    encodedText = Field.Caption.BuildHtmlString( HtmlStringHelper.AllowHtml );
                }
                else
                {
                    encodedText = UseMnemonic ? Field.Caption.EncodeTextWithMnumonic( HtmlStringHelper.BuildHtmlString ) : Field.Caption.BuildHtmlString();
                }
                return new HtmlString( encodedText );
            }
        }

        public override bool RawText
        {
            get { return true; }
        }

        /// <summary>
        /// Callers must read HtmlText; asking for plain text throws InvalidOperationException.
        /// </summary>
        public override string Text
        {
            get
            {
                throw new InvalidOperationException( "Use the 'HtmlText' property." );
            }
        }

        public bool UseMnemonic
        {
            get { return Field.UseMnemonic; }
        }

        public string Mnemonic
        {
            get { return UseMnemonic ? Field.Caption.GetMnumonic() : string.Empty; }
        }

        /// <summary>
        /// With mnemonics on, this returns the result of FindControlWithHighestTabIndex for this
        /// label; otherwise null.
        /// </summary>
        public IField MnemonicField
        {
            get { return UseMnemonic ? FindControlWithHighestTabIndex( Field ) : null; }
        }

        public string ToolTipText
        {
            get { return Field.ToolTipText; }
        }

        /// <summary>
        /// Absolute well-formed URIs pass through unchanged, blank values give an empty string, and
        /// anything else is made application-relative: "help/page.htm" becomes "~/help/page.htm".
        /// </summary>
        public string AnchorUrl
        {
            get
            {
                string hyperlink = Field.Hyperlink;

                if( Uri.IsWellFormedUriString( hyperlink, UriKind.Absolute ) )
                    return hyperlink;

                return string.IsNullOrWhiteSpace( hyperlink ) ? string.Empty : "~/" + hyperlink;
            }
        }

        public bool AnchorVisible
        {
            get { return BuddyHandlerInstalled == false && !string.IsNullOrEmpty( AnchorUrl ); }
        }

        public static LabelViewModel FromContext( HttpContextBase httpContext, ILabelField field )
        {
            return new LabelViewModel( httpContext.Request.Browser, httpContext.Session.HttpSettings(),  field );
        }

        /// <summary>
        /// Null unless the constructor's width condition held; read by Create and SetWordWrap.
        /// </summary>
        private int? m_Width;

        /// <summary>
        /// Width also sets max-width, and both are omitted when width is null; height is always
        /// written.
        /// </summary>
        public void Create( int left, int top, int? width, int height )
        {
            Attributes.CssStyle[ "left" ] = left + "px";
            Attributes.CssStyle[ "top" ] = top + "px";
            if( width.HasValue )
            {
                Attributes.CssStyle[ "width" ] = width.Value + "px";
                Attributes.CssStyle[ "max-width" ] = width.Value + "px";
            }
            Attributes.CssStyle[ "height" ] = height + "px";
        }

        private void Initialise()
        {
            Attributes.CssStyle.ApplyForegroundColor( Field );
            // A transparent back style adds a CSS class and skips the back color entirely, even
            // when one is set.
            if( Field.BackStyle == BackStyle.Transparent )
                Attributes.AppendCssClass( "look-transparent" );
            else if( Field.HasPropertyValue( BackColorPropertyId ) )
                Attributes.CssStyle.ApplyBackgroundColor( Field );
            if( Field.Blink )
                SpanAttributes.AppendCssClass( "blink" );
            // The hover class is added for an explicit hover color or for any non-blank click or
            // double-click script.
            if( Field.UseHoverColor || !string.IsNullOrWhiteSpace( Field.OnClick ) || !string.IsNullOrWhiteSpace( Field.OnDblClick ) )
                Attributes.AppendCssClass( "hover" );

            SetAlignment();

            SpanAttributes.CssStyle.ApplyFont( Field );

            Attributes.CssStyle.SetBorder( Field );
            SpanAttributes.CssStyle.SetTextStyle( Field );
            SetTakeFocus();
            SetEnabled();
            SetWordWrap();
        }

        private void SetWordWrap()
        {
            // Only an explicitly set WordWrap of false clips the span: no wrapping, hidden
            // overflow, the label's height, and its width when m_Width is known.
            if( Field.HasPropertyValue( "WordWrap" ) && !Field.WordWrap )
            {
                SpanAttributes.CssStyle[ "white-space" ] = "nowrap";
                SpanAttributes.CssStyle[ "overflow" ] = "hidden";
                if( m_Width != null )
                    SpanAttributes.CssStyle[ "width" ] = m_Width + "px";
                SpanAttributes.CssStyle[ "height" ] = Field.Height + "px";
            }
        }

        private void SetVerticalAlignment( VerticalAlign verticalAlignent )
        {
            // Values other than Top, Middle and Bottom leave vertical-align unset.
            switch( verticalAlignent )
            {
                case VerticalAlign.Top:
                    SpanAttributes.CssStyle[ "vertical-align" ] = "top";
                    break;
                case VerticalAlign.Middle:
                    SpanAttributes.CssStyle[ "vertical-align" ] = "middle";
                    break;
                case VerticalAlign.Bottom:
                    SpanAttributes.CssStyle[ "vertical-align" ] = "bottom";
                    break;
            }
        }

        private void SetAlignment()
        {
            // Vertical placement goes on the span and horizontal text-align on the outer element;
            // left alignments set no text-align, and AlignNumeric is treated like CenteredRight.
            switch( Field.Alignment )
            {
                case Alignment.AlignTopLeft:
                    SetVerticalAlignment( VerticalAlign.Top );
                    break;

                case Alignment.CenteredTop:
                    SetVerticalAlignment( VerticalAlign.Top );
                    Attributes.CssStyle[ "text-align" ] = "center";
                    break;

                case Alignment.RightTop:
                    SetVerticalAlignment( VerticalAlign.Top );
                    Attributes.CssStyle[ "text-align" ] = "right";
                    break;

                // No center here is deliberate - use of center is "assumed" not "deliberate".
                case Alignment.CenteredLeft:
                    SetVerticalAlignment( VerticalAlign.Middle );
                    break;

                case Alignment.Centered:
                    SetVerticalAlignment( VerticalAlign.Middle );
                    Attributes.CssStyle[ "text-align" ] = "center";
                    break;

                case Alignment.CenteredRight:
                    SetVerticalAlignment( VerticalAlign.Middle );
                    Attributes.CssStyle[ "text-align" ] = "right";
                    break;

                case Alignment.LeftBottom:
                    SetVerticalAlignment( VerticalAlign.Bottom );
                    break;

                case Alignment.CenteredBottom:
                    SetVerticalAlignment( VerticalAlign.Bottom );
                    Attributes.CssStyle[ "text-align" ] = "center";
                    break;

                case Alignment.RightBottom:
                    SetVerticalAlignment( VerticalAlign.Bottom );
                    Attributes.CssStyle[ "text-align" ] = "right";
                    break;

                case Alignment.AlignNumeric:
                    SetVerticalAlignment( VerticalAlign.Middle );
                    Attributes.CssStyle[ "text-align" ] = "right";
                    break;

                default:
                    // Unlisted alignments only write a trace message and leave placement at its
                    // defaults.
                    Trace.Write( "Label - Unsupported alignment type." );
                    break;
            }
        }

        private void SetTakeFocus()
        {
            // A label that does not take focus on click marks its span unselectable.
            if(Field.TakeFocusOnClick==false)
                SpanAttributes[ "unselectable" ] = "on";
        }

        private void SetEnabled()
        {
            // Enabled labels get a tab index of ZOrder plus one, negated when TabStop is off, so
            // ZOrder 3 gives 4 or -4; disabled labels get no tab index, and their span is disabled
            // and unselectable.
            if( Enabled )
            {
                var index = Field.ZOrder;
                if( Field.TabStop )
                    TabIndex = (short) ( index + 1 );
                else
                    TabIndex = (short)-( index + 1 );
            }
            else
            {
                SpanAttributes.Disabled();
                SpanAttributes[ "unselectable" ] = "on";
            }
        }

        private void SetEvents()
        {
            // Disabled labels get no events. Click handlers are skipped when a buddy control or a
            // visible anchor exists, and the buddy event is added only for a non-empty
            // BuddyControl.
            if( Enabled )
            {
                Field.BuddyControl.CallActionWhenNotEmpty( () => Attributes.AppendEvent( "buddy" ) );
                SetChangeEvents( SpanAttributes );
                if( !BuddyHandlerInstalled && !AnchorVisible )
                    SetClickEvents( Attributes );
                SetFocusEvents( Attributes );
                SetMouseEvents( SpanAttributes );
            }
        }
    }
}
