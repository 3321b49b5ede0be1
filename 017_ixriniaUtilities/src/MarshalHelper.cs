using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ixrinia.Utilities;

namespace ixrinia.Utilities
{
    /// <summary>
    /// Helper class for serialization support.
    /// </summary>
    public static class MarshalHelper
    {
        /// <summary>
        /// Struct to Uint8_T array.<br />
        /// </summary>
        /// <typeparam name="TAnyType"></typeparam>
        /// <param name="type">The structure to serialize.</param>
        /// <returns></returns>
        public static byte[] RawSerialize<TAnyType>(TAnyType type)
        {
            return RawSerialize(type, false);
        }

        /// <summary>
        /// Struct to Uint8_T array.<br />
        /// </summary>
        /// <typeparam name="TAnyType"></typeparam>
        /// <param name="type">The structure to serialize.</param>
        /// <param name="respectEndianness">
        /// if set to <c>true</c> the endianness for each field will be respected.
        /// </param>
        /// <returns></returns>
        public static byte[] RawSerialize<TAnyType>(TAnyType type, bool respectEndianness)
        {
            // Marshal.SizeOf is the unmanaged layout size, so the array matches exactly what
            // StructureToPtr writes, including padding.
            int rawsize = Marshal.SizeOf(typeof(TAnyType));
            byte[] rawdatas = new byte[rawsize];
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            try
            {
                // The buffer is freshly allocated, so there is no old content for StructureToPtr
                // to release.
                Marshal.StructureToPtr(type, buffer, false);
                Marshal.Copy(buffer, rawdatas, 0, rawsize);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            // Swapping happens on the copied bytes, after the unmanaged buffer is freed; the
            // struct value itself is never changed.
            if (respectEndianness)
            {
                RespectEndianness(typeof(TAnyType), rawdatas);
            }
            
            return rawdatas;
        }

        /// <summary>
        /// Uint8_T array to Struct
        /// </summary>
        /// <typeparam name="TAnyType"></typeparam>
        /// <param name="rawdatas">byte array to deserialize.</param>
        /// <returns>deserialized type</returns>
        public static TAnyType RawDeserialize<TAnyType>(byte[] rawdatas)
        {
            return RawDeserialize<TAnyType>(rawdatas, false);
        }

        /// <summary>
        /// Uint8_T array to Struct
        /// </summary>
        /// <typeparam name="TAnyType"></typeparam>
        /// <param name="rawdatas">raw datas</param>
        /// <param name="offset">offset to first byte in the rawdatas array</param>
        /// <returns></returns>
        public static TAnyType RawDeserialize<TAnyType>(byte[] rawdatas, int offset)
        {
            return RawDeserialize<TAnyType>(rawdatas, offset, false);
        }

        /// <summary>
        /// Uint8_T array to Struct
        /// </summary>
        /// <typeparam name="TAnyType"></typeparam>
        /// <param name="rawData"></param>
        /// <param name="respectEndianness">if set to <c>true</c> the endianness for each field will be respected.</param>
        /// <returns></returns>
        public static TAnyType RawDeserialize<TAnyType>(byte[] rawData, bool respectEndianness)
        {
            return RawDeserialize<TAnyType>(rawData, 0, respectEndianness);
        }
        
        /// <summary>
        /// Uint8_T array to Struct
        /// </summary>
        /// <typeparam name="TAnyType"></typeparam>
        /// <param name="rawData"></param>
        /// <param name="offset"></param>
        /// <param name="respectEndianness">if set to <c>true</c> the endianness for each field will be respected.</param>
        /// <returns></returns>
        public static TAnyType RawDeserialize<TAnyType>(byte[] rawData, int offset, bool respectEndianness)
        {
            int rawsize = Marshal.SizeOf(typeof(TAnyType));

            // Throws when the whole array is shorter than one structure.
            if (rawsize > rawData.Length)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (respectEndianness)
            {
                // Cloned so the in-place reversal never alters the caller's array.
                rawData = (byte[])rawData.Clone();
                RespectEndianness(typeof(TAnyType), rawData, offset);
            }

            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            object retobj = null;
            try
            {
                Marshal.Copy(rawData, offset, buffer, rawsize);
                // PtrToStructure returns a boxed object; the cast below unboxes it to TAnyType.
                retobj = Marshal.PtrToStructure(buffer, typeof(TAnyType));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return (TAnyType)retobj;
        }

        /// <summary>
        /// Uint8_T array to Struct.<br/>
        /// Uses Marshal.SizeOf(typeof(TAnyType)) to read the byte stream.
        /// </summary>
        /// <typeparam name="TAnyType"></typeparam>
        /// <param name="binaryReader"></param>
        /// <param name="respectEndianness">if set to <c>true</c> the endianness for each field will be respected.</param>
        /// <returns></returns>
        public static TAnyType RawDeserialize<TAnyType>(BinaryReader binaryReader, bool respectEndianness)
        {
            // At end of stream ReadBytes returns fewer bytes than asked, and the length check then
            // throws ArgumentOutOfRangeException.
            return RawDeserialize<TAnyType>(binaryReader.ReadBytes(Marshal.SizeOf(typeof(TAnyType))), respectEndianness);
        }

        /// <summary>
        /// Uint8_T array to Struct.<br/>
        /// Uses Marshal.SizeOf(typeof(TAnyType)) to read the byte stream.
        /// </summary>
        /// <typeparam name="TAnyType"></typeparam>
        /// <param name="binaryReader"></param>
        /// <returns></returns>
        public static TAnyType RawDeserialize<TAnyType>(BinaryReader binaryReader)
        {
            return RawDeserialize<TAnyType>(binaryReader, false);
        }

        /// <summary>
        /// Copies the specified struct.
        /// </summary>
        /// <typeparam name="TAnyType"></typeparam>
        /// <param name="sourceStruct">struct to copy.</param>
        /// <param name="destStruct">new cloned structure; input parameter is discarded.</param>
        public static void Copy<TAnyType>(TAnyType sourceStruct, ref TAnyType destStruct)
        {
            // Round-trips through unmanaged memory; whatever destStruct held before is replaced by
            // the new value.
            IntPtr bufer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TAnyType)));

