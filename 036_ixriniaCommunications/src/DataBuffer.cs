/*
 * Holds a chunk of session bytes tagged by direction. The host-side subtype carries a description
 * that session code reads, such as the Disconnect marker.
 */
using System;

namespace ixrinia.Communications
{
    public class DataBuffer
    {
        public bool IsFromHost { get; }
        public byte[] Data { get; private set; }
        public string Source { get; set; }
        public int Line { get; set; }

        public DataBuffer(bool fromHost, byte[] data)
        {
            IsFromHost = fromHost;
            Data = data;
        }

        /// <summary>
        /// Replaces Data with a new array holding the old bytes followed by the new ones, so 3
        /// bytes plus 2 gives a 5-byte array. Empty input keeps the current array.
        /// </summary>
        public void Append(byte[] data)
        {
            if (data.Length == 0)
                return;
            var newLen = Data.Length + data.Length;
            var newData = new byte[newLen];
            Buffer.BlockCopy(Data, 0, newData, 0, Data.Length);
            Buffer.BlockCopy(data, 0, newData, Data.Length, data.Length);
            Data = newData;
        }
    }

    public class HostData : DataBuffer
    {
        public string Description { get; set; }

        public HostData(byte[] data) : this("Unknown", data) { }

        public HostData(string description, byte[] data) : base(true, data)
        {
            Description = description;
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
