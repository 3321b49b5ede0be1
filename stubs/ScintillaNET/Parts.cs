// Stand-in for ScintillaNET 2.x (package not served here): the parts of the Scintilla object model
// (NativeInterface, Margins, Selection, Caret, ...) 042's script editor uses, working on the
// stand-in control's text box.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ScintillaNet
{
    /// <summary>
    /// The low-level (message) interface: lines and positions, markers, styles and notifications.
    /// </summary>
    public class NativeInterface
    {
        private readonly Scintilla m_Scintilla;
        /// <summary>
        /// Markers are stored by line number only, so they stay on the same line numbers when lines
        /// are inserted or deleted, whereas real Scintilla moves a marker with its line as the text
        /// is edited.
        /// </summary>
        private readonly Dictionary<int, uint> m_Markers = new Dictionary<int, uint>();
        private readonly Dictionary<int, int> m_MarkerSymbols = new Dictionary<int, int>();
        private readonly Dictionary<int, int> m_MarkerFore = new Dictionary<int, int>();
        private readonly Dictionary<int, int> m_MarkerBack = new Dictionary<int, int>();
        private readonly Dictionary<int, int> m_StyleFore = new Dictionary<int, int>();

        internal NativeInterface(Scintilla scintilla)
        {
            m_Scintilla = scintilla;
        }

        public event EventHandler<NativeScintillaEventArgs> UpdateUI;

        internal int CodePage { get; private set; }

        internal int ModEventMask { get; private set; }

        internal int CallTipHighlightStart { get; private set; }

        internal int CallTipHighlightEnd { get; private set; }

        private TextBox TextBox => m_Scintilla.TextBox;

        public void SetModEventMask(int mask)
        {
            ModEventMask = mask;
        }

        public void SetCodePage(int codePage)
        {
            CodePage = codePage;
        }

        /// <summary>
        /// Style colours are only stored and never used to draw the text, whereas Scintilla paints
        /// the characters of each style in its colour.
        /// </summary>
        public void StyleSetFore(int style, int color)
        {
            m_StyleFore[style] = color;
        }

        /// <summary>
        /// Indicators are ignored in this stub: this body and IndicSetFore do nothing, while
        /// Scintilla sets the look of the indicator.
        /// </summary>
        public void IndicSetStyle(int indicator, int style)
        {
        }

        public void IndicSetFore(int indicator, int color)
        {
        }

        public void MarkerDefine(int markerNumber, int markerSymbol)
        {
            m_MarkerSymbols[markerNumber] = markerSymbol;
        }

        /// <summary>
        /// Colours in Scintilla's BGR layout (red in the low byte).
        /// </summary>
        public void MarkerSetFore(int markerNumber, int color)
        {
            m_MarkerFore[markerNumber] = color;
        }

        public void MarkerSetBack(int markerNumber, int color)
        {
            m_MarkerBack[markerNumber] = color;
        }

        /// <summary>
        /// Adds the marker to the line; returns a handle, or -1 for a line that does not exist.
        /// </summary>
        public int MarkerAdd(int line, int markerNumber)
        {
            if (line < 0 || line >= LineCount)
                return -1;
            uint mask;
            m_Markers.TryGetValue(line, out mask);
            m_Markers[line] = mask | (1u << markerNumber);
            m_Scintilla.InvalidateMargins();
            return line * 32 + markerNumber;
        }

        public void MarkerDelete(int line, int markerNumber)
        {
            uint mask;
            if (m_Markers.TryGetValue(line, out mask))
            {
                mask &= ~(1u << markerNumber);
                if (mask == 0)
                    m_Markers.Remove(line);
                else
                    m_Markers[line] = mask;
                m_Scintilla.InvalidateMargins();
            }
        }

        public void MarkerDeleteAll(int markerNumber)
        {
            foreach (var line in m_Markers.Keys.ToList())
                MarkerDelete(line, markerNumber);
        }

        public int LineFromPosition(int position)
        {
            return TextBox.GetLineFromCharIndex(m_Scintilla.ToCharIndex(position));
        }

        public int PositionFromLine(int line)
        {
            int charIndex = TextBox.GetFirstCharIndexFromLine(line);
            return charIndex < 0 ? -1 : m_Scintilla.ToPosition(charIndex);
        }

        /// <summary>
        /// The column of the position, with tabs counted to the next tab stop.
        /// </summary>
        public int GetColumn(int position)
        {
            int charIndex = m_Scintilla.ToCharIndex(position);
            int lineStart = TextBox.GetFirstCharIndexFromLine(TextBox.GetLineFromCharIndex(charIndex));
            string text = TextBox.Text;
            int tabWidth = Math.Max(1, m_Scintilla.Indentation.TabWidth);
            int column = 0;
            for (int i = lineStart; i < charIndex && i < text.Length; i++)
                column = text[i] == '\t' ? (column / tabWidth + 1) * tabWidth : column + 1;
            return column;
        }

        /// <summary>
        /// The length of the line including its line end.
        /// </summary>
        public int LineLength(int line)
        {
            int start = PositionFromLine(line);
            if (start < 0)
                return 0;
            int next = PositionFromLine(line + 1);
            return (next < 0 ? m_Scintilla.ToPosition(TextBox.TextLength) : next) - start;
        }

        /// <summary>
        /// The text of the line including its line end; returns its length.
        /// </summary>
        public int GetLine(int line, out string text)
        {
            int start = TextBox.GetFirstCharIndexFromLine(line);
            if (start < 0)
            {
                text = string.Empty;
                return 0;
            }
            int next = TextBox.GetFirstCharIndexFromLine(line + 1);
            int end = next < 0 ? TextBox.TextLength : next;
            text = TextBox.Text.Substring(start, end - start);
            return text.Length;
        }

        public void CallTipSetHlt(int start, int end)
        {
            CallTipHighlightStart = start;
            // The range is only stored; CallTip shows a plain ToolTip with no highlighting, unlike
            // Scintilla, which draws this part of the tip in the highlight colour.
            CallTipHighlightEnd = end;
        }

        internal int LineCount => Math.Max(1, TextBox.Lines.Length);

        internal void RaiseUpdateUI()
        {
            UpdateUI?.Invoke(m_Scintilla, new NativeScintillaEventArgs(2007));
        }

        /// <summary>
        /// Draws the markers of the line that the margin's mask lets through.
        /// </summary>
        internal void DrawMarkers(Graphics graphics, Rectangle bounds, int line, int marginMask)
        {
            uint mask;
            if (!m_Markers.TryGetValue(line, out mask))
                return;
            mask &= unchecked((uint)marginMask);
            for (int marker = 0; marker < 32; marker++)
            {
                if ((mask & (1u << marker)) == 0)
                    continue;
                int symbol;
                m_MarkerSymbols.TryGetValue(marker, out symbol);
                var back = FromBgr(m_MarkerBack, marker, Color.White);
                var fore = FromBgr(m_MarkerFore, marker, Color.Black);
                int size = Math.Min(bounds.Width, bounds.Height) - 4;
                var box = new Rectangle(bounds.Left + (bounds.Width - size) / 2, bounds.Top + (bounds.Height - size) / 2, size, size);
                using (var brush = new SolidBrush(back))
                using (var pen = new Pen(fore))
                {
                    // Symbol 0 draws a circle and every other symbol an arrow, whereas Scintilla
                    // draws each defined marker symbol in its own shape.
                    if (symbol == 0)
                    {
                        graphics.FillEllipse(brush, box);
                        graphics.DrawEllipse(pen, box);
                    }
                    else
                    {
                        var arrow = new[] { new Point(box.Left, box.Top), new Point(box.Right, box.Top + size / 2), new Point(box.Left, box.Bottom) };
                        graphics.FillPolygon(brush, arrow);
                        graphics.DrawPolygon(pen, arrow);
                    }
                }
            }
        }

        private static Color FromBgr(Dictionary<int, int> colors, int marker, Color fallback)
        {
            int bgr;
            if (!colors.TryGetValue(marker, out bgr))
                return fallback;
            return Color.FromArgb(bgr & 0xFF, (bgr >> 8) & 0xFF, (bgr >> 16) & 0xFF);
        }
    }

    public class MarginCollection
    {
        private readonly Scintilla m_Scintilla;
        private readonly SortedDictionary<int, Margin> m_Margins = new SortedDictionary<int, Margin>();

        internal MarginCollection(Scintilla scintilla)
        {
            m_Scintilla = scintilla;
        }

        public Margin this[int number]
        {
            get
            {
                Margin margin;
                if (!m_Margins.TryGetValue(number, out margin))
                {
                    margin = new Margin(m_Scintilla, number);
                    m_Margins[number] = margin;
                }
                return margin;
            }
        }

        /// <summary>
        /// The margins from left to right.
        /// </summary>
        internal IEnumerable<Margin> All => m_Margins.Values;
    }

    public class Selection
    {
        private readonly Scintilla m_Scintilla;

        internal Selection(Scintilla scintilla)
        {
            m_Scintilla = scintilla;
        }

        public int Start
        {
            get { return m_Scintilla.ToPosition(m_Scintilla.TextBox.SelectionStart); }
            set
            {
                int end = m_Scintilla.TextBox.SelectionStart + m_Scintilla.TextBox.SelectionLength;
                int start = m_Scintilla.ToCharIndex(value);
                m_Scintilla.TextBox.Select(start, Math.Max(0, end - start));
            }
        }

        public int End
        {
            get { return m_Scintilla.ToPosition(m_Scintilla.TextBox.SelectionStart + m_Scintilla.TextBox.SelectionLength); }
            set
            {
                int start = m_Scintilla.TextBox.SelectionStart;
                m_Scintilla.TextBox.Select(start, Math.Max(0, m_Scintilla.ToCharIndex(value) - start));
            }
        }

        public Range Range
        {
            get { return new Range(Start, End, m_Scintilla); }
            set
            {
                int start = m_Scintilla.ToCharIndex(value.Start);
                int end = m_Scintilla.ToCharIndex(value.End);
                m_Scintilla.TextBox.Select(start, Math.Max(0, end - start));
                m_Scintilla.TextBox.ScrollToCaret();
            }
        }

        public string Text => m_Scintilla.TextBox.SelectedText;

        public void Clear()
        {
            m_Scintilla.TextBox.SelectedText = string.Empty;
        }

        public void SelectAll()
        {
            m_Scintilla.TextBox.SelectAll();
        }
    }

    public class CaretInfo
    {
        private readonly Scintilla m_Scintilla;

        internal CaretInfo(Scintilla scintilla)
        {
            m_Scintilla = scintilla;
        }

        public CaretStyle Style { get; set; } = CaretStyle.Line;

        public int LineNumber
        {
            get { return m_Scintilla.TextBox.GetLineFromCharIndex(m_Scintilla.TextBox.SelectionStart); }
            set
            {
                int charIndex = m_Scintilla.TextBox.GetFirstCharIndexFromLine(Math.Max(0, value));
                m_Scintilla.TextBox.Select(charIndex < 0 ? m_Scintilla.TextBox.TextLength : charIndex, 0);
            }
        }

        public void Goto(int position)
        {
            m_Scintilla.TextBox.Select(m_Scintilla.ToCharIndex(position), 0);
            m_Scintilla.TextBox.ScrollToCaret();
        }
    }

    public class GoTo
    {
        private readonly Scintilla m_Scintilla;

        internal GoTo(Scintilla scintilla)
        {
            m_Scintilla = scintilla;
        }

        public void Position(int position)
        {
            m_Scintilla.Caret.Goto(position);
        }
    }

    public class Scrolling
    {
        private readonly Scintilla m_Scintilla;

        internal Scrolling(Scintilla scintilla)
        {
            m_Scintilla = scintilla;
        }

        public void ScrollToCaret()
        {
            m_Scintilla.TextBox.ScrollToCaret();
        }
    }

    public class Clipboard
    {
        private readonly Scintilla m_Scintilla;

        internal Clipboard(Scintilla scintilla)
        {
            m_Scintilla = scintilla;
        }

        public bool CanPaste => !m_Scintilla.IsReadOnly && System.Windows.Forms.Clipboard.ContainsText();

        public void Copy()
        {
            m_Scintilla.TextBox.Copy();
        }

        public void Cut()
        {
            m_Scintilla.TextBox.Cut();
        }

        public void Paste()
        {
            m_Scintilla.TextBox.Paste();
        }
    }

    public class UndoRedo
    {
        private readonly Scintilla m_Scintilla;

        internal UndoRedo(Scintilla scintilla)
        {
            m_Scintilla = scintilla;
        }

        public bool CanUndo => m_Scintilla.CanUndo;

        public bool CanRedo => m_Scintilla.CanRedo;

        public void Undo()
        {
            m_Scintilla.Undo();
        }

        public void Redo()
        {
            m_Scintilla.Redo();
        }
    }

    public class LinesCollection
    {
        private readonly Scintilla m_Scintilla;

        internal LinesCollection(Scintilla scintilla)
        {
            m_Scintilla = scintilla;
        }

        public Line Current => new Line(m_Scintilla, m_Scintilla.Caret.LineNumber);

        public Line this[int number] => new Line(m_Scintilla, number);

        public int Count => m_Scintilla.NativeInterface.LineCount;
    }

    /// <summary>
    /// The member list shown after a '.'; choosing a name inserts it at the caret.
    /// </summary>
    public class AutoComplete
    {
        private readonly Scintilla m_Scintilla;
        private ContextMenuStrip m_Menu;

        internal AutoComplete(Scintilla scintilla)
        {
            m_Scintilla = scintilla;
        }

        public bool AutoHide { get; set; } = true;

        public bool IsCaseSensitive { get; set; } = true;

        public char ListSeparator { get; set; } = ' ';

        public string StopCharacters { get; set; } = string.Empty;

        /// <summary>
        /// The stub sorts the list and shows all of it as a context menu. The menu does not narrow
        /// as the user types, and AutoHide and StopCharacters go unused. Scintilla's autocompletion
        /// list expects a sorted list and filters it by the typed prefix.
        /// </summary>
        public void Show(string list)
        {
            m_Menu?.Dispose();
            m_Menu = new ContextMenuStrip();
            var names = (list ?? string.Empty).Split(ListSeparator).Where(name => name.Length > 0);
            foreach (var name in IsCaseSensitive ? names.OrderBy(n => n, StringComparer.Ordinal) : names.OrderBy(n => n, StringComparer.OrdinalIgnoreCase))
            {
                string text = name;
                m_Menu.Items.Add(text, null, (sender, e) => m_Scintilla.TextBox.SelectedText = text);
            }
            if (m_Menu.Items.Count == 0)
                return;
            var textBox = m_Scintilla.TextBox;
            var point = textBox.GetPositionFromCharIndex(Math.Max(0, textBox.SelectionStart - 1));
            m_Menu.Show(textBox, new Point(point.X, point.Y + textBox.Font.Height));
        }
    }

    /// <summary>
    /// A tip under the caret, for the parameters of the function being typed.
    /// </summary>
    public class CallTip
    {
        private readonly Scintilla m_Scintilla;
        private readonly ToolTip m_ToolTip = new ToolTip();

        internal CallTip(Scintilla scintilla)
        {
            m_Scintilla = scintilla;
        }

        public Color ForeColor
        {
            get { return m_ToolTip.ForeColor; }
            set { m_ToolTip.ForeColor = value; }
        }

        public bool IsActive { get; private set; }

        public void Show(string message, int position)
        {
            var textBox = m_Scintilla.TextBox;
            var point = textBox.GetPositionFromCharIndex(m_Scintilla.ToCharIndex(position));
            m_ToolTip.Show(message, textBox, point.X, point.Y + textBox.Font.Height);
            IsActive = true;
        }

        public void Cancel()
        {
            m_ToolTip.Hide(m_Scintilla.TextBox);
            IsActive = false;
        }
    }

    /// <summary>
    /// Language is only a stored string in this stub, and setting it applies no lexer or styles,
    /// unlike ScintillaNET, which configures the control for the language.
    /// </summary>
    public class ConfigurationManager
    {
        /// <summary>
        /// The configured language ("vbscript", "cpp", ...).
        /// </summary>
        public string Language { get; set; } = string.Empty;
    }

    /// <summary>
    /// ShowGuides and SmartIndentType are only stored: no indentation guides are drawn and new
    /// lines get no automatic indent, both of which ScintillaNET provides.
    /// </summary>
    public class Indentation
    {
        public bool ShowGuides { get; set; }

        public int TabWidth { get; set; } = 8;

        public SmartIndent SmartIndentType { get; set; }
    }

    /// <summary>
    /// Lexer settings; kept, not applied (the stand-in does not colour the text).
    /// </summary>
    public class Lexing
    {
        private readonly Dictionary<int, string> m_Keywords = new Dictionary<int, string>();
        private readonly Dictionary<string, string> m_Properties = new Dictionary<string, string>();

        public string LexerName { get; set; }

        public void SetKeywords(int keywordSet, string keywords)
        {
            m_Keywords[keywordSet] = keywords;
        }

        public void SetProperty(string name, string value)
        {
            m_Properties[name] = value;
        }

        public void Colorize(int startPosition, int endPosition)
        {
        }
    }
}
