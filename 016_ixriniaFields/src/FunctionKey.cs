namespace ixrinia.Fields
{
    /// <summary>
    /// The function keys the web page shows as buttons, with the values of the
    /// <see cref="AidKey"/> each sends, so a function key field's output key casts directly.
    /// </summary>
    public enum FunctionKey : short
    {
        FunctionKeyEnter = AidKey.Enter,
        FunctionKeyPageUp = AidKey.PgUp,
        FunctionKeyPageDown = AidKey.PgDown,
        FunctionKeyPrint = AidKey.Print,
        FunctionKeyHelp = AidKey.Help,
        FunctionKeyF1 = AidKey.PF1,
        FunctionKeyF2 = AidKey.PF2,
        FunctionKeyF3 = AidKey.PF3,
        FunctionKeyF4 = AidKey.PF4,
        FunctionKeyF5 = AidKey.PF5,
        FunctionKeyF6 = AidKey.PF6,
        FunctionKeyF7 = AidKey.PF7,
        FunctionKeyF8 = AidKey.PF8,
        FunctionKeyF9 = AidKey.PF9,
        FunctionKeyF10 = AidKey.PF10,
        FunctionKeyF11 = AidKey.PF11,
        FunctionKeyF12 = AidKey.PF12,
        FunctionKeyF13 = AidKey.PF13,
        FunctionKeyF14 = AidKey.PF14,
        FunctionKeyF15 = AidKey.PF15,
        FunctionKeyF16 = AidKey.PF16,
        FunctionKeyF17 = AidKey.PF17,
        FunctionKeyF18 = AidKey.PF18,
        FunctionKeyF19 = AidKey.PF19,
        FunctionKeyF20 = AidKey.PF20,
        FunctionKeyF21 = AidKey.PF21,
        FunctionKeyF22 = AidKey.PF22,
        FunctionKeyF23 = AidKey.PF23,
        FunctionKeyF24 = AidKey.PF24,
        FunctionKeySysReq = AidKey.SysReq,
        FunctionKeyPA1 = AidKey.PA1,
        FunctionKeyPA2 = AidKey.PA2,
        FunctionKeyPA3 = AidKey.PA3,
        FunctionKeyAttn = AidKey.Attn,
    }
}
