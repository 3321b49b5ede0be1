/*
 * Host database browser for the designer. It restores the last connection, library and file from
 * DesignerSettings on construction and saves each later change back at once through the Updated
 * overrides. The two Create methods turn a record format field into designer content. One adds an
 * optional label plus a sized input control at the creation rectangle; the other adds a data grid
 * column. Both tag the result with a reference naming the field's format, library and file. The
 * expander title and visibility properties follow library and file changes and query errors.
 */
using System;
using System.Linq;
using System.Windows;
using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.OpenAccess;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
	public class HostDatabaseExplorerViewModel : HostDatabaseViewModel
	{
		private bool m_IsDatabaseDetailsVisible;

		#region Constructor

		public HostDatabaseExplorerViewModel(DesignerViewModel designer, IDisplaySettings displaySettings, IDispatcher dispatcher) : base(dispatcher)
		{
			Designer = designer;
			m_DisplaySettings = displaySettings;
			// A connection is restored only if a name was saved and an existing connection has
			// exactly that name; otherwise the base default stays.
			if(!string.IsNullOrWhiteSpace(DesignerSettings.HostConnection))
			{
				if (Connections != null)
				{
					var connection = Connections.FirstOrDefault(c => c.Name == DesignerSettings.HostConnection);
					if (connection != null)
					{
						InternalConnection = connection;
					}
				}
			}
			InternalHostLibrary = DesignerSettings.HostLibrary;
			InternalHostFile = DesignerSettings.HostFile;
			Validate();
		}

		private DesignerSettings DesignerSettings => DesignerSettings.Current;

		#endregion

		#region Public Properties

		public DesignerViewModel Designer { get; internal set; }
		public override string HostLibrary
		{
			get { return base.HostLibrary; }
			set
			{
				// Comparing first means ExpanderTitle is announced only on a real change.
				if (value != HostLibrary)
				{
					base.HostLibrary = value;
					OnPropertyChanged("ExpanderTitle");
				}
			}
		}
		public override string HostFile
		{
			get { return base.HostFile; }
			set
			{
				if (value != HostFile)
				{
					base.HostFile = value;
					OnPropertyChanged("ExpanderTitle");
				}
			}
		}
		public bool IsDatabaseDetailsVisible
		{
			// Details are forced visible while a query error is present, whatever the stored flag
			// says.
			get { return m_IsDatabaseDetailsVisible || IsQueryError; }
			set
			{
				if (value != m_IsDatabaseDetailsVisible)
				{
					m_IsDatabaseDetailsVisible = value;
					OnPropertyChanged("IsDatabaseDetailsVisible");
					OnPropertyChanged("ExpanderTitle");
					OnPropertyChanged("SeparatorVisibility");
				}
			}
		}
		public string ExpanderTitle
		{
			get
			{
				// With details hidden, library "LIB1" and file "FILE1" give the title
				// "LIB1\FILE1"; if either is empty, the generic prompt is shown.
				return IsDatabaseDetailsVisible || string.IsNullOrEmpty(HostLibrary) || string.IsNullOrEmpty(HostFile)
					? UIStrings.SelectDatabase
					: HostLibrary + "\\" + HostFile;
			}
		}
		public Visibility SeparatorVisibility { get { return IsDatabaseDetailsVisible ? Visibility.Visible : Visibility.Collapsed; } }

		#endregion

		#region Public Methods

		public void CreateOpenAccessControl(RecordFormatFieldViewModel recordFormatField)
		{
			Point position = Designer.ControlCreationRectangle.TopLeft;

			int ccsid;
			// A failed parse leaves 0. A corrected value of 0, or one that is not an ECP code,
			// falls back to the screen's CCSID. CCSID is later set on the created fields only when
			// it differs from the screen's.
			int.TryParse(recordFormatField.CCSID, out ccsid);
			ccsid = CodePage.GetCorrectedECP(ccsid);
			if (ccsid == 0 || !CodePage.IsECP(ccsid))
			{
				ccsid = Designer.Screen.CCSID;
			}

			var screen = Designer.Screen;

			//	Create a label if we have a field label
			var label = recordFormatField.Label;
			if (!string.IsNullOrEmpty(label))
			{
				var charWidth = m_DisplaySettings.CurrentDisplayScheme[DisplayCategory.UNKNOWNSTATIC].CreateFont(screen.ScreenLayout.MaintainAspectRatio).Item1.Info.CharUpperCaseWidth;
				// Full-width characters count twice. For example, two ASCII letters plus one
				// full-width character count as 4; with 2 padding this makes the label 6 character
				// widths wide and 18 high.
				var fullHalfCharCount = label.Length + label.Count(ch => DBCS.IsFullWidthCharacter(ccsid, ch));
				Designer.ControlCreationRectangle = new Rect(position, new Size((fullHalfCharCount + 2) * charWidth, 18d));

				var labelField = (ILabelField)(Designer.AddControl(Designer.ControlCreationParent, ControlType.Label).Field);
				if (ccsid != Designer.Screen.CCSID)
				{
					labelField.SetProperty("CCSID", ccsid);
				}
				labelField.Caption = label;
				// The input control starts one unit to the right of the label's right edge.
				position.X = Designer.ControlCreationRectangle.Right + 1;
			}

			//	Create the input control
			//	We use the font char width to determine how wide to make the control, using the extra 1 to create a little extra space to bracket the text better
			var controlCharWidth = m_DisplaySettings.CurrentDisplayScheme[DisplayCategory.UNKNOWNUNPROTECTED].CreateFont(screen.ScreenLayout.MaintainAspectRatio).Item1.Info.CharUpperCaseWidth;
			// For example, a field length of 10 with a character width of 8 gives a width of 88.
			Designer.ControlCreationRectangle = new Rect(position, new Size((recordFormatField.Length + 1) * controlCharWidth, 18d));

			var field = (Field)(Designer.AddControl(Designer.ControlCreationParent, recordFormatField.ControlType, true).Field);
			field.Name = DdsUtilities.CreateValidNameFromDdsName(recordFormatField.Name);
			// Properties are set only when the created control type supports them.
			if (field.HasProperty("MaxLength"))
			{
				field.SetProperty("MaxLength", recordFormatField.Length);
			}

			if (ccsid != Designer.Screen.CCSID && field.HasProperty("CCSID"))
			{
				field.SetProperty("CCSID", ccsid);
			}

			var format = ixrinia.Fields.Format.FormatAlphaShift;
			// Unrecognised codes keep Alphanumeric; the letters match the codes in
			// FieldMappingViewModel's data type list.
			switch (recordFormatField.Definition.DataType)
			{
				case "X":
					format = ixrinia.Fields.Format.AlphabeticOnly;
					break;
				case "A":
					format = ixrinia.Fields.Format.FormatAlphaShift;
					break;
				case "D":
					format = ixrinia.Fields.Format.DigitsOnly;
					break;
				case "W":
					format = ixrinia.Fields.Format.Katakana;
					break;
				case "?":
					format = ixrinia.Fields.Format.MagneticStripe;
					break;
				case "Y":
					format = ixrinia.Fields.Format.NumericOnly;
					break;
				case "N":
					format = ixrinia.Fields.Format.NumericShift;
					break;
				case "S":
					format = ixrinia.Fields.Format.SignedNumeric;
					break;
				case "J":
					format = ixrinia.Fields.Format.DbcsOnly;
					break;
				case "E":
					format = ixrinia.Fields.Format.DbcsEither;
					break;
				case "O":
					format = ixrinia.Fields.Format.DbcsOpen;
					break;
				case "G":
					format = ixrinia.Fields.Format.DbcsGraphic;
					break;
				case "L":
					format = ixrinia.Fields.Format.Date;
					break;
				case "T":
					format = ixrinia.Fields.Format.Time;
					break;
			}
			if (field.HasProperty("Format"))
			{
				field.SetProperty("Format", format);
			}

			// Produces "FORMAT/FIELD LIBRARY/FILE", for example "REC1/CUSTNO LIB1/FILE1".
			field.OA.ReferenceField = recordFormatField.Definition.RecordFormat.Name + "/" + recordFormatField.Definition.Name + " " + recordFormatField.Definition.RecordFormat.Library + "/" + recordFormatField.Definition.RecordFormat.File;
		}

		public void CreateOpenAccessDataGridColumn(DataGridViewModel grid, RecordFormatFieldViewModel recordFormatField)
		{
			var dataGridColumnDesigner = (DataGridControlDesigner) (Designer.GetControlDesigner(grid));
			var dataGridColumn = (DataGridColumn)dataGridColumnDesigner.AddColumn(grid).Model;

			var name = DdsUtilities.CreateValidNameFromDdsName(recordFormatField.Name);
			// The name is made unique against the grid's existing column names.
			dataGridColumn.Name = UniqueNameGenerator.NextUniqueStrictName(grid.Columns.Select(c => c.Model.Name), name);
			dataGridColumn.DesignerText = recordFormatField.Label;
			dataGridColumn.Length = recordFormatField.Length;
			int ccsid;
			int.TryParse(recordFormatField.CCSID, out ccsid);
			ccsid = CodePage.GetCorrectedECP(ccsid);
			if (ccsid == 0 || !CodePage.IsECP(ccsid))
			{
				ccsid = Designer.Screen.CCSID;
			}
			// Column width in characters comes from the label, counting full-width characters
			// twice, not from the field length.
			var fullHalfCharCount = recordFormatField.Label.Length + recordFormatField.Label.Count(ch => DBCS.IsFullWidthCharacter(ccsid, ch));
			dataGridColumn.WidthChars = fullHalfCharCount;
			dataGridColumn.Type = DataGridCellType.InputText;
			dataGridColumn.ReferenceField = recordFormatField.Definition.RecordFormat.Name + "/" + recordFormatField.Definition.Name + " " + recordFormatField.Definition.RecordFormat.Library + "/" + recordFormatField.Definition.RecordFormat.File;
		}
		#endregion

		#region HostDatabaseViewModel Overrides

		/// <summary>
		/// Each of these overrides saves the settings immediately, so the last choice is what the
		/// constructor restores next time.
		/// </summary>
		protected override void HostLibraryUpdated(string value)
		{
			DesignerSettings.HostLibrary = value;
			DesignerSettings.Save();
		}

		protected override void HostFileUpdated(string value)
		{
			DesignerSettings.HostFile = value;
			DesignerSettings.Save();
		}

		protected override void HostConnectionUpdated(Connection connction)
		{
			DesignerSettings.HostConnection = connction.Name;
			DesignerSettings.Save();
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			// IsDatabaseDetailsVisible depends on IsQueryError, so a change to the error state is
			// re-announced as a visibility change.
			if (propertyName == "IsQueryError")
			{
				OnPropertyChanged("IsDatabaseDetailsVisible");
			}
		}

		#endregion

		/// <summary>
		/// Supplies the display scheme whose fonts give the character widths used to size created
		/// controls.
		/// </summary>
		private readonly IDisplaySettings m_DisplaySettings;
	}
}
