/*
 * Holds a script's name, type and code, with a hash built from all three strings.
 */
using System;

namespace ixrinia.WindowsScriptHost
{
  public struct ScriptData
  {
    private string m_Name;
    private string m_Type;
    private string m_Code;

    public ScriptData(string name, string type, string code)
    {
      this.m_Name = name;
      this.m_Type = type;
      this.m_Code = code;
    }

    public string Name => this.m_Name;

    public string Type => this.m_Type;

    public string Code => this.m_Code;

    public override int GetHashCode()
    {
      // A null field throws here, as in default(ScriptData). Swapping two equal-length roles, such
      // as name and type, gives the same XOR hash.
      return this.m_Name.GetHashCode() ^ this.m_Type.GetHashCode() ^ this.m_Code.GetHashCode();
    }
  }
}
