using System;

namespace ixrinia.Recognition
{
    using Communications;
    using Objects;
    using Utilities;

    /// <summary>
    ///   Base class for finding information in a screen.
    /// </summary>
    /// <remarks>
    ///   This class provides properties and methods that are used to obtain and set information about fields and screens. A field or screen could be defined in Open Access or could be found by Recognition.
    /// </remarks>
    public class HostObject
    {
        /// <summary>
        /// Created lazily by the PropertyBag getter, so objects that never store a property never
        /// allocate a bag.
        /// </summary>
        private PropertyBag m_PropertyBag = null;
        #region public

        /// <summary>
        ///   Returns the object's PropertyBag, or creates a new one if it doesn't exist.
        /// </summary>
        /// <returns>
        ///   This object's PropertyBag.
        /// </returns>
        /// <seealso cref="PropertyBag"/>
        /// <since>7.0</since>
        public virtual PropertyBag PropertyBag { get { return m_PropertyBag ?? (m_PropertyBag = new PropertyBag()); } }

        /// <summary>
        /// The Get/Set pairs below route every typed value through the one bag, keyed by a 16-bit
        /// code; the Set forms report success as a non-null result from the bag.
        /// </summary>
        public bool GetBoolean(UInt16 code, bool defaultValue) // miscellaneous info
        {
            return PropertyBag.Get(code, defaultValue);
        }
        public bool SetBoolean(UInt16 code, bool value) // miscellaneous info
        {
            return null != PropertyBag.Set(code, value);
        }
        public LookColor GetColor(UInt16 code, LookColor defaultValue) // miscellaneous info
        {
            return PropertyBag.Get(code, defaultValue);
        }
        public bool SetColor(UInt16 code, LookColor value) // miscellaneous info
        {
            return null != PropertyBag.Set(code, value);
        }
        public short GetShort(UInt16 code, short defaultValue) // miscellaneous info
        {
            return PropertyBag.Get(code, defaultValue);
        }
        public bool SetShort(UInt16 code, short value) // miscellaneous info
        {
            return null != PropertyBag.Set(code, value);
        }
        public int GetLong(UInt16 code, int defaultValue) // miscellaneous info
        {
            return PropertyBag.Get(code, defaultValue);
        }
        public bool SetLong(UInt16 code, int value) // miscellaneous info
        {
            return null != PropertyBag.Set(code, value);
        }
        public string GetText(UInt16 code, string defaultValue) // miscellaneous info
        {
            return PropertyBag.Get(code, defaultValue);
        }
        public bool SetText(UInt16 code, string value) // miscellaneous info
        {
            return null != PropertyBag.Set(code, value);
        }
        /// <summary>
        /// Generic overloads accept enum codes and convert them with Convert.ToUInt16, which throws
        /// OverflowException for values outside 0..65535 instead of wrapping.
        /// </summary>
        public virtual byte[] GetPointer<T>(T code, byte[] defaultValue) // miscellaneous info
          where T : struct, IConvertible // Passes non-descriptive casts upward.
        {
            return GetPointer(Convert.ToUInt16(code), defaultValue);
        }
        public byte[] GetPointer(UInt16 code, byte[] defaultValue) // miscellaneous info
        {
            return PropertyBag.Get(code, defaultValue);
        }
        public bool SetPointer(UInt16 code, byte[] value) // miscellaneous info
        {
            // Pointers pass an explicit PropertyTypeCode.Pointer, unlike the other setters, which
            // leave the type to the bag's typed Set overloads.
            return null != PropertyBag.Set(code, PropertyTypeCode.Pointer, value);
        }
        public object GetValue(UInt16 code, object defaultValue) // miscellaneous info
        {
            return PropertyBag.Get(code, defaultValue);
        }
        public bool SetValue(UInt16 code, PropertyTypeCode propertyTypeCode, object value) // miscellaneous info
        {
            return null != PropertyBag.Set(code, propertyTypeCode, value);
        }
        public virtual bool AddProperty<T>(T code, PropertyTypeCode propertyTypeCode, Object value) where T : struct, IConvertible
        {
            return AddProperty(Convert.ToUInt16(code), propertyTypeCode, value);
        }
        public virtual bool AddProperty(UInt16 code, PropertyTypeCode propertyTypeCode, Object value)
        {
            return null != PropertyBag.Add(code, propertyTypeCode, value);
        }
        public virtual void ClearAllProperties()
        {
            PropertyBag.RemoveAll();
        }
        /// <summary>
        /// A self-copy returns early, so the bag is never asked to copy into itself; a null source
        /// throws at from.PropertyBag.
        /// </summary>
        public virtual void CopyPropertiesFrom(HostObject from, Boolean includeOpenAccess)
        {
            // don't copy properties from yourself.
            if (Equals(from)) return;

            PropertyBag.CopyPropertiesFrom(from.PropertyBag, includeOpenAccess);
        }
        public Int32 GetSize()
        {
            return PropertyBag.Count;
        }
        public Boolean IsSet<T>(T code) where T : struct, IConvertible
        {
            return IsSet(Convert.ToUInt16(code));
        }
        public Boolean IsSet(UInt16 code)
        {
            return null != PropertyBag.Find(code);
        }
        public virtual bool RemoveProperty<T>(T code) where T : struct, IConvertible
        {
            return RemoveProperty(Convert.ToUInt16(code));
        }
        /// <summary>
        /// Always reports true, whether or not the code was present; use IsSet to learn if anything
        /// was removed.
        /// </summary>
        public virtual bool RemoveProperty(UInt16 code)
        {
            PropertyBag.Remove(code);
            return true;
        }

