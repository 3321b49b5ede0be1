using System;
using System.Collections;
using System.Windows.Controls;


namespace ixrinia.IDE
{
    /// <summary>
    /// Used to store data that will be bound to a TreeView control.
    /// </summary>
    public class TVItem
    {
        public String Text;
        public ArrayList Children;

        public bool bFontFold;
        public bool bIsExpanded;

        /// <summary>
        /// Constructs an empty TVItem instance.
        /// </summary>
        public TVItem(TVItem parent)
        {
            // Initialize the local fields.
            this.Text = String.Empty;
            // Children starts empty and is never null after construction, so callers can add to it
            // without a check.
            this.Children = new ArrayList(0);
            this.bFontFold = false;
            this.bIsExpanded = false;

        }

        /// <summary>
        /// Constructs a TVItem instance with the given text.
        /// </summary>
        public TVItem(String strText)
        {
            // Initialize the local fields.
            this.Text = strText;
            // strText is stored as given, so a null stays null here, unlike the other
            // constructor's empty string.
            this.Children = new ArrayList(0);
            this.bFontFold = false;
            this.bIsExpanded = false;

        }
    }
}
