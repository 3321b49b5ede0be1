/*
 * Gives typed access to a screen's Open Access settings in a HostObject's property bag, keyed by
 * the codes in PK. Two styles are mixed. DefaultInputAttribute, DefaultInputFFW, IsSubfileFolded
 * and Window remove their entry when given a default or null, and report that default when absent.
 * The remaining properties always write through and read back a fixed fallback. The struct only
 * wraps the HostObject, so every copy reads and writes the same bag.
 */
using System;

namespace ixrinia.Recognition
{
    using Communications;

    public struct OpenAccessScreenInfo
    {
        private readonly HostObject m_HostObject;

        public OpenAccessScreenInfo( HostObject obj )
        {
            m_HostObject = obj;
        }

        public HostAttribute DefaultInputAttribute
        {
            // The attribute is kept as its 32-bit value in a signed int entry; the getter rebuilds
            // a HostAttribute from the uint, and an absent code gives default(HostAttribute).
            get { return m_HostObject.IsSet( ( ushort ) PK.DefaultInputAttribute ) ? new HostAttribute( ( uint ) m_HostObject.GetLong( ( ushort ) PK.DefaultInputAttribute, 0 ) ) : default( HostAttribute ); }
            set
            {
                if ( value != default( HostAttribute ) )
                {
                    // In an unchecked context the cast to int keeps the bit pattern, so values
                    // above int.MaxValue are stored as negative numbers and come back intact
                    // through the uint cast.
                    m_HostObject.SetLong( ( ushort ) PK.DefaultInputAttribute, ( int ) value.ToUInt32() );
                }
                else
                {
                    m_HostObject.RemoveProperty( ( ushort ) PK.DefaultInputAttribute );
                }
            }
        }

        public FieldFormatWord DefaultInputFFW
        {
            // Same scheme with 16 bits: the format word is stored as a short and rebuilt through a
            // ushort cast.
            get { return m_HostObject.IsSet( ( ushort ) PK.DefaultInputFFW ) ? new FieldFormatWord( ( ushort ) m_HostObject.GetShort( ( ushort ) PK.DefaultInputFFW, 0 ) ) : default( FieldFormatWord ); }
            set
            {
                if ( value != default( FieldFormatWord ) )
                {
                    m_HostObject.SetShort( ( ushort ) PK.DefaultInputFFW, ( short ) value.ToUInt16() );
                }
                else
                {
                    m_HostObject.RemoveProperty( ( ushort ) PK.DefaultInputFFW );
                }
            }
        }

        public String FieldMappingsXml
        {
            // Reads an empty string when absent; the setter stores whatever it is given instead of
            // removing the entry.
            get { return m_HostObject.GetText( ( ushort ) PK.FieldMappingsXML, String.Empty ); }
            set { m_HostObject.SetText( ( ushort ) PK.FieldMappingsXML, value ); }
        }

        public Boolean IsGenerated
        {
            get { return m_HostObject.GetBoolean( ( ushort ) PK.IsGenerated, false ); }
            // Setting false stores false rather than removing the entry, so IsSet turns true after
            // any assignment.
            set { m_HostObject.SetBoolean( ( ushort ) PK.IsGenerated, value ); }
        }

        public Boolean? IsSubfileFolded
        {
            // Three states: null when absent, otherwise the stored true or false; assigning null
            // removes the entry.
            get { return m_HostObject.IsSet( ( ushort ) PK.IsFolded ) ? ( Boolean? ) m_HostObject.GetBoolean( ( ushort ) PK.IsFolded, true ) : null; }
            set
            {
                if ( value.HasValue )
                {
                    m_HostObject.SetBoolean( ( ushort ) PK.IsFolded, value.Value );
                }
                else
                {
                    m_HostObject.RemoveProperty( ( ushort ) PK.IsFolded );
                }
            }
        }

        public String ObjectFile
        {
            get { return m_HostObject.GetText( ( ushort ) PK.ObjectFile, String.Empty ); }
            set { m_HostObject.SetText( ( ushort ) PK.ObjectFile, value ); }
        }

        public String ObjectLibrary
        {
            get { return m_HostObject.GetText( ( ushort ) PK.ObjectLibrary, String.Empty ); }
            set { m_HostObject.SetText( ( ushort ) PK.ObjectLibrary, value ); }
        }

        public String ProgrammingLanguage
        {
            // An unset language reads as "RPG".
            get { return m_HostObject.GetText( ( ushort ) PK.ProgrammingLanguage, "RPG" ); }
            set { m_HostObject.SetText( ( ushort ) PK.ProgrammingLanguage, value ); }
        }

        public String RecordFormat
        {
            get { return m_HostObject.GetText( ( ushort ) PK.RecordFormat, String.Empty ); }
            set { m_HostObject.SetText( ( ushort ) PK.RecordFormat, value ); }
        }

        public String SourceFile
        {
            get { return m_HostObject.GetText( ( ushort ) PK.SourceFile, String.Empty ); }
            set { m_HostObject.SetText( ( ushort ) PK.SourceFile, value ); }
        }

        public String SourceLibrary
        {
            get { return m_HostObject.GetText( ( ushort ) PK.SourceLibrary, String.Empty ); }
            set { m_HostObject.SetText( ( ushort ) PK.SourceLibrary, value ); }
        }

        public String Window
        {
            // Window uses the removable style: null removes the entry and an absent code reads
            // null, while a stored empty string reads as "".
            get { return m_HostObject.IsSet( ( ushort ) PK.Window ) ? m_HostObject.GetText( ( ushort ) PK.Window, String.Empty ) : null; }
            set
            {
                if ( value != null )
                {
                    m_HostObject.SetText( ( ushort ) PK.Window, value );
                }
                else
                {
                    m_HostObject.RemoveProperty( ( ushort ) PK.Window );
                }
            }
        }

        private enum PK
        {
            DefaultInputAttribute = 30020,
            DefaultInputFFW = 30021,
            FieldMappingsXML = 30300,
            IsGenerated = 30200,
            IsFolded = 30101,
            ObjectFile = 30204,
            ObjectLibrary = 30203,
            ProgrammingLanguage = 30206,
            RecordFormat = 30205,
            SourceFile = 30202,
            SourceLibrary = 30201,
            Window = 30001,
        }
    }
}
