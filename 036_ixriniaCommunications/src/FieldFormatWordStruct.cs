/*
 * Packs field attributes into 16-bit words and reads them back through BitVector32 sections. Each
 * helper class builds, once in its static constructor, a chain of sections in which every section
 * starts where the previous one ends. The two structs expose each section as a uint property over
 * a single ushort RawValue. Reads widen RawValue to an int and extract the section; writes go
 * through BitVectorHelper, which rebuilds the vector, stores the value into the section and
 * narrows the result back to 16 bits. Both chains fill exactly 16 bits.
 */
using System.Collections.Specialized;
using System.Runtime.InteropServices;

namespace ixrinia.Communications
{
  public static class BitVectorHelper
  {
    public static uint ReadSection(ushort rawValue, BitVector32.Section section)
    {
      // The ushort is zero-extended to int, so the upper 16 bits the vector sees are always clear.
      return ReadSection((int)rawValue, section);
    }

    public static void UpdateSection(ref ushort rawValue, BitVector32.Section section, uint value)
    {
      // A ref ushort cannot be passed where a ref int is expected, so the value is copied into an
      // int, updated, and copied back.
      int rawValueInt = rawValue;
      UpdateSection(ref rawValueInt, section, value);
      rawValue = (ushort)rawValueInt;
    }

    public static uint ReadSection(int rawValue, BitVector32.Section section)
    {
      var bitVector32 = new BitVector32(rawValue);
      // Indexing by a section shifts the data right by the section's offset and masks it to the
      // section's width. The result is non-negative for these sections, so the uint cast keeps the
      // value unchanged.
      return (uint)bitVector32[section];
    }

    public static void UpdateSection(ref int rawValue, BitVector32.Section section, uint value)
    {
      // Setting the indexer keeps the bits outside the section and replaces those inside it. Bits
      // of the new value wider than the section are masked off, so writing 9 to a three-bit
      // section stores 1.
      var bitVector32 = new BitVector32(rawValue)
                        {
                          [section] = (int) value
                        };
      // The data is narrowed to ushort before being stored back into the int, so an update clears
      // any bits of rawValue above bit 15.
      rawValue = (ushort)bitVector32.Data;
    }
  }

  public class FieldFormatWordHelper
  {
    /// <summary>
    /// These sections are public static fields shared by every FieldFormatWordStruct. All the
    /// accessors read them, so reassigning one would move that field for every instance at once.
    /// </summary>
    public static BitVector32.Section FieldShiftEditSection;
    public static BitVector32.Section ModifiedDataTagSection;
    public static BitVector32.Section DupEnableSection;
    public static BitVector32.Section BypassSection;
    public static BitVector32.Section CodeidSection;
    public static BitVector32.Section RightAdjFillSection;
    public static BitVector32.Section MandatoryEnterSection;
    public static BitVector32.Section ReservedSection;
    public static BitVector32.Section MakeUpperCaseSection;
    public static BitVector32.Section FieldExitRequiredSection;
    public static BitVector32.Section AutoEnterSection;

    static FieldFormatWordHelper()
    {
      // CreateSection takes a maximum value, not a bit count: 7 needs three bits, 3 needs two and
      // 1 needs one. Passing the previous section places the new one directly above it. The layout
      // from bit 0 is therefore FieldShiftEdit 0–2, ModifiedDataTag 3, DupEnable 4, Bypass 5,
      // Codeid 6–7, RightAdjFill 8–10, MandatoryEnter 11, Reserved 12, MakeUpperCase 13,
      // FieldExitRequired 14 and AutoEnter 15.
      FieldShiftEditSection = BitVector32.CreateSection(7);
      ModifiedDataTagSection = BitVector32.CreateSection(1, FieldShiftEditSection);
      DupEnableSection = BitVector32.CreateSection(1, ModifiedDataTagSection);
      BypassSection = BitVector32.CreateSection(1, DupEnableSection);
      CodeidSection = BitVector32.CreateSection(3, BypassSection);
      RightAdjFillSection = BitVector32.CreateSection(7, CodeidSection);
      MandatoryEnterSection = BitVector32.CreateSection(1, RightAdjFillSection);
      ReservedSection = BitVector32.CreateSection(1, MandatoryEnterSection);
      MakeUpperCaseSection = BitVector32.CreateSection(1, ReservedSection);
      FieldExitRequiredSection = BitVector32.CreateSection(1, MakeUpperCaseSection);
      // AutoEnter lands on bit 15, the last bit of the ushort, so the chain uses all 16 bits with
      // none to spare.
      AutoEnterSection = BitVector32.CreateSection(1, FieldExitRequiredSection);
    }
  }

