using System;
using System.ComponentModel;
using System.Text;

namespace ixrinia.Utilities.COM
{
    /// <summary>
    /// Editable wrapper over an IFontDisp; every property reads or writes the live COM font, so
    /// changes apply immediately.
    /// </summary>
    [TypeConverter(typeof(ComStdFontConverter))]
    public class ComStdFont
    {
        private IFontDisp m_IFontDisp;

        /// <summary>
        /// The font is not copied; edits through this wrapper change the control's font.
        /// </summary>
        public ComStdFont(IFontDisp fontDisp )
        {
            this.m_IFontDisp = fontDisp;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this font is bold.
        /// </summary>
        /// <value><c>true</c> if bold; otherwise, <c>false</c>.</value>
        public bool Bold
        {
            get
            {
                return this.m_IFontDisp.Bold;
            }
            set
            {
                this.m_IFontDisp.Bold = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this font is italic.
        /// </summary>
        /// <value><c>true</c> if italic; otherwise, <c>false</c>.</value>
        public bool Italic
        {
            get
            {
                return this.m_IFontDisp.Italic;
            }
            set
            {
                this.m_IFontDisp.Italic = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the font.
        /// </summary>
        /// <value>The name of the font.</value>
        public string Name
        {
            get
            {
                return this.m_IFontDisp.Name;
            }
            set
            {
                this.m_IFontDisp.Name = value;
            }
        }

        /// <summary>
        /// Gets or sets the size of the font.
        /// </summary>
        /// <value>The size of the font.</value>
        public double Size
        {
            get
            {
                return this.m_IFontDisp.Size;
            }
            set
            {
                this.m_IFontDisp.Size = value;
            }
        }

        /// <summary>
        /// Gets the detailed summary
        /// </summary>
        /// <value>The summary.</value>
        public string Summary
        {
            get
            {
                return this.ToString();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this font is underlined.
        /// </summary>
        /// <value><c>true</c> if underlined; otherwise, <c>false</c>.</value>
        public bool Underline
        {
            get
            {
                return this.m_IFontDisp.Underline;
            }
            set
            {
                this.m_IFontDisp.Underline = value;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append (this.Name);
            if (!double.IsNaN(this.Size))
            {
                // Uses the current culture, so the decimal separator may vary.
                result.Append(string.Format(", {0}pt", this.Size));
            }
            if ( this.Bold )
            {
                result.Append(", Bold");

            }
            if ( this.Italic )
            {
                result.Append(", Italic");
            }
            if ( this.Underline )
            {
                result.Append(", Underline");
            }
            return result.ToString();
        }
    }
}
