// Stand-in for the ScintillaNET 2.x Scintilla control (package not served here): a plain
// multi-line text box with a margin for line numbers, breakpoint and instruction markers, undo and
// redo, a member list and call tips, driven through the same object model. It has no syntax
// colouring or folding (the lexer settings are kept but not applied). Positions are byte offsets
// in the code page set through NativeInterface.SetCodePage (65001: UTF-8), otherwise characters.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace ScintillaNet
{
    public class Scintilla : UserControl
    {
        private readonly EditorTextBox m_TextBox;
        private readonly MarginPanel m_MarginPanel;
        private readonly Timer m_MarginTimer;
        /// <summary>
        /// Undo here keeps a copy of the whole text and the caret before each change, at most 200,
        /// and drops the oldest when full. Scintilla instead keeps its own history of single
        /// insertions and deletions, with no such cap.
        /// </summary>
        private readonly List<KeyValuePair<string, int>> m_UndoStack = new List<KeyValuePair<string, int>>();
        private readonly List<KeyValuePair<string, int>> m_RedoStack = new List<KeyValuePair<string, int>>();
        private string m_LastText = string.Empty;
        private bool m_Restoring;
        private char m_PendingChar;

        public Scintilla()
        {
            m_TextBox = new EditorTextBox
            {
                Multiline = true,
                AcceptsReturn = true,
                AcceptsTab = true,
                WordWrap = false,
                ScrollBars = ScrollBars.Both,
                HideSelection = false,
                BorderStyle = BorderStyle.None,
                Dock = DockStyle.Fill,
                Font = new Font(FontFamily.GenericMonospace, 10f)
            };
            m_MarginPanel = new MarginPanel(this) { Dock = DockStyle.Left, Width = 0 };
            Controls.Add(m_TextBox);
            Controls.Add(m_MarginPanel);

            NativeInterface = new NativeInterface(this);
            Margins = new MarginCollection(this);
            AutoComplete = new AutoComplete(this);
            CallTip = new CallTip(this);
            Caret = new CaretInfo(this);
            Clipboard = new Clipboard(this);
            ConfigurationManager = new ConfigurationManager();
            GoTo = new GoTo(this);
            Indentation = new Indentation();
            Lexing = new Lexing();
            Lines = new LinesCollection(this);
            Scrolling = new Scrolling(this);
            Selection = new Selection(this);
            UndoRedo = new UndoRedo(this);

            m_TextBox.TextChanged += OnTextBoxTextChanged;
            m_TextBox.KeyPress += (sender, e) => m_PendingChar = e.KeyChar;
            m_TextBox.KeyUp += (sender, e) => OnUpdateUI();
            m_TextBox.MouseUp += (sender, e) => OnUpdateUI();
            m_MarginPanel.MouseDown += OnMarginMouseDown;

            // The text box raises no scroll event, so the margin follows it on a timer.
            m_MarginTimer = new Timer { Interval = 250 };
            m_MarginTimer.Tick += (sender, e) => m_MarginPanel.Invalidate();
            m_MarginTimer.Start();
        }

        public event EventHandler<NativeScintillaEventArgs> DocumentChange;

        public event EventHandler<CharAddedEventArgs> CharAdded;

        public event EventHandler<MarginClickEventArgs> MarginClick;

        public override string Text
        {
            get { return m_TextBox.Text; }
            set { m_TextBox.Text = value ?? string.Empty; }
        }

        public bool IsReadOnly
        {
            get { return m_TextBox.ReadOnly; }
            set { m_TextBox.ReadOnly = value; }
        }

        /// <summary>
        /// Set by every change of the text; cleared by the owner.
        /// </summary>
        public bool IsDirty { get; set; }

        /// <summary>
        /// The caret position.
        /// </summary>
        public int CurrentPos
        {
            get { return ToPosition(m_TextBox.SelectionStart); }
            set { m_TextBox.Select(ToCharIndex(value), 0); }
        }

        public NativeInterface NativeInterface { get; }
        public MarginCollection Margins { get; }
        public AutoComplete AutoComplete { get; }
        public CallTip CallTip { get; }
        public CaretInfo Caret { get; }
        public Clipboard Clipboard { get; }
        public ConfigurationManager ConfigurationManager { get; }
        public GoTo GoTo { get; }
        public Indentation Indentation { get; }
        public Lexing Lexing { get; }
        public LinesCollection Lines { get; }
        public Scrolling Scrolling { get; }
        public Selection Selection { get; }
        public UndoRedo UndoRedo { get; }

        internal TextBox TextBox => m_TextBox;

        public new bool Focus()
        {
            return m_TextBox.Focus();
        }

        internal void LayoutMargins()
        {
            int width = 0;
            foreach (var margin in Margins.All)
                width += margin.Width;
            m_MarginPanel.Width = width;
            m_MarginPanel.Invalidate();
        }

        internal void InvalidateMargins()
        {
            m_MarginPanel.Invalidate();
        }

        /// <summary>
        /// Character index to position.
        /// </summary>
        internal int ToPosition(int charIndex)
        {
            string text = m_TextBox.Text;
            charIndex = Math.Max(0, Math.Min(charIndex, text.Length));
            return NativeInterface.CodePage == 65001 ? Encoding.UTF8.GetByteCount(text.ToCharArray(), 0, charIndex) : charIndex;
        }

        /// <summary>
        /// Position to character index.
        /// </summary>
        internal int ToCharIndex(int position)
        {
            string text = m_TextBox.Text;
            if (NativeInterface.CodePage != 65001)
                return Math.Max(0, Math.Min(position, text.Length));
            int bytes = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (bytes >= position)
                    return i;
                int length = char.IsHighSurrogate(text[i]) && i + 1 < text.Length ? 2 : 1;
                bytes += Encoding.UTF8.GetByteCount(text.ToCharArray(), i, length);
                i += length - 1;
            }
            return text.Length;
        }

        internal void Undo()
        {
            if (m_UndoStack.Count == 0)
                return;
            m_RedoStack.Add(new KeyValuePair<string, int>(m_TextBox.Text, m_TextBox.SelectionStart));
            Restore(m_UndoStack[m_UndoStack.Count - 1]);
            m_UndoStack.RemoveAt(m_UndoStack.Count - 1);
        }

        internal void Redo()
        {
            if (m_RedoStack.Count == 0)
                return;
            m_UndoStack.Add(new KeyValuePair<string, int>(m_TextBox.Text, m_TextBox.SelectionStart));
            Restore(m_RedoStack[m_RedoStack.Count - 1]);
            m_RedoStack.RemoveAt(m_RedoStack.Count - 1);
        }

        internal bool CanUndo => m_UndoStack.Count > 0;

        internal bool CanRedo => m_RedoStack.Count > 0;

        private void Restore(KeyValuePair<string, int> state)
        {
            m_Restoring = true;
            try
            {
                m_TextBox.Text = state.Key;
                m_TextBox.Select(Math.Min(state.Value, state.Key.Length), 0);
            }
            finally
            {
                m_Restoring = false;
            }
            m_LastText = m_TextBox.Text;
            IsDirty = true;
            DocumentChange?.Invoke(this, new NativeScintillaEventArgs(2008));
        }

        private void OnTextBoxTextChanged(object sender, EventArgs e)
        {
            if (m_Restoring)
                return;
            m_UndoStack.Add(new KeyValuePair<string, int>(m_LastText, m_TextBox.SelectionStart));
            if (m_UndoStack.Count > 200)
                m_UndoStack.RemoveAt(0);
            m_RedoStack.Clear();
            m_LastText = m_TextBox.Text;
            IsDirty = true;
            DocumentChange?.Invoke(this, new NativeScintillaEventArgs(2008));
            m_MarginPanel.Invalidate();

            char ch = m_PendingChar;
            m_PendingChar = '\0';
            // Enter, Tab and other control characters raise no CharAdded in this stub. Scintilla
            // also reports newline characters through CharAdded, so code that indents on a new
            // line gets no call here.
            if (ch != '\0' && !char.IsControl(ch))
                CharAdded?.Invoke(this, new CharAddedEventArgs(ch));
        }

        private void OnUpdateUI()
        {
            NativeInterface.RaiseUpdateUI();
        }

        private void OnMarginMouseDown(object sender, MouseEventArgs e)
        {
            int left = 0;
            foreach (var margin in Margins.All)
            {
                if (e.X >= left && e.X < left + margin.Width)
                {
                    if (margin.IsClickable)
                    {
                        int charIndex = m_TextBox.GetCharIndexFromPosition(new Point(1, e.Y));
                        int line = m_TextBox.GetLineFromCharIndex(charIndex);
                        MarginClick?.Invoke(this, new MarginClickEventArgs(margin, new Line(this, line), NativeInterface.PositionFromLine(line)));
                        m_MarginPanel.Invalidate();
                    }
                    return;
                }
                left += margin.Width;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_MarginTimer.Dispose();
            base.Dispose(disposing);
        }

        private class EditorTextBox : TextBox
        {
        }

        /// <summary>
        /// Draws the margins: line numbers and the markers of each visible line.
        /// </summary>
        private class MarginPanel : Panel
        {
            private readonly Scintilla m_Owner;

            public MarginPanel(Scintilla owner)
            {
                m_Owner = owner;
                DoubleBuffered = true;
                BackColor = SystemColors.Control;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                var textBox = m_Owner.m_TextBox;
                if (textBox.TextLength == 0 && textBox.Lines.Length == 0)
                    return;
                int first = textBox.GetLineFromCharIndex(textBox.GetCharIndexFromPosition(new Point(1, 1)));
                int lineCount = Math.Max(1, textBox.Lines.Length);
                int lineHeight = textBox.Font.Height;
                for (int line = first; line < lineCount; line++)
                {
                    int charIndex = textBox.GetFirstCharIndexFromLine(line);
                    if (charIndex < 0)
                        break;
                    int y = textBox.GetPositionFromCharIndex(charIndex).Y;
                    if (charIndex >= textBox.TextLength)
                        y = line == 0 ? 1 : textBox.GetPositionFromCharIndex(textBox.GetFirstCharIndexFromLine(line - 1)).Y + lineHeight;
                    if (y > Height)
                        break;
                    int left = 0;
                    foreach (var margin in m_Owner.Margins.All)
                    {
                        var bounds = new Rectangle(left, y, margin.Width, lineHeight);
                        if (margin.Type == MarginType.Number)
                            TextRenderer.DrawText(e.Graphics, (line + 1).ToString(), textBox.Font, bounds, Color.DimGray, TextFormatFlags.Right);
                        else
                            m_Owner.NativeInterface.DrawMarkers(e.Graphics, bounds, line, margin.Mask);
                        left += margin.Width;
                    }
                }
            }
        }
    }
}
