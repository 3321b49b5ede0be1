using System;
using ixrinia.Objects;
using ixrinia.Utilities;
using System.Xml.Linq;

namespace ixrinia.Recognition {
	/// <summary>
	/// Local implementation of a screen writer, used for writing textual screens
	/// </summary>
    public class XmlScreenWriter : IScreenWriter {
		/// <summary>	The identify element  						</summary>
		private XElement m_IdentifyElement;

        public XElement XElement {
			get;
			private set;
		}

        /// <summary>
        /// The Identify element is created and attached on first use, so a writer that writes
        /// nothing adds none.
        /// </summary>
        private XElement IdentifyElement {
			get {
				if (m_IdentifyElement == null) {
					m_IdentifyElement = new XElement("Identify");
					XElement.Add(m_IdentifyElement);
				}

				return m_IdentifyElement;
			}
		}

		/// <summary>
		/// Initializes a new instance of the XmlScreenWriter class
		/// </summary>
		/// <param name="element">	XML element </param>
        public XmlScreenWriter(XElement element) {
			XElement = element;
		}

		/// <summary>
		/// Write an attribute
		/// </summary>
		/// <param name="row">	Row number 		</param>
		/// <param name="column">	Column number 		</param>
        public void WriteNewAttribute(short row, short column) {
			IdentifyElement.Add(
				new XElement("Attribute",
					new XAttribute("row", row),
					new XAttribute("column", column)
				)
			);

		}

		/// <summary>
		/// Writes a new text
		/// </summary>
		/// <param name="row">	Row number 		</param>
		/// <param name="column">	Column number 		</param>
		/// <param name="text">	The text 						</param>
        public void WriteNewText(short row, short column, string text) {
            IdentifyElement.Add(
                new XElement("Text",
                    new XAttribute("row", row),
                    new XAttribute("column", column),
                    new XAttribute("text", text)
                )
            );
        }

		/// <summary>
		/// Write a field
		/// </summary>
		/// <param name="row">		Row number		</param>
		/// <param name="column">	Column number		</param>
		/// <param name="length">	Length of the field in characters 						</param>
		/// <param name="_class">	The class of the field 						</param>
		/// <param name="flags">  	The flags  						</param>
		/// <param name="text">  	The text  						</param>
		/// <param name="propertyWriter">properties of the field</param>
        public void WriteField(short row, short column, short length, short _class, uint flags, string text, PropertyWriter propertyWriter) {
            // Flags, text and properties are not written to XML.
            IdentifyElement.Add(
                        new XElement("Field",
                            new XAttribute("row", row),
                            new XAttribute("column", column),
                            new XAttribute("length", length),
                            new XAttribute("class", _class)
                        )
                    );
        }
    }
}
