/*
 * Small types for an identify tool: a selection rectangle exposed as whole-number edges, and a
 * routed UI command that carries only its display text, with three shared instances. A text run is
 * tagged as single-byte or DBCS.
 */
using System.Windows;
using System.Windows.Input;

namespace ixrinia.IDE
{
    public class IdentifySelection
    {
        public IdentifySelection(Rect rect)
        {
            Rect = rect;
        }

        public Rect Rect { get; set; }

        /// <summary>
        /// Each accessor casts to int, which truncates toward zero: a Left of 10.7 gives 10 and a
        /// Width of 3.9 gives 3.
        /// </summary>
        public int Left { get { return (int)Rect.Left; } }
        public int Right { get { return (int)Rect.Right; } }
        public int Top { get { return (int)Rect.Top; } }
        public int Bottom { get { return (int)Rect.Bottom; } }
        public int Width { get { return (int)Rect.Width; } }
        public int Height { get { return (int)Rect.Height; } }
    }

    public class IdentifyCommand : RoutedUICommand
    {
        /// <summary>
        /// Sets only the display text; the name and owner type keep their defaults.
        /// </summary>
        public IdentifyCommand(string text)
        {
            Text = text;
        }
    }


    public class IdentifyCommands
    {
        /// <summary>
        /// Shared static instances, so bindings and handlers can match the commands by reference.
        /// </summary>
        public static IdentifyCommand ExportToNL = new IdentifyCommand("Export to NL file.");
        public static IdentifyCommand SetDefaultScreenID = new IdentifyCommand("Set Default Screen ID");
        public static IdentifyCommand ClearDefaultScreenID = new IdentifyCommand("Clear Default Screen ID");
    }



    public class TextBlockElement
    {
        /// <summary>
        /// Single-byte text is drawn one cell per character, DBCS text two cells per character.
        /// </summary>
        public enum TextType
        {
            MonoText,
            DbcsText
        }

        /// <summary>
        /// CharType tells how Text is laid out, using the cell rule on the enum.
        /// </summary>
        public string Text;
        public TextType CharType;
    };
}
