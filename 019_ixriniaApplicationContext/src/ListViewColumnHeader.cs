using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Represents a header within the header collection.
    /// </summary>
    [DisplayName("ListViewColumnHeader")]
    public class ListViewColumnHeader : ObservableObject, IListViewColumnHeader
    {
        ListViewColumnAlignment m_Alignment;
        int m_Icon;
        string m_Tag;
        string m_Text;
        int m_Width;

        /// <summary>
        /// Creates an instance of a header.
        /// </summary>
        public ListViewColumnHeader()
        {
            // Goes through the property so the field starts at 100, the same value the
            // DefaultValue attribute declares and Serialize leaves out.
            Width = 100;
        }

        /// <summary>
        /// Creates an instance of a header from its XML representation.
        /// </summary>
        /// <param name="column">The XML element describing the column.</param>
        public ListViewColumnHeader(XElement column)
            : this()
        {
            // Each attribute is read only when present. A missing attribute leaves the constructor
            // default: null text, icon 0, left alignment, width 100.
            column.Attributes()
                  .Where(attribute => attribute.Name == "name")
                  .ForEach(attribute => Text = attribute.Value);

            // int.Parse throws FormatException or OverflowException on a malformed value, and the
            // exception escapes the constructor.
            column.Attributes()
                  .Where(attribute => attribute.Name == "icon")
                  .ForEach(attribute => Icon = int.Parse(attribute.Value));

            // The cast is not range-checked, so an unknown number becomes an undefined enum value
            // rather than an error.
            column.Attributes()
                  .Where(attribute => attribute.Name == "alignment")
                  .ForEach(attribute => Alignment = (ListViewColumnAlignment)int.Parse(attribute.Value));

            column.Attributes()
                  .Where(attribute => attribute.Name == "width")
                  .ForEach(attribute => Width = int.Parse(attribute.Value));
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the column's alignment.
        /// </summary>
        [Description("Gets or sets the column's alignment.")]
        [PropertyCode(ListViewColumnHeaderProperties.COLUMNHEADERPROP_ALIGNMENT)]
        [DefaultValue(ListViewColumnAlignment.Left)]
        public ListViewColumnAlignment Alignment
        {
            get { return m_Alignment; }
            set { SetProperty(ref m_Alignment, value); }
        }

        /// <summary>
        /// Gets or sets the index of the icon in the associated ImageList that will be displayed within the column header.
        /// </summary>
        [Description("Gets or sets the index of the icon in the associated ImageList that will be displayed within the column header.")]
        [PropertyCode(ListViewColumnHeaderProperties.COLUMNHEADERPROP_ICON)]
        [DefaultValue(0)]
        public int Icon
        {
            get { return m_Icon; }
            set { SetProperty(ref m_Icon, value); }
        }

        /// <summary>
        /// Gets the index of the current column.
        /// </summary>
        [Description("Gets the index of the current column.")]
        [PropertyCode(ListViewColumnHeaderProperties.COLUMNHEADERPROP_INDEX)]
        [RuntimeOnly(true)]
        [ReadOnly(true)]
        public int Index { get; internal set; }

        /// <summary>
        /// Stores additional information about an object.
        /// </summary>
        [Description("Stores additional information about an object.")]
        [PropertyCode(ListViewColumnHeaderProperties.COLUMNHEADERPROP_TAG)]
        [DefaultValue("")]
        public string Tag
        {
            get { return m_Tag; }
            set { SetProperty(ref m_Tag, value); }
        }

        /// <summary>
        /// Gets or sets the text associated with the column header.
        /// </summary>
        [Description("Gets or sets the text associated with the column header.")]
        [PropertyCode(ListViewColumnHeaderProperties.COLUMNHEADERPROP_TEXT)]
        [DefaultValue("")]
        public string Text
        {
            get { return m_Text; }
            set { SetProperty(ref m_Text, value); }
        }

        /// <summary>
        /// Gets or sets the width of the column, in pixels.
        /// </summary>
        [Description("Gets or sets the width of the column, in pixels.")]
        [PropertyCode(ListViewColumnHeaderProperties.COLUMNHEADERPROP_WIDTH)]
        [DefaultValue(100)]
        public int Width
        {
            get { return m_Width; }
            set { SetProperty(ref m_Width, value); }
        }

        #endregion

        internal XElement Serialize()
        {
            XElement columnElement = new XElement("Column");

            // "name" is always written, and a null Text becomes "". A null Text therefore reads
            // back as an empty string, not null. Tag and Index are never written, so they are lost
            // on a round trip.
            columnElement.Add(new XAttribute("name", Text ?? string.Empty));

            // Alignment, icon and width are written only when they differ from the defaults the
            // XML constructor assumes. A header written here and read back keeps its values.
            if (Alignment != 0)
                columnElement.Add(new XAttribute("alignment", (int)Alignment));

            if (Icon != 0)
                columnElement.Add(new XAttribute("icon", Icon));

            if (Width != 100)
                columnElement.Add(new XAttribute("width", Width));

            return columnElement;
        }
    }
}
