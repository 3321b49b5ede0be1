// Stand-in for ScintillaNET 2.x (package not served here): the small types of the editor's API
// that 042's script editor uses (ranges, margins, lines, event arguments, option enums).
using System;

namespace ScintillaNet
{
    public enum MarginType
    {
        Symbol = 0,
        Number = 1,
        Back = 2,
        Fore = 3
    }

    public enum SmartIndent
    {
        None = 0,
        CPP = 1,
        CPP2 = 4,
        Simple = 2
    }

    public enum CaretStyle
    {
        Invisible = 0,
        Line = 1,
        Block = 2
    }

    /// <summary>
    /// A span of the document between two positions (byte offsets in the document's code page).
    /// </summary>
    public class Range
    {
        public Range(int start, int end, Scintilla scintilla)
        {
            Start = start;
            End = end;
            Scintilla = scintilla;
        }

        public int Start { get; set; }

        public int End { get; set; }

        public Scintilla Scintilla { get; }

        public int Length => End - Start;
    }

    /// <summary>
    /// One margin left of the text: line numbers or marker symbols.
    /// </summary>
    public class Margin
    {
        internal Margin(Scintilla scintilla, int number)
        {
            Scintilla = scintilla;
            Number = number;
        }

        internal Scintilla Scintilla { get; }

        public int Number { get; }

        public MarginType Type { get; set; }

        private int m_Width;

        public int Width
        {
            get { return m_Width; }
            set
            {
                m_Width = value;
                Scintilla.LayoutMargins();
            }
        }

        public int Mask { get; set; }

        public bool IsClickable { get; set; }

        public bool IsMarkerMargin { get; set; }
    }

    /// <summary>
    /// A line of the document: its number (from 0), its text (with the line end) and length.
    /// </summary>
    public class Line
    {
        internal Line(Scintilla scintilla, int number)
        {
            Scintilla = scintilla;
            Number = number;
        }

        internal Scintilla Scintilla { get; }

        public int Number { get; }

        public string Text
        {
            get
            {
                string text;
                Scintilla.NativeInterface.GetLine(Number, out text);
                return text;
            }
        }

        public int Length => Scintilla.NativeInterface.LineLength(Number);

        public int StartPosition => Scintilla.NativeInterface.PositionFromLine(Number);
    }

    public class NativeScintillaEventArgs : EventArgs
    {
        public NativeScintillaEventArgs(int code)
        {
            Code = code;
        }

        /// <summary>
        /// The notification code: 2008 modified, 2007 update UI.
        /// </summary>
        public int Code { get; }
    }

    public class CharAddedEventArgs : EventArgs
    {
        public CharAddedEventArgs(char ch)
        {
            Ch = ch;
        }

        public char Ch { get; }
    }

    public class MarginClickEventArgs : EventArgs
    {
        public MarginClickEventArgs(Margin margin, Line line, int position)
        {
            Margin = margin;
            Line = line;
            Position = position;
        }

        public Margin Margin { get; }

        public Line Line { get; }

        public int Position { get; }
    }
}
