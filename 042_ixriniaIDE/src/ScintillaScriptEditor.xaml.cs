/*
 * Hosts a ScintillaNet editor inside a WPF user control and keeps it in step with bindable
 * dependency properties for a script's text, caret line and column, read-only state, language,
 * selection, breakpoints and execution markers. Text flows both ways: OnCodeChanged pushes Code
 * into the editor, and ScintillaScriptEditor_DocumentChange copies edited text back. The Scintilla
 * UpdateUI event feeds Line and Column, and a Line set from outside moves the caret. The
 * BreakPoints and Markers collections are mirrored as margin glyphs through their change
 * notifications, and a click in the breakpoint margin edits BreakPoints so that the glyph follows
 * from that notification. Typed characters drive call tips and member lists through CallTipHelper
 * and Intellisense, and the WPF editing commands are routed to the editor with read-only checks.
 */
using ixrinia.Runtime;
using ixrinia.Scintilla;
using ScintillaNet;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for ScintillaScriptEditor.xaml
    /// </summary>
    public partial class ScintillaScriptEditor
    {
        #region Fields

        /// <summary>
        /// The hosted WinForms editor, created once in the constructor and also exposed through
        /// Document, so every method here works on this single instance.
        /// </summary>
        public ScintillaNet.Scintilla ScintillaDocument;

        /// <summary>
        /// Serves both as the character that opens the member list in AutoComplete and as the
        /// separator of the word list given to the autocomplete popup, so member names returned by
        /// Intellisense are split on '.'.
        /// </summary>
        private readonly char chDelimiter = '.';
        /// <summary>
        /// Supplies keyword lists for the lexer in SetScriptLanguage, and function lookup and tip
        /// formatting for StartCallTip.
        /// </summary>
        private CallTipHelper callTipHelper;
        /// <summary>
        /// Marker numbers for the breakpoint circle and the two execution arrows; MARKER_BP keeps
        /// its default of 0. They must stay clear of numbers 25 to 31, which DefineMarkers uses for
        /// the folding glyphs.
        /// </summary>
        private int MARKER_BP;
        private int MARKER_IP = 1;
        private int MARKER_IP2 = 2;

        /// <summary>
        /// Indexes into ScintillaDocument.Margins; Scintilla_MarginClick compares the clicked
        /// margin against MARGIN_BREAKPOINTS, so breakpoints toggle only from that column.
        /// </summary>
        private const int MARGIN_BREAKPOINTS = 1;
        private const int MARGIN_LINENUMBERS = 2;

        private const int MARGIN_FOLDING = 3;

        #endregion Fields

        public ScintillaScriptEditor()
        {
            InitializeComponent();

            // Every later step in this constructor dereferences ScintillaDocument, so it is
            // created first.
            this.ScintillaDocument = new ScintillaNet.Scintilla();
            this.callTipHelper = new CallTipHelper();
            // Margins, markers, lexer and autocomplete settings are applied before
            // SetScriptLanguage, which then overrides the lexer language and keywords chosen here.
            InitializeScintilla();
            ConnectEvents();

            // Passing false leaves the text as it is; if ScriptLanguage is still empty the call
            // does nothing, and OnScriptLanguageChanged applies the language later.
            this.SetScriptLanguage(false);

            this.windowsFormsHost.Child = this.ScintillaDocument;

            // SetCurrentValue gives each editor its own observable collection without displacing a
            // binding. The change runs OnBreakPointsChanged, which subscribes to the collection so
            // that margin clicks adding or removing items redraw the glyphs.
            this.SetCurrentValue(BreakPointsProperty, new ObservableCollection<BreakPoint>());

            // Draws the glyphs for whatever BreakPoints and Markers hold now; LoadMarkers here
            // relies on the non-null default list registered for Markers.
            LoadBreakPoints();
            LoadMarkers();

            // Subscribed last, so only document changes made after construction copy text back
            // into Code.
            ScintillaDocument.DocumentChange += ScintillaScriptEditor_DocumentChange;
        }

        #region Public Dependency Property - ScriptName

        /// <summary>
        /// Stored as-is into each BreakPoint created by a margin click; nothing else here reads it.
        /// </summary>
        public string ScriptName
        {
            get { return (string)GetValue(ScriptNameProperty); }
            set { SetValue(ScriptNameProperty, value); }
        }

        public static readonly DependencyProperty ScriptNameProperty =
          DependencyProperty.Register("ScriptName", typeof(string),
          typeof(ScintillaScriptEditor), new FrameworkPropertyMetadata(null));

        #endregion

        #region Public Dependency Property - BreakPoints

        /// <summary>
        /// Breakpoints shown as circles in the breakpoint margin. Scintilla_MarginClick adds and
        /// removes items directly, so the collection must be non-null and writable when the margin
        /// is clicked; glyphs track later changes only if it raises collection-change
        /// notifications.
        /// </summary>
        public System.Collections.Generic.IList<BreakPoint> BreakPoints
        {
            get { return (System.Collections.Generic.IList<BreakPoint>)GetValue(BreakPointsProperty); }
            set { SetValue(BreakPointsProperty, value); }
        }

        public static readonly DependencyProperty BreakPointsProperty =
         DependencyProperty.Register("BreakPoints", typeof(System.Collections.Generic.IList<BreakPoint>),
         typeof(ScintillaScriptEditor), new FrameworkPropertyMetadata(null, OnBreakPointsChanged));

        /// <summary>
        /// Moves the collection-change subscription from the old collection to the new one, so an
        /// editor does not keep listening to a collection it no longer shows. A collection without
        /// INotifyCollectionChanged is drawn once and then not tracked.
        /// </summary>
        static void OnBreakPointsChanged(
          DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ScintillaScriptEditor)
            {
                ScintillaScriptEditor scriptEditor = sender as ScintillaScriptEditor;

                if (e.OldValue != null)
                {
                    var notifyCollection = e.OldValue as System.Collections.Generic.IEnumerable<BreakPoint>;

                    if (notifyCollection is INotifyCollectionChanged)
                    {
                        (notifyCollection as INotifyCollectionChanged).CollectionChanged -= scriptEditor.OnBreakPointsCollectionChanged;
                    }
                }

                // Markers are rebuilt before the new collection is subscribed, so a null new value
                // still clears the old breakpoint glyphs; LoadBreakPoints treats a null
                // BreakPoints as empty.
                scriptEditor.LoadBreakPoints();

                if (e.NewValue != null)
                {
                    var notifyCollection = e.NewValue as System.Collections.Generic.IEnumerable<BreakPoint>;

                    if (notifyCollection is INotifyCollectionChanged)
                    {
                        (notifyCollection as INotifyCollectionChanged).CollectionChanged += scriptEditor.OnBreakPointsCollectionChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Updates glyphs item by item instead of reloading them all. Each item's LineNumber is
        /// used directly as the Scintilla line index, the same number Scintilla_MarginClick stores.
        /// Only Add, Remove and Reset are acted on.
        /// </summary>
        private void OnBreakPointsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    {
                        foreach (var item in e.NewItems)
                        {
                            var bp = item as BreakPoint;
                            ScintillaDocument.NativeInterface.MarkerAdd(bp.LineNumber, this.MARKER_BP);

                        }

                        break;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    {
                        foreach (var item in e.OldItems)
                        {
                            var bp = item as BreakPoint;
                            ScintillaDocument.NativeInterface.MarkerDelete(bp.LineNumber, this.MARKER_BP);

                        }

                        break;
                    }
                // A Reset carries no item list, so all breakpoint glyphs are cleared in one call;
                // an ObservableCollection raises it on Clear, when nothing is left to draw.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    {
                        ScintillaDocument.NativeInterface.MarkerDeleteAll(this.MARKER_BP);
                        break;
                    }
            }
        }

        #endregion

        #region Public Dependency Property - Code

        /// <summary>
        /// The script text, bound two-way by default. Writes from outside reach the editor through
        /// OnCodeChanged, and edits in the editor come back through
        /// ScintillaScriptEditor_DocumentChange.
        /// </summary>
        public string Code
        {
            get { return (string)GetValue(CodeProperty); }
            set { SetValue(CodeProperty, value); }
        }

        public static readonly DependencyProperty CodeProperty =
          DependencyProperty.Register("Code", typeof(string),
          typeof(ScintillaScriptEditor), new FrameworkPropertyMetadata(null,
          FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
          new PropertyChangedCallback(OnCodeChanged)));

        private static void OnCodeChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ScintillaScriptEditor)
            {
                var editor = sender as ScintillaScriptEditor;

                var newValue = e.NewValue as string;

                // The comparison breaks the round trip: when DocumentChange copies the editor text
                // into Code, this callback sees equal text and leaves the editor and its caret
                // alone.
                if (editor.ScintillaDocument.Text != newValue)
                {

                    // The read-only flag is lifted around the assignment and restored afterwards,
                    // so assigning code to a read-only editor still replaces its text.
                    bool wasEditorReadOnly = editor.ScintillaDocument.IsReadOnly;

                    if (wasEditorReadOnly)
                    {
                        editor.ScintillaDocument.IsReadOnly = false;
                    }

                    editor.ScintillaDocument.Text = newValue;

                    if (wasEditorReadOnly)
                    {
                        editor.ScintillaDocument.IsReadOnly = true;
                    }
                }
            }
        }

        #endregion

        #region Public Dependency Property - Column

        /// <summary>
        /// Column of the caret, written by UpdatePositionalDependencyProperties. It has no change
        /// callback, so setting it from outside does not move the caret.
        /// </summary>
        public Int32 Column
        {
            get { return (Int32)GetValue(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }

        public static readonly DependencyProperty ColumnProperty =
          DependencyProperty.Register("Column", typeof(Int32),
          typeof(ScintillaScriptEditor), new FrameworkPropertyMetadata(0,
          FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        #endregion

        #region Public Dependency Property - IsReadOnly

        /// <summary>
        /// Mirrored into ScintillaDocument.IsReadOnly by OnIsReadOnlyChanged; the command
        /// CanExecute handlers read this property rather than the editor's own flag.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty IsReadOnlyProperty =
          DependencyProperty.Register("IsReadOnly", typeof(bool),
          typeof(ScintillaScriptEditor), new FrameworkPropertyMetadata(false, OnIsReadOnlyChanged));

        static void OnIsReadOnlyChanged(
          DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ScintillaScriptEditor)
            {
                var editor = sender as ScintillaScriptEditor;

                editor.ScintillaDocument.IsReadOnly = (bool)e.NewValue;
            }
        }

        #endregion

        #region Public Dependency Property - Line

        /// <summary>
        /// Zero-based caret line. Caret movement writes it through
        /// UpdatePositionalDependencyProperties, and a value set from outside moves the caret in
        /// OnLineChanged.
        /// </summary>
        public Int32 Line
        {
            get { return (Int32)GetValue(LineProperty); }
            set { SetValue(LineProperty, value); }
        }

        public static readonly DependencyProperty LineProperty =
          DependencyProperty.Register("Line", typeof(Int32),
          typeof(ScintillaScriptEditor), new FrameworkPropertyMetadata(0,
          FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnLineChanged)));

        private static void OnLineChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ScintillaScriptEditor)
            {
                var editor = sender as ScintillaScriptEditor;

                int line = (int)e.NewValue;

                // LineOffset and LineLength are Scintilla positions, which count UTF-8 bytes under
                // the code page set in InitializeScintilla. They therefore differ from character
                // offsets in Code when a line holds non-ASCII text; for example, a line whose only
                // non-ASCII character is 'é' is one byte longer than its character count.
                editor.LineOffset = editor.ScintillaDocument.NativeInterface.PositionFromLine(line);
                editor.LineLength = editor.ScintillaDocument.NativeInterface.LineLength(line);

                // A line set from outside (a break, a call stack frame, Find All) moves the caret there.
                if (editor.IsLoaded && editor.ScintillaDocument.NativeInterface.LineFromPosition(editor.ScintillaDocument.CurrentPos) != line)
                {
                    // No jump happens when Line was written from the caret itself, since the caret
                    // already sits on that line; before loading, OnLoaded performs the jump
                    // instead.
                    editor.GotoLine(line);
                }
            }
        }

        #endregion

        #region Public Dependency Property - LineOffset

        /// <summary>
        /// Byte position of the start of Line, computed only in OnLineChanged; like LineLength it
        /// is an output, and writing it does not affect the editor.
        /// </summary>
        public Int32 LineOffset
        {
            get { return (Int32)GetValue(LineOffsetProperty); }
            set { SetValue(LineOffsetProperty, value); }
        }

        public static readonly DependencyProperty LineOffsetProperty =
          DependencyProperty.Register("LineOffset", typeof(Int32),
          typeof(ScintillaScriptEditor), new FrameworkPropertyMetadata(0));

        #endregion

        #region Public Dependency Property - LineLength

        public Int32 LineLength
        {
            get { return (Int32)GetValue(LineLengthProperty); }
            set { SetValue(LineLengthProperty, value); }
        }

        public static readonly DependencyProperty LineLengthProperty =
          DependencyProperty.Register("LineLength", typeof(Int32),
          typeof(ScintillaScriptEditor), new FrameworkPropertyMetadata(0));

        #endregion

        #region Public Dependency Property - Markers

        /// <summary>
        /// Line markers drawn as arrows in the breakpoint margin. A TopLevel marker gets the
        /// black-on-yellow short arrow and any other marker gets the light green arrow; adding a
        /// TopLevel marker also moves Line to it.
        /// </summary>
        public System.Collections.Generic.IEnumerable<LineMarker> Markers
        {
            get { return (System.Collections.Generic.IEnumerable<LineMarker>)GetValue(MarkersProperty); }
            set { SetValue(MarkersProperty, value); }
        }

        public static readonly DependencyProperty MarkersProperty =
         DependencyProperty.Register("Markers", typeof(System.Collections.Generic.IEnumerable<LineMarker>),
         typeof(ScintillaScriptEditor), new FrameworkPropertyMetadata(new System.Collections.Generic.List<LineMarker>(), OnMarkersChanged));

        /// <summary>
        /// Hands over the change subscription the same way as for BreakPoints, except that a null
        /// new value leaves the existing arrows in place, because LoadMarkers runs only for a
        /// non-null collection.
        /// </summary>
        static void OnMarkersChanged(
          DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ScintillaScriptEditor)
            {
                var editor = sender as ScintillaScriptEditor;

                if (e.OldValue != null)
                {
                    var collection = e.OldValue as System.Collections.Generic.IEnumerable<LineMarker>;

                    if (collection is INotifyCollectionChanged)
                    {
                        (collection as INotifyCollectionChanged).CollectionChanged -= editor.OnMarkersCollectionChanged;
                    }
                }

                if (e.NewValue != null)
                {
                    editor.LoadMarkers();

                    var collection = e.NewValue as System.Collections.Generic.IEnumerable<LineMarker>;

                    if (collection is INotifyCollectionChanged)
                    {
                        (collection as INotifyCollectionChanged).CollectionChanged += editor.OnMarkersCollectionChanged;
                    }
                }
            }
        }

        private void OnMarkersCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        foreach (var item in e.NewItems)
                        {
                            var marker = item as LineMarker;

                            // The marker kind is chosen from TopLevel on both add and remove, so
                            // an item must keep the same TopLevel while it is in the collection
                            // for Remove to delete its arrow.
                            ScintillaDocument.NativeInterface.MarkerAdd(marker.LineNumber, marker.TopLevel ? this.MARKER_IP : this.MARKER_IP2);

                            // Writing Line runs OnLineChanged, which scrolls the caret to the new
                            // top-level marker once the control is loaded.
                            if (marker.TopLevel)
                            {
                                this.Line = marker.LineNumber;
                            }
                        }

                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (var item in e.OldItems)
                        {
                            var marker = item as LineMarker;
                            ScintillaDocument.NativeInterface.MarkerDelete(marker.LineNumber, marker.TopLevel ? this.MARKER_IP : this.MARKER_IP2);

                        }

                        break;
                    }
                case NotifyCollectionChangedAction.Reset:
                    {
                        ScintillaDocument.NativeInterface.MarkerDeleteAll(this.MARKER_IP);
                        ScintillaDocument.NativeInterface.MarkerDeleteAll(this.MARKER_IP2);

                        break;
                    }
            }
        }

        #endregion

        #region Public Dependency Property - ScriptLanguage

        public string ScriptLanguage
        {
            get { return (string)GetValue(ScriptLanguageProperty); }
            set { SetValue(ScriptLanguageProperty, value); }
        }

        public static readonly DependencyProperty ScriptLanguageProperty =
          DependencyProperty.Register("ScriptLanguage", typeof(string),
          typeof(ScintillaScriptEditor), new FrameworkPropertyMetadata(null, OnScriptLanguageChanged));

        /// <summary>
        /// Reapplies the lexer and keywords and reloads the text, so existing code is coloured
        /// again in the new language.
        /// </summary>
        private static void OnScriptLanguageChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ScintillaScriptEditor)
            {
                var editor = sender as ScintillaScriptEditor;

                editor.SetScriptLanguage(true);

                // The reload in SetScriptLanguage reassigns the text, so the modified flag is
                // cleared afterwards and later edits start from an unmodified document.
                editor.ScintillaDocument.IsDirty = false;
            }
        }

        #endregion

        #region Public Dependency Property - SelectedCode

        /// <summary>
        /// The getter reads the live Scintilla selection directly rather than the value stored in
        /// SelectedCodeProperty.
        /// </summary>
        public string SelectedCode
        {
            get
            {
                return this.ScintillaDocument.Selection.Text;
            }
            set
            {
            }
        }

        public static readonly DependencyProperty SelectedCodeProperty =
          DependencyProperty.Register("SelectedCode", typeof(string),
          typeof(ScintillaScriptEditor), new FrameworkPropertyMetadata(string.Empty));

        #endregion

        #region Public Dependency Property - SelectedCodeRange

        /// <summary>
        /// A character-offset range that OnSelectedCodeRangeChanged converts to editor byte
        /// positions; the editor does not write back to it when the user changes the selection.
        /// </summary>
        public Range SelectedCodeRange
        {
            get { return (Range)GetValue(SelectedCodeRangeProperty); }
            set { SetValue(SelectedCodeRangeProperty, value); }
        }

        public static readonly DependencyProperty SelectedCodeRangeProperty =
          DependencyProperty.Register("SelectedCodeRange", typeof(Range),
          typeof(ScintillaScriptEditor), new FrameworkPropertyMetadata(null,
          FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedCodeRangeChanged));

        private static void OnSelectedCodeRangeChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ScintillaScriptEditor)
            {
                var editor = sender as ScintillaScriptEditor;

                var range = e.NewValue as Range;

                if (range == null)
                {
                    return;
                }

                // Negative offsets are clamped to 0. Start and End must not exceed the text
                // length, because GetByteCount throws when the count runs past the character
                // array.
                var start = Math.Max(range.Start, 0);
                var end = Math.Max(range.End, 0);

                // Range offsets count characters while Scintilla positions count UTF-8 bytes, so
                // each offset becomes the byte length of the text before it. Example: for the text
                // "é = 1" and a range of 1 to 5, start_position is 2 (é takes two bytes) and
                // end_position is 6.
                int start_position = Encoding.UTF8.GetByteCount(editor.ScintillaDocument.Text.ToCharArray(), 0, start);

                int end_position = Encoding.UTF8.GetByteCount(editor.ScintillaDocument.Text.ToCharArray(), 0, end);

                var selectRange = new Range(start_position, end_position, null);

                editor.ScintillaDocument.Selection.Range = selectRange;
            }
        }

        #endregion

        /// <summary>
        /// Copies the editor text into Code only while ScintillaDocument reports IsDirty; the
        /// equality check in OnCodeChanged then stops the update from coming back into the editor.
        /// </summary>
        private void ScintillaScriptEditor_DocumentChange(object sender, NativeScintillaEventArgs e)
        {
            if (ScintillaDocument.IsDirty)
            {
                this.Code = ScintillaDocument.Text;
            }
        }

        /// <summary>
        /// Configures the editor once from the constructor: the mod-event mask, the UTF-8 code
        /// page, three margins, marker glyphs, styling, folding, the initial VBScript lexer,
        /// autocomplete behaviour and the squiggle indicator. The UTF-8 code page is why positions
        /// elsewhere in this class are byte offsets.
        /// </summary>
        private void InitializeScintilla()
        {
            // http://www.scintilla.org/ScintillaDoc.html#SCI_SETMODEVENTMASK
            // SC_MOD_INSERTTEXT | SC_MOD_DELETETEXT | SC_PERFORMED_USER | SC_PERFORMED_UNDO | SC_PERFORMED_REDO
            ScintillaDocument.NativeInterface.SetModEventMask(28147);

            //// http://www.scintilla.org/ScintillaDoc.html#SCI_SETCODEPAGE
            //// SC_CP_UTF8
            ScintillaDocument.NativeInterface.SetCodePage(65001);

            // Configure the breakpoint margin

            var breakpointsMargin = ScintillaDocument.Margins[MARGIN_BREAKPOINTS];
            breakpointsMargin.Type = ScintillaNet.MarginType.Back; // Margin drawn in the default background colour
            // The breakpoint column is clickable so that Scintilla_MarginClick receives clicks in
            // it; its mask and the folding margin's mask divide the marker numbers between the two
            // columns.
            breakpointsMargin.Width = 20;
            breakpointsMargin.Mask = 33554431; // Set a mask that includes any symbol marker, but not fold markers
            breakpointsMargin.IsClickable = true; // Make the margin sensitive to mouse clicks
            breakpointsMargin.IsMarkerMargin = true; // Indicates that this margin is dedicated to markers

            // Configure the line numbers margin

            var lineNumberMargin = ScintillaDocument.Margins[MARGIN_LINENUMBERS];
            lineNumberMargin.Type = ScintillaNet.MarginType.Number; // Number-style bookmarking column
            lineNumberMargin.Width = 42;
            lineNumberMargin.Mask = 0; // Can't select any markers or folding glyphs from this margin
            lineNumberMargin.IsClickable = false; // Mouse clicks occur on the line number
            lineNumberMargin.IsMarkerMargin = false; // Indicates that this margin is not dedicated to markers

            // Configure the folding margin

            var foldingMargin = ScintillaDocument.Margins[MARGIN_FOLDING];
            foldingMargin.Type = ScintillaNet.MarginType.Symbol; // Symbol type margin (marker symbol numbers all have this bit set, e.g., SC_MARK_ROUNDRECT)
            foldingMargin.Width = 16;
            foldingMargin.Mask = -33554432; // Select only folding marker symbols
            foldingMargin.IsClickable = true; // Make the margin sensitive to mouse clicks
            foldingMargin.IsMarkerMargin = false; // Indicates that this margin is not dedicated to markers

            // Breakpoints
            DefineMarkers();

            // Fonts
            ScintillaDocument.NativeInterface.StyleSetFore(2051, System.Drawing.Color.Black.ToArgb());
            ScintillaDocument.NativeInterface.StyleSetFore(4005, System.Drawing.Color.Blue.ToArgb());

            // Miscellaneous
            ScintillaDocument.Indentation.ShowGuides = true;
            // The tab width also decides the column GetColumn reports for tabbed lines, which
            // feeds Column.
            ScintillaDocument.Indentation.TabWidth = 4;
            ScintillaDocument.Lexing.SetProperty("fold", "1"); // Enable code folding
            // Starts with the VBScript lexer; SetScriptLanguage later sets the language from
            // ScriptLanguage. Colorize with an end of -1 styles the text through to its end with
            // the current lexer.
            ScintillaDocument.Lexing.LexerName = "vbscript";
            ScintillaDocument.Lexing.Colorize(0, -1);

            // The autocomplete list stays open when no entry matches the typed prefix any longer,
            // and entries match without regard to case.
            ScintillaDocument.AutoComplete.AutoHide = false;
            ScintillaDocument.AutoComplete.IsCaseSensitive = false;
            ScintillaDocument.AutoComplete.ListSeparator = chDelimiter;
            // Typing any of these characters closes an open autocomplete list without choosing an
            // entry.
            ScintillaDocument.AutoComplete.StopCharacters = ":;'\"()[]{}<>!@#$%^&*-+=|\\/?";

            ScintillaDocument.CallTip.ForeColor = System.Drawing.Color.DarkGray;

            // Indicator 0 style
            // Red squiggle underline
            ScintillaDocument.NativeInterface.IndicSetStyle(0, 1); // INDIC_SQUIGGLE
            ScintillaDocument.NativeInterface.IndicSetFore(0, System.Drawing.Color.Red.ToArgb());
        }

        /// <summary>
        /// The three editor markers end up in the breakpoint margin and the seven folding markers
        /// in the folding margin, according to the masks set in InitializeScintilla.
        /// </summary>
        private void DefineMarkers()
        {
            DefineMarker(this.MARKER_BP, 0, System.Drawing.Color.DarkRed, System.Drawing.Color.DarkRed); // SC_MARK_CIRCLE
            DefineMarker(this.MARKER_IP, 4, System.Drawing.Color.Black, System.Drawing.Color.Yellow); // SC_MARK_SHORTARROW
            DefineMarker(this.MARKER_IP2, 2, System.Drawing.Color.LightGreen, System.Drawing.Color.LightGreen); // SC_MARK_ARROW

            // Numbers 25 to 31 are Scintilla's reserved folding marker numbers, so the lexer's
            // fold points are drawn with these box and line glyphs.
            DefineMarker(30, 12, System.Drawing.Color.White, System.Drawing.Color.DarkGray); // SC_MARKNUM_FOLDER, SC_MARK_BOXPLUS
            DefineMarker(25, 13, System.Drawing.Color.White, System.Drawing.Color.DarkGray); // SC_MARKNUM_FOLDEREND, SC_MARK_BOXPLUSCONNECTED
            DefineMarker(27, 11, System.Drawing.Color.White, System.Drawing.Color.DarkGray); // SC_MARKNUM_FOLDERMIDTAIL, SC_MARK_TCORNER
            DefineMarker(31, 14, System.Drawing.Color.White, System.Drawing.Color.DarkGray); // SC_MARKNUM_FOLDEROPEN, SC_MARK_BOXMINUS
            DefineMarker(26, 15, System.Drawing.Color.White, System.Drawing.Color.DarkGray); // SC_MARKNUM_FOLDEROPENMID, SC_MARK_BOXMINUSCONNECTED
            DefineMarker(29, 9, System.Drawing.Color.White, System.Drawing.Color.DarkGray); // SC_MARKNUM_FOLDERSUB, SC_MARK_VLINE
            DefineMarker(28, 10, System.Drawing.Color.White, System.Drawing.Color.DarkGray); // SC_MARKNUM_FOLDERTAIL, SC_MARK_LCORNER
        }

        /// <summary>
        /// Defines one marker. Colours are packed into Scintilla's 0xBBGGRR form, with red in the
        /// low byte and alpha dropped. Example: Yellow (255, 255, 0) packs to 255 | 255 &lt;&lt; 8
        /// = 65535, and DarkRed (139, 0, 0) packs to 139.
        /// </summary>
        private void DefineMarker(int iMarkerNum, int iMarkerSymbol, System.Drawing.Color clrFore, System.Drawing.Color clrBack)
        {
            ScintillaDocument.NativeInterface.MarkerDefine(iMarkerNum, iMarkerSymbol);
            int iFore = clrFore.R | clrFore.G << 8 | clrFore.B << 16;
            int iBack = clrBack.R | clrBack.G << 8 | clrBack.B << 16;
            ScintillaDocument.NativeInterface.MarkerSetFore(iMarkerNum, iFore);
            ScintillaDocument.NativeInterface.MarkerSetBack(iMarkerNum, iBack);
        }

        /// <summary>
        /// Loaded lets the caret jump to a Line set before the control was shown. CharAdded drives
        /// call tips and member lists, MarginClick toggles breakpoints, and UpdateUI reports caret
        /// moves.
        /// </summary>
        private void ConnectEvents()
        {
            this.Loaded += OnLoaded;

            ScintillaDocument.CharAdded += Scintilla_CharAdded;
            ScintillaDocument.MarginClick += Scintilla_MarginClick;
            ScintillaDocument.NativeInterface.UpdateUI += NativeInterface_UpdateUI;
        }

        /// <summary>
        /// Clears every breakpoint glyph and draws one per item, treating a null BreakPoints as
        /// empty.
        /// </summary>
        private void LoadBreakPoints()
        {
            ScintillaDocument.NativeInterface.MarkerDeleteAll(this.MARKER_BP);

            foreach (var breakPoint in BreakPoints ?? Enumerable.Empty<BreakPoint>())
            {
                ScintillaDocument.NativeInterface.MarkerAdd(breakPoint.LineNumber, MARKER_BP);
            }
        }

        /// <summary>
        /// Clears both arrow kinds and redraws them from Markers; unlike LoadBreakPoints, it needs
        /// Markers to be non-null.
        /// </summary>
        private void LoadMarkers()
        {
            ScintillaDocument.NativeInterface.MarkerDeleteAll(this.MARKER_IP);
            ScintillaDocument.NativeInterface.MarkerDeleteAll(this.MARKER_IP2);

            foreach (var marker in this.Markers)
            {
                ScintillaDocument.NativeInterface.MarkerAdd(marker.LineNumber, marker.TopLevel ? MARKER_IP : MARKER_IP2);
            }
        }

        /// <summary>
        /// Copies the caret's zero-based line and tab-expanded column into Line and Column. It does
        /// nothing before the control is loaded, so a Line set from outside survives until OnLoaded
        /// has moved the caret there.
        /// </summary>
        private void UpdatePositionalDependencyProperties()
        {
            if (!IsLoaded)
            {
                return;
            }

            int position = ScintillaDocument.CurrentPos;

            // Setting Line runs OnLineChanged, which recomputes LineOffset and LineLength but does
            // not move the caret, because the caret already sits on that line.
            this.Line = ScintillaDocument.NativeInterface.LineFromPosition(position);
            this.Column = ScintillaDocument.NativeInterface.GetColumn(position);
        }

        /// <summary>
        /// Scintilla raises UpdateUI after text, styling, selection or scroll changes, including
        /// plain caret movement, which keeps Line and Column current.
        /// </summary>
        private void NativeInterface_UpdateUI(object sender, NativeScintillaEventArgs e)
        {
            UpdatePositionalDependencyProperties();
        }

        /// <summary>
        /// Opens the member list after a '.' is typed, asking Intellisense for the members of the
        /// expression before the dot in the current ScriptLanguage. The character has already been
        /// inserted when CharAdded fires, so GetObjectName strips it. An empty or null result shows
        /// nothing.
        /// </summary>
        private void AutoComplete(object sender, char character)
        {
            //AUTOCOMPLETION and MEMBER LIST
            if (character == chDelimiter)
            {
                //Get intellisense after the character was added

                //OVERRIDE FOR MEMBERS
                string names = Intellisense.AutoComplete(ScriptLanguage, GetObjectName());

                if (!string.IsNullOrEmpty(names))
                    ScintillaDocument.AutoComplete.Show(names);
            }
        }

        /// <summary>
        /// Walks left from the end of the trimmed current line, reading the whole line rather than
        /// the text up to the caret, and collects the expression before a trailing dot. Example: "
        /// x = obj.Items(1)." gives obj.Items(1): the dot is dropped, the ')' raises the bracket
        /// count, the walk passes "1" and the '(' that closes it, then letters and the '.' back to
        /// the 'o', and stops before the space.
        /// </summary>
        private string GetObjectName()
        {
            int nPos = ScintillaDocument.CurrentPos;
            int nLine = ScintillaDocument.NativeInterface.LineFromPosition(nPos);
            string line = ScintillaDocument.Lines.Current.Text;
            line = line.TrimEnd();
            int i = line.Length - 1;
            // A trimmed line of zero or one character is returned unchanged, which also keeps
            // line[i] below from indexing an empty string.
            if (i < 1) return line;

            //SKIP THE LAST CHAR
            if (line[i] == '.')
            {
                i--;
                line = line.Substring(0, i + 1);
            }

            // Counts unmatched ')' seen while walking left, so everything inside the brackets,
            // spaces included, is kept until the matching '(' is passed.
            int nBracketCount = 0;
            //FIND AND SKIP DOWN TEXT TO SKIP

            if (line[i] == ')')
                nBracketCount++;

            // The loop tests line[i - 1], so i always ends on the first character kept. It stops
            // at the line start, or, outside brackets, when the next character to the left is not
            // a letter, digit or '.'.
            while (i > 0 && (nBracketCount > 0 || IsAlphaNumeric(line[i - 1]) || line[i - 1] == '.')) //CATCHES THE FIRST SKIP for ()
            {
                //Skip backwards to find variable name
                if (line[i - 1] == ')')
                    nBracketCount++;
                else if (line[i - 1] == '(')
                    nBracketCount--;

                i--;
            }

            return line.Substring(i);
        }

        /// <summary>
        /// CALL TIP / FUNCTION SCAN
        /// </summary>
        private bool StartCallTip(char c)
        {
            // FindFunctionCall fills s and e as offsets within the current line; e places the tip,
            // and s goes to SetupCallTip, which returns the highlight range through hlt_b and
            // hlt_e.
            int s = 0;
            int e = 0;
            string line;
            string defaultMessage = "";
            string name = "";
            string message;
            int hlt_b = 0;
            int hlt_e = 0;

            //Get the position
            int pos = ScintillaDocument.CurrentPos;

            //Get the current line
            int nLine = ScintillaDocument.NativeInterface.LineFromPosition(pos);
            // Adding e to this line's start position gives the document position where the tip is
            // anchored.
            ScintillaDocument.NativeInterface.GetLine(nLine, out line);
            int nLineStart = ScintillaDocument.NativeInterface.PositionFromLine(nLine);

            //Find the end of the function call
            if (callTipHelper.FindFunctionCall(line, ref name, ref e, ref s))
            {
                // Language holds the lower-cased name stored by SetScriptLanguage, "vbscript" or
                // "cpp", so every non-VBScript script looks up JScript functions.
                if (this.ScintillaDocument.ConfigurationManager.Language.Equals("vbscript"))
                {
                    defaultMessage = callTipHelper.GetVBScriptFunctions(name);
                }
                else
                {
                    defaultMessage = callTipHelper.GetJScriptFunctions(name);
                }
            }

            // If no call is found or the function is unknown, no tip is shown, and an open tip is
            // closed so that it does not linger with stale text.
            if (defaultMessage == null || defaultMessage.Length == 0)
            {
                if (ScintillaDocument.CallTip.IsActive)
                {
                    ScintillaDocument.CallTip.Cancel();
                }

                return false;
            }

            message = callTipHelper.SetupCallTip(name, defaultMessage, s, ref hlt_b, ref hlt_e);

            //Set highlights
            ScintillaDocument.CallTip.Show(message, nLineStart + e);
            // Highlights the hlt_b to hlt_e part of the tip text, as computed by SetupCallTip.
            ScintillaDocument.NativeInterface.CallTipSetHlt(hlt_b, hlt_e);

            return true;
        }

        /// <summary>
        /// True only for an ASCII letter or digit, so underscores and non-ASCII letters end the
        /// walk in GetObjectName.
        /// </summary>
        private bool IsAlphaNumeric(char character)
        {
            System.Text.RegularExpressions.Regex r = new Regex(@"[^a-zA-Z0-9]");
            return !r.IsMatch(Convert.ToString(character));
        }

        /// <summary>
        /// Moves the caret to a Line value set before loading, when OnLineChanged and
        /// UpdatePositionalDependencyProperties both skip their work.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.GotoLine(this.Line);
        }

        /// <summary>
        /// Passes keyboard focus from the WPF control on to the hosted Scintilla control.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Queued at Background priority so that the focus change in progress completes first;
            // the checks below run when the callback executes, not when focus arrived.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(()  =>
            {
                var mainWindow = Application.Current.MainWindow;

                var viewModel = this.DataContext as ScriptDetailsViewModel;

                var propertiesViewModel = viewModel?.Properties as RunnablePropertiesViewModel;

                // Focus is not forced while the main window is inactive, or while
                // UserShouldEditNameValueNow is set on the RunnablePropertiesViewModel behind
                // DataContext, so this editor does not take focus away in that case.
                var doNotForceFocus = propertiesViewModel != null && propertiesViewModel.UserShouldEditNameValueNow;

                if (mainWindow.IsActive && !doNotForceFocus)
                {
                    this.ScintillaDocument.Focus();
                }
            }));
        }

        /// <summary>
        /// Routes each typed character. While a call tip is open, every character refreshes or
        /// closes it and autocomplete is skipped; '(', space and ',' try to open a tip; any other
        /// character goes to AutoComplete, which reacts only to '.'.
        /// </summary>
        private void Scintilla_CharAdded(object sender, CharAddedEventArgs e)
        {
            //EVENTING

            //CALL TIP/Function Definition
            if (ScintillaDocument.CallTip.IsActive)
            {
                StartCallTip(e.Ch);
                return;
            }

            //Find the function definition and show a call tip

            //If a character is added that starts a call tip, start one
            if (e.Ch == '(' || e.Ch == ' ' || e.Ch == ',')
            {
                //Try and start a call tip 
                StartCallTip(e.Ch);
                return;
            }

            this.AutoComplete(sender, e.Ch);
        }

        /// <summary>
        /// Toggles a breakpoint on the clicked line, from the breakpoint margin only. The glyph is
        /// not drawn here: the Add or Remove raises the collection notification that
        /// OnBreakPointsCollectionChanged turns into MarkerAdd or MarkerDelete.
        /// </summary>
        private void Scintilla_MarginClick(object sender, MarginClickEventArgs e)
        {
            if (e.Margin.Number == MARGIN_BREAKPOINTS)
            {
                // Lines are matched by number alone, so a click removes the first breakpoint on
                // that line whatever its other fields hold.
                var breakpoint = this.BreakPoints.Where(bp => bp.LineNumber == e.Line.Number).FirstOrDefault();

                if (breakpoint == null)
                {
                    this.BreakPoints.Add(new BreakPoint(this.ScriptName, e.Line.Number, e.Position, e.Line.Length, false));
                }
                else
                {
                    this.BreakPoints.Remove(breakpoint);
                }

                // Moving the caret to the clicked line's start and pushing Line and Column at once
                // keeps the bound position in step with the toggled breakpoint.
                ScintillaDocument.Caret.Goto(e.Position);
                UpdatePositionalDependencyProperties();
            }
        }

        /// <summary>
        /// Selects length positions from start, or the whole text when start is -1, then focuses
        /// the editor. Both values are used directly as Scintilla positions, which count UTF-8
        /// bytes, unlike the character offsets converted in OnSelectedCodeRangeChanged.
        /// </summary>
        public void SelectText(int start, int length)
        {
            if (start == -1)
            {
                ScintillaDocument.Selection.SelectAll();
            }
            else
            {
                ScintillaDocument.GoTo.Position(start);
                ScintillaDocument.Selection.Start = start;
                ScintillaDocument.Selection.End = start + length;
            }

            ScintillaDocument.Focus();
        }

        public ScintillaNet.Scintilla Document
        {
            get
            {
                return ScintillaDocument;
            }
        }

        /// <summary>
        /// Each command handler marks its event Handled, so routing stops at this control. Undo,
        /// redo, cut, paste and clear are disabled while IsReadOnly is set; copy and select all
        /// stay available.
        /// </summary>
        private void CanDoUndo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsReadOnly && ScintillaDocument.UndoRedo.CanUndo;
            e.Handled = true;
        }

        private void DoUndo(object sender, ExecutedRoutedEventArgs e)
        {
            ScintillaDocument.UndoRedo.Undo();
            ScintillaDocument.Focus();
            e.Handled = true;
        }

        private void CanDoRedo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsReadOnly && ScintillaDocument.UndoRedo.CanRedo;
            e.Handled = true;
        }

        private void DoRedo(object sender, ExecutedRoutedEventArgs e)
        {
            ScintillaDocument.UndoRedo.Redo();
            ScintillaDocument.Focus();
            e.Handled = true;
        }

        private void CanDoCut(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsReadOnly && (ScintillaDocument.Selection.Text.Length > 0);
            e.Handled = true;
        }

        private void DoCut(object sender, ExecutedRoutedEventArgs e)
        {
            ScintillaDocument.Clipboard.Cut();
            ScintillaDocument.Focus();
            e.Handled = true;
        }

        private void CanDoCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (ScintillaDocument.Selection.Text.Length > 0);
            e.Handled = true;
        }

        private void DoCopy(object sender, ExecutedRoutedEventArgs e)
        {
            ScintillaDocument.Clipboard.Copy();
            ScintillaDocument.Focus();
            e.Handled = true;
        }

        private void CanDoPaste(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsReadOnly && ScintillaDocument.Clipboard.CanPaste;
            e.Handled = true;
        }

        private void DoPaste(object sender, ExecutedRoutedEventArgs e)
        {
            ScintillaDocument.Clipboard.Paste();
            ScintillaDocument.Focus();
            e.Handled = true;
        }

        private void CanDoClear(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsReadOnly && (ScintillaDocument.Selection.Text.Length > 0);
            e.Handled = true;
        }

        private void DoClear(object sender, ExecutedRoutedEventArgs e)
        {
            ScintillaDocument.Selection.Clear();
            ScintillaDocument.Focus();
            e.Handled = true;
        }

        private void CanDoSelectAll(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void DoSelectAll(object sender, ExecutedRoutedEventArgs e)
        {
            ScintillaDocument.Selection.SelectAll();
            ScintillaDocument.Focus();
            e.Handled = true;
        }

        /// <summary>
        /// Puts the caret on a zero-based line, draws the caret as a line, scrolls it into view and
        /// focuses the control; OnGotKeyboardFocus then passes focus to the editor when the control
        /// receives keyboard focus.
        /// </summary>
        public void GotoLine(int line)
        {
            ScintillaDocument.Caret.LineNumber = line;
            ScintillaDocument.Caret.Style = CaretStyle.Line;
            ScintillaDocument.Scrolling.ScrollToCaret();
            this.Focus();
        }

        /// <summary>
        /// Applies ScriptLanguage to the editor. "vbscript", in any case, selects the VBScript
        /// keywords; every other non-blank value selects the cpp lexer with C++ smart indentation
        /// and JScript keywords. A blank value changes nothing.
        /// </summary>
        private void SetScriptLanguage(bool reloadScript)
        {
            if (string.IsNullOrWhiteSpace(ScriptLanguage))
            {
                return;
            }

            // ToLower makes the match case-insensitive, and Language stores the lower-cased name
            // that StartCallTip compares against "vbscript".
            if (ScriptLanguage.ToLower().Equals("vbscript"))
            {
                this.ScintillaDocument.ConfigurationManager.Language = ScriptLanguage.ToLower();
                var keywords = callTipHelper.GetVBScriptKeywords();
                keywords.ToLower();
                ScintillaDocument.Lexing.SetKeywords(0, keywords);

            }
            else
            {
                this.ScintillaDocument.ConfigurationManager.Language = "cpp";
                ScintillaDocument.Indentation.SmartIndentType = ScintillaNet.SmartIndent.CPP;

                var keywords = callTipHelper.GetJScriptKeywords();
                keywords.ToLower();
                ScintillaDocument.Lexing.SetKeywords(0, keywords);

            }

            // Reassigning the text after the keywords change makes the lexer style the whole
            // buffer again; OnScriptLanguageChanged clears IsDirty afterwards.
            if (reloadScript)
            {
                //Reload the wparser
                string strBuffer = ScintillaDocument.Text;
                ScintillaDocument.Text = "";
                ScintillaDocument.Text = strBuffer;
            }
        }
    }
}
