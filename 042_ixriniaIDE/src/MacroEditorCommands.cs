/*
 * Defines the routed commands for the macro editor's row editing, commenting and find/replace
 * features, all owned by MacroEditorCommands so that command bindings can route them. Find,
 * FindNext, FindPrevious and Replace get default keyboard gestures from
 * CreateInputGestureCollection; the remaining commands are given no gesture here.
 */
using System.Windows.Input;

namespace ixrinia.IDE
{
    public class MacroEditorCommands
    {
        public static RoutedUICommand InsertRowBefore = new RoutedUICommand("Insert Row Before", "InsertRowBefore", typeof(MacroEditorCommands));
        public static RoutedUICommand InsertRowAfter = new RoutedUICommand("Insert Row After", "InsertRowAfter", typeof(MacroEditorCommands));
        public static RoutedUICommand DeleteRow = new RoutedUICommand("Delete Row(s)", "DeleteRow", typeof(MacroEditorCommands));

        public static RoutedUICommand CommentRow = new RoutedUICommand("Comment Row(s)", "CommentRow", typeof(MacroEditorCommands));
        public static RoutedUICommand UncommentRow = new RoutedUICommand("Uncomment Row(s)", "UncommentRow", typeof(MacroEditorCommands));

        /// <summary>
        /// Ctrl+F opens Find; Find Next and Find Previous below share F3 and differ only by the
        /// Shift modifier.
        /// </summary>
        public static RoutedUICommand Find = new RoutedUICommand("Find", "Find", typeof(MacroEditorCommands), CreateInputGestureCollection(Key.F, ModifierKeys.Control));
        public static RoutedUICommand FindNext = new RoutedUICommand("Find Next", "FindNext", typeof(MacroEditorCommands), CreateInputGestureCollection(Key.F3, ModifierKeys.None));
        public static RoutedUICommand FindPrevious = new RoutedUICommand("Find Previous", "findPrevious", typeof(MacroEditorCommands), CreateInputGestureCollection(Key.F3, ModifierKeys.Shift));
        public static RoutedUICommand FindClose = new RoutedUICommand("", "FindClose", typeof(MacroEditorCommands));
        /// <summary>
        /// Ctrl+H is the only gesture for the replace group; ReplaceNext and ReachedEnd get none.
        /// </summary>
        public static RoutedUICommand Replace = new RoutedUICommand("Replace", "Replace", typeof(MacroEditorCommands), CreateInputGestureCollection(Key.H, ModifierKeys.Control));
        public static RoutedUICommand ReplaceNext = new RoutedUICommand("Replace Next", "ReplaceNext", typeof(MacroEditorCommands));
        public static RoutedUICommand ReachedEnd = new RoutedUICommand("Reached End", "ReachedEnd", typeof(MacroEditorCommands));

        /// <summary>
        /// Wraps a single key gesture in a collection, the form the RoutedUICommand constructor
        /// takes; ModifierKeys.None means the bare key fires the command, as with F3.
        /// </summary>
        public static InputGestureCollection CreateInputGestureCollection(Key key, ModifierKeys modifiers)
        {
            return new InputGestureCollection(new KeyGesture[] { new KeyGesture(key, modifiers) });
        }
    }
}
