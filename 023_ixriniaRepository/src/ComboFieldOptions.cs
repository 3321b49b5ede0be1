/*
 * Holds the combo-field options, a line count and three filtering switches, checks that the line
 * count lies in 1-27, and stores them as a fixed 68-byte binary record. Serialize writes three
 * Int16 values (the constant 68, the line count and the packed filter bits) followed by 62 zero
 * bytes. Deserialize skips the first value, reads the next two and ignores the rest.
 * ChoiceFilterFlags is the packed view of the three Boolean switches, and ChoiceFilterFlagsInt is
 * its 16-bit form, used by both binary methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
    public class ComboFieldOptions : DataValidatorBase, IBinarySerializable
    {
        public int MaxLinesInCommandCombo { get; set; } = 2;

        public bool Deserializing { get; private set; }

        public bool IsInvalid => false;

        public bool UseSmartChoiceFiltering { get; set; }

        public bool UseDateFiltering { get; set; }

        public bool UseNumericRangeFiltering { get; set; }

        public ChoiceFilterFlags ChoiceFilterFlags
        {
            get
            {
                var result = (ChoiceFilterFlags) 0;
                if (UseSmartChoiceFiltering)
                {
                    result |= ChoiceFilterFlags.SmartChoiceFiltering;
                }
                if (UseDateFiltering)
                {
                    result |= ChoiceFilterFlags.DateFiltering;
                }
                if (UseNumericRangeFiltering)
                {
                    result |= ChoiceFilterFlags.NumericRange;
                }
                return result;
            }
            set
            {
                // Bits 1, 2 and 4 set smart, date and numeric-range filtering; a value of 5 turns
                // on smart and numeric-range filtering and turns date filtering off.
                UseSmartChoiceFiltering = (((int) value & 1) == 1);
                UseDateFiltering = (((int) value & 2) == 2);
                UseNumericRangeFiltering = (((int) value & 4) == 4);
            }
        }

        private short ChoiceFilterFlagsInt
        {
            get { return (short) ChoiceFilterFlags; }
            set { ChoiceFilterFlags = (ChoiceFilterFlags) value; }
        }

        protected override void InnerValidate()
        {
            // Both ends are inclusive, so the default of 2 passes, while 0 or 28 is recorded as an
            // error.
            if (MaxLinesInCommandCombo < 1 || MaxLinesInCommandCombo > 27)
            {
                Errors["MaxLinesInCommandCombo"] = "Value must be within the range 1-27.";
            }
        }

        public void Deserialize(byte[] bytes)
        {
            using (var reader = new BinaryReader(new MemoryStream(bytes)))
            {
                Deserializing = true;
                // The first value equals the record length Serialize writes and is not used here.
                reader.ReadInt16();
                MaxLinesInCommandCombo = reader.ReadInt16();
                ChoiceFilterFlagsInt = reader.ReadInt16();
                Deserializing = false;
            }
        }

        public byte[] Serialize()
        {
            var result = new List<byte>();
            result.AddRange(BitConverter.GetBytes((short) 68));
            result.AddRange(BitConverter.GetBytes((short) MaxLinesInCommandCombo));
            result.AddRange(BitConverter.GetBytes(ChoiceFilterFlagsInt));
            result.AddRange(new byte[62]);
            return result.ToArray();
        }
    }
}
