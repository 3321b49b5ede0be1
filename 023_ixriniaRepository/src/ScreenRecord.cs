/*
 * Pairs a ScreenID with a raw property buffer and host screen data (presentation space, cursor,
 * error line and field format words), and moves them between two CIndex tables keyed by
 * ScreenID.Key and an XML element. Load reads the ScrnPS row and the PropertyNameID row. It
 * decodes the PS row into a HostScreenData.Builder, then adds the error line and field format
 * words from the property buffer when the PS is not blank. Save writes the PS row, then the
 * property row, and then saves the ScreenID. Serialize, Deserialize and CopyFrom act only on the
 * ScreenID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using ixrinia.CIndex;
using ixrinia.Communications;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
    /// <summary>
    /// ScreenRecord to save in the database instead of the
    /// separate properties knowledge file.
    /// </summary>
    public partial class ScreenRecord : IScreenRecord, ICopyable
    {
        #region Properties
        /// <summary>
        /// Backing store for HostScreenData. Null means no PS was loaded or assigned, and SavePS
        /// uses that null to skip writing a PS row.
        /// </summary>
        private HostScreenData SaveHostScreenData { get; set; }

        public ScreenID ScreenID { get; internal set; }
        IScreenID IScreenRecord.ScreenID => ScreenID;

        /// <summary>
        /// Screen recognition properties.
        /// </summary>
        public HostScreenData HostScreenData
        {
            // When nothing is stored, each read returns a fresh HostScreenData that is not kept,
            // so changes made to it are lost unless the object is assigned back.
            get => SaveHostScreenData ?? new HostScreenData();
            set => SaveHostScreenData = value;
        }
        HostScreenData IScreenRecord.HostScreenData => HostScreenData;

        /// <summary>
        /// Screen definition.
        /// </summary>
        public byte[] ScreenBuffer
        { get; set; }
        byte[] IScreenRecord.ScreenBuffer => ScreenBuffer;
        #endregion

        #region Constructors
        /// <summary>
        /// With no ScreenID given, a new ScreenID is created, so ScreenID is not null after
        /// construction.
        /// </summary>
        internal ScreenRecord(ScreenID screenID = null)
        {
            ScreenID = screenID ?? new ScreenID();
        }

        internal ScreenRecord(ScreenID screenID, XElement root)
        {
            // The XML form needs an existing ScreenID, because the key properties come from it and
            // only the contents and PS are read here.
            ScreenID = screenID ?? throw new ArgumentNullException(nameof(screenID));

            var contents = root.Element("Contents")?.Value ?? string.Empty;
            ScreenBuffer = Convert.FromBase64String(contents);

            var ps = root.Element("PS");
            if (ps != null)
            {
                // 22.0.0.1 we need to read in the entire PS for records with symbol keys
                var rows = int.TryParse(ps.Attribute("rows")?.Value, out var tmp) ? tmp : 24;
                var columns = int.TryParse(ps.Attribute("columns")?.Value, out tmp) ? tmp : 80;
                var cursor = int.TryParse(ps.Attribute("cursor")?.Value, out tmp) ? tmp : 0;
                var psBuffer = Convert.FromBase64String(ps.Value);
                // Sized from rows and columns rather than from the data: at 24x80 that is 1920
                // uints (7680 bytes). A shorter decoded PS leaves the trailing cells zero, and a
                // longer one makes BlockCopy throw.
                var attributes = new uint[rows * columns];
                Buffer.BlockCopy(psBuffer, 0, attributes, 0, psBuffer.Length);
                var builderPS = new PresentationSpace(columns, rows, attributes);
                // The single cursor attribute is passed for both cursor arguments.
                HostScreenData = new HostScreenData(builderPS, default, -1, cursor, cursor);
            }
        }
        #endregion

        #region Functions
        public override string ToString()
        {
            return this.ScreenID.ToString();
        }

        /// <summary>
        /// True only while Deserialize runs. The finally block resets it even if
        /// ScreenID.Deserialize throws.
        /// </summary>
        public bool Deserializing { get; protected set; }

        /// <summary>
        /// Serializes this object into a byte array.
        /// </summary>
        public byte[] Serialize()
        {
            // Only the ScreenID is serialized. ScreenBuffer and the host screen data are not part
            // of this byte array.
            return this.ScreenID.Serialize();
        }

        /// <summary>
        /// Deserializes the screen definition and sets this object to
        /// contain the information from the file that the definition represents.
        /// </summary>
        public void Deserialize(byte[] definition)
        {
            this.Deserializing = true;
            try
            {
                this.ScreenID.Deserialize(definition);
            }
            finally
            {
                this.Deserializing = false;
            }
        }

        /// <summary>
        /// Copys the properties from the given ScreenRecord.
        /// </summary>
        public void CopyFrom(ICopyable item)
        {
            // Throws InvalidCastException if the item is not a ScreenRecord.
            CopyFrom((ScreenRecord)item);
        }

        /// <summary>
        /// Copys the properties from the given ScreenRecord.
        /// </summary>
        internal void CopyFrom(ScreenRecord item)
        {
            // Only the ScreenID's properties are copied. ScreenBuffer and HostScreenData of this
            // record stay as they were.
            this.ScreenID.CopyFrom(item.ScreenID);
        }

        //**************************************************************************
        //** Database I/O
        //**************************************************************************
        /// <summary>
        /// Load from database.
        /// </summary>
        public void Load(CIndexDatabase database)
        {
            // Both rows are looked up by the same ScreenID.Key. The property row becomes
            // ScreenBuffer unchanged and is also the source of the field format table.
            var propertyBuffer = new DbTable(database, DbTableID.PropertyNameID).Read(ScreenID.Key);
            var psBuffer = new DbTable(database, DbTableID.ScrnPS).Read(ScreenID.Key);

            this.ScreenBuffer = propertyBuffer;
            this.HostScreenData = LoadHostScreenData(psBuffer, propertyBuffer);
        }

        private HostScreenData LoadHostScreenData(byte[] screenPSBuffer, byte[] screenBuffer)
        {
            // A missing or empty PS row yields empty host screen data, and the field format table
            // is then not read at all.
            if (screenPSBuffer == null || screenPSBuffer.Length == 0)
            {
                return HostScreenData.CreateEmpty();
            }

            var builder = new HostScreenData.Builder();

            LoadPresentationSpace(builder, screenPSBuffer);
            // A property buffer of one byte or less is skipped, which covers the one-byte
            // placeholder that SaveProperties inserts for records with no properties.
            if (!builder.IsBlank && screenBuffer != null && screenBuffer.Length > 1)
            {
                LoadFieldFormatTable(builder, screenBuffer);
            }

            return builder.Build();
        }

        /// <summary>
        /// Save to database.
        /// </summary>
        public void Save(CIndexDatabase database)
        {
            // The record is marked valid before writing. The PS row goes first, then the
            // properties, then the ScreenID itself.
            ScreenID.IsInvalid = false;

            this.SavePS(database);
            this.SaveProperties(database);

            ScreenID.Save();
        }

        private static void LoadFieldFormatTable(HostScreenData.Builder builder, byte[] screenBuffer)
        {
            using (var stream = new MemoryStream(screenBuffer))
            {
                var reader = new ScreenReader(new BufferReader(stream));

                // The ERRORLINE screen property, if present, sets the builder's error line.
                if (reader.Properties.TryGetValue((ushort)ScreenPropertyCodes.ERRORLINE, out var tuple))
                {
                    builder.ErrorLine = (int)tuple.Value;
                }

                foreach (var field in reader.Fields)
                {
                    // Fields beyond the fixed maximum rows and columns are dropped. They are
                    // checked against those constants, not against this PS's own size.
                    if (field.Row >= PresentationSpace.MAXROWS || field.Column >= PresentationSpace.MAXCOLS)
                    {
                        continue;
                    }

                    if (field.Properties.TryGetValue((ushort)FieldPropertyCodes.FFW, out tuple))
                    {
                        var fieldFormatWord = new FieldFormatWord((ushort)tuple.Value);
                        builder.AddFieldFormatWord((int)field.Row, (int)field.Column, fieldFormatWord);
                    }
                }
            }
        }

        private static void LoadPresentationSpace(HostScreenData.Builder builder, byte[] psTableBuffer)
        {
            using (MemoryStream memoryStream = new MemoryStream(psTableBuffer))
            using (var reader = new BinaryReader(memoryStream))
            {
                // Row layout, matching SavePS: an int16 total length, int16 rows, columns and
                // cursor, then rows*columns uint32 attributes. For 24x80 that is 8 + 7680 = 7688
                // bytes.
                reader.ReadInt16(); // Skip length

                short rows, columns, cursor;
                rows = reader.ReadInt16();
                columns = reader.ReadInt16();
                cursor = reader.ReadInt16();

                var psSize = (rows * columns);
                uint[] attributes = new uint[rows * columns];
                // A row shorter than its declared size makes ReadUInt32 throw
                // EndOfStreamException.
                for (int i = 0; i < psSize; i++)
                {
                    var attribute = reader.ReadUInt32();
                    attributes[i] = attribute;
                }
                builder.PS = new PresentationSpace(columns, rows, attributes);
                // The stored cursor also serves as the home cursor, because only one cursor value
                // is kept in the row.
                builder.Cursor = cursor;
                builder.HomeCursor = cursor;
            }
        }

        /// <summary>
        /// Save PS to database.
        /// </summary>
        private void SavePS(CIndexDatabase database)
        {
            // Without stored host screen data, no PS row is written and any existing row for this
            // key is left unchanged.
            if (SaveHostScreenData == null)
            {
                return; // Empty PS entry.
            }

            var psTableBuffer = new List<byte>();
            psTableBuffer.AddRange(BitConverter.GetBytes((short)SaveHostScreenData.PS.Rows));
            psTableBuffer.AddRange(BitConverter.GetBytes((short)SaveHostScreenData.PS.Columns));
            psTableBuffer.AddRange(BitConverter.GetBytes((short)SaveHostScreenData.Cursor));

            var psSize = (SaveHostScreenData.PS.Rows * SaveHostScreenData.PS.Columns);
            for (int i = 0; i < psSize; i++)
            {
                psTableBuffer.AddRange(BitConverter.GetBytes(SaveHostScreenData.PS[i]));
            }

            // The prefix counts its own two bytes. For 24x80 the body is 6 + 7680 = 7686 bytes, so
            // the prefix is 7688. The loader skips this value.
            psTableBuffer.InsertRange(0, BitConverter.GetBytes((short)(psTableBuffer.Count + 2)));

            var table = new DbTable(database, DbTableID.ScrnPS);

            // Update if the key already has a row, otherwise insert one.
            if (table.Contains(ScreenID.Key))
            {
                table.Update(ScreenID.Key, psTableBuffer.ToArray());
            }
            else
            {
                table.Insert(ScreenID.Key, psTableBuffer.ToArray());
            }
        }

        /// <summary>
        /// Save properties to database.
        /// </summary>
        private void SaveProperties(CIndexDatabase database)
        {
            var table = new DbTable(database, DbTableID.PropertyNameID);
            // A null ScreenBuffer on a new key stores a one-byte placeholder, and ScreenBuffer
            // keeps that placeholder. On an existing key, the stored properties stay as they are.
            if (ScreenBuffer == null)
            {
                if (!table.Contains(ScreenID.Key))
                {
                    ScreenBuffer = new byte[1];
                }
                else
                {
                    // Do not overwrite existing properties for a PropertyNameID entry with null buffer.
                    return;
                }
            }

            if (table.Contains(ScreenID.Key))
            {
                table.Update(ScreenID.Key, ScreenBuffer);
            }
            else
            {
                table.Insert(ScreenID.Key, ScreenBuffer);
            }
        }

        /// <summary>
        /// Return the xml object of the screen record
        /// </summary>
        /// <returns>Screen data Xml read from screenID</returns>
        public XElement ToXElement()
        {
            var keyPropertyList = ScreenID.ToXElement();

            // Convert.ToBase64String throws ArgumentNullException if ScreenBuffer is null.
            var contents = Convert.ToBase64String(ScreenBuffer);
            keyPropertyList.Add(new XElement("Contents", contents));

            // 22.0.0.1 write the entire PS as base64 to record for symbolic keys
            if (ScreenID.HasPs)
            {
                // Each attribute is flattened to its four BitConverter bytes, the same form the
                // XML constructor copies back into a uint array with BlockCopy.
                var ps = Convert.ToBase64String(HostScreenData.PS.Attributes.SelectMany(BitConverter.GetBytes).ToArray());
                keyPropertyList.Add(new XElement("PS", new XAttribute("rows", HostScreenData.PS.Rows), new XAttribute("columns", HostScreenData.PS.Columns), new XAttribute("cursor", HostScreenData.Cursor), new XAttribute("homeCursor", HostScreenData.HomeCursor), ps));
            }

            return keyPropertyList;
        }
        #endregion
    }
}
