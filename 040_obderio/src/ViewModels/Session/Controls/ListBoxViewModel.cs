/*
 * Turns an IListBoxField into list-box render state. The outer Attributes carry position, size,
 * tab index, font and tooltip, while ListBoxAttributes carry the display class, colours and, for
 * enabled fields, click and change events. Items come from Field.CombinedList. Keys of the form
 * value=text are split, and when any key has '=' every entry is padded with non-breaking spaces so
 * the text column lines up. At most one item is marked selected, chosen by ListIndex or by
 * matching Field.Text.
 */
using ixrinia.Fields;
using obderio.Web.Configuration;
using obderio.Web.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ixrinia.Utilities;

namespace obderio.ViewModels.Session.Controls
{
    public class ListBoxViewModel : FieldViewModelBase<IListBoxField>
    {
        /// <summary>
        /// A value type, so Selected has to be set before the item goes into ListItems; setting
        /// Selected through the list indexer would not compile.
        /// </summary>
        public struct ListItem
        {
            /// <summary>
            /// Receives the padded display text built by PadOptionText, including the part after
            /// '='; Data receives the entry's description.
            /// </summary>
            public readonly string Value;
            public readonly string Data;

            private bool m_Selected;
            public bool Selected { get => m_Selected; set => m_Selected = value; }

            public ListItem(string value, string description)
            {
                this.Value = value;
                this.Data = description;
                m_Selected = false;
            }
        }
        public List<ListItem> ListItems { get; private set; }
        public AttributeCollection ListBoxAttributes { get; private set; }
        /// <summary>
        /// Never below 2: an empty or one-item list reports 2, and five items report 5.
        /// </summary>
        public int Size => Math.Max(2,ListItems.Count);

        public static ListBoxViewModel FromContext(HttpContextBase httpContext, IListBoxField field)
        {
            return new ListBoxViewModel(httpContext.Request.Browser, httpContext.Session.HttpSettings(), field);
        }
        public ListBoxViewModel(HttpBrowserCapabilitiesBase browserCapabilities, IHttpSettings httpSettings, IListBoxField field) : base(browserCapabilities, httpSettings, field)
        {
            this.ListItems = new List<ListItem>();
            ListBoxAttributes = new AttributeCollection(new StateBag());

            // Apply list box styles.
            ListBoxAttributes.AppendCssClass(Field.CssDisplayCategoryName);
            // Apply Attributes.
            Attributes.CssStyle["left"] = Field.Left + "px";
            Attributes.CssStyle["top"] = Field.Top + "px";
            Attributes.CssStyle["width"] = Field.Width + "px";
            Attributes.CssStyle["height"] = Field.Height + "px";
            Attributes.ApplyTabIndex(Field);

            // Add Box list items.
            BuildListBoxItems();
            // Apply the FontStyle.
            Attributes.CssStyle.ApplyFont(Field);
            // Apply the Foreground Color.
            ListBoxAttributes.CssStyle.ApplyForegroundColor(Field);
            // Apply the Background Color.
            ListBoxAttributes.CssStyle.ApplyBackgroundColor(Field);
            // Apply the tool tip.
            Attributes.SetToolTip(Field.ToolTipText);

            SetEvents();
        }

        /// <summary>
        /// Gated on Field.Enabled; the events go on the inner list-box attributes, not the outer
        /// ones.
        /// </summary>
        private void SetEvents()
        {
            if (Field.Enabled)
            {
                SetClickEvents(ListBoxAttributes);
                SetChangeEvents(ListBoxAttributes);
            }
        }