  /// <summary>
  /// Used to detail the parameters in the format word for a field.
  /// </summary>
  [StructLayout(LayoutKind.Explicit, Size=2)]
  public struct FieldFormatWordStruct
  {
    /// <summary>
    /// The explicit layout with Size=2 and RawValue at offset 0 makes the struct exactly the two
    /// bytes of the raw word; each property is a view onto part of those bytes.
    /// </summary>
    [FieldOffset(0)]
    public ushort RawValue;
    #region Bit field accessors

    public uint FieldShiftEdit
    {
      get => BitVectorHelper.ReadSection(RawValue, FieldFormatWordHelper.FieldShiftEditSection);
      // Every setter is a read-modify-write of RawValue, so on a copy of the struct it changes
      // only that copy.
      set => BitVectorHelper.UpdateSection(ref RawValue, FieldFormatWordHelper.FieldShiftEditSection, value);
    }

    public uint ModifiedDataTag
    {
      get => BitVectorHelper.ReadSection(RawValue, FieldFormatWordHelper.ModifiedDataTagSection);
      set => BitVectorHelper.UpdateSection(ref RawValue, FieldFormatWordHelper.ModifiedDataTagSection, value);
    }

    public uint DupEnable
    {
      get => BitVectorHelper.ReadSection(RawValue, FieldFormatWordHelper.DupEnableSection);
      set => BitVectorHelper.UpdateSection(ref RawValue, FieldFormatWordHelper.DupEnableSection, value);
    }

    public uint Bypass
    {
      get => BitVectorHelper.ReadSection(RawValue, FieldFormatWordHelper.BypassSection);
      set => BitVectorHelper.UpdateSection(ref RawValue, FieldFormatWordHelper.BypassSection, value);
    }

    public uint codeid
    {
      get => BitVectorHelper.ReadSection(RawValue, FieldFormatWordHelper.CodeidSection);
      set => BitVectorHelper.UpdateSection(ref RawValue, FieldFormatWordHelper.CodeidSection, value);
    }

    public uint RightAdjFill
    {
      get => BitVectorHelper.ReadSection(RawValue, FieldFormatWordHelper.RightAdjFillSection);
      set => BitVectorHelper.UpdateSection(ref RawValue, FieldFormatWordHelper.RightAdjFillSection, value);
    }

    public uint MandatoryEnter
    {
      get => BitVectorHelper.ReadSection(RawValue, FieldFormatWordHelper.MandatoryEnterSection);
      set => BitVectorHelper.UpdateSection(ref RawValue, FieldFormatWordHelper.MandatoryEnterSection, value);
    }

    public uint Reserved
    {
      get => BitVectorHelper.ReadSection(RawValue, FieldFormatWordHelper.ReservedSection);
      set => BitVectorHelper.UpdateSection(ref RawValue, FieldFormatWordHelper.ReservedSection, value);
    }

    public uint MakeUpperCase
    {
      get => BitVectorHelper.ReadSection(RawValue, FieldFormatWordHelper.MakeUpperCaseSection);
      set => BitVectorHelper.UpdateSection(ref RawValue, FieldFormatWordHelper.MakeUpperCaseSection, value);
    }

