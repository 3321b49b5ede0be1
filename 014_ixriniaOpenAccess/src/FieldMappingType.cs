namespace ixrinia.OpenAccess;

/// <summary>
/// Says whether a mapping applies to input, output or both.
/// </summary>
public enum FieldMappingType
{
  Input,
  Output,
  Both,
  // Name ixrinia.ApplicationContext (019) uses.
  [System.ComponentModel.Browsable(false)] InputAndOutput = Both,
  // Names ixrinia.IDE (042) uses: its DDS mappings toggle a row between a constant, a mapped field and an ignored one.
  Constant = 3,
  Mapped,
  Ignore
}