            try
            {
                Marshal.StructureToPtr(sourceStruct, bufer, false);

                destStruct = (TAnyType)Marshal.PtrToStructure(bufer, typeof(TAnyType));
            }
            finally
            {
                Marshal.FreeHGlobal(bufer);
            }
        }

        /// <summary>
        /// Determines whether the specified type is struct.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        /// <c>true</c> if the specified type is struct; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsStruct(Type type)
        {
            // Nested structs are walked field by field; primitives and enums are reversed as one
            // number.
            return type.IsValueType && !type.IsPrimitive && !type.IsEnum;
        }

        /// <summary>
        /// Respects the endianness.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="data">The data.</param>
        /// <param name="offset">The offset.</param>
        private static void RespectEndianness(Type type, byte[] data, int offset = 0)
        {
            // Only public fields are seen. Offsets come from Marshal.OffsetOf, the unmanaged
            // layout, matching the bytes StructureToPtr produced.
            var fields = type.GetFields().Where(f => f.IsDefined(typeof (EndianAttribute), false)).Select(f => new
                                                                                                               {
                                                                                                                   Field = f,
                                                                                                                   Attribute = (EndianAttribute) f.GetCustomAttributes(typeof (EndianAttribute), false)[0],
                                                                                                                   Offset = Marshal.OffsetOf(type, f.Name).ToInt32()
                                                                                                               }).ToList();

            foreach (var field in fields)
            {
                // Swap only when the declared order differs from the machine's. Example: a
                // BigEndian int on a little-endian machine stored as 04 03 02 01 becomes 01 02 03
                // 04.
                if ((field.Attribute.Endianness == Endianness.LittleEndian && !BitConverter.IsLittleEndian) ||
                    (field.Attribute.Endianness == Endianness.BigEndian && BitConverter.IsLittleEndian))
                {
                    var f = field.Field;
                    if (IsStruct(f.FieldType))
                    {
                        // The nested field must itself carry the attribute to be visited; its
                        // marked fields are then located relative to its own start.
                        RespectEndianness(f.FieldType, data, offset + field.Offset);
                    }
                    else
                    {
                        // Reverses exactly Marshal.SizeOf(field type) bytes, so a 2-byte field AB
                        // CD becomes CD AB.
                        Array.Reverse(data, offset + field.Offset, Marshal.SizeOf(f.FieldType.IsEnum ? Enum.GetUnderlyingType(f.FieldType) : f.FieldType));
                    }
                }
            }
        }
    }
}
