using ixrinia.Utilities;
using System;
using System.ComponentModel;
using System.Windows;
using System.Xml.Linq;

namespace ixrinia.Designer
{
	/// <summary>
	/// This class is used to persist general designer/IDE settings 
	/// in the UserSettings section of the IDE user.config file.
	/// </summary>
	public class DesignerSettings
	{
		#region Fields
		/// <summary>
		/// Created lazily by Current; assigning Current replaces it, for example with settings
		/// bound to another store.
		/// </summary>
		static DesignerSettings s_Current;
		#endregion

		#region Constructors
		/// <summary>
		/// Default constructor
		/// </summary>
		public DesignerSettings(IUserSettings userSettings)
		{
			UserSettings = userSettings;
			PropertyGridSettings = new PropertyGridSettings();
			// Reset runs before Load so any setting missing from the file keeps its default value.
			Reset();
			Load();
		}
		#endregion

		#region Properties	
		/// <summary>
		/// A wrapper around the application's user settings
		/// </summary>
		IUserSettings UserSettings { get; }

		/// <summary>
		/// A singleton that represents this instance
		/// </summary>
		public static DesignerSettings Current
		{
			// The first read builds the instance from the global user settings and loads it at
			// once.
			get { return s_Current ?? ( s_Current = new DesignerSettings( GlobalUserSettings.Instance ) ); }
			set { s_Current = value; }
		}

		/// <summary>
		/// View colomn width settings for the propertygrid columns
		/// </summary>
		public PropertyGridSettings PropertyGridSettings { get; }

		/// <summary>
		/// Get or set whether the designer shows hidden controls at design-time
		/// </summary>
		public bool ShowHiddenFields { get; set; }

		/// <summary>
		/// Get or set whether the designer shows rulers at design-time
		/// </summary>
		public bool ShowRulers { get; set; }

		/// <summary>
		/// Get or set whether to show the tab order window at design-time
		/// </summary>
		public bool ShowTabOrder { get; set; }

		public bool ShowToolBox { get; set; }

		/// <summary>
		/// Get or set whether to show the host database designer at design-time
		/// </summary>
		public bool ShowHostDatabase { get; set; }

		public bool ExpandToolBox { get; set; }

		/// <summary>
		/// Get or set whether the designer snaps to control edges
		/// </summary>
		public bool SnapToEdges { get; set; }

		/// <summary>
		/// Get or set whether the designer snaps to center of controls
		/// </summary>
		public bool SnapToCenter { get; set; }

		/// <summary>
		/// Get or set whether the designer snaps to text baselines
		/// </summary>
		public bool SnapToBaseline { get; set; }

		/// <summary>
		/// Get or set whether the designer snaps to even spacing
		/// </summary>
		public bool SnapToEvenSpacing { get; set; }

		/// <summary>
		/// Get or set whether the designer snaps to margins
		/// </summary>
		public bool SnapToMargins { get; set; }

		/// <summary>
		/// Get or set whether the designer snaps to ruler guides
		/// </summary>
		public bool SnapToRulerGuides { get; set; }

		/// <summary>
		/// Get or set whether the designer snapping sensitivit
		/// </summary>
		public double SnapSensitivity { get; set; }

		/// <summary>
		/// Get or set zoom factor in percentage
		/// </summary>
		public int ZoomPercentage { get; set; }

		/// <summary>
		/// Get or set form alignment grid
		/// </summary>
		public Thickness FormGutter { get; set; }

		/// <summary>
		/// Get or set control alignment grid
		/// </summary>
		public Thickness ControlGutter { get; set; }

		public Rect CollectionEditorPosition { get; set; }

		public Guid LastSelectedActiveX { get; set; }

		/// <summary>
		///  Get or set tab order window width
		/// </summary>
		public int TabOrderWidth { get; set; }

		/// <summary>
		/// Get or set the host database designer width
		/// </summary>
		public int HostDatabaseWidth { get; set; }

		/// <summary>
		/// Get or set the last host database connection
		/// </summary>
		public string HostConnection { get; set; }

		/// <summary>
		/// Get or set the last host database datasource (library)
		/// </summary>
		public string HostLibrary { get; set; }

		/// <summary>
		/// Get or set the last host database filename
		/// </summary>
		public string HostFile { get; set; }
		#endregion

