/// <summary>
/// Delegate that receives a break reason code, the script name, and the line and position of the
/// break.
/// </summary>
internal delegate void BreakCallback(int reason, string scriptName, uint line, uint position);
