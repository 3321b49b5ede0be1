/*
 * Defines two small data classes whose equality and hash come from their contents, so equal
 * instances match in dictionaries and sets. FtpListFormat also exposes every FtpFormatReturnType
 * value as a cached read-only list.
 */
using System.Collections.Generic;
using System.Linq;

namespace ixrinia.Communications
{
  /// <summary>
  /// The constructor is internal, so instances come only from this assembly, yet Library stays
  /// publicly settable.
  /// </summary>
  public class FtpLibrary
  {
    // Public non creatable
    internal FtpLibrary( string library )
    {
      Library = library;
    }
    public string Library { get; set; }

    public override bool Equals( object obj )
    {
      FtpLibrary other = obj as FtpLibrary;
      if( other != null && Library == other.Library )
      {
        return true;
      }
      return false;
    }

    public override int GetHashCode()
    {
      // A null Library hashes to 0, and two instances whose Library is null compare equal.
      return Library == null ? 0 : Library.GetHashCode();
    }

  }

  public class FtpListFormat
  {
    public string FtpFolder { get; set; }
    public FtpFormatReturnType FtpListFormatType { get; set; }
    private static IReadOnlyList<FtpFormatReturnType> s_FtpListFormatReturnTypes;

    public static IReadOnlyList<FtpFormatReturnType> FtpListFormatReturnTypes
    {
      get
      {
        // The list is built on first access and kept in the static field, so later calls return
        // the same instance.
        return s_FtpListFormatReturnTypes ?? (s_FtpListFormatReturnTypes =
            System.Enum.GetValues(typeof( FtpFormatReturnType ))
                        .Cast<FtpFormatReturnType>().ToList().AsReadOnly());
      }
    }

    public override bool Equals( object obj )
    {
      FtpListFormat pair = obj as FtpListFormat;
      return pair != null && FtpFolder == pair.FtpFolder && FtpListFormatType == pair.FtpListFormatType;
    }
    public override int GetHashCode()
    {
      unchecked
      {
        // A null FtpFolder contributes 0, leaving only the enum's hash; the 397 multiplier spreads
        // the folder hash before the XOR.
        return ((FtpFolder == null ? 0 : FtpFolder.GetHashCode()) * 397) ^ FtpListFormatType.GetHashCode();
      }
    }
  }

}
