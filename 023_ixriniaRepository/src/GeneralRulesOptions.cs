/*
 * Reads and writes five fixed-width UTF-16 text fields as one binary record. Serialize writes a
 * leading short, then each string padded with zero chars to its field width, then 64 zero bytes.
 * Deserialize reads the same widths back, skips the short and the trailing bytes, and passes each
 * field through StringHelper.TrimNullAndExtract. Deserializing is true only while Deserialize
 * runs.
 */
using System.IO;
using System.Text;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Repository;

public class GeneralRulesOptions : IGeneralRules, IBinarySerializable
{
    private const short MAXPATHLEN = 260;
    public bool Deserializing { get; set; }
    public bool IsInvalid => false;

    public void Deserialize(byte[] bytes)
    {
        Deserializing = true;
        using (BinaryReader binaryReader = new(new MemoryStream(bytes)))
        {
            // The leading short is read and discarded, so its value is not checked.
            binaryReader.ReadInt16();
            // Field widths in bytes are twice the char counts Serialize uses: 512 = 256 chars, 522
            // = 261, 266 = 133.
            Description = Encoding.Unicode.GetString(binaryReader.ReadBytes(512));
            Icon = Encoding.Unicode.GetString(binaryReader.ReadBytes(522));
            EmulatorCaption = Encoding.Unicode.GetString(binaryReader.ReadBytes(266));
            GraphicalCaption = Encoding.Unicode.GetString(binaryReader.ReadBytes(266));
            LocalHelp = Encoding.Unicode.GetString(binaryReader.ReadBytes(522));
        }

        Description = StringHelper.TrimNullAndExtract(Description);
        Icon = StringHelper.TrimNullAndExtract(Icon);
        EmulatorCaption = StringHelper.TrimNullAndExtract(EmulatorCaption);
        GraphicalCaption = StringHelper.TrimNullAndExtract(GraphicalCaption);
        LocalHelp = StringHelper.TrimNullAndExtract(LocalHelp);
        Deserializing = false;
    }

    public byte[] Serialize()
    {
        using BinaryWriter bw = new(new MemoryStream());
        // 2154 is the whole record length: 2 + 512 + 522 + 266 + 266 + 522 + 64.
        bw.Write((short)2154);
        bw.Write(Encoding.Unicode.GetBytes(Description));
        // Pads with '\0' chars to 256 in total. A string longer than its field gives a negative
        // array size, which throws.
        bw.Write(Encoding.Unicode.GetBytes(new char[256 - Description.Length]));
        bw.Write(Encoding.Unicode.GetBytes(Icon));
        bw.Write(Encoding.Unicode.GetBytes(new char[261 - Icon.Length]));
        bw.Write(Encoding.Unicode.GetBytes(EmulatorCaption));
        bw.Write(Encoding.Unicode.GetBytes(new char[133 - EmulatorCaption.Length]));
        bw.Write(Encoding.Unicode.GetBytes(GraphicalCaption));
        bw.Write(Encoding.Unicode.GetBytes(new char[133 - GraphicalCaption.Length]));
        bw.Write(Encoding.Unicode.GetBytes(LocalHelp));
        bw.Write(Encoding.Unicode.GetBytes(new char[261 - LocalHelp.Length]));
        bw.Write(new byte[64]);
        return ((MemoryStream)bw.BaseStream).ToArray();
    }

    public string Description { get; set; } = "";

    public string Icon { get; set; } = "";


    public string GraphicalCaption { get; set; } = "&i - &n - Newlook";

    public string EmulatorCaption { get; set; } = "&i - &n - Newlook";

    public string LocalHelp { get; set; } = "";
}
