using ixrinia.Communications;

namespace ixrinia.RuntimeClient
{
   public partial class SessionView
   {
      /// <summary>
      /// True for a queued AID key (Enter, F1-F24, PA keys, ...), with the host key it stands for:
      /// a key pressed on the keyboard is translated as TranslateWindowsKey does (Shift+F1 is PF13),
      /// a key added by name is that host key.
      /// </summary>
      private static bool IsAidKey(KeyboardBuffer.QueueItem queueItem, bool isShiftDown, out HostKey hostKey)
      {
         hostKey = default(HostKey);
         if (!queueItem.IsAidKey)
            return false;

         hostKey = queueItem.RawKeyInput.VirtualKey.HasValue
            ? (HostKey)queueItem.VirtualKey
            : TranslateWindowsKey(queueItem.Key, isShiftDown);
         return hostKey != default(HostKey);
      }
   }
}
