namespace ixrinia.IDE
{
    /// <summary>
    /// Implements the location of text found within a source code or macro step.
    /// </summary>
    public class FindPosition
    {
        #region Value properties

        #region Offset

        /// <summary>
        /// Gets or sets the zero-based caret position within the script.
        /// </summary>
        /// <remarks>This property is defaulted to -1 (ie, no selection).</remarks>
        public int Offset { get; set; } = -1;

        #endregion
        #region Length

        /// <summary>
        /// Gets or sets the length of the selection.
        /// </summary>
        public int Length { get; set; }

        #endregion
        #region TakeFocus

        /// <summary>
        /// Gets a boolean indicating whether the source window should seize focus during the reveal.
        /// </summary>
        public bool TakeFocus { get; set; } = true;

        #endregion
        #region Text

        /// <summary>
        /// Gets or sets the text found at the location.
        /// </summary>
        public string Text { get; set; }

        #endregion
        #region Name

        /// <summary>
        /// Gets the script or macro name.
        /// </summary>
        public string Name { get; set; }

        #endregion
        #region Treeview item

        /// <summary>
        /// Gets the treeview item associated with the script or macro.
        /// </summary>
        public object Item { get; set; }

        #endregion
        #region Line

        /// <summary>
        /// Gets or sets the line number.
        /// </summary>
        public int Line { get; set; }

        /// <summary>
        /// Line is zero-based and the list shows one-based numbers, so a stored Line of 0 appears
        /// as 1.
        /// </summary>
        public int DisplayLine => Line + 1;

        #endregion
        #region Column

        /// <summary>
        /// Gets or sets the column number.
        /// </summary>
        public int Column { get; set; }

        #endregion
        #region ActionIndex

        /// <summary>
        /// Gets or sets the macro action index.
        /// </summary>
        public int Argument { get; set; } = -1;

        #endregion

        #endregion
        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public FindPosition()
        {
            // Reset leaves Length and Item unchanged; a new instance therefore starts with a
            // Length of 0.
            Reset();
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <remarks>This information is useful when reporting text found and its position within a file.</remarks>
        public FindPosition(FindPosition copy)
        {
            // Every property is copied, including TakeFocus and Text, so a reported hit does not
            // change when the search cursor it came from moves on.
            Name = copy.Name;
            Item = copy.Item;
            Line = copy.Line;
            Column = copy.Column;
            Argument = copy.Argument;
            Offset = copy.Offset;
            Length = copy.Length;
            Text = copy.Text;
            TakeFocus = copy.TakeFocus;
        }

        #endregion
        #region Reset

        /// <summary>
        /// Resets the text position.
        /// </summary>
        public void Reset()
        {
            Line = 0;
            Column = 0;
            // A value of -1 means no macro action and no selection; Argument and Offset share this
            // sentinel.
            Argument = -1;
            Offset = -1;
            TakeFocus = true;
            Text = "";
        }

        #endregion
        #region ResetSelection

        /// <summary>
        /// Resets the selection data.
        /// </summary>
        public void ResetSelection()
        {
            Offset = -1;
            // Unlike Reset, this sets Length to -1 instead of leaving it as it was.
            Length = -1;
        }

        #endregion
        #region Equals

        /// <summary>
        /// Returns true if the current object is equal to the object being compared.
        /// </summary>
        /// <remarks>This method compares the position, selection and focus properties.</remarks>
        public override bool Equals(object obj)
        {
            if (!(obj is FindPosition))
            {
                return false;
            }
            FindPosition that = (FindPosition)obj;
            // Name, Item and Text are left out of the comparison, so identical positions in two
            // different items count as equal.
            return that.Line == Line && that.Column == Column && that.Argument == Argument
                && that.Offset == Offset && that.Length == Length && that.TakeFocus == TakeFocus;
        }

        #endregion
        #region GetHashCode

        /// <summary>
        /// Returns the hash code for this object.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash uses only fields that Equals compares, which keeps equal objects at equal
            // hashes; XOR means swapped values collide, for example a Line of 3 with a Column of 5
            // against a Line of 5 with a Column of 3.
            int hash = Line;
            hash ^= Column;
            hash ^= Argument;
            hash ^= Offset;
            hash ^= Length;
            hash ^= TakeFocus ? 1 : 0;
            return hash;
        }

        #endregion
        #region ToString

        /// <summary>
        /// Reports debugging information.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Line:{0}; Column:{1}; Argument:{2}; TakeFocus:{3}", Line, Column, Argument, TakeFocus);
        }

        #endregion
    }
}
