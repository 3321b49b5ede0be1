namespace ixrinia.Repository.Interfaces
{
    /// <summary>
    /// The eight characters that frame a host pop-up window, in the order TL, TM, TR, ML, MR,
    /// BL, BM, BR.
    /// </summary>
    public interface IBorder
    {
        string Key { get; }

        string Characters { get; }

        /// <summary>
        /// The characters with blanks shown as full blocks.
        /// </summary>
        string DisplayCharacters { get; }
        char[] RawCharacters { get; }

        char TopLeftCharacter { get; }
        char TopMiddleCharacter { get; }
        char TopRightCharacter { get; }
        char MiddleLeftCharacter { get; }
        char MiddleRightCharacter { get; }
        char BottomLeftCharacter { get; }
        char BottomMiddleCharacter { get; }
        char BottomRightCharacter { get; }
    }
}
