/*
 * Holds the state of one HTML element for a view to render: a tag, an attribute bag and child
 * elements. Most typed properties, such as CssClass, ID, ToolTip, Type, TabIndex and Disabled,
 * read and write entries of the single Attributes collection. The layout properties write CSS
 * entries into that collection's CssStyle, so the collection holds everything a renderer needs.
 * Height, Width, HorizontalAlign, VerticalAlign and TabIndex also keep their last value in a
 * field, because their getters return that field rather than reading the attribute back. Text
 * becomes markup through HtmlText, and is encoded unless RawText is set.
 */
namespace obderio.ViewModels
{
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	[DebuggerDisplay("HtmlTagViewModel(Tag: {Tag} CssClass: {CssClass})")]
	public class HtmlTagViewModel
	{
		/// <summary>
		/// One empty list shared by every instance, returned by Children until Add first creates a
		/// list for that instance.
		/// </summary>
		private static readonly List<HtmlTagViewModel> EmptyChildren = new List<HtmlTagViewModel>();

		private List<HtmlTagViewModel> m_Children;
        private HtmlString m_HtmlText;

        /// <summary>
        /// Starts with an Unknown tag and an attribute collection backed by its own StateBag, so
        /// each instance writes attributes and styles to separate storage.
        /// </summary>
        public HtmlTagViewModel()
		{
			Tag = HtmlTextWriterTag.Unknown;
            Attributes = new AttributeCollection(new StateBag());
        }

        public HtmlTextWriterTag Tag { get; set; }

		public AttributeCollection Attributes { get; private set; }

		/// <summary>
		/// Style is not separate state. It is the CssStyle of Attributes, so style entries live in
		/// the same collection as the other attributes.
		/// </summary>
		public CssStyleCollection Style
		{
			get
			{
				return Attributes.CssStyle;
			}
		}

		public bool Visible { get; set; } = true;

		public List<HtmlTagViewModel> Children
		{
			get
			{
				return m_Children ?? EmptyChildren;
			}
		}


		public string CssClass
		{
			get
			{
				// A missing class attribute reads as an empty string, never null.
				return Attributes["class"] ?? string.Empty;
			}
			set
			{
				// Assigning replaces the whole class attribute, so classes appended earlier
				// through the attribute collection are lost if this is set afterwards.
				Attributes["class"] = value;
			}
		}

		public bool Disabled
		{
			get
			{
				// True when a disabled key exists at all, whatever its value; the setter stores it
				// with an empty value.
				return Attributes.Keys.Cast<string>().Contains("disabled");
			}
			set
			{
				if (value)
				{
					Attributes.Add("disabled", string.Empty);
				}
				else
				{
					Attributes.Remove("disabled");
				}
			}
		}

        private Unit m_Height = 0;

		public string Display
        {
			get
			{
				return Style[HtmlTextWriterStyle.Display] ?? string.Empty;
			}
            set { Style[HtmlTextWriterStyle.Display] = value; }
        }

        /// <summary>
        /// Gets or sets the  text as an instance of <see cref="HtmlString"/>
        /// </summary>
		public virtual HtmlString HtmlText
        {
			// Resolution order: a value stored through the setter wins. Otherwise Text is wrapped,
			// HTML-encoded unless RawText is true, so "a<b" becomes "a&lt;b". An empty or null
			// Text yields null. Storing null through the setter brings back the computed
			// behaviour.
			get
			{
				// If no first-class HtmlString text instance got stored try to
                // compute it automatically.
                if (m_HtmlText != null)
                {
                    return m_HtmlText;
                }
	            if (!string.IsNullOrEmpty(Text))
	            {
                    // If this view model doesn't support &lt;-encoded HTML, we
			        // need to encode it manually.
		            if (!RawText)
		            {
			            return new HtmlString(HttpUtility.HtmlEncode(Text));
		            }
		            return new HtmlString(Text);
	            }

	            return null;
            }
            set { m_HtmlText = value; }
        }

