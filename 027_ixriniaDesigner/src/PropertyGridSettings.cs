/*
 * Holds property-grid layout preferences (grid width, name-column width and alphabetical sorting)
 * together with the last expansion state of each category, by name. The width setters keep the
 * column width between a tenth and nine tenths of the grid width. SaveExpansionStates copies state
 * out of a PropertyCollection and ApplyExpansionStates copies it back in, while Load and Save move
 * everything to and from XML.
 */
using System.Linq;
using System.Xml.Linq;

namespace ixrinia.Designer
{
    public class PropertyGridSettings
    {
        private int m_PropertyGridWidth = 400;
        private int m_PropertyGridColumnWidth = 200;

        public class ExpansionState
        {
            public bool IsExpanded { get; set; }

            public bool IsAdvancedExpanded { get; set; }
        }

        /// <summary>
        /// Keyed by category name; entries survive for categories missing from the current
        /// collection, so their state returns when the category appears again.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, ExpansionState> m_ExpansionStates = new System.Collections.Generic.Dictionary<string, ExpansionState>();

        /// <summary>
        /// The starting column width of 200 already lies inside the 40 to 360 range that the clamp
        /// enforces for width 400.
        /// </summary>
        internal PropertyGridSettings()
        {
            m_PropertyGridWidth = 400;
            m_PropertyGridColumnWidth = 200;
        }

        public bool IsSortAlphabetical { get; set; }

        public int PropertyGridWidth
        {
            get { return m_PropertyGridWidth; }
            // Setting the same value does nothing; a new width re-clamps the current column width.
            // Example: width 100 with column 200 leaves column 90.
            set
            {
                if (value != m_PropertyGridWidth)
                {
                    m_PropertyGridWidth = value;
                    ValidateColumnWidth();
                }
            }
        }

        public int PropertyGridColumnWidth
        {
            get { return m_PropertyGridColumnWidth; }
            // The new value is pulled back into range right after assignment, so the stored value
            // may differ from the one set.
            set
            {
                if (value != m_PropertyGridColumnWidth)
                {
                    m_PropertyGridColumnWidth = value;
                    ValidateColumnWidth();
                }
            }
        }

        /// <summary>
        /// Categories with no saved entry keep their current expansion.
        /// </summary>
        public void ApplyExpansionStates(PropertyCollection properties)
        {
            foreach (var category in properties.Categories)
            {
                ExpansionState expansionState = null;
                if (m_ExpansionStates.TryGetValue(category.Name, out expansionState))
                {
                    category.IsExpanded = expansionState.IsExpanded;
                    category.IsAdvancedExpanded = expansionState.IsAdvancedExpanded;
                }
            }
        }

        /// <summary>
        /// Adds or updates one entry per current category and keeps the entries for other
        /// categories.
        /// </summary>
        public void SaveExpansionStates(PropertyCollection properties)
        {
            foreach (var category in properties.Categories)
            {
                ExpansionState expansionState = null;
                if (!m_ExpansionStates.TryGetValue(category.Name, out expansionState))
                {
                    expansionState = new ExpansionState();
                    m_ExpansionStates.Add(category.Name, expansionState);
                }

                expansionState.IsExpanded = category.IsExpanded;
                expansionState.IsAdvancedExpanded = category.IsAdvancedExpanded;
            }
        }

        /// <summary>
        /// Reads a PropertyGrid child of the given element and changes nothing if there is none.
        /// Width is applied before column width, so the column is clamped against the loaded width.
        /// </summary>
        public void Load(XElement designerElement)
        {
            XElement propertyGridElement = designerElement.Element("PropertyGrid");
            if (propertyGridElement != null)
            {
                XAttribute propertyGridWidthAttribute;
                if ((propertyGridWidthAttribute = propertyGridElement.Attribute("width")) != null)
                {
                    PropertyGridWidth = (int)propertyGridWidthAttribute;
                }

                if ((propertyGridWidthAttribute = propertyGridElement.Attribute("columnWidth")) != null)
                {
                    PropertyGridColumnWidth = (int)propertyGridWidthAttribute;
                }

                XAttribute propertyGridSortAttribute;
                if ((propertyGridSortAttribute = propertyGridElement.Attribute("sortAlphabetical")) != null)
                {
                    IsSortAlphabetical = (bool)propertyGridSortAttribute;
                }

                XElement expansionsElement = propertyGridElement.Element("ExpansionStates");
                if (expansionsElement != null)
                {
                    // Saved states are replaced as a whole only when ExpansionStates exists. Child
                    // element names are not checked. A missing expanded or advanced attribute
                    // makes the bool cast throw, and a missing or repeated name makes Add throw.
                    m_ExpansionStates.Clear();

                    foreach (var categoryElement in expansionsElement.Elements())
                    {
                        var name = (string)categoryElement.Attribute("name");
                        var expansionState = new ExpansionState();
                        expansionState.IsExpanded = (bool)categoryElement.Attribute("expanded");
                        expansionState.IsAdvancedExpanded = (bool)categoryElement.Attribute("advanced");
                        m_ExpansionStates.Add(name, expansionState);
                    }
                }
            }
        }

        /// <summary>
        /// Produces the element that Load expects as a PropertyGrid child, with one Category
        /// element per saved state.
        /// </summary>
        public XElement Save()
        {
            var showPropertyGridElement = new XElement("PropertyGrid");
            showPropertyGridElement.SetAttributeValue("width", this.PropertyGridWidth);
            showPropertyGridElement.SetAttributeValue("columnWidth", this.PropertyGridColumnWidth);
            showPropertyGridElement.SetAttributeValue("sortAlphabetical", this.IsSortAlphabetical);

            var categoryElements = new XElement("ExpansionStates");
            showPropertyGridElement.Add(categoryElements);
            foreach (var pair in m_ExpansionStates)
            {
                string name = pair.Key;
                ExpansionState expansionState = pair.Value;
                var categoryElement = new XElement("Category");
                categoryElements.Add(categoryElement);
                categoryElement.SetAttributeValue("name", name);
                categoryElement.SetAttributeValue("expanded", expansionState.IsExpanded);
                categoryElement.SetAttributeValue("advanced", expansionState.IsAdvancedExpanded);
            }

            return showPropertyGridElement;
        }

        /// <summary>
        /// Clamps the column to between width/10 and width*9/10 in integer division; for width 400,
        /// a column of 500 becomes 360. Assigning through the property re-enters this method on a
        /// change, and for a width of zero or more the inner pass finds the value already in range.
        /// </summary>
        private void ValidateColumnWidth()
        {
            PropertyGridColumnWidth = System.Math.Max(PropertyGridColumnWidth, PropertyGridWidth / 10);
            PropertyGridColumnWidth = System.Math.Min(PropertyGridColumnWidth, PropertyGridWidth * 9 / 10);
        }
    }
}
