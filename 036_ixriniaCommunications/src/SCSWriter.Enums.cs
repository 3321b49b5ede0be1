/*
 * Enumerations for printer output: output target, envelopes, form feeds, paper sizes and paper
 * sources.
 */
namespace ixrinia.Communications
{
    /// <summary>
    /// No member is 0, so default(SCSType) is an unnamed value. TEXT_FILE, PRINTER_TEXT and Text
    /// are all 2, and PDF_FILE, PRINTER_XPS and PDF are all 3.
    /// </summary>
    public enum SCSType
    {
        PRINTER = 1,
        TEXT_FILE = 2,
        PDF_FILE = 3,
        PRINTER_TEXT = TEXT_FILE,
        PRINTER_XPS = PDF_FILE,
        Printer = PRINTER,
        Text = TEXT_FILE,
        PDF = PDF_FILE
    }

    /// <summary>
    /// None is 255 rather than 0, so default(PrinterEnvelopes) is Default, not None.
    /// PrinterPaperSources follows the same pattern.
    /// </summary>
    public enum PrinterEnvelopes
    {
        None = 255,
        Default = 0,
        B5 = 6,
        C5 = 12,
        DL = 13,
        Monarch = 9,
        Number9 = 10,
        Number10 = 11
    }

    public enum PrinterFormFeeds
    {
        Continuous,
        Uncut,
        Autocut,
        FormFeedUncut = Uncut,
        FormFeedAutocut = Autocut
    }

    public enum PrinterPaperSizes
    {
        Default = 0,
        A3 = 8,
        A4 = 9,
        A5 = 11,
        B4 = 12,
        B5 = 13,
        Executive = 7,
        Ledger = 4,
        Legal = 5,
        Letter = 1,
        Custom = 256
    }

    public enum PrinterPaperSources
    {
        None = 255,
        Default = 0,
        A3 = 14,
        A4 = 4,
        A5 = 5,
        B4 = 15,
        B5 = 6,
        Executive = 3,
        Ledger = 16,
        Legal = 2,
        Letter = 1,
        Continuous80 = 7,
        Continuous132 = 8,
        Continuous80Column = Continuous80,
        Continuous132Column = Continuous132
    }
}