    public uint FieldExitRequired
    {
      get => BitVectorHelper.ReadSection(RawValue, FieldFormatWordHelper.FieldExitRequiredSection);
      set => BitVectorHelper.UpdateSection(ref RawValue, FieldFormatWordHelper.FieldExitRequiredSection, value);
    }

    public uint AutoEnter
    {
      get => BitVectorHelper.ReadSection(RawValue, FieldFormatWordHelper.AutoEnterSection);
      set => BitVectorHelper.UpdateSection(ref RawValue, FieldFormatWordHelper.AutoEnterSection, value);
    }
    #endregion

    /// <summary>
    /// Bypass = 1 sets bit 5 (0x20) and codeid = 1 sets bit 6 (0x40), so Null.RawValue is 0x60 and
    /// every other section reads 0.
    /// </summary>
    public static readonly FieldFormatWordStruct Null = new FieldFormatWordStruct
    {
      Bypass = 1,
      codeid = 1
    };
  }

  #region Field Control Word
  public class FieldControlWordHelper
  {
    public static BitVector32.Section FcwTypeSection;
    public static BitVector32.Section CodeidSection;
    public static BitVector32.Section SequenceSection;

    static FieldControlWordHelper()
    {
      // 63 needs six bits and 255 needs eight, so fcwType takes bits 0–5, codeid bits 6–7 and
      // sequence bits 8–15, again exactly 16 bits. For example, fcwType 1 with sequence 5 gives
      // RawValue 0x0501.
      FcwTypeSection = BitVector32.CreateSection(63);
      CodeidSection = BitVector32.CreateSection(3, FcwTypeSection);
      SequenceSection = BitVector32.CreateSection(255, CodeidSection);
    }

    public static uint ReadSection(uint rawValue, BitVector32.Section section)
    {
      var bitVector32 = new BitVector32((int) rawValue);
      return (uint)bitVector32[section];
    }

    public static void UpdateSection(ref ushort rawValue, BitVector32.Section section, uint value)
    {
      var bitVector32 = new BitVector32(rawValue)
                        {
                          [section] = (int) value
                        };
      // As in BitVectorHelper, the updated data is narrowed back to 16 bits; rawValue is already a
      // ushort here, so nothing above bit 15 is lost.
      rawValue = (ushort)bitVector32.Data;
    }
  }

  /// <summary>
  /// Used to detail the parameters (in the "1F3q" format) from the attribute
  /// buffer.
  /// </summary>
  [StructLayout(LayoutKind.Explicit, Size=2)]
  public struct FieldControlWordStruct
  {
    [FieldOffset(0)]
    public ushort RawValue;

    #region Bit field accessors

    public static FieldControlWordStruct Null
    {
      // Returns a fresh default struct on each call, so RawValue is 0 and every section reads 0,
      // unlike FieldFormatWordStruct.Null, which has bits set.
      get { return new FieldControlWordStruct(); }
    }

    public uint fcwType
    {
      get => BitVectorHelper.ReadSection(RawValue, FieldControlWordHelper.FcwTypeSection);
      set => BitVectorHelper.UpdateSection(ref RawValue, FieldControlWordHelper.FcwTypeSection, value);
    }

    public uint codeid
    {
      get => BitVectorHelper.ReadSection(RawValue, FieldControlWordHelper.CodeidSection);
      set => BitVectorHelper.UpdateSection(ref RawValue, FieldControlWordHelper.CodeidSection, value);
    }

    public uint sequence
    {
      get => BitVectorHelper.ReadSection(RawValue, FieldControlWordHelper.SequenceSection);
      // sequence spans the whole high byte, so it holds 0 to 255; a larger value is masked to its
      // low eight bits when stored.
      set => BitVectorHelper.UpdateSection(ref RawValue, FieldControlWordHelper.SequenceSection, value);
    }
    #endregion
  }
  #endregion
}
