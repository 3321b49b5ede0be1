namespace ixrinia.Fields
{

    /// <summary>
    /// Backed by short with gaps in the numbering, so the numbers themselves are stored and must
    /// not be renumbered.
    /// </summary>
    public enum InputType : short
    {

        None = 0, //Not a designer property

        Email = 5,

        Number = 8,

        Search = 10,

        Telephone = 11,

        URL = 13,

        // Names ixrinia.ApplicationContext (019) uses.
        Text = 12,

        // Name obderio (040) uses for a plain input.
        [System.ComponentModel.Browsable(false)] StandardInput = None
    }
}
