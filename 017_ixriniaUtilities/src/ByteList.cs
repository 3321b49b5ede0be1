using System;

using System.Collections.Generic;
using System.IO;

using System.Reflection;
using System.Runtime.InteropServices;

namespace ixrinia.Utilities
{
    /// <summary>
    /// Specifies the byte list.
    /// </summary>
    /// <typeparam name="T">Specifies the generic type.</typeparam>
    public class ByteList<T> : List<T> where T : struct
    {
        /// <summary>
        /// Resolved once per closed generic type, because a static field in a generic class is
        /// separate for each T. It caches the BitConverter method that Deserialize looks up by
        /// name.
        /// </summary>
        private static MethodInfo s_ToMethod;

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteList{T}"/> class.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Only primitive types are supported.</exception>
        public ByteList()
        {
            // Check if the generic type is primitive; only primitive types are supported
            if (!typeof(T).IsPrimitive)
            {
                // Only primitive types are allowed: BinaryWriter.Write has overloads for them and
                // BitConverter has matching To* methods, which Serialize and Deserialize both rely
                // on.
                throw new InvalidOperationException("Only primitive types are supported.");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteList{T}"/> class.
        /// </summary>
        /// <param name="bytes">Specifies the bytes.</param>
        public ByteList(byte[] bytes) : this()
        {
            // A null array leaves the list empty. Serialize returns null for an empty list, so a
            // null round-trip gives an empty list.
            if (bytes != null)
            {
                // Deserialize contents
                Deserialize(bytes);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteList{T}"/> class.
        /// </summary>
        /// <param name="list">Specifies the list.</param>
        public ByteList(IEnumerable<T> list) : this()
        {
            if (list != null)
            {
                // Items are added as they are, with no duplicate check; use AddUnique to skip
                // values already present.
                AddRange(list);
            }
        }

        /// <summary>
        /// Serializes this instance.
        /// </summary>
        /// <returns>
        ///   <para>Returns </para>
        ///   <para>the serialized object.</para>
        /// </returns>
        public byte[] Serialize()
        {
            // An empty list gives null rather than a zero-length array. Callers must handle null,
            // and the byte[] constructor turns it back into an empty list.
            if (Count == 0)
            {
                // Return nothing
                return null;
            }

            // Create target stream
            using (var bw = new BinaryWriter(new MemoryStream()))
            {
                // Enumerate our contents
                for (int i = 0; i < Count; i++)
                {
                    // Write to target binary writer
                    bw.Write((dynamic)this[i]);
                }

                // Return internal stream
                return ((MemoryStream)bw.BaseStream).ToArray();
            }
        }

        /// <summary>
        /// Deserializes the specified bytes.
        /// </summary>
        /// <param name="bytes">
        ///   <para>Specifies the</para>
        ///   <para>bytes.</para>
        /// </param>
        public void Deserialize(byte[] bytes)
        {
            // Pre-condition
            Clear();

            // Get generic type
            Type type = typeof(T);

            // Single-byte types have no BitConverter method, so copy the raw bytes directly
            if (type == typeof(byte) || type == typeof(sbyte))
            {
                T[] items = new T[bytes.Length];
                Buffer.BlockCopy(bytes, 0, items, 0, bytes.Length);
                AddRange(items);
                return;
            }

            // Serialize writes each char UTF-8 encoded, so chars are decoded the same way
            if (type == typeof(char))
            {
                AddRange((T[])(object)new System.Text.UTF8Encoding().GetChars(bytes));
                return;
            }

            // Get size of this type
            int typeSize = Buffer.ByteLength(new T[1]);

            // The method name is built from the type name, for example System.Int32 becomes
            // "ToInt32". A type with no such BitConverter method throws here, on the first call
            // only.
            if (s_ToMethod == null)
            {
                // Get dynamic type name
                var typeName = "To" + type.ToString().Replace("System.", "");

                // Get BitConverter method for this type (the (byte[], int) form; newer runtimes
                // also have span overloads of the same name)
                s_ToMethod = typeof(BitConverter).GetMethod(typeName, new[] { typeof(byte[]), typeof(int) });

                // Check if valid method
                if (s_ToMethod == null)
                {
                    // Throw exception
                    throw new NotSupportedException("Deserializing the specified type is not supported.");
                }
            }

            // Enumerate raw bytes by type
            for (int i = 0; i < bytes.Length;)
            {
                // Add to internal list
                Add((T)s_ToMethod.Invoke(null, new object[]
                {
                    bytes,
                    i
                }));

                // Increment index
                i += typeSize;
            }
        }

        /// <summary>
        /// Adds the specified unique list.
        /// </summary>
        /// <param name="list">
        ///   <para>Specifies the </para>
        ///   <para>list.</para>
        /// </param>
        public void AddUnique(IEnumerable<T> list)
        {
            // Check if list is valid
            if (list == null)
            {
                // Exit invocation
                return;
            }

            // Create a temporary container
            List<T> tmpList = new List<T>();

            // Enumerate our contents
            foreach (T item in list)
            {
                // Check if item already exists
                if (!Contains(item))
                {
                    // Add to our list
                    tmpList.Add(item);
                }
            }

            // Add to our current list
            AddRange(tmpList);
        }
    }
}
