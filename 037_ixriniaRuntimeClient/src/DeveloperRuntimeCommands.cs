/*
 * Declares shared routed UI commands created with no text or input gestures. In WPF, a routed
 * command finds its handler through a CommandBinding that refers to the same static instance.
 */
using System.Windows.Input;

namespace ixrinia.RuntimeClient {
    public static class DeveloperRuntimeCommands {
        public static readonly RoutedUICommand GotoBorder = new RoutedUICommand();
        public static readonly RoutedUICommand GotoCheckValue = new RoutedUICommand();
        public static readonly RoutedUICommand GotoFilter = new RoutedUICommand();
        public static readonly RoutedUICommand GotoSubfileMarker = new RoutedUICommand();
        public static readonly RoutedUICommand GotoGeneralRules = new RoutedUICommand();
        public static readonly RoutedUICommand GotoScreenProperty = new RoutedUICommand();
        public static readonly RoutedUICommand GotoFieldProperty = new RoutedUICommand();
    }
}
