/*
 * Mutable struct of printer settings mixing strings, short codes and flags; sPaperSource1,
 * sPaperSource2, sEnvelope and sPaperSize are short, so they can hold the PrinterPaperSources,
 * PrinterEnvelopes and PrinterPaperSizes values, including 0x100 for Custom.
 */
namespace ixrinia.Communications
{
    internal struct _Printer
    {
        public string device;
        public string printer;
        public string mfrtypmdl;
        public string font;
        public string formFeed;
        public short sPaperSource1;
        public short sPaperSource2;
        public short sEnvelope;
        public short orientation;
        public string MSGQName;
        public string MSGQLib;
        public string WSCSTName;
        public string WSCSTLib;
        public string ASCII899;
        public string transform;
        public short sPaperSize;
        public short sSCSFontSize;
        public string LeftMargin;
        public string RightMargin;
        public string TopMargin;
        public string BottomMargin;
        public bool bPrintToFile;
        public bool bOverwriteFile;
        public short sFileType;
        public string FileName;
        public string FontName;
        /// <summary>
        /// Paper length and width are int, unlike the short size code, while the margins above are
        /// strings rather than numbers.
        /// </summary>
        public int iPaperLength;
        public int iPaperWidth;
        public bool bCharDensity;
        public bool bHostPaperSize;
        public string PDF;
    }
}
