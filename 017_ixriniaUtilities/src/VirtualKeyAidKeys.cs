namespace ixrinia.Utilities
{
    public static class VirtualKeyAidKeys
    {
        /// <summary>
        /// Keys that send an attention identifier (or an attention/system request record) to the
        /// host and so wait for its answer: Enter, F1-F24, roll up/down, Clear, Help, Print, PA1-PA3,
        /// Attn, SysReq, Test, and the local NonBusy/read keys of offline screens.
        /// </summary>
        public static bool IsAidKey(this VirtualKey key)
        {
            if (key >= VirtualKey.F1 && key <= VirtualKey.F24)
            {
                return true;
            }

            switch (key)
            {
                case VirtualKey.Return:
                case VirtualKey.Prior:
                case VirtualKey.Next:
                case VirtualKey.Clear:
                case VirtualKey.Help:
                case VirtualKey.Print:
                case VirtualKey.PA1:
                case VirtualKey.PA2:
                case VirtualKey.PA3:
                case VirtualKey.Attn:
                case VirtualKey.SysReq:
                case VirtualKey.Test:
                case VirtualKey.NonBusy:
                case VirtualKey.ReadNormalInput:
                case VirtualKey.ReadInquiryMsgOnly:
                    return true;
                default:
                    return false;
            }
        }
    }
}
