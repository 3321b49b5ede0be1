/*
 * Reads native debugger and property-list structures by raw byte offset, decides which variable
 * entries are shown, and moves property buffers between lists.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1 {
  internal static unsafe IRemoteDebugApplicationThread* GetDebugThread(CApplicationDebugger* debugger) {
    return (IRemoteDebugApplicationThread*) *(int*) ((byte*) debugger + 44);
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool IsDisplayableVariable(ixrinia.WindowsScriptHost.VariableEntry entry) {
    // Entries without the 4096 attribute bit are dropped, as are undefined values, Globals, and
    // Locals when bit 16 is set.
    if ((entry.Attributes & 4096u) == 0u)
      return false;
    if (string.Compare(entry.Type, "Undefined") == 0)
      return false;
    if (string.Compare(entry.Name, "Locals") == 0 && (entry.Attributes & 16u) != 0u)
      return false;
    if (string.Compare(entry.Name, "Globals") == 0)
      return false;
    // An empty FullName falls back to Name, so the entry is rejected only when both are empty.
    if (entry.FullName.Length == 0)
      entry.FullName = entry.Name;
    return entry.FullName.Length != 0;
  }

  internal static unsafe ixrinia.DebugPropertyInfoList* MoveAssign(ixrinia.DebugPropertyInfoList* target, ixrinia.DebugPropertyInfoList* source) {
    // Self-assignment is skipped, because clearing target first would release the very buffer it
    // is about to take.
    if (target != source) {
      // Target releases its own buffer, then takes the pointer at offset 4 and the count at offset
      // 8 from source. Source is zeroed so only one list owns the buffer.
      Module1.Clear(target);
      *(int*) ((byte*) target + 8) = *(int*) ((byte*) source + 8);
      *(int*) ((byte*) target + 4) = *(int*) ((byte*) source + 4);
      *(int*) ((byte*) source + 4) = 0;
      *(int*) ((byte*) source + 8) = 0;
    }
    return target;
  }

  internal static unsafe tagDebugPropertyInfo* GetData(ixrinia.DebugPropertyInfoList* items) {
    return (tagDebugPropertyInfo*) *(int*) ((byte*) items + 4);
  }

  internal static unsafe tagDebugPropertyInfo* GetAt(ixrinia.DebugPropertyInfoList* items, int index) {
    uint count = *(uint*) ((byte*) items + 8);
    // The unsigned cast makes a negative index fail the same check as an index past the end.
    // Elements are 28 bytes apart, so index 2 starts 56 bytes in.
    if ((uint) index >= count)
      throw new IndexOutOfRangeException();
    return (tagDebugPropertyInfo*) ((byte*) Module1.GetData(items) + index * 28);
  }

  internal static unsafe void Clear(ixrinia.DebugPropertyInfoList* items) {
    uint buffer = *(uint*) ((byte*) items + 4);
    if (buffer != 0u)
      Module1.ReleaseBuffer(buffer);
    *(int*) ((byte*) items + 4) = 0;
    *(int*) ((byte*) items + 8) = 0;
  }
}
