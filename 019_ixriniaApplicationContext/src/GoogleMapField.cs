/*
 * Backs a map control on a screen whose address, coordinates and marker tooltip each exist in two
 * forms. The design form is an expression kept in the base property bag under a Designer* name.
 * The runtime form is a value held in a private field. Setting a Designer* property stores the
 * expression and at once recomputes its runtime counterpart through a fresh
 * CalculatePropertyHelper. CalculateProperties recomputes all eleven pairs in one pass, and Create
 * runs it when the screen is in design mode. Zoom, widget, border and event settings live only in
 * the base indexer, and the zoom values are clamped against one another.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Linq;

using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Utilities;

using FieldPropertyCodes = ixrinia.Fields.FieldPropertyCodes;

namespace ixrinia.ApplicationContext
{
	#region GoogleMapField class
	/// <summary>
	/// A screen field whose design-time address expressions resolve into runtime address,
	/// coordinate and tooltip values that a map can be centred on.
	/// </summary>
	[ObjectClass(ObjectClass.Field)]
	[ControlType(ControlType.GoogleMap, true)]
	[ControlDesigner("GoogleMapControlDesigner")]
	[ControlSizing(ControlSizingMode.Anchor)]
	public class GoogleMapField : Field, IGoogleMapField
	{
		#region Private Fields
		/// <summary>
		/// Runtime centre latitude, produced from DesignerLatitude by CalculateLatitude; it stays 0
		/// until a calculation or a reset runs.
		/// </summary>
		private double m_Latitude;
		private double m_Longitude;
		/// <summary>
		/// Runtime strings start as empty rather than null, so Address and readers see "" before
		/// any calculation has run.
		/// </summary>
		private string m_MarkerToolTipText = string.Empty;
		private string m_Street1 = string.Empty;
		private string m_Street2 = string.Empty;
		private string m_Street3 = string.Empty;
		private string m_Street4 = string.Empty;
		private string m_City = string.Empty;
		private string m_State = string.Empty;
		private string m_ZipCode = string.Empty;
		private string m_Country = string.Empty;

		#endregion
		#region Constructors

		/// <summary>
		/// Builds a new host field of type GoogleMap on the screen's host screen, so the field has
		/// a backing host field of its own; Clone uses this constructor.
		/// </summary>
		public GoogleMapField(Screen screen)
			: this(screen, new ixrinia.Recognition.HostField(screen.HostScreen) { Type = FieldType.GoogleMap })
		{
		}

		/// <summary>
		/// Wraps a host field supplied by the caller instead of creating one.
		/// </summary>
		public GoogleMapField(Screen screen, ixrinia.Recognition.HostField hostField) : base(screen, hostField)
		{
		}

		#endregion
		#region Public Properties

		public string Address
		{
			get
			{
				// Joins the runtime parts with single spaces and drops null or empty ones, so gaps
				// add no extra spaces. For example, Street1 "1 Main St" and City "Springfield"
				// with all other parts empty give "1 Main St Springfield"; if every part is empty
				// the result is "".
				return string.Join(" ", new string[] {
					Street1,
					Street2,
					Street3,
					Street4,
					City,
					State,
					ZipCode,
					Country,
				}.Where(x => !string.IsNullOrEmpty(x)));
			}
		}

		[Browsable(false)]
		[ReadOnly(true)]
		public string ApiKey { get { return this.Screen.Settings.General.GoogleMapsApiKey; }}

		[PropertyCategory("Appearance")]
		[Browsable(false)]
		[Description("Gets or sets the control's border color.")]
		[DefaultValue(0)]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode(FieldPropertyCodes.BorderColor)]
		[Advanced]
		public LookColor BorderColor
		{
			// Falls back to BorderColorDefault when no value has been stored, while BorderStyle
			// and BorderWidth read the indexer with no explicit fallback.
			get { return (LookColor)this["BorderColor", BorderColorDefault]; }
			set { this["BorderColor"] = value; }
		}

		[PropertyCategory("Appearance")]
		[Browsable(false)]
		[Description("Gets or sets the control's border style.")]
		[DefaultValue(BorderStyle.None)]
		[PropertyCode(FieldPropertyCodes.BorderStyle)]
		[TypeConverter(typeof(EnumConverter<BorderStyle>))]
		[Advanced]
		public BorderStyle BorderStyle
		{
			get { return (BorderStyle)this["BorderStyle"]; }
			set { this["BorderStyle"] = value; }
		}

		[PropertyCategory("Appearance")]
		[Browsable(false)]
		[Description("Gets or sets the width (thickness) of the control's border.")]
		[DefaultValue(0)]
		[PropertyCode(FieldPropertyCodes.BorderWidth)]
		[Advanced]
		public int BorderWidth
		{
			get { return (int)this["BorderWidth"]; }
			// Negative widths are stored as their magnitude, so setting -3 stores 3.
			set { this["BorderWidth"] = System.Math.Abs(value); }
		}

		[Browsable(false)]
		public override string CssClass
		{
			get { return base.CssClass; }
			set { base.CssClass = value; }
		}

		[Browsable(false)]
		public ObjectMetaInfo CustomMetaInfo
		{
			// When non-null, this value replaces the base metadata returned by ObjectMetaInfo.
			get { return m_ObjectMetaInfo; }
			set { m_ObjectMetaInfo = value; }
		}

		[PropertyCategory("Behaviour")]
		[Description("Gets or sets whether the map contents can be dragged by the user.")]
		[DefaultValue(true)]
		[PropertyCode(GoogleMapPropertyCodes.Draggable)]
		public bool Draggable
		{
			get { return (bool)this["Draggable"]; }
			set { this["Draggable"] = value; }
		}

		[PropertyCategory("Address")]
		[DisplayName("Latitude")]
		[Description("Gets or sets the latitude coordinate of the map center point.")]
		[DefaultValue("")]
		[PropertyCode(GoogleMapPropertyCodes.DesignerLatitude)]
		[PropertyEditor("ControlPickerPropertyEditor")]
		[DesignOnly(true)]
        public string DesignerLatitude
		{
			// Holds the design-time expression as a string; the numeric runtime value lives in
			// Latitude.
			get { return (string)this["DesignerLatitude"]; }
			set
			{
				// The expression must be stored before the calculation runs, because
				// CalculateLatitude reads DesignerLatitude to produce Latitude.
				this["DesignerLatitude"] = value;
                CalculateLatitude(CreatePropertyCalculator());
			}
		}

		[PropertyCode(GoogleMapPropertyCodes.Latitude)]
		[RuntimeOnly]
		public double Latitude
		{
			get { return m_Latitude; }
			// Passes "Address" to SetProperty as an extra name alongside "Latitude", the same
			// pattern every runtime address property uses.
			set { SetProperty(ref m_Latitude, value, "Latitude", "Address"); }
		}

		[PropertyCategory("Address")]
		[DisplayName("Longitude")]
		[Description("Gets or sets the longitude coordinate of the map center point.")]
		[DefaultValue("")]
		[PropertyCode(GoogleMapPropertyCodes.DesignerLongitude)]
		[PropertyEditor("ControlPickerPropertyEditor")]
		[DesignOnly(true)]
        public string DesignerLongitude
		{
			get { return (string)this["DesignerLongitude"]; }
			set
			{
				// Same store-then-calculate order as DesignerLatitude, which keeps Longitude in
				// step with the expression.
				this["DesignerLongitude"] = value;
                CalculateLongitude(CreatePropertyCalculator());
            }
		}

		[PropertyCode(GoogleMapPropertyCodes.Longitude)]
		[RuntimeOnly]
		public double Longitude
		{
			get { return m_Longitude; }
			set { SetProperty(ref m_Longitude, value, "Longitude", "Address"); }
		}
		
		[PropertyCategory("Behaviour")]
		[Description("Gets or sets the map display type.")]
		[DefaultValue(GoogleMapType.Normal)]
		[PropertyCode(GoogleMapPropertyCodes.Maptype)]
		public GoogleMapType MapType
		{
			get { return (GoogleMapType)this["MapType"]; }
			set { this["MapType"] = value; }
		}

		[PropertyCategory("Address")]
		[Description("Gets or sets the map marker tooltip text.")]
		[DefaultValue("")]
		[DisplayName("MarkerToolTipText")]
		[PropertyCode(GoogleMapPropertyCodes.DesignerMarkerToolTipText)]
		[PropertyEditor("ControlPickerPropertyEditor")]
		[DesignOnly(true)]
        public string DesignerMarkerToolTipText
		{
			get { return (string)this["DesignerMarkerToolTipText"]; }
			set
			{
				// Stored first so CalculateMarkerToolTipText sees the new text, both as the
				// expression and as its fallback value.
				this["DesignerMarkerToolTipText"] = value;
                CalculateMarkerToolTipText(CreatePropertyCalculator());
            }
		}

		[PropertyCode(GoogleMapPropertyCodes.MarkerToolTipText)]
		[RuntimeOnly]
		public string MarkerToolTipText
		{
			get { return m_MarkerToolTipText; }
			set  { SetProperty(ref m_MarkerToolTipText, value, "MarkerToolTipText", "Address"); }
		}

		[PropertyCategory("Behaviour")]
		[Description("Gets or sets the maximum zoom level.")]
		[DefaultValue(20)]
		[PropertyCode(GoogleMapPropertyCodes.MaxZoomLevel)]
		[Advanced]
		public int MaxZoomLevel
		{
			get { return (int)this["MaxZoomLevel"]; }
			set
			{
				// Clamps to the range from MinZoomLevel up to 25; the upper cap wins if the two
				// conflict. With MinZoomLevel 5, setting 3 stores 5 and setting 30 stores 25.
				value = System.Math.Max(value, MinZoomLevel);
				value = System.Math.Min(value, 25);
				this["MaxZoomLevel"] = value;
			}
		}

		[PropertyCategory("Behaviour")]
		[Description("Gets or sets the minimum zoom level.")]
		[DefaultValue(0)]
		[PropertyCode(GoogleMapPropertyCodes.MinZoomLevel)]
		[Advanced]
		public int MinZoomLevel
		{
			get { return (int)this["MinZoomLevel"]; }
			set
			{
				// Floors at 0 and caps at MaxZoomLevel only when MaxZoomLevel is positive, so a
				// MaxZoomLevel of 0 means no cap. With MaxZoomLevel 20, setting 22 stores 20 and
				// setting -1 stores 0.
				value = System.Math.Max(value, 0);
				if (MaxZoomLevel > 0)
				{
					value = System.Math.Min(value, MaxZoomLevel);
				}
				this["MinZoomLevel"] = value;
			}
		}

		[Browsable(false)]
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the Click event occurs.")]
		[DefaultValue("")]
		[PropertyCode(FieldPropertyCodes.OnClick)]
		public string OnClick
		{
			get { return (string)this["OnClick"]; }
			set { this["OnClick"] = value; }
		}

		[Browsable(false)]
		[PropertyCategory("Events")]
		[Description("Gets or sets the name of the macro or script to be run when the Zoom event occurs.")]
		[DefaultValue("")]
		[PropertyCode(GoogleMapPropertyCodes.OnZoom)]
		public string OnZoom
		{
			get { return (string)this["OnZoom"]; }
			set { this["OnZoom"] = value; }
		}

		[PropertyCategory("Controls")]
		[Description("Gets or sets the visibility of the map type widget.")]
		[DefaultValue(true)]
		[PropertyCode(GoogleMapPropertyCodes.ShowMapType)]
		public bool ShowMapType
		{
			get { return (bool)this["ShowMapType"]; }
			set { this["ShowMapType"] = value; }
		}

		[PropertyCategory("Controls")]
		[Description("Gets or sets the visibility of the pan widget (in street view).")]
		[DefaultValue(false)]
		[PropertyCode(GoogleMapPropertyCodes.ShowPan)]
		public bool ShowPan
		{
			get { return (bool)this["ShowPan"]; }
			set { this["ShowPan"] = value; }
		}

		[PropertyCategory("Controls")]
		[Description("Gets or sets the visibility of the scale element.")]
		[DefaultValue(false)]
		[PropertyCode(GoogleMapPropertyCodes.ShowScale)]
		public bool ShowScale
		{
			get { return (bool)this["ShowScale"]; }
			set { this["ShowScale"] = value; }
		}

		[PropertyCategory("Controls")]
		[Description("Gets or sets the visibility of the street view widget.")]
		[DefaultValue(true)]
		[PropertyCode(GoogleMapPropertyCodes.ShowStreetView)]
		public bool ShowStreetView
		{
			get { return (bool)this["ShowStreetView"]; }
			set { this["ShowStreetView"] = value; }
		}

		[PropertyCategory("Controls")]
		[Description("Gets or sets the visibility of the zoom slider.")]
		[DefaultValue(true)]
		[PropertyCode(GoogleMapPropertyCodes.ShowZoom)]
		public bool ShowZoom
		{
			get { return (bool)this["ShowZoom"]; }
			set { this["ShowZoom"] = value; }
		}

		[PropertyCategory("Behaviour")]
		[Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control.")]
		[DefaultValue(false)]
		[PropertyCode(FieldPropertyCodes.TabStop)]
		[Advanced]
		public override bool TabStop
		{
			// Falls back to TabStopDefault when the bag holds no value.
			get { return (bool)this["TabStop", TabStopDefault]; }
			set { this["TabStop"] = value; }
		}

		[PropertyCategory("Misc")]
		[Description("Gets the control's type.")]
		[DefaultValue(ControlType.GoogleMap)]
		[PropertyCode(FieldPropertyCodes.Type)]
		[TypeConverter(typeof(EnumConverter<ControlType>))]
		[Advanced]
		public override ControlType Type { get { return ControlType.GoogleMap; } }

		[PropertyCategory("Behaviour")]
		[Description("Gets or sets the map initial zoom level.")]
		[DefaultValue(10)]
		[PropertyCode(GoogleMapPropertyCodes.ZoomLevel)]
		public int ZoomLevel
		{
			get { return (int)this["ZoomLevel"]; }
			set
			{
				// Clamps into the min/max range, with the upper bound applied only when
				// MaxZoomLevel is positive. With Min 2 and Max 18, setting 1 stores 2 and setting
				// 19 stores 18.
				value = System.Math.Max(value, MinZoomLevel);
				if (MaxZoomLevel > 0)
				{
					value = System.Math.Min(value, MaxZoomLevel);
				}

				// Skips the write when the clamped value already equals the stored one, so
				// repeated sets of the same level leave the bag untouched.
				if (value != ZoomLevel)
				{
					this["ZoomLevel"] = value;
				}
			}
		}

		[PropertyCategory("Address")]
		[DisplayName("Street1")]
		[Description("Gets or sets the map street address (line 1).")]
		[DefaultValue("")]
		[PropertyCode(GoogleMapPropertyCodes.DesignerStreet1)]
		[PropertyEditor("ControlPickerPropertyEditor")]
		[DesignOnly(true)]
		public string DesignerStreet1
		{
			// Designer address getters pass string.Empty as the fallback, so an unset value reads
			// as "" rather than being cast from whatever the indexer returns by default.
			get { return (string)this["DesignerStreet1", string.Empty]; }
			set
			{
				this["DesignerStreet1"] = value;
                // Recomputes Street1 at once; each Designer* address setter follows this pattern
                // with its own calculator method.
                CalculateStreet1(CreatePropertyCalculator());
            }
		}

		[PropertyCode(GoogleMapPropertyCodes.Street1)]
		[RuntimeOnly]
		public string Street1
		{
			get { return m_Street1; }
			set { SetProperty(ref m_Street1, value, "Street1", "Address"); }
		}

		[PropertyCategory("Address")]
		[DisplayName("Street2")]
		[Description("Gets or sets the map street address (line 2).")]
		[DefaultValue("")]
		[PropertyCode(GoogleMapPropertyCodes.DesignerStreet2)]
		[PropertyEditor("ControlPickerPropertyEditor")]
		[DesignOnly(true)]
		public string DesignerStreet2
		{
			get { return (string)this["DesignerStreet2", string.Empty]; }
			set
			{
				this["DesignerStreet2"] = value;
                CalculateStreet2(CreatePropertyCalculator());
            }
		}

		[PropertyCode(GoogleMapPropertyCodes.Street2)]
		[RuntimeOnly]
		public string Street2
		{
			get { return m_Street2; }
			set { SetProperty(ref m_Street2, value, "Street2", "Address"); }
		}

		[PropertyCategory("Address")]
		[DisplayName("Street3")]
		[Description("Gets or sets the map street address (line 3).")]
		[DefaultValue("")]
		[PropertyCode(GoogleMapPropertyCodes.DesignerStreet3)]
		[PropertyEditor("ControlPickerPropertyEditor")]
		[DesignOnly(true)]
		public string DesignerStreet3
		{
			get { return (string)this["DesignerStreet3", string.Empty]; }
			set
			{
				this["DesignerStreet3"] = value;
                CalculateStreet3(CreatePropertyCalculator());
            }
		}

		[PropertyCode(GoogleMapPropertyCodes.Street3)]
		[RuntimeOnly]
		public string Street3
		{
			get { return m_Street3; }
			set { SetProperty(ref m_Street3, value, "Street3", "Address"); }
		}

		[PropertyCategory("Address")]
		[DisplayName("Street4")]
		[Description("Gets or sets the map street address (line 4).")]
		[DefaultValue("")]
		[PropertyCode(GoogleMapPropertyCodes.DesignerStreet4)]
		[PropertyEditor("ControlPickerPropertyEditor")]
		[DesignOnly(true)]
		public string DesignerStreet4
		{
			get { return (string)this["DesignerStreet4", string.Empty]; }
			set
			{
				this["DesignerStreet4"] = value;
                CalculateStreet4(CreatePropertyCalculator());
            }
		}

		[PropertyCode(GoogleMapPropertyCodes.Street4)]
		[RuntimeOnly]
		public string Street4
		{
			get { return m_Street4; }
			set { SetProperty(ref m_Street4, value, "Street4", "Address"); }
		}

		[PropertyCategory("Address")]
		[DisplayName("City")]
		[Description("Gets or sets the map address city.")]
		[DefaultValue("")]
		[PropertyCode(GoogleMapPropertyCodes.DesignerCity)]
		[PropertyEditor("ControlPickerPropertyEditor")]
		[DesignOnly(true)]
		public string DesignerCity
		{
			get { return (string)this["DesignerCity", string.Empty]; }
			set
			{
				this["DesignerCity"] = value;
                CalculateCity(CreatePropertyCalculator());
            }
		}

		[PropertyCode(GoogleMapPropertyCodes.City)]
		[RuntimeOnly]
		public string City
		{
			get { return m_City; }
			set { SetProperty(ref m_City, value, "City", "Address"); }
		}

		[PropertyCategory("Address")]
		[DisplayName("State")]
		[Description("Gets or sets the map address state or province.")]
		[DefaultValue("")]
		[PropertyCode(GoogleMapPropertyCodes.DesignerState)]
		[PropertyEditor("ControlPickerPropertyEditor")]
		[DesignOnly(true)]
		public string DesignerState
		{
			get { return (string)this["DesignerState", string.Empty]; }
			set
			{
				this["DesignerState"] = value;
                CalculateState(CreatePropertyCalculator());
            }
		}

		[PropertyCode(GoogleMapPropertyCodes.State)]
		[RuntimeOnly]
		public string State
		{
			get { return m_State; }
			set { SetProperty(ref m_State, value, "State", "Address"); }
		}

		[PropertyCategory("Address")]
		[DisplayName("ZipCode")]
		[Description("Gets or sets the map address zip or post code.")]
		[DefaultValue("")]
		[PropertyCode(GoogleMapPropertyCodes.DesignerZipCode)]
		[PropertyEditor("ControlPickerPropertyEditor")]
		[DesignOnly(true)]
		public string DesignerZipCode
		{
			get { return (string)this["DesignerZipCode", string.Empty]; }
			set
			{
				this["DesignerZipCode"] = value;
                CalculateZipCode(CreatePropertyCalculator());
            }
		}

		[PropertyCode(GoogleMapPropertyCodes.ZipCode)]
		[RuntimeOnly]
		public string ZipCode
		{
			get { return m_ZipCode; }
			set { SetProperty(ref m_ZipCode, value, "ZipCode", "Address"); }
		}

		[PropertyCategory("Address")]
		[DisplayName("Country")]
		[Description("Gets or sets the map address country.")]
		[DefaultValue("")]
		[PropertyCode(GoogleMapPropertyCodes.DesignerCountry)]
		[PropertyEditor("ControlPickerPropertyEditor")]
		[DesignOnly(true)]
		public string DesignerCountry
		{
			get { return (string)this["DesignerCountry", string.Empty]; }
			set
			{
				this["DesignerCountry"] = value;
                CalculateCountry(CreatePropertyCalculator());
            }
		}

		[PropertyCode(GoogleMapPropertyCodes.Country)]
		[RuntimeOnly]
		public string Country
		{
			get { return m_Country; }
			set { SetProperty(ref m_Country, value, "Country", "Address"); }
		}
		#endregion
		#region Overridden methods

		/// <summary>
		/// A new map field defaults to an 80 by 80 size.
		/// </summary>
		internal override Size GetDefaultSize()
		{
			return new Size(80, 80);
		}

		public override Field Clone()
		{
			// Uses the one-argument constructor so the clone gets its own new host field rather
			// than sharing this field's host field; Copy then transfers the property values.
			var clone = new GoogleMapField(this.Screen);
			clone.Copy(this);
			return clone;
		}

		#endregion

		public override ObjectMetaInfo ObjectMetaInfo
		{
			get
			{
				// Custom metadata, when set, overrides what the base class supplies.
				return CustomMetaInfo ?? base.ObjectMetaInfo;
			}
		}

		#region Internal methods

		internal override void Create()
		{
			// Base creation must finish first so the property bag holds the designer expressions
			// before they are calculated.
			base.Create();

			if (this.Screen.IsDesignMode)
			{
				// In design mode the runtime values are resolved straight away so the map has real
				// values to show. The cast picks the callback overload of CalculateProperties, and
				// null passes no error callback.
				base.CalculateProperties((CalculatePropertyErrorCallback)null);
			}
		}

		#endregion
		#region Implementation of IObjectAccessor

		#region Protected methods

		/// <summary>
		/// After the base class resets a designer property, this puts its runtime counterpart back
		/// into line. Codes that match no case leave the runtime values untouched.
		/// </summary>
		protected override void ResetPropertyValue(PropertyMetaInfo propertyMetaInfo)
		{
			base.ResetPropertyValue(propertyMetaInfo);

			switch ((GoogleMapPropertyCodes)propertyMetaInfo.PropertyCode)
			{
				case GoogleMapPropertyCodes.DesignerLatitude:
					// Coordinates reset to 0, the same fallback CalculateLatitude and
					// CalculateLongitude use.
					Latitude = 0;
					break;

				case GoogleMapPropertyCodes.DesignerLongitude:
					Longitude = 0;
					break;

				case GoogleMapPropertyCodes.DesignerMarkerToolTipText:
					// The tooltip is recalculated rather than cleared, because its fallback comes
					// from GetText and need not be empty.
					CalculateMarkerToolTipText(CreatePropertyCalculator());
					break;

				case GoogleMapPropertyCodes.DesignerStreet1:
					// Address parts reset to "", the same fallback their calculators use.
					Street1 = string.Empty;
					break;

				case GoogleMapPropertyCodes.DesignerStreet2:
					Street2 = string.Empty;
					break;

				case GoogleMapPropertyCodes.DesignerStreet3:
					Street3 = string.Empty;
					break;

				case GoogleMapPropertyCodes.DesignerStreet4:
					Street4 = string.Empty;
					break;

				case GoogleMapPropertyCodes.DesignerCity:
					City = string.Empty;
					break;

				case GoogleMapPropertyCodes.DesignerState:
					State = string.Empty;
					break;

				case GoogleMapPropertyCodes.DesignerZipCode:
					ZipCode = string.Empty;
					break;

				case GoogleMapPropertyCodes.DesignerCountry:
					Country = string.Empty;
					break;
			}
		}

		/// <summary>
		/// Runs every runtime calculator with the shared helper, then the base calculation. Only
		/// the base result is returned; the results of the individual CalculateProperty calls are
		/// not checked here.
		/// </summary>
		protected override bool CalculateProperties(CalculatePropertyHelper helper)
		{
			CalculateCity(helper);
            CalculateCountry(helper);
            CalculateState(helper);
            CalculateZipCode(helper);
            CalculateStreet1(helper);
            CalculateStreet2(helper);
            CalculateStreet3(helper);
            CalculateStreet4(helper);
            CalculateMarkerToolTipText(helper);
            CalculateLongitude(helper);
            CalculateLatitude(helper);

            return base.CalculateProperties(helper);
		}

		#endregion
		#region Private methods

		private void CalculateCity(CalculatePropertyHelper helper)
		{
			// The helper evaluates DesignerCity and writes the result to City, coerced to a string
			// with "" as the fallback. The other address calculators follow the same pattern with
			// their own code pairs.
			helper.CalculateProperty(GoogleMapPropertyCodes.DesignerCity, GoogleMapPropertyCodes.City, value => ChartField.CoerceCalculatedValue(value, string.Empty));
		}

		private void CalculateCountry(CalculatePropertyHelper helper)
		{
			helper.CalculateProperty(GoogleMapPropertyCodes.DesignerCountry, GoogleMapPropertyCodes.Country, value => ChartField.CoerceCalculatedValue(value, string.Empty));
		}

		private void CalculateState(CalculatePropertyHelper helper)
		{
			helper.CalculateProperty(GoogleMapPropertyCodes.DesignerState, GoogleMapPropertyCodes.State, value => ChartField.CoerceCalculatedValue(value, string.Empty));
		}

		private void CalculateZipCode(CalculatePropertyHelper helper)
		{
			helper.CalculateProperty(GoogleMapPropertyCodes.DesignerZipCode, GoogleMapPropertyCodes.ZipCode, value => ChartField.CoerceCalculatedValue(value, string.Empty));
		}

		private void CalculateStreet1(CalculatePropertyHelper helper)
		{
			helper.CalculateProperty(GoogleMapPropertyCodes.DesignerStreet1, GoogleMapPropertyCodes.Street1, value => ChartField.CoerceCalculatedValue(value, string.Empty));
		}

		private void CalculateStreet2(CalculatePropertyHelper helper)
		{
			helper.CalculateProperty(GoogleMapPropertyCodes.DesignerStreet2, GoogleMapPropertyCodes.Street2, value => ChartField.CoerceCalculatedValue(value, string.Empty));
		}

		private void CalculateStreet3(CalculatePropertyHelper helper)
		{
			helper.CalculateProperty(GoogleMapPropertyCodes.DesignerStreet3, GoogleMapPropertyCodes.Street3, value => ChartField.CoerceCalculatedValue(value, string.Empty));
		}

		private void CalculateStreet4(CalculatePropertyHelper helper)
		{
			helper.CalculateProperty(GoogleMapPropertyCodes.DesignerStreet4, GoogleMapPropertyCodes.Street4, value => ChartField.CoerceCalculatedValue(value, string.Empty));
		}

		private void CalculateMarkerToolTipText(CalculatePropertyHelper helper)
		{
			// The designer text doubles as the fallback, so text that does not calculate to a
			// value is shown as written.
			var defaultValue = GetText(GoogleMapPropertyCodes.DesignerMarkerToolTipText, string.Empty);
			// When CalculateProperty returns false, the runtime tooltip is set directly to the
			// fallback instead of being left unchanged.
			if (!helper.CalculateProperty(GoogleMapPropertyCodes.DesignerMarkerToolTipText, GoogleMapPropertyCodes.MarkerToolTipText, value => ChartField.CoerceCalculatedValue(value, defaultValue)))
			{
				MarkerToolTipText = defaultValue;
			}
		}

		/// <summary>
		/// Evaluates DesignerLatitude and coerces the result to a double with 0 as the fallback.
		/// The result is boxed to object because the lambda returns object.
		/// </summary>
		private void CalculateLatitude(CalculatePropertyHelper helper)
		{
			// Coerce the value to the property type.
			helper.CalculateProperty(GoogleMapPropertyCodes.DesignerLatitude, GoogleMapPropertyCodes.Latitude, value => (object)ChartField.CoerceCalculatedValue<double>(value, 0));
		}

		/// <summary>
		/// Mirrors CalculateLatitude for the longitude pair, with the same 0 fallback.
		/// </summary>
		private void CalculateLongitude(CalculatePropertyHelper helper)
		{
			// Coerce the value to the property type.
			helper.CalculateProperty(GoogleMapPropertyCodes.DesignerLongitude, GoogleMapPropertyCodes.Longitude, value => (object)ChartField.CoerceCalculatedValue<double>(value, 0));
		}

		#endregion

		/// <summary>
		/// The explicit interface member returns the base object name unchanged.
		/// </summary>
		string IObjectMetaInfoAccessor.ObjectName
		{
			get { return base.ObjectName; }
		}

		#endregion
	}
	#endregion
}