        public virtual string ID
        {
            get
            {
                return Attributes["id"] ?? string.Empty;
            }
            set
            {
                Attributes["id"] = value;
            }
        }

	    public virtual string Name
        {
            get
            {
                return Attributes["id"] ?? string.Empty;
            }
            set
            {
                Attributes["id"] = value;
            }
        }

	    public virtual Unit Height
        {
            get
            {
                return m_Height;
            }
            set
            {
                m_Height = value;
                // The Unit is also written to the style in its string form, so Unit.Pixel(20)
                // becomes "20px"; the getter returns the stored Unit, not the style entry.
                Style[HtmlTextWriterStyle.Height] = value.ToString();
            }
        }

        public HorizontalAlign HorizontalAlign
        {
            get
            {
                return m_HorizontalAlign;
            }
            set
            {
                // Only Left, Right and Center map to text-align. Any other value, such as NotSet,
                // throws NotSupportedException after the field has already been assigned.
                m_HorizontalAlign = value;
                switch (m_HorizontalAlign)
                {
                    case HorizontalAlign.Left:
                        Style[HtmlTextWriterStyle.TextAlign] = "left";
                        break;
                    case HorizontalAlign.Right:
                        Style[HtmlTextWriterStyle.TextAlign] = "right";
                        break;
                    case HorizontalAlign.Center:
                        Style[HtmlTextWriterStyle.TextAlign] = "center";
                        break;
                    default:
                        throw new System.NotSupportedException();
                }
            }
        }

	    public virtual bool RawText { get; set; }

	    /// <summary>
	    /// Stays -1 until TabIndex is set, and no tabindex attribute exists before the first
	    /// assignment.
	    /// </summary>
	    private int m_TabIndex = -1;

		public int TabIndex
        {
			get
	        {
                return m_TabIndex;
			}
			set
			{
                m_TabIndex = value;
				Attributes["tabindex"] = value.ToString();
			}
        }

	    public virtual string Text { get; set; }

        public virtual string ToolTip
        {
            get
            {
                return Attributes["title"] ?? string.Empty;
            }
            set
            {
                Attributes["title"] = value;
            }
        }

        public string Type
        {
            get
            {
                return Attributes["type"] ?? string.Empty;
            }
            set
            {
                Attributes["type"] = value;
            }
        }

        public VerticalAlign VerticalAlign
        {
            get
            {
                return m_VerticalAlign;
            }
            set
            {
                // Only Top, Middle and Bottom are accepted. NotSet or any other value throws
                // NotSupportedException, again after the field is assigned.
                m_VerticalAlign = value;
                switch (m_VerticalAlign)
                {
                    case VerticalAlign.Top:
                        Style[HtmlTextWriterStyle.VerticalAlign] = "top";
                        break;
                    case VerticalAlign.Middle:
                        Style[HtmlTextWriterStyle.VerticalAlign] = "middle";
                        break;
                    case VerticalAlign.Bottom:
                        Style[HtmlTextWriterStyle.VerticalAlign] = "bottom";
                        break;
                    default:
                        throw new System.NotSupportedException();
                }
            }
        }

        public virtual Unit Width
        {
            get
            {
                return m_Width;
            }
            set
            {
                m_Width = value;
                Style[HtmlTextWriterStyle.Width] = value.ToString();
            }
        }

        private Unit m_Width = 0;
        private HorizontalAlign m_HorizontalAlign;
        private VerticalAlign m_VerticalAlign;

        /// <summary>
        /// Creates the child list on first use, so instances without children never allocate one.
        /// </summary>
        public void Add(HtmlTagViewModel child)
		{
            if (m_Children == null)
            {
                m_Children = new List<HtmlTagViewModel>();
            }
            m_Children.Add(child);
		}

        public void Remove(HtmlTagViewModel child)
        {
            // Removing from an instance that has no children does nothing.
            m_Children?.Remove(child);
        }
    }
}
