/*
 * Keeps an editable list of field mapping rows for an open-access screen and stores it as XML in
 * the screen info's FieldMappingsXml. The constructor parses that XML into FieldMappingViewModel
 * rows. Removing a row, editing a row, or closing or removing a property-grid link writes the XML
 * back through SerializeMappings. The property grid's events create a Mapped row for a property,
 * fill its MapTo path as "instance.property", delete it, or relink rows when the grid shows
 * another instance. Each row checks its name through ValidateFieldName against the other rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using ixrinia.Designer;
using ixrinia.Fields;
using ixrinia.OpenAccess;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Recognition;
using ixrinia.Resources;
using Field = ixrinia.ApplicationContext.Field;

namespace ixrinia.IDE
{
	public class DDSMappingsViewModel : TabViewModel
	{

		#region Member data

		private FieldMappingViewModel m_SelectedMapping;
		/// <summary>
		/// Created lazily by the Mappings getter. Code that uses this field directly relies on the
		/// constructor having touched Mappings first.
		/// </summary>
		private ObservableCollection<FieldMappingViewModel> m_MappingViewModels;
		private bool m_HasErrors;

		#region Properties

		private OpenAccessScreenInfo OpenAccessScreenInfo; // a field: the struct's setters are called on it

		#region Commands

		public DelegateCommand AddMappingCommand { get; private set; }
		public DelegateCommand RemoveMappingCommand { get; private set; }
		public DelegateCommand ToggleMappingTypeCommand { get; private set; }

		#endregion

		#endregion

		#endregion

		#region Construction

		public DDSMappingsViewModel(OpenAccessScreenInfo openAccessScreenInfo, PropertyGridViewModel propertyGrid)
		{
			OpenAccessScreenInfo = openAccessScreenInfo;

			if (propertyGrid != null)
			{
				propertyGrid.PropertyChanged += OnPropertyGridPropertyChanged;
				propertyGrid.LinkedPropertyOpening += OnPropertyGridLinkedPropertyOpening;
				propertyGrid.LinkedPropertyClosed += OnPropertyGridLinkedPropertyClosed;
				propertyGrid.LinkedPropertyRemoved += OnPropertyGridLinkedPropertyRemoved;
			}
			// Subscribing before deserializing means rows loaded from XML are hooked too. Reading
			// Mappings here also creates the backing collection.
			Mappings.CollectionChanged += OnMappingsCollectionChanged;

			DeserializeMappings(OpenAccessScreenInfo.FieldMappingsXml);

			AddMappingCommand = new DelegateCommand(p => AddMapping(), p => CanAddMapping);
			RemoveMappingCommand = new DelegateCommand(p => RemoveMapping(), p => CanRemoveMapping);
			ToggleMappingTypeCommand = new DelegateCommand(p => ToggleMappingType(), p => CanToggleMappingType);
		}

		public override string Header
		{
			get { return UIStrings.GenerateTab; }
		}

		public override string ImagePath
		{
			get { return @"{lookBuildImage}"; }
		}

		public bool HasErrors
		{
			get { return m_HasErrors; }
			set { SetProperty(ref m_HasErrors, value); }
		}

		#endregion

		#region Command methods

		private bool CanAddMapping => true;

		private void AddMapping()
		{
			// A new row starts as Constant, datatype "A", length 10, with empty name, target and
			// default. Adding it does not rewrite the XML; that happens on the first edit of a
			// row.
			var model = new FieldMapping(null, FieldMappingType.Constant, "A", 10, string.Empty, string.Empty, string.Empty);
			var viewModel = new FieldMappingViewModel(model, ValidateFieldName);
			m_MappingViewModels.Add(viewModel);

			Select(viewModel);
		}

		private bool CanRemoveMapping => m_SelectedMapping != null;

		private void RemoveMapping()
		{
			int index = -1;

			if (m_SelectedMapping != null)
			{
				// The index is taken before removal so the row that moves into that slot becomes
				// the new selection.
				index = m_MappingViewModels.IndexOf(m_SelectedMapping);
				m_MappingViewModels.Remove(m_SelectedMapping);
			}
			OpenAccessScreenInfo.FieldMappingsXml = SerializeMappings();

			// Clamp after removing the last row. With 3 rows, removing index 2 leaves Count 2, so
			// index becomes 1. Removing the only row gives -1, which selects nothing.
			if (index >= m_MappingViewModels.Count)
			{
				index = m_MappingViewModels.Count - 1;
			}
			Select(index >= 0 ? m_MappingViewModels[index] : null);
		}

		private bool CanToggleMappingType => SelectedMapping != null;

		private void ToggleMappingType()
		{
			// Cycles Constant → Mapped → Ignore → Constant. Any other value restarts at Constant.
			switch (SelectedMapping.Type)
			{
				case FieldMappingType.Constant:
					SelectedMapping.Type = FieldMappingType.Mapped;
					break;
				case FieldMappingType.Mapped:
					SelectedMapping.Type = FieldMappingType.Ignore;
					break;
				default:
					SelectedMapping.Type = FieldMappingType.Constant;
					break;
			}
		}

		public FieldMappingViewModel SelectedMapping
		{
			get { return m_SelectedMapping; }
			set { SetProperty(ref m_SelectedMapping, value); }
		}

		#endregion

		#region Properties

		public ObservableCollection<FieldMappingViewModel> Mappings
		{
			get { return m_MappingViewModels ?? (m_MappingViewModels = new ObservableCollection<FieldMappingViewModel>()); }
		}

		#endregion

		#region Methods

		private string SerializeMappings()
		{
			// Produces <Mappings> holding one <Mapping> element per row. The type is written as
			// the enum name, which Enum.Parse in DeserializeMappings reads back.
			var root = new XElement("Mappings");
			foreach (var mapping in Mappings)
			{
				root.Add(new XElement("Mapping",
					new XAttribute("field", mapping.FieldName),
					new XAttribute("type", mapping.Type),
					new XAttribute("datatype", mapping.DataTypeDdsCode),
					new XAttribute("length", mapping.Length),
					new XAttribute("decimals", mapping.Decimals),
					new XAttribute("mapto", mapping.MapTo),
					new XAttribute("default", mapping.DefaultValue)
				));
			}
			return root.ToString();
		}

		private void DeserializeMappings(string xml)
		{
			// Cleared before the empty check, so null or empty XML leaves no rows.
			Mappings.Clear();

			if (string.IsNullOrEmpty(xml))
			{
				return;
			}
			try
			{
				var root = XElement.Parse(xml);
				foreach (XElement element in root.Elements("Mapping"))
				{
					var type = "A";
					if (element.Attribute("datatype") != null)
					{
						type = (string) element.Attribute("datatype");
					}
					// A missing type, length, field, mapto or default attribute, or a bad value,
					// throws. The catch below then keeps only the rows parsed so far. "datatype"
					// falls back to "A" and "decimals" to 0.
					var model = new FieldMapping(null, (FieldMappingType) Enum.Parse(typeof(FieldMappingType), (string) element.Attribute("type")), type, int.Parse((string) element.Attribute("length")), (string) element.Attribute("field"), (string) element.Attribute("mapto"), (string) element.Attribute("default")) { Decimals = (int?) element.Attribute("decimals") ?? 0 };
					var mapping = new FieldMappingViewModel(model, ValidateFieldName);
					// Each row is checked while only earlier rows are in Mappings. If two loaded
					// rows share a name, only the later one is flagged.
					mapping.Validate();
					Mappings.Add(mapping);
				}
			}
			catch (Exception) { }
		}

		private void OnMappingsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Add and Remove hook and unhook each row's PropertyChanged, so edits to rows in the
			// list reach OnMappingPropertyChanged.
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (FieldMappingViewModel mappingViewModel in e.NewItems)
					{
						mappingViewModel.PropertyChanged += OnMappingPropertyChanged;
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach (FieldMappingViewModel mappingViewModel in e.OldItems)
					{
						mappingViewModel.PropertyChanged -= OnMappingPropertyChanged;
					}
					break;
			}
		}

		private void OnMappingPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Error and Status changes do not raise Mappings as changed, but every row change
			// still rewrites the XML.
			if (e.PropertyName != "Error" && e.PropertyName != "Status")
			{
				OnPropertyChanged("Mappings");
			}
			OpenAccessScreenInfo.FieldMappingsXml = SerializeMappings();
		}

		public bool Validate()
		{
			bool valid = true;

			// There is no early exit, so every row runs its own Validate and updates its own error
			// state before HasErrors is set.
			foreach (FieldMappingViewModel mapping in Mappings)
			{
				if (!mapping.Validate())
				{
					valid = false;
				}
			}
			HasErrors = !valid;

			return valid;
		}

		private bool ValidateFieldName(FieldMapping fieldMapping)
		{
			// The row being checked is excluded by model reference, and rows with empty names are
			// ignored. An empty name therefore never conflicts, while two rows named "CUST" fail
			// each other.
			return Mappings
				.Where(mapping => mapping.Model != fieldMapping && !string.IsNullOrEmpty(mapping.FieldName))
				.All(mapping => mapping.FieldName != fieldMapping.FieldName);
		}

		private void Select(FieldMappingViewModel mapping)
		{
			// Moves IsFocused from the old selection to the new one, so only the selected row
			// reports focus.
			if (SelectedMapping != null)
			{
				SelectedMapping.IsFocused = false;
			}
			SelectedMapping = mapping;
			if (SelectedMapping != null)
			{
				SelectedMapping.IsFocused = true;
			}
		}

		private void OnPropertyGridPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "PropertyCollection")
			{
				// A new property collection means new property items, so existing rows must be
				// reattached to them.
				LocateAllLinkedProperties(sender as PropertyGridViewModel);
			}
		}

		private void OnPropertyGridLinkedPropertyOpening(object sender, PropertyGridViewModel.LinkedPropertyEventArgs e)
		{
			var linkableItem = e.Item;
			// Does nothing for a missing item or one that is already linked, so reopening a link
			// does not add a duplicate row.
			if (linkableItem == null || linkableItem.LinkedProperty != null)
				return;
			var model = new FieldMapping(null, FieldMappingType.Mapped, "A", 0, "", "", "");
			var linkedProperty = new FieldMappingViewModel(model, ValidateFieldName)
			{
				PropertyName = linkableItem.DisplayName
			};
			// Only the first selected object decides the name and length. A non-Field object gets
			// a row with an empty name and length 0.
			var instance = linkableItem.Objects[0];
			if (instance is Field)
			{
				var field = instance as Field;
				if (string.IsNullOrEmpty(field.Name))
				{
					// The field itself has no name and can't be linked to an object name, so give it a name.
					var names = field.Screen.Fields.Select(f => f.Name);
					field.Name = UniqueNameGenerator.NextUniqueControlName(names, field.Type.ToString());
				}
				// The suggestion is the display name cut to 10 characters and upper-cased, for
				// example "Text" gives "TEXT".
				var maxLength = Math.Min(linkableItem.DisplayName.Length, 10);
				var suggestedFieldName = linkableItem.DisplayName.Substring(0, maxLength).ToUpper();
				linkedProperty.FieldName = FindUniqueFieldName(suggestedFieldName);
				// The field's host length wins. Only when it is 0 is a length derived from the
				// property type.
				linkedProperty.Length = field.HostLength;
				if (linkedProperty.Length == 0)
				{
					if (linkableItem.PropertyType.IsEnum)
					{
						var maxSize = 1;
						var items = EnumHelper<string>.GetNames(linkableItem.PropertyType);
						foreach (var item in items)
						{
							maxSize = Math.Max(maxSize, item.Length);
						}
						maxSize += 2;
						// Round up to the next multiple of 10.
						maxSize = ((maxSize + 10) / 10) * 10;
						linkedProperty.DataTypeFormat = Format.DisplayText;
						linkedProperty.Length = maxSize;
					}
					else if (linkableItem.PropertyType == typeof(bool))
					{
						linkedProperty.DataTypeFormat = Format.DisplayText;
						linkedProperty.Length = 1;
					}
					else if (linkableItem.PropertyType == typeof(int))
					{
						linkedProperty.DataTypeFormat = Format.NumericField;
						linkedProperty.Length = 10;
					}
					else
					{
						linkedProperty.DataTypeFormat = Format.DisplayText;
						linkedProperty.Length = 100;
					}
				}
			}
			// Adding the row hooks its changes, but the XML is not rewritten until the link is
			// closed or the row is edited.
			m_MappingViewModels.Add(linkedProperty);
			linkableItem.LinkedProperty = linkedProperty;
		}

		private void OnPropertyGridLinkedPropertyClosed(object sender, PropertyGridViewModel.LinkedPropertyEventArgs e)
		{
			var linkableItem = e.Item;
			var instance = linkableItem.Objects[0];
			var linkedProperty = linkableItem.LinkedProperty as FieldMappingViewModel;
			if (linkedProperty == null)
				return;

			var instanceName = string.Empty;
			var field = instance as IField;
			if (field != null)
			{
				instanceName = field.Name;
			}

			if (instance is IFunctionKeyField)
			{
				// Function keys get the full form path as a prefix. Other objects get
				// "name.property", for example "Button1.Text". An object without IField gives
				// ".Text".
				linkedProperty.MapTo = "App.ActiveForm.FunctionKeys." + instanceName + "." + linkedProperty.PropertyName;
			}
			else
			{
				linkedProperty.MapTo = instanceName + "." + linkedProperty.PropertyName;
			}
			OpenAccessScreenInfo.FieldMappingsXml = SerializeMappings();
		}

		private void OnPropertyGridLinkedPropertyRemoved(object sender, PropertyGridViewModel.LinkedPropertyEventArgs e)
		{
			var linkableItem = e.Item;
			var linkedProperty = linkableItem.LinkedProperty as FieldMappingViewModel;
			if (linkedProperty == null)
				return;

			// Removing through Mappings unhooks the row via the collection handler before the XML
			// is rewritten.
			Mappings.Remove(linkedProperty);
			linkableItem.LinkedProperty = null;
			OpenAccessScreenInfo.FieldMappingsXml = SerializeMappings();
		}

		private void LocateAllLinkedProperties(PropertyGridViewModel propertyGrid)
		{
			if (propertyGrid.Instance == null)
				return;

			string instanceName = null;

			var field = propertyGrid.Instance as IField;
			if (field != null)
			{
				instanceName = field.Name;
			}
			// Rows can only be matched by object name, so an unnamed or non-IField instance
			// relinks nothing.
			if (string.IsNullOrEmpty(instanceName))
				return;

			foreach (var linkedProperty in m_MappingViewModels)
			{
				var mapping = linkedProperty.Model;
				int pos = mapping.MapTo.IndexOf('.');
				// MapTo needs a dot that is not its last character. The text before the first dot
				// must equal the instance name, and the rest is compared with each property's
				// display name.
				if (pos >= 0 && pos < mapping.MapTo.Length - 1)
				{
					var objectName = mapping.MapTo.Substring(0, pos);
					if (string.IsNullOrEmpty(objectName) || instanceName != objectName)
						continue;

					var propertyName = mapping.MapTo.Substring(pos + 1);
					foreach (var propertyItem in propertyGrid.PropertyCollection.Properties)
					{
						if (propertyItem.DisplayName == propertyName)
						{
							propertyItem.LinkedProperty = linkedProperty;
							linkedProperty.PropertyName = propertyItem.DisplayName;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Tries the suggested name first, then strips trailing digits and appends 2, 3 and so on
		/// until no row uses the name. For example, "NAME1" taken gives "NAME2", and a taken
		/// 10-character "CUSTOMERNO" becomes "CUSTOMERN2". The shortened base is kept for later
		/// suffixes.
		/// </summary>
		private string FindUniqueFieldName(string fieldName)
		{
			// See if there's a numeric sequence at the end, in which case we strip it off and add it back on as needed
			// to generate a unique name.
			var simpleFieldName = fieldName;
			var fieldNameToTest = simpleFieldName;
			bool uniqueName = false;
			while (simpleFieldName.Length > 0 && char.IsDigit(simpleFieldName[simpleFieldName.Length - 1]))
			{
				simpleFieldName = simpleFieldName.Substring(0, simpleFieldName.Length - 1);
			}
			var suffix = 2;
			while (!uniqueName)
			{
				uniqueName = true;
				foreach (var linked in m_MappingViewModels)
				{
					if (fieldNameToTest == linked.FieldName)
					{
						uniqueName = false;
						var newSuffix = suffix.ToString();
						if (simpleFieldName.Length + newSuffix.Length > 10)
						{
							// In Devtime, must be unique after truncation.
							simpleFieldName = simpleFieldName.Substring(0, 10 - newSuffix.Length);
						}
						fieldNameToTest = simpleFieldName + newSuffix;
						break;
					}
				}
				++suffix;
			}
			return fieldNameToTest;
		}

		#endregion
	}
}
