/*
 * Models one record format and applies its keywords to a running screen session. The XML
 * constructor reads the format's attributes and converts 1-based rows and columns to 0-based. It
 * then loads keywords, indicators and fields, shifts window fields one column right, places hidden
 * and program fields out of the way, and orders WDWTITLE after the other keywords; ToXml writes
 * the same shape back. The static ApplyKeyword routes each keyword by name to a handler that
 * changes the KeywordContext's RecordFormatData, Screen, JobData or Job, while QueryKeyword writes
 * cursor details back into fields. Builder assembles formats in code without running that XML
 * processing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Linq;
using ixrinia.Communications;
using ixrinia.Recognition;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using DateTime = System.DateTime;
using ixrinia.Utilities.Logging;

namespace ixrinia.OpenAccess
{
    /// <summary>
    /// The debugger shows each instance by its Name, which stays null for a Builder format until
    /// Name is set.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("RecordFormat({Name})")]
    public class RecordFormat
    {
        /// <summary>
        /// Win32 sound identifier passed to MessageBeep by the ALARM and MSGALARM handlers.
        /// </summary>
        private const int MB_ICONEXCLAMATION = 48;

        /// <summary>
        /// Calls the Windows user32 MessageBeep function, so the beep needs Windows; both callers
        /// ignore the returned success flag.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "MessageBeep")]
        public static extern bool MessageBeep(int sound);

        /// <summary>
        /// Horizontal placement of a WDWTITLE title; None means the keyword gave no choice and is
        /// resolved to Left, or to Center for a bottom title.
        /// </summary>
        private enum HorzAlign
        {
            None,
            Left,
            Center,
            Right
        }

        /// <summary>
        /// Vertical placement of a WDWTITLE title; None is resolved to Top.
        /// </summary>
        private enum VertAlign
        {
            None,
            Top,
            Bottom
        }

        public string Name { get; private set; }

        public string Library { get; private set; }

        public string File { get; private set; }

        /// <summary>
        /// Compared with "SFL" and "SFLCTL" by the paging key, window and title handlers and by
        /// AssignUniqueColumns.
        /// </summary>
        public string Type { get; private set; }

        public string AssociatedFormat { get; private set; }

        /// <summary>
        /// Defaults to "80" in the private constructor, but the XML constructor overwrites it with
        /// the mode attribute, so a missing attribute leaves it null.
        /// </summary>
        public string ScreenMode { get; private set; }

        /// <summary>
        /// 0-based: the XML constructor subtracts one and clamps at zero, so strRow 1 and strRow 0
        /// both give 0, and ToXml writes back StartRow + 1.
        /// </summary>
        public int StartRow { get; private set; }

        public int EndRow { get; private set; }

        /// <summary>
        /// Get-only, so only the XML constructor can set it, and a Builder format always reports
        /// false.
        /// </summary>
        public bool UseDBCS { get; }

        /// <summary>
        /// True only when the wind attribute is exactly "Y"; window formats get their displayed
        /// fields moved one column right.
        /// </summary>
        public bool IsWindow { get; private set; }

        /// <summary>
        /// 0-based; WDWTITLE, WINDOW and GetWindowOffsets turn it back into screen positions by
        /// adding offsets.
        /// </summary>
        public int WindowRow { get; private set; }

        public int WindowColumn { get; private set; }

        public int WindowWidth { get; private set; }

        public int WindowHeight { get; private set; }

        public bool IsCursorSet { get; set; }

        /// <summary>
        /// Each read wraps the live list in a new read-only view, so the view shows later Builder
        /// additions but cannot be used to change the list.
        /// </summary>
        public IReadOnlyList<Keyword> Keywords { get { return m_Keywords.AsReadOnly() ; } }

        /// <summary>
        /// readonly only fixes the reference once construction ends; the XML constructor replaces
        /// the list and Builder.AddKeyword appends to it.
        /// </summary>
        private readonly List<Keyword> m_Keywords = new List<Keyword>();

        public IReadOnlyList<IndicatorDefinition> Indicators { get { return m_Indicators.AsReadOnly() ; } }

        private readonly List<IndicatorDefinition> m_Indicators = new List<IndicatorDefinition>();

        public IReadOnlyList<RecordFormatField> Fields { get { return m_Fields.AsReadOnly() ; } }

        private readonly List<RecordFormatField> m_Fields = new List<RecordFormatField>();

        /// <summary>
        /// Local time of construction, unless the XML carries a timestamp attribute.
        /// </summary>
        public DateTime ServerTimeStamp { get; private set; }

        /// <summary>
        /// Set once AdjustFieldColumnsInWindow has shifted the fields, so a second call does not
        /// shift them again.
        /// </summary>
        private bool IsColumnsAdjusted { get; set; }

        /// <summary>
        /// Shared defaults for the XML constructor and Builder: not a window, screen mode "80",
        /// timestamp taken now.
        /// </summary>
        private RecordFormat()
        {
            ServerTimeStamp = DateTime.Now;
            ScreenMode = "80";
            IsWindow = false;
        }

        /// <summary>
        /// Reads a format element. A missing string attribute gives null; a numeric attribute that
        /// is present but not an integer makes its (int) cast throw FormatException.
        /// </summary>
        public RecordFormat(XElement element)
            : this()
        {
            Name = (string)element.Attribute("name");
            Library = (string)element.Attribute("lib");
            File = (string)element.Attribute("dspf");
            // The dspf attribute wins; file is read only when dspf is missing or empty.
            if (string.IsNullOrEmpty(File))
            {
                File = (string)element.Attribute("file");
            }
            Type = (string)element.Attribute("type");
            AssociatedFormat = (string)element.Attribute("recasc");
            ScreenMode = (string)element.Attribute("mode");
            // Any DBCS attribute counts as set, whatever its value.
            UseDBCS = element.Attribute("DBCS") != null;
            // Example: strRow="5" becomes StartRow 4, and endRow is handled the same way.
            if (element.Attribute("strRow") != null) StartRow = Math.Max(0, (int)element.Attribute("strRow") - 1);
            if (element.Attribute("endRow") != null) EndRow = Math.Max(0, (int)element.Attribute("endRow") - 1);
            if (element.Attribute("wind") != null) IsWindow = (string)element.Attribute("wind") == "Y";
            // X and Y are not clamped, so X="0" gives WindowColumn -1; width and height are taken
            // as they stand.
            if (element.Attribute("X") != null) WindowColumn = (int)element.Attribute("X") - 1;
            if (element.Attribute("Y") != null) WindowRow = (int)element.Attribute("Y") - 1;
            if (element.Attribute("width") != null) WindowWidth = (int)element.Attribute("width");
            if (element.Attribute("height") != null) WindowHeight = (int)element.Attribute("height");
            // A window whose X and Y were both 1, or were both absent, ends up at 0,0 here; only
            // its column is moved to 1 and the row stays 0.
            if (IsWindow)
            {
                if (WindowRow == 0 && WindowColumn == 0)
                {
                    // hack: fix item with messed up x,y positions
                    WindowColumn = 1;
                }
            }
            // ParseExact throws FormatException for any other layout, for example a value with a T
            // separator or one without seconds.
            var timestamp = (string)element.Attribute("timestamp");
            if (timestamp != null) ServerTimeStamp = DateTime.ParseExact(timestamp, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

            var elemKeywords = element.Element("fmtKwds");
            if (elemKeywords != null)
            {
                // Descendants finds fmtKwd elements at any depth, not only direct children, in
                // document order.
                m_Keywords = elemKeywords.Descendants("fmtKwd").Select(keyword => new Keyword(keyword)).ToList();
            }
            var elemIndicators = element.Element("inds");
            // Both branches leave a fresh list, so Indicators is never null after construction.
            if (elemIndicators == null)
            {
                m_Indicators = new List<IndicatorDefinition>() ;
            }
            else
            {
                m_Indicators = elemIndicators.Descendants("ind").Select(elemIndicator => IndicatorDefinition.FromXElement(elemIndicator)).ToList();
            }
            var elemFields = element.Element("flds");
            if (elemFields != null)
            {
                // Each field receives this format as its owner while the format is still being
                // built, before the window shift and column assignment below.
                m_Fields = elemFields.Descendants("fld").Select(elemField => new RecordFormatField(this, elemField)).ToList();
            }

            // The window shift must run before AssignUniqueColumns: the shift skips hidden and
            // program fields, and AssignUniqueColumns then sets their positions outright.
            if (IsWindow)
            {
                AdjustFieldColumnsInWindow();
            }

            AssignUniqueColumns();

            // Sort keywords by priority
            m_Keywords.Sort((Keyword k1, Keyword k2) =>
            {
                // WDWTITLE ranks 1 and every other keyword 0, so the title sorts after the rest.
                // WDWTITLE can inherit WindowBorderAttrs, which WDWBORDER sets, so this order lets
                // the border come first. List.Sort is not stable, so the relative order of the
                // priority-0 keywords may change.
                var  p1 = GetKeywordPriority(k1);
                var  p2 = GetKeywordPriority(k2);
                return (p1 < p2) ? -1 : ((p1 > p2) ? 1 : 0);
            });
        }

        /// <summary>
        /// Writes the attributes that the constructor reads. X, Y, width and height are always
        /// written, even for non-window formats. DBCS is written only when set, because the
        /// constructor treats any DBCS attribute as set.
        /// </summary>
        public XElement ToXml()
        {
            // SetAttributeValue with a null value adds no attribute, so a null property such as an
            // absent recasc stays absent on the way back out.
            XElement elem = new XElement("fmt");
            elem.SetAttributeValue("name", Name);
            elem.SetAttributeValue("lib", Library);
            // Only dspf is written, so a format that was read from a file attribute comes back
            // under dspf.
            elem.SetAttributeValue("dspf", File);
            elem.SetAttributeValue("type", Type);
            elem.SetAttributeValue("recasc", AssociatedFormat);
            elem.SetAttributeValue("mode", ScreenMode);
            if (UseDBCS)
            {
                elem.SetAttributeValue("DBCS", UseDBCS);
            }
            // Converts 0-based rows back to 1-based; a format read with strRow 0 is written with
            // strRow 1.
            elem.SetAttributeValue("strRow", StartRow + 1);
            elem.SetAttributeValue("endRow", EndRow + 1);
            if (IsWindow)
            {
                elem.SetAttributeValue("wind", "Y");
            }
            elem.SetAttributeValue("X", WindowColumn + 1);
            elem.SetAttributeValue("Y", WindowRow + 1);
            elem.SetAttributeValue("width", WindowWidth);
            elem.SetAttributeValue("height", WindowHeight);

            // The three containers are always written, even when empty, and the constructor reads
            // an empty container as an empty list.
            elem.Add(new XElement("fmtKwds", Keywords.Select(keyword => keyword.ToXml("fmtKwd"))));
            elem.Add(new XElement("inds", Indicators.Select(indicator => indicator.ToXml())));
            elem.Add(new XElement("flds", Fields.Select(field => field.ToXml())));

            return elem;
        }

        /// <summary>
        /// Dispatches on the exact, case-sensitive keyword name. Several names share a handler:
        /// SETOF and SETOFF, SFLDSP and SFLDSPCTL, PAGEUP and ROLLDOWN (PRIOR), PAGEDOWN and ROLLUP
        /// (NEXT). Many handlers are empty, so those keywords are accepted without effect.
        /// </summary>
        public static void ApplyKeyword(KeywordContext context)
        {
            switch (context.Keyword.Name)
            {
                case "ALARM":
                    ApplyKeywordALARM(context);
                    break;
                case "ALTHELP":
                    ApplyKeywordALTHELP(context);
                    break;
                case "ALTNAME":
                    ApplyKeywordALTNAME(context);
                    break;
                case "ALTPAGEDWN":
                    ApplyKeywordALTPAGEDWN(context);
                    break;
                case "ALTPAGEUP":
                    ApplyKeywordALTPAGEUP(context);
                    break;
                case "ALWROL":
                    ApplyKeywordALWROL(context);
                    break;
                case "ASSUME":
                    ApplyKeywordASSUME(context);
                    break;
                case "BLINK":
                    ApplyKeywordBLINK(context);
                    break;
                case "CCSID":
                    ApplyKeywordCCSID(context);
                    break;
                case "CHANGE":
                    ApplyKeywordCHANGE(context);
                    break;
                case "CLEAR":
                    // CLEAR, DUP, HELP, HOME, PRINT and the paging keywords all go through
                    // ApplyKeywordAidKey with their fixed key and an optional indicator in the
                    // keyword value.
                    ApplyKeywordAidKey(context, VirtualKey.CLEAR);
                    break;
                case "CLRL":
                    ApplyKeywordCLRL(context);
                    break;
                case "CSRLOC":
                    ApplyKeywordCSRLOC(context);
                    break;
                case "DSPMOD":
                    ApplyKeywordDSPMOD(context);
                    break;
                case "DSPSIZ":
                    ApplyKeywordDSPSIZ(context);
                    break;
                case "DUP":
                    ApplyKeywordAidKey(context, VirtualKey.DUP);
                    break;
                case "ERASE":
                    ApplyKeywordERASE(context);
                    break;
                case "FRCDTA":
                    ApplyKeywordFRCDTA(context);
                    break;
                case "HELP":
                    ApplyKeywordAidKey(context, VirtualKey.HELP);
                    break;
                case "HOME":
                    ApplyKeywordAidKey(context, VirtualKey.HOSTHOME);
                    break;
                case "INDARA":
                    ApplyKeywordINDARA(context);
                    break;
                case "INDTXT":
                    ApplyKeywordINDTXT(context);
                    break;
                case "INVITE":
                    ApplyKeywordINVITE(context);
                    break;
                case "KEEP":
                    ApplyKeywordKEEP(context);
                    break;
                case "MSGALARM":
                    ApplyKeywordMSGALARM(context);
                    break;
                case "MSGLOC":
                    ApplyKeywordMSGLOC(context);
                    break;
                case "OPENPRT":
                    ApplyKeywordOPENPRT(context);
                    break;
                case "OVERLAY":
                    ApplyKeywordOVERLAY(context);
                    break;
                case "OVRATR":
                    ApplyKeywordOVRATR(context);
                    break;
                case "OVRDTA":
                    ApplyKeywordOVRDTA(context);
                    break;
                case "PAGEDOWN":
                    ApplyKeywordAidKey(context, VirtualKey.NEXT);
                    break;
                case "PAGEUP":
                    ApplyKeywordAidKey(context, VirtualKey.PRIOR);
                    break;
                case "PRINT":
                    ApplyKeywordAidKey(context, VirtualKey.PRINT);
                    break;
                case "PROTECT":
                    ApplyKeywordPROTECT(context);
                    break;
                case "PUTOVR":
                    ApplyKeywordPUTOVR(context);
                    break;
                case "REF":
                    ApplyKeywordREF(context);
                    break;
                case "RMVWDW":
                    ApplyKeywordRMVWDW(context);
                    break;
                case "ROLLDOWN":
                    ApplyKeywordAidKey(context, VirtualKey.PRIOR);
                    break;
                case "ROLLUP":
                    ApplyKeywordAidKey(context, VirtualKey.NEXT);
                    break;
                case "RTNDTA":
                    ApplyKeywordRTNDTA(context);
                    break;
                case "SETOF":
                    ApplyKeywordSETOFF(context);
                    break;
                case "SETOFF":
                    ApplyKeywordSETOFF(context);
                    break;
                case "SFL":
                    ApplyKeywordSFL(context);
                    break;
                case "SFLCLR":
                    ApplyKeywordSFLCLR(context);
                    break;
                case "SFLCTL":
                    ApplyKeywordSFLCTL(context);
                    break;
                case "SFLDROP":
                    ApplyKeywordSFLDROP(context);
                    break;
                case "SFLDSP":
                    ApplyKeywordSFLDSP(context);
                    break;
                case "SFLDSPCTL":
                    ApplyKeywordSFLDSP(context);
                    break;
                case "SFLEND":
                    ApplyKeywordSFLEND(context);
                    break;
                case "SFLFOLD":
                    ApplyKeywordSFLFOLD(context);
                    break;
                case "SFLINZ":
                    ApplyKeywordSFLINZ(context);
                    break;
                case "SFLMODE":
                    ApplyKeywordSFLMODE(context);
                    break;
                case "SFLMSG":
                    ApplyKeywordSFLMSG(context);
                    break;
                case "SFLMSGID":
                    ApplyKeywordSFLMSGID(context);
                    break;
                case "SFLMSGRCD":
                    ApplyKeywordSFLMSGRCD(context);
                    break;
                case "SFLNXTCHG":
                    ApplyKeywordSFLNXTCHG(context);
                    break;
                case "SFLPAG":
                    ApplyKeywordSFLPAG(context);
                    break;
                case "SFLRNA":
                    ApplyKeywordSFLRNA(context);
                    break;
                case "SFLSIZ":
                    ApplyKeywordSFLSIZ(context);
                    break;
                case "TEXT":
                    ApplyKeywordTEXT(context);
                    break;
                case "USRRSTDSP":
                    ApplyKeywordUSRRSTDSP(context);
                    break;
                case "VLDCMDKEY":
                    ApplyKeywordVLDCMDKEY(context);
                    break;
                case "WDWBORDER":
                    ApplyKeywordWDWBORDER(context);
                    break;
                case "WDWTITLE":
                    ApplyKeywordWDWTITLE(context);
                    break;
                case "WINDOW":
                    ApplyKeywordWINDOW(context);
                    break;
                // RTNCSRLOC and SFLCSRRRN do nothing when applied; they act through QueryKeyword,
                // which writes cursor results into fields.
                case "RTNCSRLOC":
                    break;
                case "SFLCSRRRN":
                    break;
                default:
                    // Only names not matched above reach here, so function keys such as CF03 land
                    // here while CCSID, CHANGE and CLEAR do not. Any other unmatched name starting
                    // with CA or CF also goes to the function key handlers, where int.Parse throws
                    // if the rest of the name is not a number.
                    if (context.Keyword.Name.StartsWith("CA", StringComparison.Ordinal))
                    {
                        ApplyKeywordCAnn(context);
                    }
                    else if (context.Keyword.Name.StartsWith("CF", StringComparison.Ordinal))
                    {
                        ApplyKeywordCFnn(context);
                    }
                    else
                    {
                        // Unknown keywords are logged and otherwise ignored rather than thrown.
                        context.Logger.Error("OA: Record format keyword not yet supported: " + context.Keyword.Name);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns true for every keyword: other names keep the initial true, and both query
        /// handlers return true on every path.
        /// </summary>
        public static bool QueryKeyword(KeywordContext context)
        {
            var result = true;
            switch (context.Keyword.Name)
            {
                case "RTNCSRLOC":
                    result = QueryKeywordRTNCSRLOC(context);
                    break;
                case "SFLCSRRRN":
                    result = QueryKeywordSFLCSRRRN(context);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Linear search by exact ordinal name equality; returns the first match, or null when no
        /// field has that name.
        /// </summary>
        public RecordFormatField GetField(string name)
        {
            foreach (var field in Fields)
            {
                if (field.Name == name)
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first indicator definition with this number, or null when there is none.
        /// </summary>
        public IndicatorDefinition FindIndicator(int number)
        {
            foreach (var indicator in Indicators)
            {
                if (indicator.Number == number)
                {
                    return indicator;
                }
            }
            return null;
        }

        /// <summary>
        /// Public and guarded by IsColumnsAdjusted, so calling it after the constructor has already
        /// shifted a window's fields changes nothing. Example: a Both field at column 10 moves to
        /// 11, while Hidden and Program fields stay where they are.
        /// </summary>
        public void AdjustFieldColumnsInWindow()
        {
            // For windows, an SBA is required at the home position
            // So we offset the fields by an extra column
            if (IsColumnsAdjusted)
            {
                // Only adjust once
                return;
            }
            foreach (var field in Fields)
            {
                if (field.Usage != Usage.Hidden && field.Usage != Usage.Program)
                {
                    field.Column++;
                }
            }
            IsColumnsAdjusted = true;
        }

        /// <summary>
        /// Registers an AID key as valid, gated by the indicator parsed from the keyword value, and
        /// records paging state on the subfile; nothing happens when the context is inactive.
        /// </summary>
        private static void ApplyKeywordAidKey(KeywordContext context, VirtualKey key)
        {
            if (!context.IsActive)
            {
                return;
            }

            string indicator = context.Keyword.Value;

            string unparsed = "";
            int indicatorNumber = DdsUtilities.ParseIndicator(indicator, out unparsed, context.Logger);
            switch (key)
            {
                // The subfile paging flags are set only for SFL and SFLCTL formats that have a
                // Subfile.
                case VirtualKey.PRIOR:    // Page Up
                    context.RecordFormatData.AddValidKey(key, indicatorNumber, KeyPurpose.PageUp);
                    if (context.RecordFormatData?.Subfile != null)
                    {
                        if (context.RecordFormatData.RecordFormat.Type == "SFL" || context.RecordFormatData.RecordFormat.Type == "SFLCTL")
                        {
                            context.RecordFormatData.Subfile.IsPageUp = true;
                        }
                    }
                    break;
                case VirtualKey.NEXT:   // Page Down
                    context.RecordFormatData.AddValidKey(key, indicatorNumber, KeyPurpose.PageDown);
                    if (context.RecordFormatData?.Subfile != null)
                    {
                        if (context.RecordFormatData.RecordFormat.Type == "SFL" || context.RecordFormatData.RecordFormat.Type == "SFLCTL")
                        {
                            context.RecordFormatData.Subfile.IsPageDown = true;
                        }
                    }
                    // Enabling the next-page key also registers PRIOR with indicator 0 as PageUp,
                    // so page up is registered whenever page down is.
                    context.RecordFormatData.AddValidKey(VirtualKey.PRIOR, 0, KeyPurpose.PageUp);
                    break;
                case VirtualKey.HELP:   // Help
                    context.RecordFormatData.AddValidKey(key, indicatorNumber, KeyPurpose.Help);
                    break;
                // Keys other than PRIOR, NEXT and HELP are added without a KeyPurpose argument.
                default:
                    context.RecordFormatData.AddValidKey(key, indicatorNumber);
                    break;
            }
        }

        /// <summary>
        /// Beeps once each time the keyword is applied with an active context.
        /// </summary>
        private static void ApplyKeywordALARM(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            MessageBeep(MB_ICONEXCLAMATION);
        }

        /// <summary>
        /// Adds an alternate help key. An empty value means CA01, and only four-character CAnn
        /// values are used, so a value such as CF01 adds nothing.
        /// </summary>
        private static void ApplyKeywordALTHELP(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            string param = context.Keyword.Value;
            if (string.IsNullOrEmpty(param))
            {
                param = "CA01";
            }
            if (param.Length == 4 && param.Substring(0, 2) == "CA")
            {
                // The key is counted from F1: CA05 gives F1 + 4. A non-numeric suffix makes
                // int.Parse throw.
                var key = (VirtualKey)((int)VirtualKey.F1 + int.Parse(param.Substring(2)) - 1);
                context.RecordFormatData.AddValidKey(key, 0, KeyPurpose.Help);
            }
        }

        private static void ApplyKeywordALTNAME(KeywordContext context)
        {
            // Deprecated
        }

        /// <summary>
        /// Same pattern as ALTHELP, but the default is CF08, only CFnn values are accepted and the
        /// key is added with purpose PageDown.
        /// </summary>
        private static void ApplyKeywordALTPAGEDWN(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            string param = context.Keyword.Value;
            if (string.IsNullOrEmpty(param))
            {
                param = "CF08";
            }
            if (param.Length == 4 && param.Substring(0, 2) == "CF")
            {
                var key = (VirtualKey)((int)VirtualKey.F1 + int.Parse(param.Substring(2)) - 1);
                context.RecordFormatData.AddValidKey(key, 0, KeyPurpose.PageDown);
            }
        }

        /// <summary>
        /// Same pattern as ALTPAGEDWN, with default CF07 and purpose PageUp.
        /// </summary>
        private static void ApplyKeywordALTPAGEUP(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            string param = context.Keyword.Value;
            if (string.IsNullOrEmpty(param))
            {
                param = "CF07";
            }
            if (param.Length == 4 && param.Substring(0, 2) == "CF")
            {
                var key = (VirtualKey)((int)VirtualKey.F1 + int.Parse(param.Substring(2)) - 1);
                context.RecordFormatData.AddValidKey(key, 0, KeyPurpose.PageUp);
            }
        }

        private static void ApplyKeywordALWROL(KeywordContext context)
        {
            // Only used by SQL RPG
            // http://www.ibm.com/support/knowledgecenter/ssw_ibm_i_72/db2/rbafzopenmsgw.htm
        }

        private static void ApplyKeywordASSUME(KeywordContext context)
        {
            // Deprecated
        }

        private static void ApplyKeywordBLINK(KeywordContext context)
        {
        }

        /// <summary>
        /// The keyword value names a field, and that field's current value is parsed as the CCSID
        /// number; a value that is not an integer makes int.Parse throw.
        /// </summary>
        private static void ApplyKeywordCCSID(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            string ccsidFieldName = context.RecordFormatData.GetFieldValue(context.Keyword.Value);
            context.RecordFormatData.CCSID = int.Parse(ccsidFieldName);
        }

        /// <summary>
        /// Takes the function key number from the keyword name and an optional gating indicator
        /// from its value. Example: CA03 gives num 3 and key F1 + 2. Numbers outside 1 to 24 are
        /// logged and skipped.
        /// </summary>
        private static void ApplyKeywordCAnn(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            int num = int.Parse(context.Keyword.Name.Substring(2));
            if (num < 1 || num > 24)
            {
                context.Logger.Error("OA: Invalid function key number: " + context.Keyword.Name);
                return;
            }
            string unparsed = "";
            int indicator = DdsUtilities.ParseIndicator(context.Keyword.Value, out unparsed, context.Logger);
            context.RecordFormatData.AddValidKey((VirtualKey)((int)VirtualKey.F1 + num - 1), indicator);
        }

        /// <summary>
        /// Matches ApplyKeywordCAnn apart from the name prefix; both add the key with no
        /// KeyPurpose.
        /// </summary>
        private static void ApplyKeywordCFnn(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            int num = int.Parse(context.Keyword.Name.Substring(2));
            if (num < 1 || num > 24)
            {
                context.Logger.Error("OA: Invalid function key number: " + context.Keyword.Name);
                return;
            }
            string unparsed = "";
            int indicator = DdsUtilities.ParseIndicator(context.Keyword.Value, out unparsed, context.Logger);
            context.RecordFormatData.AddValidKey((VirtualKey)((int)VirtualKey.F1 + num - 1), indicator);
        }

        /// <summary>
        /// Looks up the indicator named in the value through GetIndicator and marks it to be set on
        /// when the record changes; nothing happens when GetIndicator returns null.
        /// </summary>
        private static void ApplyKeywordCHANGE(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            string unparsed;
            int indicatorNumber = DdsUtilities.ParseIndicator(context.Keyword.Value, out unparsed, context.Logger);
            var indicator = context.RecordFormatData.GetIndicator(indicatorNumber, true);
            if (indicator != null)
            {
                indicator.Action = IndicatorActions.SetOnRecordChange;
            }
        }

        private static void ApplyKeywordCLRL(KeywordContext context)
        {
        }

        /// <summary>
        /// Places the cursor from two field values. The keyword value lists a row field and then a
        /// column field; if either is missing, the error is logged and the cursor is left alone.
        /// </summary>
        private static void ApplyKeywordCSRLOC(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            var screen = context.Screen;
            var param = context.Keyword.Value;
            var index = 0;
            var rowField = DdsUtilities.ParseParameter(param, ref index);
            var colField = DdsUtilities.ParseParameter(param, ref index);
            if (string.IsNullOrEmpty(rowField) || string.IsNullOrEmpty(colField))
            {
                context.Logger.Error("OA: Invalid CSRLOC fields: " + param);
                return;
            }
            // Field lookups use &-prefixed names, so bare names get the prefix added and names
            // that already start with & are left as is.
            if (!rowField.StartsWith("&", StringComparison.Ordinal))
            {
                rowField = "&" + rowField;
            }
            if (!colField.StartsWith("&", StringComparison.Ordinal))
            {
                colField = "&" + colField;
            }

            string rowValue = context.RecordFormatData.GetFieldValue(rowField);
            string colValue = context.RecordFormatData.GetFieldValue(colField);

            int row = 0;
            int column = 0;

            // A value that fails to parse leaves 0, which becomes -1 below and is rejected by the
            // range check.
            int.TryParse(rowValue, out row);
            int.TryParse(colValue, out column);

            // Convert from 1-based to 0-based
            row--;
            column--;

            // Example on a 24 by 80 screen: row 5 and column 10 become 4 and 9, which pass the
            // check, and the cursor goes to 4 * 80 + 9 = 329.
            if (row < 0 || row >= screen.PSRows || column < 0 || column >= screen.PSColumns)
            {
                context.Logger.Error("OA: Invalid CSRLOC position: row " + row + ", col " + column);
                return;
            }

            // Set the cursor position
            screen.CursorPosition = row * screen.PSColumns + column;
        }

        private static void ApplyKeywordDSPMOD(KeywordContext context)
        {
            // Does not apply
        }

        private static void ApplyKeywordDSPSIZ(KeywordContext context)
        {
            // Does not apply
        }

        /// <summary>
        /// Each parameter names a record format. Every screen field owned by that format is marked
        /// erased and has the 4 bit of Flags cleared. The loop stops at the first empty parameter,
        /// and a name that matches no field changes nothing.
        /// </summary>
        private static void ApplyKeywordERASE(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            var screen = context.Screen;
            var param = context.Keyword.Value;
            var index = 0;

            // Iterate over parameters
            var name = DdsUtilities.ParseParameter(param, ref index);
            while (!string.IsNullOrEmpty(name))
            {
                // Search for matching record format
                foreach (var field in screen.Fields)
                {
                    if (name == field.OA.RecordFormat)
                    {
                        field.OA.IsErased = true;
                        field.Flags &= ~4u;
                    }
                }
                name = DdsUtilities.ParseParameter(param, ref index);
            }
        }

        private static void ApplyKeywordFRCDTA(KeywordContext context)
        {
            // deprecated
        }

        private static void ApplyKeywordINDARA(KeywordContext context)
        {
        }

        private static void ApplyKeywordINDTXT(KeywordContext context)
        {
        }

        private static void ApplyKeywordINVITE(KeywordContext context)
        {
            // deprecated
        }

        private static void ApplyKeywordKEEP(KeywordContext context)
        {
            // Only used by remote programs
        }

        /// <summary>
        /// Beeps exactly as ALARM does.
        /// </summary>
        private static void ApplyKeywordMSGALARM(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            MessageBeep(MB_ICONEXCLAMATION);
        }

        /// <summary>
        /// Sets the message row from a 1-based value: 24 on a 24-row screen gives row 23, while 0
        /// or 25 is logged. int.Parse throws on a non-numeric value.
        /// </summary>
        private static void ApplyKeywordMSGLOC(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            var screen = context.Screen;
            var row = int.Parse(context.Keyword.Value) - 1;
            if (row >= 0 && row < screen.PSRows)
            {
                screen.ErrorMessageRow = row;
            }
            else
            {
                context.Logger.Error("OA: Invalid MSGLOC row: " + context.Keyword.Value);
            }
        }

        private static void ApplyKeywordOPENPRT(KeywordContext context)
        {
            // Only used by remote programs
        }

        /// <summary>
        /// Unlike most handlers, this one does not check IsActive, so the flag is set whether or
        /// not the context is active.
        /// </summary>
        private static void ApplyKeywordOVERLAY(KeywordContext context)
        {
            // Map record format fields on records read from IO buffer.
            context.RecordFormatData.IsOverlay = true;
        }

        private static void ApplyKeywordOVRATR(KeywordContext context)
        {
            // Will be checked in post-processing (CommmunicationWindow::ProcessState)
            if (context.IsActive)
            {
                context.RecordFormatData.HasKeywordOVRATR = true;
            }
        }

        private static void ApplyKeywordOVRDTA(KeywordContext context)
        {
            // Will be checked in post-processing (CommmunicationWindow::ProcessState)
            if (context.IsActive)
            {
                context.RecordFormatData.HasKeywordOVRDTA = true;
            }
        }

        /// <summary>
        /// Marks every field on the screen protected and clears the 4 bit of its Flags, then
        /// protects every subfile in the job data, not only this format's.
        /// </summary>
        private static void ApplyKeywordPROTECT(KeywordContext context)
        {
            // Set all fields to protected
            if (!context.IsActive)
            {
                return;
            }
            var screen = context.Screen;
            foreach (var field in screen.Fields)
            {
                field.HostAttribute.IsProtected = true;
                field.Flags &= ~4u;
            }
            foreach (var subfile in context.JobData.Subfiles)
            {
                subfile.IsProtected = true;
            }
        }

        /// <summary>
        /// Sets HasKeywordPUTOVR only when the previous job data holds data for a format with the
        /// same name; with no previous job data the null-conditional yields null and the flag is
        /// left as it was.
        /// </summary>
        private static void ApplyKeywordPUTOVR(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            var hash = context.Job.LastJobData?.FindFormatData(context.RecordFormatData.RecordFormat.Name);
            if (hash != null)
            {
                context.RecordFormatData.HasKeywordPUTOVR = true;
            }
        }

        private static void ApplyKeywordREF(KeywordContext context)
        {
            // deprecated
        }

        private static void ApplyKeywordRMVWDW(KeywordContext context)
        {
        }

        private static void ApplyKeywordRTNDTA(KeywordContext context)
        {
            // Does not apply
        }

        /// <summary>
        /// Gives the indicator from the keyword value the SetOff action; the SETOF spelling arrives
        /// here too.
        /// </summary>
        private static void ApplyKeywordSETOFF(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            string unparsed;
            int indicatorNumber = DdsUtilities.ParseIndicator(context.Keyword.Value, out unparsed, context.Logger);
            var indicator = context.RecordFormatData.GetIndicator(indicatorNumber, true);
            if (indicator != null)
            {
                indicator.Action = IndicatorActions.SetOff;
            }
        }

        private static void ApplyKeywordSFL(KeywordContext context)
        {
        }

        private static void ApplyKeywordSFLCLR(KeywordContext context)
        {
        }

        private static void ApplyKeywordSFLCTL(KeywordContext context)
        {
        }

        /// <summary>
        /// A four-character CAnn or CFnn value registers that key as the SubfileUnfold key and
        /// shows the subfile unfolded; any other value does nothing.
        /// </summary>
        private static void ApplyKeywordSFLDROP(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            var screen = context.Screen;
            var param = context.Keyword.Value;
            if (param.Length == 4)
            {
                if (param.StartsWith("CA", StringComparison.Ordinal) || param.StartsWith("CF", StringComparison.Ordinal))
                {
                    var key = (VirtualKey)((int)VirtualKey.F1 + int.Parse(param.Substring(2)) - 1);
                    context.RecordFormatData.AddValidKey(key, 0, KeyPurpose.SubfileUnfold);
                    screen.OA.IsSubfileFolded = false;
                    var jobData = context.JobData;
                    // The job-level fold state is overwritten only while IsFoldModeToggled is
                    // false; once that flag is set, the existing IsFolded value is kept.
                    if (jobData != null && !jobData.IsFoldModeToggled)
                    {
                        jobData.IsFolded = false;
                    }
                }
            }
        }

        private static void ApplyKeywordSFLDSP(KeywordContext context)
        {
        }

        private static void ApplyKeywordSFLDSPCTL(KeywordContext context)
        {
        }

        /// <summary>
        /// Does not return early when inactive: IsAtEnd is set only when the context is active, but
        /// the markers below are set either way. Nothing happens when the format has no subfile.
        /// </summary>
        private static void ApplyKeywordSFLEND(KeywordContext context)
        {
            var subfile = context.RecordFormatData.Subfile;
            if (subfile == null)
            {
                return;
            }
            if (context.IsActive)
            {
                subfile.IsAtEnd = true;
            }
            var index = 0;
            var param = DdsUtilities.ParseParameter(context.Keyword.Value, ref index);
            // No parameter means *PLUS, which gives + as the more marker and a blank bottom
            // marker.
            if (string.IsNullOrEmpty(param))
            {
                param = "*PLUS";
            }
            // *SCRBAR may be followed by a second choice that sets the markers: *SCRBAR *MORE uses
            // the *MORE texts, while *SCRBAR alone leaves the markers as they were.
            if (param == "*SCRBAR")
            {
                param = DdsUtilities.ParseParameter(context.Keyword.Value, ref index);
                if (string.IsNullOrEmpty(param))
                {
                    param = "*SCRBAR";
                }
            }
            switch (param)
            {
                case "*PLUS":
                    subfile.MoreMarker = "+";
                    subfile.BottomMarker = " ";
                    break;
                case "*MORE":
                    // Both marker texts come from job messages; a missing message gives an empty
                    // marker instead of null.
                    subfile.MoreMarker = context.Job.GetMessage(null, "CPX6AD2")?.Text ?? string.Empty;
                    subfile.BottomMarker = context.Job.GetMessage(null, "CPX6AD1")?.Text ?? string.Empty;
                    break;
                case "*SCRBAR":
                    break;
                default:
                    context.Logger.Error("OA: Invalid SFLEND parameter: " + context.Keyword.Value);
                    break;
            }
        }

        /// <summary>
        /// Mirror of SFLDROP: registers the key as the SubfileFold key and shows the subfile
        /// folded. When both keywords apply, whichever runs later decides IsSubfileFolded.
        /// </summary>
        private static void ApplyKeywordSFLFOLD(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            var screen = context.Screen;
            var param = context.Keyword.Value;
            if (param.Length == 4)
            {
                if (param.StartsWith("CA", StringComparison.Ordinal) || param.StartsWith("CF", StringComparison.Ordinal))
                {
                    var key = (VirtualKey)((int)VirtualKey.F1 + int.Parse(param.Substring(2)) - 1);
                    context.RecordFormatData.AddValidKey(key, 0, KeyPurpose.SubfileFold);
                    screen.OA.IsSubfileFolded = true;
                    var jobData = context.JobData;
                    if (jobData != null && !jobData.IsFoldModeToggled)
                    {
                        jobData.IsFolded = true;
                    }
                }
            }
        }

        private static void ApplyKeywordSFLINZ(KeywordContext context)
        {
        }

        /// <summary>
        /// Reads the field named by the keyword value: "1" shows the subfile unfolded, "0" folded,
        /// and any other value leaves the current state.
        /// </summary>
        private static void ApplyKeywordSFLMODE(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            var screen = context.Screen;
            var param = context.Keyword.Value;
            string value = context.RecordFormatData.GetFieldValue(param);
            if (value == "1")
            {
                screen.OA.IsSubfileFolded = false;
            }
            if (value == "0")
            {
                screen.OA.IsSubfileFolded = true;
            }
        }

        /// <summary>
        /// Stores the first parameter, exactly as parsed, as the format's Error text.
        /// </summary>
        private static void ApplyKeywordSFLMSG(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            var param = context.Keyword.Value;
            var index = 0;
            var first = DdsUtilities.ParseParameter(param, ref index);
            var second = DdsUtilities.ParseParameter(param, ref index);
            context.RecordFormatData.Error = first;
        }

        /// <summary>
        /// Up to four parameters are read. The first two select the message through
        /// Job.GetMessage(second, first), and the fourth names the field whose value is passed to
        /// the message's Format.
        /// </summary>
        private static void ApplyKeywordSFLMSGID(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            var param = context.Keyword.Value;
            var index = 0;
            var first = DdsUtilities.ParseParameter(param, ref index);
            var second = DdsUtilities.ParseParameter(param, ref index);
            var third = DdsUtilities.ParseParameter(param, ref index);
            var fourth = DdsUtilities.ParseParameter(param, ref index);
            // Whenever the third parameter starts with &, it replaces the fourth and the third is
            // cleared. Example: MSG1 FILE &F gives an empty third and a fourth of &F.
            if (!string.IsNullOrEmpty(third) && third[0] == '&')
            {
                fourth = third;
                third = "";
            }
            string value = context.RecordFormatData.GetFieldValue(fourth);
            var  msg = context.Job.GetMessage(second, first);
            // An unknown message ID leaves the format without an error text.
            context.RecordFormatData.Error = msg?.Format(value);
        }

        private static void ApplyKeywordSFLMSGRCD(KeywordContext context)
        {
        }

        private static void ApplyKeywordSFLNXTCHG(KeywordContext context)
        {
        }

        private static void ApplyKeywordSFLPAG(KeywordContext context)
        {
        }

        private static void ApplyKeywordSFLRNA(KeywordContext context)
        {
        }

        private static void ApplyKeywordSFLSIZ(KeywordContext context)
        {
        }

        /// <summary>
        /// Only the exact value OA-ONLY has an effect, marking the screen as generated; no IsActive
        /// check is made.
        /// </summary>
        private static void ApplyKeywordTEXT(KeywordContext context)
        {
            if (context.Keyword.Value == "OA-ONLY")
            {
                context.Screen.OA.IsGenerated = true;
            }
        }

        private static void ApplyKeywordUSRRSTDSP(KeywordContext context)
        {
        }

        /// <summary>
        /// Gives the indicator from the keyword value the SetOnValidKey action; nothing happens
        /// when GetIndicator returns null.
        /// </summary>
        private static void ApplyKeywordVLDCMDKEY(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            string unparsed = "";
            int indicatorNumber = DdsUtilities.ParseIndicator(context.Keyword.Value, out unparsed, context.Logger);
            var indicator = context.RecordFormatData.GetIndicator(indicatorNumber, true);
            if (indicator != null)
            {
                indicator.Action = IndicatorActions.SetOnValidKey;
            }
        }

        /// <summary>
        /// Starts from the format data's current border string and attributes, so a later WDWBORDER
        /// builds on an earlier one; SFL formats are skipped.
        /// </summary>
        private static void ApplyKeywordWDWBORDER(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            if (context.RecordFormatData.RecordFormat.Type == "SFL")
            {
                // Window and WdwBorder apply only to the DSPCTL record format of a subfile
                return;
            }
            string param = context.Keyword.Value;
            int next = 0;
            string windowBorder = context.RecordFormatData.WindowBorder;
            HostAttribute hostAttrs = context.RecordFormatData.WindowBorderAttrs;
            // Empty parameters are skipped. Each other parameter must start with *COLOR, *DSPATR
            // or *CHAR; otherwise the handler logs and returns without storing the border string
            // or attributes.
            while (next < param.Length)
            {
                // index restarts at 0 for each parameter, because ParseMatch and the helpers after
                // it work inside that one parameter string.
                int index = 0;
                string value = DdsUtilities.ParseParameter(param, ref next);
                if (value.Length == 0)
                {
                    continue;
                }
                if (DdsUtilities.ParseMatch(value, ref index, "*COLOR"))
                {
                    if (!DdsUtilities.ParseColor(value, ref index, ref hostAttrs))
                    {
                        context.Logger.Error("OA: Invalid WDWBORDER *COLOR: " + param);
                        return;
                    }
                }
                else if (DdsUtilities.ParseMatch(value, ref index, "*DSPATR"))
                {
                    while (index < value.Length)
                    {
                        if (!DdsUtilities.ParseDisplayAttribute(value, ref index, ref hostAttrs))
                        {
                            context.Logger.Error("OA: Invalid WDWBORDER *DSPATR: " + param);
                            return;
                        }
                        // Steps one character past each display attribute before reading the next
                        // one.
                        index++;
                    }
                }
                else if (DdsUtilities.ParseMatch(value, ref index, "*CHAR"))
                {
                    windowBorder = DdsUtilities.ParseQuotedString(value, ref index);
                    // Pads with spaces to at least eight characters, so a single quoted character
                    // becomes that character plus seven spaces.
                    windowBorder = windowBorder.PadRight(8);
                }
                else
                {
                    context.Logger.Error("OA: Invalid WDWBORDER parameter: " + param);
                    return;
                }
            }
            // Stored only after every parameter has parsed, with the attributes normalized on the
            // way in.
            context.RecordFormatData.WindowBorder = windowBorder;
            context.RecordFormatData.WindowBorderAttrs = DdsUtilities.NormalizeAttributes(hostAttrs);
        }

        /// <summary>
        /// Creates a field on the window frame that holds the title text; skipped when inactive and
        /// for SFL formats.
        /// </summary>
        private static void ApplyKeywordWDWTITLE(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            if (context.RecordFormatData.RecordFormat.Type == "SFL")
            {
                // Window and WdwBorder apply only to the DSPCTL record format of a subfile
                return;
            }
            var screen = context.Screen;
            string value = "";
            // Turquoise only matters when *COLOR or *DSPATR is given; otherwise attrsInherited
            // stays true and the border attributes are used instead. A lone *DSPATR adds to the
            // turquoise.
            HostAttribute attrs = new HostAttribute(HostColors.Turquoise);
            bool attrsInherited = true;
            HorzAlign horzAlign = HorzAlign.None;
            VertAlign vertAlign = VertAlign.None;
            string param = context.Keyword.Value;
            int next = 0;
            // Parameters may come in any order. An unknown one logs and returns before any field
            // is created.
            while (next < param.Length)
            {
                int index = 0;
                string str = DdsUtilities.ParseParameter(param, ref next);
                if (str.Length == 0)
                {
                    continue;
                }
                if (DdsUtilities.ParseMatch(str, ref index, "*TEXT"))
                {
                    value = DdsUtilities.ParseToken(str, ref index);
                    // Windowed subfile title text is often specified in a field like
                    // *TEXT(&WDWTITLE)
                    value = context.RecordFormatData.GetFieldValue(value);
                }
                else if (DdsUtilities.ParseMatch(str, ref index, "*COLOR"))
                {
                    if (!DdsUtilities.ParseColor(str, ref index, ref attrs))
                    {
                        context.Logger.Error("OA: Invalid WDWTITLE *COLOR: " + param);
                        return;
                    }
                    attrsInherited = false;
                }
                else if (DdsUtilities.ParseMatch(str, ref index, "*DSPATR"))
                {
                    while (index < str.Length)
                    {
                        if (!DdsUtilities.ParseDisplayAttribute(str, ref index, ref attrs))
                        {
                            context.Logger.Error("OA: Invalid WDWTITLE *DSPATR: " + param);
                            return;
                        }
                    }
                    attrsInherited = false;
                }
                else if (DdsUtilities.ParseMatch(str, ref index, "*CENTER"))
                {
                    horzAlign = HorzAlign.Center;
                }
                else if (DdsUtilities.ParseMatch(str, ref index, "*LEFT"))
                {
                    horzAlign = HorzAlign.Left;
                }
                else if (DdsUtilities.ParseMatch(str, ref index, "*RIGHT"))
                {
                    horzAlign = HorzAlign.Right;
                }
                else if (DdsUtilities.ParseMatch(str, ref index, "*TOP"))
                {
                    vertAlign = VertAlign.Top;
                }
                else if (DdsUtilities.ParseMatch(str, ref index, "*BOTTOM"))
                {
                    vertAlign = VertAlign.Bottom;
                }
                else
                {
                    context.Logger.Error("OA: Invalid WDWTITLE parameter: " + param);
                    return;
                }
            }
            int row = 0;
            int column = 0;
            var len = value.Length;
            if (horzAlign == HorzAlign.None)
            {
                // For example, when vertAlign is *BOTTOM it is not just bottom but bottom center
                horzAlign = vertAlign == VertAlign.Bottom ? HorzAlign.Center : HorzAlign.Left;
            }
            if (vertAlign == VertAlign.None)
            {
                vertAlign = VertAlign.Top;
            }
            // Columns start after the left border. Example: WindowColumn 9, WindowWidth 40 and
            // title length 10 give 11 for left, 41 for right and 9 + 2 + 20 - 5 = 26 for center,
            // using integer division for odd values.
            switch (horzAlign)
            {
                case HorzAlign.Left:
                    column = context.RecordFormatData.RecordFormat.WindowColumn + 2; // 1-based and skip left border
                    break;
                case HorzAlign.Right:
                    column = context.RecordFormatData.RecordFormat.WindowColumn + 2 + context.RecordFormatData.RecordFormat.WindowWidth - len;
                    break;
                default:
                    column = context.RecordFormatData.RecordFormat.WindowColumn + 2 + context.RecordFormatData.RecordFormat.WindowWidth / 2 - len / 2;
                    break;
            }
            // Top titles sit on WindowRow and bottom titles on WindowRow + WindowHeight + 1, so
            // row 4 with height 10 gives 15. The matching flag on the format data records which
            // edge carries a title.
            if (vertAlign == VertAlign.Bottom)
            {
                row = context.RecordFormatData.RecordFormat.WindowRow + context.RecordFormatData.RecordFormat.WindowHeight + 1;
                context.RecordFormatData.IsWindowBottomTitle = true;
            }
            else
            {
                row = context.RecordFormatData.RecordFormat.WindowRow;
                context.RecordFormatData.IsWindowTopTitle = true;
            }
            // NewFieldAt adds the field at the computed place, and every position and length
            // property below is then set to the same row, column and length.
            var fld = screen.NewFieldAt(row, column);
            // Always identify fields created by an open access window so that
            // we can map it to the window position from the associated window record format
            // See HostField::Show
            fld.OA.RecordFormat = context.RecordFormatData.RecordFormat.Name;

            fld.Length = len;
            fld.OutRow = row;   // Consistent with attributes in code (e.g. fld.SetAttribute(hostAttrs, fld.OutLength);)
            fld.OutColumn = column;
            fld.OutLength = len;    // Needed for HostField::CopyCharacters
            fld.AlignRow = row;
            fld.AlignColumn = column;
            fld.AlignLength = len;
            fld.AlignWidth = len;
            fld.AlignHeight = 1;
            fld.HostAttribute = attrsInherited ? DdsUtilities.NormalizeAttributes(context.RecordFormatData.WindowBorderAttrs) : DdsUtilities.NormalizeAttributes(attrs);
            fld.HostAttribute.IsAttribute = false; // The window title is on a DSPATR field
            fld.Text = value;
            fld.InitialText = value;
            fld.IsOriginal = true;
            if (vertAlign == VertAlign.Top)
            {
                fld.Class = FieldClass.Literal; // Always a literal (?)
            }
            else
            {
                // Bottom title: Set to FieldClass.Class in RecordFormatData.FactorWindow
            }
        }

        /// <summary>
        /// Records the window rectangle and the raw keyword value on the format data; skipped when
        /// inactive and for SFL formats.
        /// </summary>
        private static void ApplyKeywordWINDOW(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return;
            }
            if (context.RecordFormatData.RecordFormat.Type == "SFL")
            {
                // Window and WdwBorder apply only to the DSPCTL record format of a subfile
                return;
            }
            // Default rectangle from the format: X = WindowColumn + 1, Y = WindowRow + 1, width
            // WindowWidth + 2, height WindowHeight. Example: column 9, row 4, width 40 and height
            // 10 give (10, 5, 42, 10).
            var area = new Rectangle(context.RecordFormatData.RecordFormat.WindowColumn + 1, context.RecordFormatData.RecordFormat.WindowRow + 1, context.RecordFormatData.RecordFormat.WindowWidth + 2, context.RecordFormatData.RecordFormat.WindowHeight);
            // Only the position can be overridden by the keyword value; width and height always
            // come from the format.
            if (GetWindowOffsets(context, out int windowRow, out int windowColumn))
            {
                area.X = windowColumn;
                area.Y = windowRow;
            }
            context.RecordFormatData.WindowPosition = area;
            context.RecordFormatData.WindowKeywordValue = context.Keyword.Value;
        }

        /// <summary>
        /// Returns false only for a blank keyword value. Every other path returns true, either with
        /// parsed values or, after a logged exception, with WindowRow + 1 and WindowColumn + 1,
        /// which equal the default rectangle's Y and X.
        /// </summary>
        private static bool GetWindowOffsets(KeywordContext context, out int row, out int column)
        {
            row = 0;
            column = 0;
            string keywordValue = context.Keyword.Value;
            if (string.IsNullOrWhiteSpace(keywordValue))
            {
                return false;
            }
            try
            {
                // A value without spaces is taken as a record format name and replaced by that
                // format's WINDOW value when it has one.
                if (!keywordValue.Contains(" "))
                {
                    // Get the actual position from the associated window record format
                    keywordValue = GetWindowPositionFromAssociatedRecordFormat(context, keywordValue);
                }
                // Every character except digits and whitespace is dropped, and Rect.Parse throws
                // on text it cannot read, which the catch handles. The first number becomes row
                // and the second column: 5 10 8 40 gives row 5 and column 10, so the caller sets
                // area.Y to 5 and area.X to 10.
                Rect rect = Rect.Parse(new string(keywordValue.ToCharArray().Where(c => char.IsDigit(c) || char.IsWhiteSpace(c)).ToArray()));
                row = (int)rect.Left;
                column = (int)rect.Top;
                return true;
            }
            catch (Exception ex)
            {
                context.Logger.Error("OA: Error parsing Window Keyword values: " + ex.Message);
            }
            row = context.RecordFormatData.RecordFormat.WindowRow + 1;
            column = context.RecordFormatData.RecordFormat.WindowColumn + 1;
            return true;
        }

        /// <summary>
        /// Looks up the named format in the current job data and returns the value of its first
        /// WINDOW keyword. If the format is missing or that value is empty, the name itself comes
        /// back for the caller to parse.
        /// </summary>
        private static string GetWindowPositionFromAssociatedRecordFormat(KeywordContext context, string recordFormatName)
        {
            // Get value of WINDOW keyword from the associated record format
            string ret = "";
            var recordFormatData = context.JobData.FindFormatData(recordFormatName);
            if (recordFormatData != null)
            {
                foreach( var keyword in recordFormatData.RecordFormat.Keywords )
                {
                    if( keyword.Name == "WINDOW" )
                    {
                        ret = keyword.Value;
                        break;
                    }
                }
            }
            if (string.IsNullOrEmpty(ret))
            {
                return recordFormatName;
            }
            return ret;
        }

        /// <summary>
        /// Writes the cursor location into fields named by the keyword value and always returns
        /// true; an inactive context writes nothing.
        /// </summary>
        private static bool QueryKeywordRTNCSRLOC(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return true;
            }
            var screen = context.Screen;

            // 0-based row and column numbers
            int row = screen.CursorPosition / screen.PSColumns;
            // Example on 80 columns: CursorPosition 329 gives row 4 and column 9.
            int column = screen.CursorPosition % screen.PSColumns;
            int fieldColumn = 0;
            var field = FindFieldByCursorAndRRN(screen, screen.CursorPosition);
            if (field != null)
            {
                // Offset of the cursor inside the field: for a field at row 4, column 5 this is
                // 329 - 320 - 5 = 4, which is written out as 5.
                fieldColumn = screen.CursorPosition - field.Row * screen.PSColumns - field.Column;
            }
            var param = context.Keyword.Value;
            var index = 0;
            var first = DdsUtilities.ParseParameter(param, ref index);
            // *WINDOW and *MOUSE take a row field and a column field, which receive the 1-based
            // screen row and column whether or not the cursor is on a field.
            if (first == "*WINDOW" || first == "*MOUSE")
            {
                var rowField = DdsUtilities.ParseParameter(param, ref index);
                var colField = DdsUtilities.ParseParameter(param, ref index);
                if (!string.IsNullOrEmpty(rowField))
                {
                    context.RecordFormatData.SetFieldValue(rowField, (row + 1).ToString()); // Fields are 1-based, not 0-based
                }
                if (!string.IsNullOrEmpty(colField))
                {
                    context.RecordFormatData.SetFieldValue(colField, (column + 1).ToString());
                }
            }
            else
            {
                // Otherwise the parameters name fields that receive the record format, the field
                // name and the column within the field, with an optional leading *RECNAME. They
                // are written only when the cursor is on a matching field.
                var fieldRecFmt = first == "*RECNAME" ? DdsUtilities.ParseParameter(param, ref index) : first;
                var fieldName = DdsUtilities.ParseParameter(param, ref index);
                var fieldColName = DdsUtilities.ParseParameter(param, ref index);
                if (field != null)
                {
                    if (!string.IsNullOrEmpty(fieldRecFmt))
                    {
                        context.RecordFormatData.SetFieldValue(fieldRecFmt, field.OA.RecordFormat);
                    }
                    if (!string.IsNullOrEmpty(fieldName))
                    {
                        context.RecordFormatData.SetFieldValue(fieldName, field.OA.Name);
                    }
                    if (!string.IsNullOrEmpty(fieldColName))
                    {
                        context.RecordFormatData.SetFieldValue(fieldColName, (fieldColumn + 1).ToString());
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the first field whose span covers the offset. It skips empty, literal, form,
        /// added and non open-access fields, and fields whose subfile row differs from CursorRRN.
        /// Example: row 4, column 5 and length 10 on 80 columns cover offsets 325 to 334.
        /// </summary>
        private static HostField FindFieldByCursorAndRRN(HostScreen screen, int offset)
        {
            for (int i = 0; i < screen.Fields.Count; i++)
            {
                HostField field = screen.Fields[i];
                if (field.Length == 0 || field.Class == FieldClass.Literal || field.Class == FieldClass.Form || field.IsAdded || !field.IsOpenAccessField || field.OA.SubfileRow != screen.CursorRRN)
                {
                    continue;
                }
                int fieldOffset = field.Row * screen.PSColumns + field.Column;
                int endOffset = fieldOffset + field.Length;
                if (offset >= fieldOffset && offset < endOffset)
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the 1-based CursorRRN into the field named by the keyword value, so CursorRRN 0
        /// gives "1"; returns true on every path.
        /// </summary>
        private static bool QueryKeywordSFLCSRRRN(KeywordContext context)
        {
            if (!context.IsActive)
            {
                return true;
            }
            var screen = context.Screen;
            
            // On a page down of the subfile the cursor may not be placed in the bounds of the subfile data.
            // For example, the cursor might be at the bottom line of the screen where the page-down text
            // is defined as a literal.
            //
            // In this case we will not be able to get the SubfileRow value from the field and will instead
            // use CursorRRN. CursorRRN will be the index of the first row visible even if the cursor is not
            // actually in the subfile data.
            //
            // The QueryKeyword is only executed at the final state of the JFMLRTN's getInterpreterValue
            // so it is sufficient to set the value here without remembering anything.
            int row = screen.CursorRRN + 1;

            // Update the return value in the record format
            context.RecordFormatData.SetFieldValue(context.Keyword.Value, row.ToString());
            return true;
        }

        /// <summary>
        /// Sort key for the constructor; only WDWTITLE differs from the default.
        /// </summary>
        private int GetKeywordPriority(Keyword keyword)
        {
            // Set the default
            var  result = 0;

            // Update to a low priority
            if( keyword.Name == "WDWTITLE" )
            {
                result = 1;
            }
            return result;
        }

        // Special handling for fields with no virtual row and column defined
        private void AssignUniqueColumns()
        {
            // Runs after the window shift, so the positions set here are final for hidden and
            // program fields.
            foreach( var field in Fields )
            {
                // When StartRow and EndRow are both 0, a field named SFLOPT_ goes to column 0; if
                // that field has hidden or program usage, the rule below overrides this.
                if (StartRow == 0 && EndRow == 0 && field.Name == "SFLOPT_")
                {
                    // Single line subfile option field
                    field.Column = 0;
                }
                // Hidden and program to device fields go out of bounds if not specified
                // Program to device fields are not normally visible
                // Assign an unused virtual column so it does positions correctly when added by the application
                if (field.Usage == Usage.Hidden || field.Usage == Usage.Program)
                {
                    // In a subfile, each hidden or program field gets its own column: at least
                    // 3565, and past the highest column of any other field. Example: with no other
                    // field at or past 3565, the first such field gets 3565 and the next one sees
                    // it and gets 3566. The row is set to StartRow.
                    if (Type == "SFL")
                    {
                        int column = 3565; // Greater than the maximum virtual column (3564)
                        foreach (var other in Fields)
                        {
                            if (field != other && other.Column >= column)
                            {
                                column = other.Column + 1;
                            }
                        }
                        field.Column = column;
                        field.Row = StartRow;
                    }
                    else
                    {
                        // Outside subfiles, these fields all share row 99 and column 99.
                        field.Column = 99;
                        field.Row = 99;
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds a format in code through the private constructor, so none of the XML
        /// constructor's steps run. There is no window column shift, no unique column assignment
        /// and no keyword sort: fields and keywords keep insertion order, and rows and columns are
        /// stored as given. Library and File default to LIB1 and FILE1.
        /// </summary>
        public class Builder
        {
            public RecordFormat RecordFormat { get; }

            /// <summary>
            /// Name is the only readable property; the rest write straight through to the format's
            /// private setters.
            /// </summary>
            public string Name { get { return RecordFormat.Name; } set { RecordFormat.Name = value; } }
            
            public string Library { set { RecordFormat.Library = value; } }

            public string File { set { RecordFormat.File = value; } }

            public string Type { set { RecordFormat.Type = value; } }

            public string AssociatedFormat { set { RecordFormat.AssociatedFormat = value; } }

            public int StartRow { set { RecordFormat.StartRow = value; } }

            public int EndRow { set { RecordFormat.EndRow = value; } }

            public bool IsWindow { set { RecordFormat.IsWindow = value; } }

            public string ScreenMode { set { RecordFormat.ScreenMode = value; } }

            public int WindowColumn { set { RecordFormat.WindowColumn = value; } }

            public int WindowRow { set { RecordFormat.WindowRow = value; } }

            public int WindowWidth { set { RecordFormat.WindowWidth = value; } }

            public int WindowHeight { set { RecordFormat.WindowHeight = value; } }

            public Builder()
            {
                RecordFormat = new RecordFormat { Library = "LIB1", File = "FILE1" };
            }

            /// <summary>
            /// Appends without sorting, so a WDWTITLE keeps the position at which it was added.
            /// </summary>
            public void AddKeyword(Keyword keyword)
            {
                RecordFormat.m_Keywords.Add(keyword);
            }

            public RecordFormatField AddLabel(int row, int column, string text)
            {
                // Adds an unnamed output constant whose text is held in a DFT keyword and whose
                // length is the text length.
                var formatBuilder = new RecordFormatField.Builder(RecordFormat)
                {
                    OriginalRow = row, 
                    OriginalColumn = column,
                    OriginalLength = text.Length,
                    DataType = "const",
                    Usage = Usage.Output
                };
                formatBuilder.RecordFormatField.Keywords.Add(new Keyword("DFT",text));
                RecordFormat.m_Fields.Add(formatBuilder.RecordFormatField);
                return formatBuilder.RecordFormatField;
            }

            /// <summary>
            /// Uses data type A.
            /// </summary>
            public RecordFormatField AddEntryField(string name, int row, int column, int length)
            {
                return AddEntryField(name, row, column, length, "A");
            }

            public RecordFormatField AddEntryField(string name, int row, int column, int length, string datatype)
            {
                // Entry fields have Usage.Both, with Length and OriginalLength both set to the
                // given length.
                var formatBuilder = new RecordFormatField.Builder(RecordFormat)
                {
                    Name = name,
                    Length = length,
                    OriginalRow = row,
                    OriginalColumn = column,
                    OriginalLength = length,
                    DataType = datatype,
                    Usage = Usage.Both
                };
                RecordFormat.m_Fields.Add(formatBuilder.RecordFormatField);
                return formatBuilder.RecordFormatField;
            }

            /// <summary>
            /// Shortcut that returns just the field from BuildRecordFormatField.
            /// </summary>
            public RecordFormatField AddRecordFormatField(string name)
            {
                return BuildRecordFormatField(name).RecordFormatField;
            }

            /// <summary>
            /// The field is added to the format at once, and the builder is returned so the caller
            /// can set more of its properties.
            /// </summary>
            public RecordFormatField.Builder BuildRecordFormatField(string name)
            {
                var builder = new RecordFormatField.Builder(RecordFormat)
                {
                    Name = name
                };
                RecordFormat.m_Fields.Add(builder.RecordFormatField);
                return builder;
            }
        }
    }
}