        /// <summary>
        /// Walks CombinedList in order and adds one ListItem per entry. Selection goes to the first
        /// item that either sits at ListIndex (when that property is set and not -1) or whose value
        /// part equals Field.Text. Once a match is found, later items are not checked. Example: if
        /// Text matches index 1 and ListIndex is 3, item 1 is selected.
        /// </summary>
        private void BuildListBoxItems()
        {
            int nWidestValueColumn;
            bool bColumnSeparatorRequired = ColumnSeparatorRequired(out nWidestValueColumn);
            bool matchingValueFound = false;

            for (int x = 0; x < Field.CombinedList.Count; x++)
            {
                string strOptionValue;
                var strOptionText = Field.CombinedList[x].Key;
                string strOptionDescription = Field.CombinedList[x].Value;

                strOptionValue = strOptionText;

                // strOptionValue comes back as the part before '=' or the whole key, and that is
                // what the Field.Text comparison uses.
                strOptionText = PadOptionText(nWidestValueColumn, bColumnSeparatorRequired, strOptionText, out strOptionValue);

                var listItem = new ListItem(strOptionText, strOptionDescription);

                if (!matchingValueFound)
                {
                    int nSelectedListIndex = 0;
                    if (Field.HasPropertyValue("ListIndex"))
                    {
                        nSelectedListIndex = Field.ListIndex;
                        // -1 means no index is set; the Text comparison below still runs.
                        if (nSelectedListIndex != -1)
                        {
                            if (nSelectedListIndex == x)
                            {
                                listItem.Selected = true;
                                matchingValueFound = true;
                            }
                        }
                    }

                    if (!matchingValueFound)
                    {
                        if (strOptionValue == Field.Text)
                        {
                            listItem.Selected = true;
                            nSelectedListIndex = x;
                            matchingValueFound = true;
                        }
                    }
                }
                ListItems.Add(listItem);
            }
        }

        /// <summary>
        /// Returns true if any non-null key contains '='. widestValueColumn becomes the largest
        /// position of '=' or, for keys without it, the full length. Example: keys "A=Alpha",
        /// "BBB=Beta" and "CC" give 1, 3 and 2, so the result is 3 and true.
        /// </summary>
        private bool ColumnSeparatorRequired(out int widestValueColumn)
        {
            var columnSeparatorRequired = false;
            widestValueColumn = 0;
            foreach (var strValue in Field.CombinedList.Where(listItem => listItem.Key != null).Select(listItem => listItem.Key))
            {
                var nDividerLocation = 0;
                if (strValue.IndexOf('=') != -1)
                {
                    nDividerLocation = strValue.IndexOf('=');
                    columnSeparatorRequired = true;
                }
                else
                {
                    nDividerLocation = strValue.Length;
                }
                if (nDividerLocation > widestValueColumn)
                {
                    widestValueColumn = nDividerLocation;
                }
            }
            return columnSeparatorRequired;
        }

        /// <summary>
        /// Pads with U+00A0 because HTML collapses ordinary spaces. With a widest column of 3,
        /// "A=Alpha" becomes "A" plus three non-breaking spaces plus "Alpha", "BBB=Beta" becomes
        /// "BBB" plus one, and "CC" becomes "CC" plus two, so every text column starts at position
        /// 4.
        /// </summary>
        private static string PadOptionText(int nWidestValueColumn, bool bColumnSeparatorRequired, string optionText, out string optionValue)
        {
            var nDividerLocation = optionText.IndexOf('=');
            optionValue = optionText;
            if (nDividerLocation != -1)
            {
                optionValue = optionText.Substring(0, nDividerLocation);
                optionText = optionText.Remove(nDividerLocation, 1);
                for (var pad = 0; pad < (nWidestValueColumn - nDividerLocation); pad++)
                {
                    // Each space is inserted at the same index, so they pile up between the value
                    // and the description.
                    optionText = optionText.Insert(nDividerLocation, "\u00A0");
                }
                optionText = optionText.Insert(nDividerLocation, "\u00A0");
            }
            else if (bColumnSeparatorRequired)
            {
                // The loop body is empty because the append sits in the increment clause, adding
                // one space per missing column; the line after adds the separator space.
                for (var pad = 0; pad < (nWidestValueColumn - optionText.Length); optionText = optionText.Insert(optionText.Length, "\u00A0"), pad++)
                {
                }
                optionText = optionText.Insert(optionText.Length, "\u00A0");
            }
            return optionText;
        }
    }
}
