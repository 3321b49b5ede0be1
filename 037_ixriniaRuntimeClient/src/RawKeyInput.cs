/*
 * Decodes a low-level keyboard hook message into an immutable key record. The constructor reads
 * vkCode, scanCode, flags and time from the KBDLLHOOKSTRUCT at lParam, and takes the up/down and
 * system-key state from the message id in wParam. The Create factories build such records: the
 * VirtualKey and char overloads funnel into the code-based one, which marshals a structure to
 * unmanaged memory, runs the constructor over it and frees it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Input;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient
{
    public struct RawKeyInput
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int WM_SYSKEYUP = 0x0105;

        public static RawKeyInput Create(uint vkCode, uint scanCode, bool isDown = true, VirtualKey? virtualKey = null)
        {

            // Only the plain key messages are produced here, so synthesized records always have
            // IsSysKey false.
            var w = isDown ? (IntPtr)WM_KEYDOWN : (IntPtr)WM_KEYUP;

            var keyStruct = new Win32Pinvoke.KBDLLHOOKSTRUCT();
            keyStruct.vkCode = vkCode;
            keyStruct.scanCode = scanCode;

            var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(keyStruct));
            try
            {
                Marshal.StructureToPtr(keyStruct, ptr, false);
                return new RawKeyInput(w, ptr, virtualKey);
            }
            finally
            {
                // The constructor has already copied every field out of ptr before this block
                // releases the memory.
                Marshal.FreeHGlobal(ptr);
            }
        }

        public static RawKeyInput Create(VirtualKey virtualKey, bool isDown = true)
        {
            uint vk = (uint)virtualKey;
            // Map type 0 asks Win32 for the scan code that matches the virtual-key code.
            uint sc = Win32Pinvoke.MapVirtualKey(vk, 0);

            return Create(vk, sc, isDown, virtualKey);
        }

        public static RawKeyInput Create(char ch, bool isDown = true)
        {
            // The character's code becomes the virtual-key code, so 'A' gives VkCode 65, with scan
            // code 0.
            return Create(ch, 0, isDown);
        }



        public RawKeyInput(IntPtr wParam, IntPtr lParam, VirtualKey? virtualKey = null)
        {
            WParam = wParam;
            LParam = lParam;
            VkCode = Marshal.ReadInt32(lParam);
            ScanCode = Marshal.ReadInt32(lParam, 4);
            Flags = (KeyboardListener.KeyboardHookFlags)Marshal.ReadInt32(lParam, 8);
            Time = Marshal.ReadInt32(lParam, 12);
            IsDown = wParam == (IntPtr)WM_KEYDOWN || wParam == (IntPtr)WM_SYSKEYDOWN;
            IsSysKey = wParam == (IntPtr)WM_SYSKEYDOWN || wParam == (IntPtr)WM_SYSKEYUP;
            Key = KeyInterop.KeyFromVirtualKey(VkCode);

            VirtualKey = virtualKey;
        }


        public IntPtr WParam { get; }
        public IntPtr LParam { get; }
        public int VkCode { get; }
        public int ScanCode { get; }
        public Key Key { get; }
        public VirtualKey? VirtualKey { get; }
        public bool IsAidKey
        {
            get
            {
                // An explicit VirtualKey wins, then a nonzero VkCode, and only then the WPF Key
                // mapped from it.
                if (VirtualKey != null)
                {
                    return KeyHelper.IsAidVKey(VirtualKey.Value);
                }
                if (VkCode != 0)
                {
                    return KeyHelper.IsAidVKey((VirtualKey)VkCode);
                }

                return Key != Key.None && KeyHelper.IsAidKey(Key);
            }
        }

        public bool IsDown { get; }
        public bool IsSysKey { get; }
        public KeyboardListener.KeyboardHookFlags Flags { get; }
        public int Time { get; }
    }
}
