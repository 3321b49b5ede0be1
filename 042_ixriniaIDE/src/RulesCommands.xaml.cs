using System.Windows.Input;

namespace ixrinia.IDE
{
    /// <summary>
    /// A collection of workspace commands for managing a document of type RulesEditorFile
    /// </summary>
    public static class RulesCommands
    {
        /// <summary>
        /// Commands that duplicate a rule or move it to the top, up, down or to the bottom; the
        /// view supplies the handlers.
        /// </summary>
        public static readonly RoutedCommand DuplicateCommand = new RoutedCommand();
        public static readonly RoutedCommand TopCommand = new RoutedCommand();
        public static readonly RoutedCommand UpCommand = new RoutedCommand();
        public static readonly RoutedCommand DownCommand = new RoutedCommand();
        public static readonly RoutedCommand BottomCommand = new RoutedCommand();
    }
}