        public virtual bool GetBoolean<T>(T code, bool defaultValue) // miscellaneous info
          where T : struct, IConvertible // Passes non-descriptive casts upward.
        {
            return PropertyBag.Get(Convert.ToUInt16(code), defaultValue);
        }
        public virtual short GetShort<T>(T code, short defaultValue = 0) // miscellaneous info
          where T : struct, IConvertible // Passes non-descriptive casts upward.
        {
            return PropertyBag.Get(Convert.ToUInt16(code), defaultValue);
        }
        public virtual int GetLong<T>(T code, int defaultValue = 0) // miscellaneous info
          where T : struct, IConvertible // Passes non-descriptive casts upward.
        {
            return PropertyBag.Get(Convert.ToUInt16(code), defaultValue);
        }
        public virtual string GetText<T>(T code, string defaultValue) // miscellaneous info
          where T : struct, IConvertible // Passes non-descriptive casts upward.
        {
            return PropertyBag.Get(Convert.ToUInt16(code), defaultValue);
        }
        /// <summary>
        /// Unlike the non-generic setters, these generic setters return nothing, so a caller cannot
        /// tell whether the set succeeded.
        /// </summary>
        public virtual void SetBoolean<T>(T code, bool value) // miscellaneous info
          where T : struct, IConvertible // Passes non-descriptive casts upward.
        {
            PropertyBag.Set(Convert.ToUInt16(code), value);
        }
        public virtual void SetShort<T>(T code, short value) // miscellaneous info
          where T : struct, IConvertible // Passes non-descriptive casts upward.
        {
            PropertyBag.Set(Convert.ToUInt16(code), value);
        }
        public virtual void SetLong<T>(T code, int value) // miscellaneous info
          where T : struct, IConvertible // Passes non-descriptive casts upward.
        {
            PropertyBag.Set(Convert.ToUInt16(code), value);
        }
        public virtual void SetText<T>(T code, string value) // miscellaneous info
          where T : struct, IConvertible // Passes non-descriptive casts upward.
        {
            PropertyBag.Set(Convert.ToUInt16(code), value);
        }
        #endregion
    }
}