		#region Methods
		/// <summary>
		/// Resets the UserSetting to default values defined here
		/// </summary>
		public void Reset()
		{
			ShowHiddenFields = true;
			ShowRulers = true;
			ShowTabOrder = false;
			ShowHostDatabase = false;
			ShowToolBox = false;
			ExpandToolBox = false;
			SnapToEdges = true;
			SnapToCenter = true;
			SnapToBaseline = true;
			SnapToEvenSpacing = true;
			SnapToMargins = true;
			SnapToRulerGuides = true;
			SnapSensitivity = 5.0;
			ZoomPercentage = 100;
			FormGutter = new Thickness( 6.0 );
			ControlGutter = new Thickness( 10.0 );
			TabOrderWidth = 200;
			HostDatabaseWidth = 200;
			CollectionEditorPosition = new Rect();
			LastSelectedActiveX = Guid.Empty;
			HostConnection = string.Empty;
			HostLibrary = string.Empty;
			HostFile = string.Empty;
		}

		/// <summary>
		/// Loads information from the user.config file
		/// </summary>
		public void Load()
		{
			// Null user settings and a missing section both leave every value at its default.
			XElement designerNode = UserSettings?.GetSection( "Designer" );
			if ( designerNode == null )
			{
				return;
			}

			XElement optionsNode = designerNode.Element( "Options" );
			if ( optionsNode != null )
			{
				XAttribute showHidden = optionsNode.Attribute( "showHidden" );
				XAttribute showRulers = optionsNode.Attribute( "showRulers" );
				XAttribute showTabOrder = optionsNode.Attribute( "showTabOrder" );
				XAttribute showHostDb = optionsNode.Attribute( "showHostDatabase" );
				XAttribute showToolBox = optionsNode.Attribute( "showToolBox" );
				XAttribute expandToolBox = optionsNode.Attribute( "expandToolBox" );
				XAttribute snapToEdges = optionsNode.Attribute( "snapToEdges" );
				XAttribute snapToCenter = optionsNode.Attribute( "snapToCenter" );
				XAttribute snapToBaseline = optionsNode.Attribute( "snapToBaseline" );
				XAttribute snapToEvenSpacing = optionsNode.Attribute( "snapToEvenSpacing" );
				XAttribute snapToMargins = optionsNode.Attribute( "snapToMargins" );
				XAttribute snapToRulerGuides = optionsNode.Attribute( "snapToRulerGuides" );
				XAttribute snapSensitivity = optionsNode.Attribute( "snapSensitivity" );
				XAttribute guid = optionsNode.Attribute( "lastSelectedActiveX" );
				XAttribute zoom = optionsNode.Attribute( "zoom" );

				// Each value is applied only when its attribute exists; the casts throw on text
				// that is not a valid bool or number.
				if ( showHidden != null ) { ShowHiddenFields = (bool)showHidden; }
				if ( showRulers != null ) { ShowRulers = (bool)showRulers; }
				if ( showTabOrder != null ) { ShowTabOrder = (bool)showTabOrder; }
				if ( showHostDb != null ) { ShowHostDatabase = (bool)showHostDb; }
				if ( showToolBox != null ) { ShowToolBox = (bool)showToolBox; }
				if ( expandToolBox != null ) { ExpandToolBox = (bool)expandToolBox; }
				if ( snapToEdges != null ) { SnapToEdges = (bool)snapToEdges; }
				if ( snapToCenter != null ) { SnapToCenter = (bool)snapToCenter; }
				if ( snapToBaseline != null ) { SnapToBaseline = (bool)snapToBaseline; }
				if ( snapToEvenSpacing != null ) { SnapToEvenSpacing = (bool)snapToEvenSpacing; }
				if ( snapToMargins != null ) { SnapToMargins = (bool)snapToMargins; }
				if ( snapToRulerGuides != null ) { SnapToRulerGuides = (bool)snapToRulerGuides; }
				// An unreadable sensitivity is ignored and the previous value stays.
				if ( snapSensitivity != null ) { try { SnapSensitivity = (double)snapSensitivity; } catch { } }
				// Guid.Empty is saved as its all-zero text, so it round-trips like any other
				// value.
				if ( guid != null ) { LastSelectedActiveX = new Guid( (string)guid ); }
				// Stored as a percentage, so 100 means no zoom.
				if ( zoom != null ) { ZoomPercentage = (int)zoom; }
			}

			XElement tabOrderNode = designerNode.Element( "TabOrder" );
			if ( tabOrderNode != null )
			{
				XAttribute width = tabOrderNode.Attribute( "width" );

				if ( width != null ) { TabOrderWidth = (int)width; }
			}

			XElement hostDatabaseNode = designerNode.Element( "HostDatabase" );
			if ( hostDatabaseNode != null )
			{
				XAttribute width = hostDatabaseNode.Attribute( "width" );
				XAttribute connection = hostDatabaseNode.Attribute( "connection" );
				XAttribute library = hostDatabaseNode.Attribute( "library" );
				XAttribute file = hostDatabaseNode.Attribute( "file" );

				if ( width != null ) { HostDatabaseWidth = (int)width; }
				if ( connection != null ) { HostConnection = (string)connection; }
				if ( library != null ) { HostLibrary = (string)library; }
				if ( file != null ) { HostFile = (string)file; }

			}

			XElement formDefNode = designerNode.Element( "CollectionEditor" );
			if ( formDefNode != null )
			{
				XAttribute position = formDefNode.Attribute( "position" );
				if ( position != null )
				{
					// The position is saved with the invariant culture; a value that fails to
					// parse keeps the previous rectangle.
					try { CollectionEditorPosition = Rect.Parse( (string)position ); }
					catch { }
				}
			}

			// Column widths are read from the same Designer section.
			PropertyGridSettings.Load( designerNode );
		}

