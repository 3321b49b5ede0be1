/*
 * Event payload that hands one RawKeyInput to keyboard event handlers.
 */
using System;

namespace ixrinia.RuntimeClient
{
    public class RawKeyEventArgs : EventArgs
    {
        public RawKeyInput RawKeyInput { get; }
        public RawKeyEventArgs(RawKeyInput rawKeyInput)
        {
            RawKeyInput = rawKeyInput;
        }
    }
}
