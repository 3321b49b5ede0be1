/*
 * Declares the shared routed commands the transaction recorder UI binds to: playback, recording,
 * adding steps, paths, fields, connect and disconnect items, and moving items up or down. Each is
 * one static instance, so command bindings and handlers meet by reference.
 */
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient.TransactionRecorder {
    public static class TransactionRecorderCommands {
        public static readonly UIRoutedCommand Play = new UIRoutedCommand();

        public static readonly UIRoutedCommand PlayStep = new UIRoutedCommand();

        public static readonly UIRoutedCommand Stop = new UIRoutedCommand();

        public static readonly UIRoutedCommand StartRecording = new UIRoutedCommand();

        public static readonly UIRoutedCommand StopRecording = new UIRoutedCommand();

        public static readonly UIRoutedCommand AddStep = new UIRoutedCommand();

        public static readonly UIRoutedCommand AddPath = new UIRoutedCommand();

        public static readonly UIRoutedCommand AddField = new UIRoutedCommand();

        public static readonly UIRoutedCommand AddConnect = new UIRoutedCommand();

        public static readonly UIRoutedCommand AddDisconnect = new UIRoutedCommand();

        public static readonly UIRoutedCommand MoveUp = new UIRoutedCommand();

        public static readonly UIRoutedCommand MoveDown = new UIRoutedCommand();
    }
}
