/*
 * Gives typed access to a field's Open Access settings, which are stored in a HostObject's
 * property bag, each under a fixed numeric code from PK. Getters check IsSet first and return a
 * sentinel when the code is absent (null for text, '\0' for separators, 1 for FoldCount, -1 for
 * subfile rows, 0 for CCSID, false for IsErased); setters given that sentinel remove the property
 * instead of storing it, so an unset value and an explicit default read the same. The struct only
 * holds a reference, so copies share one HostObject, except for FieldDataID, which lives in the
 * struct itself.
 */
using System;

namespace ixrinia.Recognition
{
    public struct OpenAccessFieldInfo
    {
        private readonly HostObject m_HostObject;

        public OpenAccessFieldInfo( HostObject obj )
        {
            // A struct constructor has to assign FieldDataID as well as m_HostObject; null means
            // no data ID.
            FieldDataID = null;
            m_HostObject = obj;
        }

        public int CCSID
        {
            // Trace: setting 65535 stores short -1, and the ushort cast here turns it back into
            // 65535.
            get { return m_HostObject.IsSet( ( ushort ) PK.CCSID ) ? ( ushort ) m_HostObject.GetShort( ( ushort ) PK.CCSID, 0 ) : 0; }
            set
            {
                // Zero removes the entry, so an explicit 0 and an absent code cannot be told
                // apart.
                if ( value != 0 )
                {
                    // Cast to short: values above 32767 wrap and are read back as unsigned.
                    m_HostObject.SetShort( ( ushort ) PK.CCSID, ( short ) value );
                }
                else
                {
                    m_HostObject.RemoveProperty( ( ushort ) PK.CCSID );
                }
            }
        }

        public String DataType
        {
            // A stored empty string reads as empty, not null; only a missing code gives null.
            get { return m_HostObject.IsSet( ( ushort ) PK.DataType ) ? m_HostObject.GetText( ( ushort ) PK.DataType, "" ) : null; }
            set
            {
                if ( value != null )
                {
                    m_HostObject.SetText( ( ushort ) PK.DataType, value );
                }
                else
                {
                    m_HostObject.RemoveProperty( ( ushort ) PK.DataType );
                }
            }
        }

        public String DateFormat
        {
            get { return m_HostObject.IsSet( ( ushort ) PK.DateFormat ) ? m_HostObject.GetText( ( ushort ) PK.DateFormat, "" ) : null; }
            set
            {
                if ( value != null )
                {
                    m_HostObject.SetText( ( ushort ) PK.DateFormat, value );
                }
                else
                {
                    m_HostObject.RemoveProperty( ( ushort ) PK.DateFormat );
                }
            }
        }

        public char DateSeparator
        {
            get
            {
                // The separator is stored as a one-character string; an absent code or an empty
                // stored string both read as '\0'.
                if ( !m_HostObject.IsSet( ( ushort ) PK.DateSeparator ) ) return '\0';
                var text = m_HostObject.GetText( ( ushort ) PK.DateSeparator, "" );
                return String.IsNullOrEmpty( text ) ? '\0' : text[0];
            }
            set
            {
                if ( value != 0 )
                {
                    // value.ToString() gives a one-character string, so '/' is stored as "/".
                    m_HostObject.SetText( ( ushort ) PK.DateSeparator, value.ToString() );
                }
                else
                {
                    m_HostObject.RemoveProperty( ( ushort ) PK.DateSeparator );
                }
            }
        }
        /// <summary>
        /// Kept in the struct, not in the property bag, so it is lost when the struct is rebuilt
        /// from the same HostObject.
        /// </summary>
        public UInt32? FieldDataID
        {
            get;
            set;
        }
        public int FoldCount
        {
            // Reads 1 when absent; a stored value comes back through GetShort as a short widened
            // to int.
            get { return m_HostObject.IsSet( ( ushort ) PK.FoldCount ) ? m_HostObject.GetShort( ( ushort ) PK.FoldCount, 1 ) : 1; }
            set
            {
                if ( value != 1 )
                {
                    // The int is cast to short, so only counts in -32768..32767 round-trip;
                    // setting 1 removes the entry.
                    m_HostObject.SetShort( ( ushort ) PK.FoldCount, ( short ) value );
                }
                else
                {
                    m_HostObject.RemoveProperty( ( ushort ) PK.FoldCount );
                }
            }
        }
        public Boolean IsErased
        {
            // Through this setter only true is stored; an absent code reads false.
            get { return m_HostObject.IsSet( ( ushort ) PK.IsErased ) && m_HostObject.GetBoolean( ( ushort ) PK.IsErased, false ); }
            set
            {
                if ( value )
                {
                    m_HostObject.SetBoolean( ( ushort ) PK.IsErased, true );
                }
                else
                {
                    m_HostObject.RemoveProperty( ( ushort ) PK.IsErased );
                }
            }
        }

        public String Name
        {
            get { return m_HostObject.IsSet( ( ushort ) PK.Name ) ? m_HostObject.GetText( ( ushort ) PK.Name, "" ) : null; }
            set
            {
                if ( value != null )
                {
                    m_HostObject.SetText( ( ushort ) PK.Name, value );
                }
                else
                {
                    m_HostObject.RemoveProperty( ( ushort ) PK.Name );
                }
            }
        }

