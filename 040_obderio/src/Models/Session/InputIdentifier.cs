namespace obderio.Models.Session
{
    /// <summary>
    /// Identifies an input element of the page, posted by the browser as JSON: the screen (form) it
    /// sits on, the field ID and, for a grid, the row and column of the cell.
    /// </summary>
    public class InputIdentifier
    {
        public ScreenType Screen { get; set; }

        public int ID { get; set; } = -1;

        public int Row { get; set; } = -1;

        public int Column { get; set; } = -1;
    }
}
