/*
 * Wraps a FieldMapping for editing: each setter writes straight through to the mapping and raises
 * change notifications only when the value differs. The data type is kept in three linked forms:
 * the one-letter code stored on the mapping, an index into a shared list of format/label/code
 * triples, and the Format value. Setting any of the three goes through DataTypeIndex and
 * DataTypeDdsCode, so the other two stay in step. Validate rebuilds the error dictionary from
 * scratch, using the injected predicate for the duplicate check. It then raises ValidationOccurred
 * and refreshes Error and Status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using ixrinia.Fields;
using ixrinia.OpenAccess;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.Designer
{
	public class FieldMappingViewModel : ObservableObject, IDataValidator
	{
		private readonly FieldMapping m_Mapping;
		private readonly Dictionary<string, string> m_Errors = new Dictionary<string, string>();
		/// <summary>
		/// Called by Validate with the model only when the field name is non-empty; false records a
		/// duplicate-mapping error. The one-argument constructor supplies a predicate that accepts
		/// every mapping.
		/// </summary>
		private readonly Predicate<FieldMapping> m_ValidateNameFunc;

		private bool m_IsFocused;
		private int m_DataTypeIndex;

		/// <summary>
		/// Shared by all instances and built on first read of DataTypes. The list order defines
		/// what each DataTypeIndex value means, so reordering entries changes which index maps to
		/// which code.
		/// </summary>
		private static List<Tuple<Format, string, string>> s_DataTypes;
		private static List<FieldMappingType> s_Types;

		#region Constructor

		public FieldMappingViewModel(FieldMapping mapping) : this(mapping, fieldMapping => true)
		{
		}

		public FieldMappingViewModel(FieldMapping mapping, Predicate<FieldMapping> validateNameFunc)
		{
			m_Mapping = mapping;
			m_ValidateNameFunc = validateNameFunc;
			// Going through the property setter rather than the field is what initialises
			// m_DataTypeIndex from the stored code. The value equals the mapping's own, so no
			// DataTypeDdsCode notification fires. A code matching no entry leaves the index at 0,
			// the Alphanumeric entry.
			DataTypeDdsCode = mapping.DataType;
		}

		#endregion

		#region Public Properties

		public FieldMapping Model
		{
			get { return m_Mapping; }
		}

		public List<Tuple<Format, string, string>> DataTypes
		{
			get
			{
				if (s_DataTypes == null)
				{
					s_DataTypes = new List<Tuple<Format, string, string>>();
					s_DataTypes.Add(new Tuple<Format, string, string>(Format.FormatAlphaShift, "Alphanumeric", "A"));
					s_DataTypes.Add(new Tuple<Format, string, string>(Format.AlphabeticOnly, "Alphabetic Only", "X"));
					s_DataTypes.Add(new Tuple<Format, string, string>(Format.NumericShift, "Numeric Shift", "N"));
					s_DataTypes.Add(new Tuple<Format, string, string>(Format.NumericOnly, "Numeric Only", "Y"));
					s_DataTypes.Add(new Tuple<Format, string, string>(Format.Katakana, "Katakana", "W"));
					s_DataTypes.Add(new Tuple<Format, string, string>(Format.DigitsOnly, "Digits Only", "D"));
					s_DataTypes.Add(new Tuple<Format, string, string>(Format.MagneticStripe, "Magnetic Stripe", "?"));
					s_DataTypes.Add(new Tuple<Format, string, string>(Format.SignedNumeric, "Signed Numeric", "S"));
					s_DataTypes.Add(new Tuple<Format, string, string>(Format.DbcsOnly, "DBCS Only", "J"));
					s_DataTypes.Add(new Tuple<Format, string, string>(Format.DbcsOpen, "DBCS Open", "O"));
					s_DataTypes.Add(new Tuple<Format, string, string>(Format.DbcsEither, "DBCS Either", "E"));
					s_DataTypes.Add(new Tuple<Format, string, string>(Format.DbcsGraphic, "DBCS Graphic", "G"));
					s_DataTypes.Add(new Tuple<Format, string, string>(Format.Date, "Date", "L"));
					s_DataTypes.Add(new Tuple<Format, string, string>(Format.Time, "Time", "T"));
				}
				return s_DataTypes;
			}
		}
		public string DataTypeDdsCode
		{
			get { return m_Mapping.DataType; }
			set
			{
				if (value != m_Mapping.DataType)
				{
					m_Mapping.DataType = value;
					OnPropertyChanged("DataTypeDdsCode");
				}

				// Runs even when the code is unchanged so the index is kept in step. Trace:
				// setting "S" finds index 7 and sets DataTypeIndex to 7, which calls back here
				// with "S". The code now matches and the index is already 7, so the calls stop. A
				// code not in the list leaves the index as it was.
				for (int index = 0; index < DataTypes.Count; index++)
				{
					if (value == DataTypes[index].Item3)
					{
						DataTypeIndex = index;
						break;
					}
				}
			}
		}

		public int DataTypeIndex
		{
			get { return m_DataTypeIndex; }
			set
			{
				if (value != m_DataTypeIndex)
				{
					m_DataTypeIndex = value;
					// An index outside the list is stored but leaves the code unchanged.
					if (value >= 0 && value < DataTypes.Count)
					{
						DataTypeDdsCode = DataTypes[value].Item3;
					}
					OnPropertyChanged("DataTypeIndex");
					// DataTypeFormat and DecimalsVisibility are derived from the index, so they
					// are announced here rather than in the code setter.
					OnPropertyChanged("DataTypeFormat");
					OnPropertyChanged("DecimalsVisibility");
				}
			}
		}

		public Format DataTypeFormat
		{
			get { return DataTypes[m_DataTypeIndex].Item1; }
			set
			{
				for (int index = 0; index < DataTypes.Count; index++)
				{
					if (value == DataTypes[index].Item1)
					{
						DataTypeIndex = index;
						break;
					}
				}
			}
		}

		public int Decimals
		{
			get { return m_Mapping.Decimals; }
			set
			{
				if (value != m_Mapping.Decimals)
				{
					m_Mapping.Decimals = value;
					OnPropertyChanged("Decimals");
				}
			}
		}

		public Visibility DecimalsVisibility
		{
			// Decimals are shown only for the Signed Numeric format.
			get { return DataTypeFormat != Format.SignedNumeric ? Visibility.Collapsed : Visibility.Visible; }
		}

		public string DefaultValue
		{
			get { return m_Mapping.DefaultValue; }
			set
			{
				if (value != m_Mapping.DefaultValue)
				{
					m_Mapping.DefaultValue = value;
					OnPropertyChanged("DefaultValue");
				}
			}
		}

		public string FieldName
		{
			get { return m_Mapping.FieldName; }
			set
			{
				if (value != m_Mapping.FieldName)
				{
					// The comparison uses the untrimmed value, so " NAME" against a stored "NAME"
					// still writes and notifies, although the stored text is identical.
					m_Mapping.FieldName = value.Trim();
					OnPropertyChanged("FieldName");
				}
			}
		}

		public int Length
		{
			get { return m_Mapping.Length; }
			set
			{
				if (value != m_Mapping.Length)
				{
					m_Mapping.Length = value;
					OnPropertyChanged("Length");
				}
			}
		}

		public string MapTo
		{
			get { return m_Mapping.MapTo; }
			set
			{
				if (value != m_Mapping.MapTo)
				{
					m_Mapping.MapTo = value.Trim();
					OnPropertyChanged("MapTo");
				}
			}
		}

		public string PropertyName { get; set; }

		public string Title
		{
			get { return string.Format(UIStrings.LinkProperty, PropertyName); }
		}

		public FieldMappingType Type
		{
			get { return m_Mapping.Type; }
			set
			{
				if (value != m_Mapping.Type)
				{
					m_Mapping.Type = value;
					OnPropertyChanged("Type");
					OnPropertyChanged("TypeImage");
				}
			}
		}

		public ImageSource TypeImage
		{
			get
			{
				switch (m_Mapping.Type)
				{
					case FieldMappingType.Input:
						return ResourceHelper.LoadImage("lookArrowLeftImage", "lookUnknownImage");
					case FieldMappingType.Output:
						return ResourceHelper.LoadImage("lookArrowRightImage", "lookUnknownImage");
				}
				return ResourceHelper.LoadImage("lookArrowBothImage", "lookUnknownImage");
			}
		}

		public List<FieldMappingType> Types
		{
			// Built once and shared, with Both listed first.
			get { return s_Types ?? (s_Types = new List<FieldMappingType> {FieldMappingType.Both, FieldMappingType.Input, FieldMappingType.Output}); }
		}

		#endregion

		#region IDataError Members

		public virtual string Error
		{
			get
			{
				if (m_Errors.Count > 0)
				{
					StringBuilder errorMessages = new StringBuilder();

					// Every message except the last is followed by a line break, so the result has
					// no trailing newline; two errors give "* a", a newline, then "* b".
					foreach (var error in m_Errors.Take(m_Errors.Count - 1))
					{
						errorMessages.AppendLine("* " + error.Value);
					}
					errorMessages.Append("* " + m_Errors.Last().Value);

					return errorMessages.ToString();
				}

				return string.Empty;
			}
		}

		public ImageSource Status
		{
			// Returns null when there are no errors, so no icon is shown.
			get { return Errors.Count > 0 ? ResourceHelper.LoadImage("lookErrorImage", "lookUnknownImage") : null; }
		}

		#endregion

		#region IDataValidator Members

		public bool IsFocused
		{
			get { return m_IsFocused; }
			set { SetProperty(ref m_IsFocused, value, "IsFocused"); }
		}

		public IDictionary<string, string> Errors
		{
			get { return m_Errors; }
		}

		#endregion

		#region Public Methods

		public bool Validate()
		{
			// Cleared first so that errors from an earlier run don't survive a now-valid edit.
			m_Errors.Clear();

			if (string.IsNullOrEmpty(FieldName))
			{
				// An empty name is accepted only for an Output mapping of length 10 with no MapTo;
				// any other empty name is an error.
				if (!(Type == FieldMappingType.Output && Length == 10 && string.IsNullOrEmpty(MapTo)))
				{
					m_Errors["FieldName"] = "Field name is required";
				}
			}
			else if (!m_ValidateNameFunc(Model))
			{
				m_Errors["FieldName"] = "Only one mapping per field allowed";
			}


			string message;
			// Every FieldName check writes the same key, so a later failing check overwrites an
			// earlier message. Only the last failing one is kept, with the reserved-name check
			// winning over all.
			if (!DdsUtilities.ValidateDdsName(FieldName, out message))
			{
				m_Errors["FieldName"] = message;
			}

			if (FieldName == "SFLOPT_")
			{
				m_Errors["FieldName"] = "Reserved field name";
			}

			if (Length <= 0)
			{
				m_Errors["Length"] = "Length must be greater than zero";
			}

			if (!string.IsNullOrEmpty(FieldName) && string.IsNullOrEmpty(MapTo))
			{
				m_Errors["MapTo"] = "Control property is required";
			}

			// For example, a default of "ABCDE" with Length 4 is rejected.
			if (DefaultValue.Length > Length)
			{
				m_Errors["DefaultValue"] = "Default value exceeds field length";
			}

			OnValidationOccurred();
			OnPropertyChanged("Error");
			OnPropertyChanged("Status");

			// True only when no check recorded an error.
			return m_Errors.Count <= 0;
		}

		#endregion

		#region Public Events

		public event EventHandler<ValidationArgs> ValidationOccurred;

		/// <summary>
		/// Subscribers receive the Errors dictionary after every check has run and before Error and
		/// Status are refreshed.
		/// </summary>
		protected void OnValidationOccurred()
		{
			if (ValidationOccurred != null)
			{
				ValidationOccurred(this, new ValidationArgs(Errors));
			}
		}

		#endregion
	}
}