        public String Range
        {
            get { return m_HostObject.IsSet( ( ushort ) PK.Range ) ? m_HostObject.GetText( ( ushort ) PK.Range, "" ) : null; }
            set
            {
                if ( value != null )
                {
                    m_HostObject.SetText( ( ushort ) PK.Range, value );
                }
                else
                {
                    m_HostObject.RemoveProperty( ( ushort ) PK.Range );
                }
            }
        }

        public String RecordFormat
        {
            get { return m_HostObject.IsSet( ( ushort ) PK.RecordFormat ) ? m_HostObject.GetText( ( ushort ) PK.RecordFormat, "" ) : null; }
            set
            {
                if ( value != null )
                {
                    m_HostObject.SetText( ( ushort ) PK.RecordFormat, value );
                }
                else
                {
                    m_HostObject.RemoveProperty( ( ushort ) PK.RecordFormat );
                }
            }
        }
        public String ReferenceField
        {
            get { return m_HostObject.IsSet( ( ushort ) PK.ReferenceField ) ? m_HostObject.GetText( ( ushort ) PK.ReferenceField, "" ) : null; }
            set
            {
                if ( value != null )
                {
                    m_HostObject.SetText( ( ushort ) PK.ReferenceField, value );
                }
                else
                {
                    m_HostObject.RemoveProperty( ( ushort ) PK.ReferenceField );
                }
            }
        }
        public int SubfileRow
        {
            get { return m_HostObject.IsSet( ( ushort ) PK.SubfileRow ) ? m_HostObject.GetLong( ( ushort ) PK.SubfileRow, -1 ) : -1; }
            set
            {
                // Any negative row removes the entry, so setting -5 later reads -1; 0 and above
                // are stored as given.
                if ( value >= 0 )
                {
                    m_HostObject.SetLong( ( ushort ) PK.SubfileRow, value );
                }
                else
                {
                    m_HostObject.RemoveProperty( ( ushort ) PK.SubfileRow );
                }
            }
        }

        public int SubfileEndRow
        {
            get { return m_HostObject.IsSet( ( ushort ) PK.SubfileEndRow ) ? m_HostObject.GetLong( ( ushort ) PK.SubfileEndRow, -1 ) : -1; }
            set
            {
                // Unlike SubfileRow, only -1 removes the entry: setting -5 stores it and reads
                // back -5.
                if ( value != -1 )
                {
                    m_HostObject.SetLong( ( ushort ) PK.SubfileEndRow, value );
                }
                else
                {
                    m_HostObject.RemoveProperty( ( ushort ) PK.SubfileEndRow );
                }
            }
        }

        /// <summary>
        /// The XML is held as plain text; nothing here parses it.
        /// </summary>
        public String SubfileXml
        {
            get { return m_HostObject.IsSet( ( ushort ) PK.SubfileXml ) ? m_HostObject.GetText( ( ushort ) PK.SubfileXml, "" ) : null; }
            set
            {
                if ( value != null )
                {
                    m_HostObject.SetText( ( ushort ) PK.SubfileXml, value );
                }
                else
                {
                    m_HostObject.RemoveProperty( ( ushort ) PK.SubfileXml );
                }
            }
        }

        public String TimeFormat
        {
            get { return m_HostObject.IsSet( ( ushort ) PK.TimeFormat ) ? m_HostObject.GetText( ( ushort ) PK.TimeFormat, "" ) : null; }
            set
            {
                if ( value != null )
                {
                    m_HostObject.SetText( ( ushort ) PK.TimeFormat, value );
                }
                else
                {
                    m_HostObject.RemoveProperty( ( ushort ) PK.TimeFormat );
                }
            }
        }

        public char TimeSeparator
        {
            get
            {
                if ( !m_HostObject.IsSet( ( ushort ) PK.TimeSeparator ) ) return '\0';
                var text = m_HostObject.GetText( ( ushort ) PK.TimeSeparator, "" );
                // Same rule as DateSeparator: the first character of the stored text, or '\0' when
                // the code is absent or the text is empty.
                return String.IsNullOrEmpty( text ) ? '\0' : text[0];
            }
            set
            {
                if ( value != 0 )
                {
                    m_HostObject.SetText( ( ushort ) PK.TimeSeparator, value.ToString() );
                }
                else
                {
                    m_HostObject.RemoveProperty( ( ushort ) PK.TimeSeparator );
                }
            }
        }

        public String Values
        {
            get { return m_HostObject.IsSet( ( ushort ) PK.Values ) ? m_HostObject.GetText( ( ushort ) PK.Values, "" ) : null; }
            set
            {
                if ( value != null )
                {
                    m_HostObject.SetText( ( ushort ) PK.Values, value );
                }
                else
                {
                    m_HostObject.RemoveProperty( ( ushort ) PK.Values );
                }
            }
        }

        /// <summary>
        /// Property codes, used as UInt16 keys in the bag. Codes 30001, 30020, 30021 and 30101 are
        /// also used by OpenAccessScreenInfo for other properties, so both views over one
        /// HostObject would read and write the same entries.
        /// </summary>
        private enum PK
        {
            CCSID = 30006,
            DataType = 30004,
            DateFormat = 30101,
            DateSeparator = 30102,
            FoldCount = 30012,
            IsErased = 30005,
            Name = 30001,
            Range = 30020,
            RecordFormat = 30002,
            ReferenceField = 30007,
            SubfileRow = 30010,
            SubfileEndRow = 30013,
            SubfileXml = 30011,
            TimeFormat = 30111,
            TimeSeparator = 30112,
            Values = 30021,
        };
    }
}
