using System.IO;
using System.Text;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
    /// <summary>
    /// Contains the options to propagate the subfile display.
    /// </summary>
    public class SubfileOptions : DataValidatorBase, IBinarySerializable
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public SubfileOptions()
        {
        }

        /// <summary>
        /// Whether to automatically detect the columns to display.
        /// </summary>
        public bool AutoDetectColumns
        {
            get;
            set;
        }

        /// <summary>
        /// Whether to automatically detect aligned fields.
        /// </summary>
        public bool AutoDetectAlignedFields
        {
            get;
            set;
        }

        /// <summary>
        /// Default option key.
        /// </summary>
        public string DefaultOption { get; set; } = "/";

        /// <summary>
        /// Whether to allow subfile sorting by default.
        /// </summary>
        public bool AllowSortDefault { get; set; } = true;

        /// <summary>
        /// The size of each block.
        /// </summary>
        public int BlockSize { get; set; } = 100;

        /// <summary>
        /// Whether new columns in the database should be added to the subfile.
        /// </summary>
        public bool AddNewDatabaseFields { get; set; } = true;

        /// <summary>
        /// Whether to autofit columns.
        /// </summary>
        public bool AutoFitColumns { get; set; }

        /// <summary>
        /// Whether to automatically hide the vertical scrollbar when all records are loaded into the browser.
        /// </summary>
        public bool AutoHideVerticalScrollbar { get; set; }

        /// <summary>
        /// Whether we are currently deserialising a <see cref="SubfileOptions"/> instance.
        /// </summary>
        public bool Deserializing
        {
            get;
            private set;
        }

        /// <summary>
        /// Whether to automatically adjust option column width.
        /// </summary>
        public bool AutoHideOptionColumn
        {
            get;
            set;
        }

        /// <summary>
        /// Deserialises the binary representation of the subfile options.
        /// </summary>
        /// <param name="bytes">The binary representation of the object.</param>
        public void Deserialize(byte[] bytes)
        {
            // Prevents `StringHelper.TrimNullAndExtract` from converting the serialized 2-character string to UPPERCASE.
            Deserializing = true;

            // The layout is fixed: a 2-byte header, 4 bytes holding two UTF-16 characters, 2 bytes
            // of padding, then nine 4-byte integers, so every read below must stay in this order.
            using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes)))
            {
                // The leading short is skipped on read; Serialize always writes 0x48 here.
                reader.ReadInt16();
                // Reads exactly two UTF-16 characters; a shorter option is padded with NUL
                // characters and trimmed further down.
                DefaultOption = Encoding.Unicode.GetString(reader.ReadBytes(4));

                // 2 bytes padded in the middle.
                reader.ReadBytes(2);
                // Stored inverted: zero means the flag is on. Serialize writes the negation to
                // match.
                AutoDetectColumns = reader.ReadInt32() == 0;
                AutoFitColumns = reader.ReadInt32() != 0;
                LoadAllRecords = reader.ReadInt32() != 0;
                // A block size of zero or less keeps the current value (100 by default) instead of
                // overwriting it.
                int blockSize = reader.ReadInt32();
                if (blockSize > 0)
                {
                    BlockSize = blockSize;
                }

                // AddNewDatabaseFields and AllowSortDefault are also stored inverted, so a zeroed
                // record yields true for both.
                AddNewDatabaseFields = reader.ReadInt32() == 0;
                AllowSortDefault = reader.ReadInt32() == 0;
                
                AutoHideOptionColumn = reader.ReadInt32() != 0;
                AutoHideVerticalScrollbar = reader.ReadInt32() != 0;
                AutoDetectAlignedFields = reader.ReadInt32() != 0;

                // Trimmed only after the reader is done, while Deserializing is still true.
                DefaultOption = StringHelper.TrimNullAndExtract(DefaultOption);
            }

            // Not reached if a read throws (for example on a short buffer), so the flag stays true
            // after a failed read.
            Deserializing = false;
        }

        /// <summary>
        /// Serialise the <see cref="SubfileOptions"/> candidate into a binary format.
        /// </summary>
        /// <returns>The serialised subfile options.</returns>
        public byte[] Serialize()
        {
            using (BinaryWriter writer = new BinaryWriter(new MemoryStream()))
            {
                // Forces exactly two characters: "/" becomes "/\0" and "ABC" becomes "AB", so the
                // field is always 4 bytes even when validation would reject the value.
                string defaultOption = DefaultOption.PadRight(2, '\0');
                defaultOption = defaultOption.Substring(0, 2);
                writer.Write((short)0x48);
                // The extra NUL adds 2 bytes, which fills the padding Deserialize skips; the total
                // before the trailer is 2 + 6 + 36 = 44 bytes.
                writer.Write(Encoding.Unicode.GetBytes(defaultOption + "\0"));
                // Negations here must mirror the `== 0` reads in Deserialize, or the flags flip on
                // every round trip.
                writer.Write(!AutoDetectColumns ? 1 : 0);
                writer.Write(AutoFitColumns ? 1 : 0);
                writer.Write(LoadAllRecords ? 1 : 0);
                writer.Write(BlockSize);
                writer.Write(!AddNewDatabaseFields ? 1 : 0);
                writer.Write(!AllowSortDefault ? 1 : 0);
                writer.Write(AutoHideOptionColumn ? 1 : 0);
                writer.Write(AutoHideVerticalScrollbar ? 1 : 0);
                writer.Write(AutoDetectAlignedFields ? 1 : 0);
                writer.Write(new byte[] {
                    // 28 bytes of unknown. Seems pointless. Maybe it's a terminator for the Structure or something similar.
                    // Leave as is for compats with looktools.
                    0x00, 0x00,
                    0x00, 0x00,0x00, 0x00,0x00, 0x00,0x00, 0x00,
                    0x00, 0x00,0x00, 0x00,0x00, 0x00,0x00, 0x00,
                    0x00, 0x00,0x00, 0x00,0x00, 0x00,0x00, 0x00,
                    0x00, 0x00
                });

                // ToArray copies the full written contents whatever the stream position is.
                return ((MemoryStream)writer.BaseStream).ToArray();
            }
        }

        #region DataValidatorBase implementation

        protected override void InnerValidate()
        {
            // Throws if DefaultOption is null, which Import can set when the element is absent.
            if (DefaultOption.Length > 2)
            {
                Errors["DefaultOption"] = "Default subfile option cannot exceed 2 characters.";
            }
        }

        #endregion

        public bool IsInvalid { get; private set; }

        /// <summary>
        /// Whether to load all records into the subfile.
        /// </summary>
        public bool LoadAllRecords { get; set; }
    }
}