		/// <summary>
		/// Saves the settings to the user.config file
		/// </summary>
		public void Save()
		{
			// Save rebuilds the whole section from the current values, so anything else under
			// Designer that is not written here is dropped.
			XElement optionsNode = new XElement( "Options" );
			optionsNode.SetAttributeValue( "showHidden", ShowHiddenFields );
			optionsNode.SetAttributeValue( "showRulers", ShowRulers );
			optionsNode.SetAttributeValue( "showTabOrder", ShowTabOrder );
			optionsNode.SetAttributeValue( "showHostDatabase", ShowHostDatabase );
			optionsNode.SetAttributeValue( "showToolBox", ShowToolBox );
			optionsNode.SetAttributeValue( "expandToolBox", ExpandToolBox );
			optionsNode.SetAttributeValue( "snapToEdges", SnapToEdges );
			optionsNode.SetAttributeValue( "snapToCenter", SnapToCenter );
			optionsNode.SetAttributeValue( "snapToBaseline", SnapToBaseline );
			optionsNode.SetAttributeValue( "snapToEvenSpacing", SnapToEvenSpacing );
			optionsNode.SetAttributeValue( "snapToMargins", SnapToMargins );
			optionsNode.SetAttributeValue( "snapToRulerGuides", SnapToRulerGuides );
			optionsNode.SetAttributeValue( "snapSensitivity", SnapSensitivity );
			optionsNode.SetAttributeValue( "lastSelectedActiveX", LastSelectedActiveX.ToString() );
			optionsNode.SetAttributeValue( "zoom", ZoomPercentage );

			XElement tabOrderNode = new XElement( "TabOrder" );
			tabOrderNode.SetAttributeValue( "width", TabOrderWidth );

			XElement hostDatabaseNode = new XElement( "HostDatabase" );
			hostDatabaseNode.SetAttributeValue( "width", HostDatabaseWidth );
			hostDatabaseNode.SetAttributeValue( "connection", HostConnection );
			hostDatabaseNode.SetAttributeValue( "library", HostLibrary );
			hostDatabaseNode.SetAttributeValue( "file", HostFile );

			XElement collectionEditorNode = new XElement( "CollectionEditor" );
			// Written with the invariant culture so the list separator stays stable across
			// locales.
			collectionEditorNode.SetAttributeValue( "position", CollectionEditorPosition.ToString( System.Globalization.CultureInfo.InvariantCulture ) );

			XElement designerNode = new XElement( "Designer" );
			designerNode.Add( optionsNode );
			designerNode.Add( tabOrderNode );
			designerNode.Add( hostDatabaseNode );
			designerNode.Add( collectionEditorNode );
			designerNode.Add( PropertyGridSettings.Save() );

			// Does nothing when there are no user settings to write to.
			UserSettings?.SetSection( "Designer", designerNode );
			UserSettings?.Save();
		}
		#endregion
	}
}
