using System.Windows;
using System.Windows.Input;

namespace ixrinia.IDE
{
    /// <summary>
    /// Implements the user's options for performing find and replace operations.
    /// </summary>
    public class FindOptions : Utilities.ObservableObject
    {
        #region Properties

        #region Direction
        
        /// <summary>
        /// Gets or sets the user's directional search preference.
        /// </summary>
        /// <remarks>This property may be bound to the UI.</remarks>
        public Directions Direction
        {
            get { return m_Direction; }
            // DirectionInt is raised too, because it is derived from this field and menu bindings
            // depend on it.
            set { SetProperty(ref m_Direction, value, "Direction", "DirectionInt"); }
        }
        private Directions m_Direction = Directions.Down;

        #endregion
        #region DirectionInt

        /// <summary>
        /// Provides a user setting for search direction.
        /// </summary>
        /// <remarks>Needed to bind a menu item to the search direction.</remarks>
        public int DirectionInt
        {
            get { return (int)Direction; }
            // The integer is cast without range checking; with the Directions enum, 0 means Up and
            // 1 means Down.
            set { Direction = (Directions)value; }
        }
        #endregion
        #region Find

        /// <summary>
        /// Specifies the string to locate.
        /// </summary>
        public string Find
        {
            get { return m_Find; }
            // Requery is forced so that commands depending on CanFind update their enabled state
            // while the user types.
            set { SetProperty(ref m_Find, value, CommandManager.InvalidateRequerySuggested, "Find", "CanFind"); }
        }
        private string m_Find = "";

        #endregion
        #region CanFind

        /// <summary>
        /// Gets a boolean indicating whether a search option is available.
        /// </summary>
        public bool CanFind => m_Find.Length > 0;

        #endregion
        #region Replace

        /// <summary>
        /// Specifies the replacement string.
        /// </summary>
        public string Replace
        {
            get { return m_Replace; }
            set { SetProperty(ref m_Replace, value, "Replace"); }
        }
        private string m_Replace = "";

        #endregion
        #region MatchCase

        /// <summary>
        /// Gets or sets a boolean indicating whether the search should be case sensitive.
        /// </summary>
        public bool MatchCase
        {
            get { return m_MatchCase; }
            set { SetProperty(ref m_MatchCase, value, "MatchCase"); }
        }
        private bool m_MatchCase;

        #endregion
        #region IsFindMode

        /// <summary>
        /// Gets a boolean indicating whether this is a find or replace operation.
        /// </summary>
        public bool IsFindMode
        {
            get { return !IsReplaceMode; }
        }

        #endregion
        #region IsReplaceMode

        /// <summary>
        /// Gets or sets a boolean indicating whether this is a find/or replace operation.
        /// </summary>
        public bool IsReplaceMode
        {
            get { return m_ReplaceMode; }
            // All three names are raised because IsFindMode and ReplaceVisibility are both
            // computed from this one field.
            set { SetProperty(ref m_ReplaceMode, value, "IsFindMode", "IsReplaceMode", "ReplaceVisibility"); }
        }
        private bool m_ReplaceMode;

        #endregion
        #region ReplaceVisibility

        /// <summary>
        /// Used to hide the replace UI.
        /// </summary>
        public Visibility ReplaceVisibility
        {
            get
            {
                if (m_ReplaceMode)
                {
                    return Visibility.Visible;
                }
                else
                {
                    // Collapsed, rather than Hidden, gives up the replace row's space so the panel
                    // shrinks to a single row.
                    return Visibility.Collapsed;
                }
            }
        }
         
        #endregion

        #endregion
        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public FindOptions()
        {
        }

        #endregion

        #region Directions

        /// <summary>
        /// Specifies search direction.
        /// </summary>
        public enum Directions
        {
            Up,
            Down
        }

        #endregion
    }
}
