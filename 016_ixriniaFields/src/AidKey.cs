namespace ixrinia.Fields
{
    /// <summary>
    /// The attention keys a screen or function key sends to the host. The values are the host key
    /// codes of <see cref="ixrinia.Communications.HostKey"/>, so stored key codes cast directly.
    /// </summary>
    public enum AidKey : short
    {
        None = 0,
        NoAID = None,
        Clear = 12,
        Enter = 13,
        PgUp = 33,
        PgDown = 34,
        Print = 42,
        Help = 47,
        PF1 = 112,
        PF2 = 113,
        PF3 = 114,
        PF4 = 115,
        PF5 = 116,
        PF6 = 117,
        PF7 = 118,
        PF8 = 119,
        PF9 = 120,
        PF10 = 121,
        PF11 = 122,
        PF12 = 123,
        PF13 = 124,
        PF14 = 125,
        PF15 = 126,
        PF16 = 127,
        PF17 = 128,
        PF18 = 129,
        PF19 = 130,
        PF20 = 131,
        PF21 = 132,
        PF22 = 133,
        PF23 = 134,
        PF24 = 135,
        SysReq = 193,
        PA2 = 208,
        PA3 = 209,
        Attn = 246,
        PA1 = 253
    }
}
