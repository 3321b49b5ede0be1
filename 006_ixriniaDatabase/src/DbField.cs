/*
 * Base class for a single column of a record set. Column metadata is read from the provider's
 * Properties dictionary, and the value is read and written through the abstract GetValue and
 * SetValue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ixrinia.Objects;

namespace ixrinia.Database
{
    [ObjectClass(ObjectClass.TABLESITEM)]
    [DisplayName("DB Field")]
    [DefaultProperty("Value")]
    public abstract class DbField : IDbField
    {
        private DbRecordSet m_RecordSet;

        protected internal DbField(DbRecordSet recordSet)
        {
            m_RecordSet = recordSet;
        }

        public abstract IReadOnlyDictionary<DbFieldProperty, Value> Properties { get; }

        public abstract Value GetValue();

        public abstract void SetValue(Value value);

        /// <summary>
        /// Flags stored as numbers are treated as true for any non-zero value; a provider that
        /// omits a property makes these getters fail on the dictionary lookup.
        /// </summary>
        public bool IsKey => Properties[DbFieldProperty.KEYFIELD] != 0;

        public bool HasCCSID => Properties[DbFieldProperty.HASCCSID] != 0;

        public int CCSID => Properties[DbFieldProperty.CCSID];

        public string ColumnHeading => Properties[DbFieldProperty.COLUMNHEADING];

        public int ActualSize => Properties[DbFieldProperty.ACTUALSIZE];

        public int DefinedSize => Properties[DbFieldProperty.DEFINEDSIZE];

        public string Name => Properties[DbFieldProperty.NAME];

        public bool HasNumericScale => Properties[DbFieldProperty.HASSCALE] != 0;

        /// <summary>
        /// Returns -1 when the provider reports no scale, so callers can tell "no scale" apart from
        /// a scale of 0. Precision below follows the same rule.
        /// </summary>
        public int NumericScale => HasNumericScale ? Properties[DbFieldProperty.SCALE] : -1;

        public bool Optimize
        {
            get => Properties[DbFieldProperty.OPTIMIZE] != 0;
            set => throw new NotImplementedException();
        }

        public bool HasPrecision => Properties[DbFieldProperty.HASPRECISION] != 0;

        public int Precision => HasPrecision ? Properties[DbFieldProperty.PRECISION] : -1;

        /// <summary>
        /// The stored type code is converted through Value.Converter rather than cast directly to
        /// the enum.
        /// </summary>
        public DBFieldTypes Type => (DBFieldTypes)Value.Converter.Convert(Properties[DbFieldProperty.TYPE], typeof(DBFieldTypes));

        public Value Value
        {
            get => GetValue();
            set => SetValue(value);
        }
    }
}
