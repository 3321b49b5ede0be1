/*
 * Implements a date-picker screen control tied to a host screen field. Most properties are kept in
 * the field's keyed property store through this[name] or this[name, default], and the defaults are
 * computed from the host field. The date shown and the format used to show it are worked out by
 * DetectSelectedDateAndFormat. That method runs on Create and whenever DateFormat or MaxLength is
 * set, and on the first read of DisplayDateFormat; it parses Text with LDate and caches the
 * resulting SelectedDate and display format. Unless the control is added (IsAdded), date formats
 * and text are checked against the host field's length. Setting Text also pushes the new value
 * into the bound variable.
 */
using System;
using System.ComponentModel;
using System.Linq;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.OpenAccess;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Configuration;
using DateTime = System.DateTime;

namespace ixrinia.ApplicationContext
{
	/// <summary>
	/// Sealed date-combo control; the attributes tag it as the DateCombo control type in the
	/// Control object class, with Text as its default property.
	/// </summary>
	[DefaultProperty("Text")]
	[ControlType(ControlType.DateCombo, true)]
	[ObjectClass(ObjectClass.Control)]
	[DDS("DATE", 10)]
	public sealed class DateComboField : Field, IDateComboField
	{
		/// <summary>
		/// Cached display format; null until DisplayDateFormat or DetectSelectedDateAndFormat first
		/// fills it, after which it is refreshed only by DetectSelectedDateAndFormat.
		/// </summary>
		private string m_DisplayDateFormat;

		/// <summary>
		/// Builds a new CharacterNormal host field on the screen's host screen and marks its Class
		/// as Manual. The chained constructor runs first, so this assignment acts on the field the
		/// base already holds.
		/// </summary>
		public DateComboField(Screen screen): this(screen, new ixrinia.Recognition.HostField(screen.HostScreen) {Type = FieldType.CharacterNormal} )
		{
			HostField.Class = FieldClass.Manual;
		}

		/// <summary>
		/// MinValue stands for "no date yet". DetectSelectedDateAndFormat replaces it with today's
		/// date before deciding what to store.
		/// </summary>
		private DateTime m_SelectedDate = DateTime.MinValue;

		public DateComboField(Screen screen, ixrinia.Recognition.HostField hostField) : base(screen, hostField)
		{
		}

		[PropertyCategory(PropertyCategories.Appearance)]
		[DefaultValue(SimpleAlignment.Left)]
		[Description("Gets or sets the text alignment.")]
		[PropertyCode(FieldPropertyCodes.Alignment)]
		[TypeConverter(typeof(SimpleAlignmentTypeConverter))]
		[Advanced]
		public SimpleAlignment Alignment {
			// The alignment is stored as a short. With nothing stored, the getter falls back to
			// AlignmentDefault.
			get { return SimpleAlignmentTypeConverter.Convert(GetShort(FieldPropertyCodes.Alignment, (short) AlignmentDefault)); }
			set { this["Alignment"] = value; }
		}

		public SimpleAlignment AlignmentDefault {
			// Right-aligned when the format word says so or the host field is numeric, otherwise
			// left. For example, a numeric host field with no stored Alignment reads back as
			// Right.
			get { return FFW.IsRightAligned || HostField.IsNumeric ? SimpleAlignment.Right : SimpleAlignment.Left; }
		}

		[Browsable(true)]
		public override string AlignToGridColumn {
			get { return base.AlignToGridColumn; }
			set { base.AlignToGridColumn = value; }
		}

		[PropertyCategory(PropertyCategories.Appearance)]
		[DefaultValue(LookColor.White)]
		[Description("Gets or sets the background color of the control.")]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode(FieldPropertyCodes.BackColor)]
		public override LookColor BackColor {
			get { return GetColor(FieldPropertyCodes.BackColor, BackColorDefault); }
			set
			{
				base.BackColor = value;
			}
		}
		
		public override BackStyle BackStyle
		{
			// The back style is fixed at Flat, and any attempt to set it throws
			// NotSupportedException.
			get { return BackStyle.Flat; }
			set { throw new NotSupportedException(); }
		}

		[PropertyCategory(PropertyCategories.Appearance)]
		[DefaultValue(LookColor.Black)]
		[Description("Gets or sets the background color of the drop-down calendar control.")]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode(FieldPropertyCodes.CalendarBackColor)]
		[Advanced]
		[NewlookObsolete]
		public LookColor CalendarBackColor {
			// Each calendar colour is read from the property store by name, falling back to its
			// matching ...Default value when none is stored.
			get { return (LookColor) this["CalendarBackColor", CalendarBackColorDefault]; }
			set { this["CalendarBackColor"] = value; }
		}

		[PropertyCategory(PropertyCategories.Appearance)]
		[DefaultValue(LookColor.Black)]
		[Description("Gets or sets the background color of each date cell within the drop-down calendar control.")]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode(FieldPropertyCodes.CalendarCellBackColor)]
		[Advanced]
		[NewlookObsolete]
		public LookColor CalendarCellBackColor {
			get { return (LookColor) this["CalendarCellBackColor", CalendarCellBackColorDefault]; }
			set { this["CalendarCellBackColor"] = value; }
		}

		[PropertyCategory(PropertyCategories.Appearance)]
		[DefaultValue(LookColor.Black)]
		[Description("Gets or sets the foreground (text) color of each date cell within the drop-down calendar control.")]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode(FieldPropertyCodes.CalendarCellForeColor)]
		[Advanced]
		[NewlookObsolete]
		public LookColor CalendarCellForeColor {
			get { return (LookColor) this["CalendarCellForeColor", CalendarCellForeColorDefault]; }
			set { this["CalendarCellForeColor"] = value; }
		}

		[PropertyCategory(PropertyCategories.Misc)]
		[DefaultValue(Fields.CalendarID.LTR_US)]
		[Description("Gets or sets the calendar type using by the control.")]
		[PropertyCode(FieldPropertyCodes.CalendarID)]
		[TypeConverter(typeof(EnumConverter<CalendarID>))]
		[PropertyEditor("CalendarPropertyEditor")]
		public override CalendarID CalendarID
		{
			get { return base.CalendarID; }
			set
			{
				// Outside design mode the setter calls ThrowReadOnlyPropertyException before
				// anything is assigned.
				if (!Screen.IsDesignMode) {
					ThrowReadOnlyPropertyException("CalendarID");
				}

				base.CalendarID=value;
				OnPropertyChanged("CalendarID");
			}
		}

		[PropertyCategory(PropertyCategories.Appearance)]
		[DefaultValue(LookColor.Black)]
		[Description("Gets or sets the background color of the selected date cell within the drop-down calendar control.")]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode(FieldPropertyCodes.CalendarSelectedBackColor)]
		[Advanced]
		[NewlookObsolete]
		public LookColor CalendarSelectedBackColor {
			get { return (LookColor) this["CalendarSelectedBackColor", CalendarSelectedBackColorDefault]; }
			set { this["CalendarSelectedBackColor"] = value; }
		}

		[PropertyCategory(PropertyCategories.Appearance)]
		[DefaultValue(LookColor.Black)]
		[Description("Gets or sets the color used to highlight today's date within the drop-down calendar control.")]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode(FieldPropertyCodes.CalendarTodayColor)]
		[Advanced]
		[NewlookObsolete]
		public LookColor CalendarTodayColor {
			get { return (LookColor) this["CalendarTodayColor", CalendarTodayColorDefault]; }
			set { this["CalendarTodayColor"] = value; }
		}

		[PropertyCategory(PropertyCategories.Appearance)]
		[DefaultValue(LookColor.Black)]
		[Description("Gets or sets the color used to draw days outside of the selected month.")]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode(FieldPropertyCodes.CalendarTrailingForeColor)]
		[Advanced]
		[NewlookObsolete]
		public LookColor CalendarTrailingForeColor {
			get { return (LookColor) this["CalendarTrailingForeColor", CalendarTrailingForeColorDefault]; }
			set { this["CalendarTrailingForeColor"] = value; }
		}

		[PropertyCategory(PropertyCategories.Font)]
		[Description("Gets or sets the Coded Character Set Identifier (CCSID), which defines the control's " +
		             "code page and character set.")]
		[PropertyCode(FieldPropertyCodes.FieldCCSID)]
		[PropertyEditor("CCSIDPropertyEditor")]
		[Advanced]
		public override int CCSID {
			get { return base.CCSID; }
			set { base.CCSID = value; }
		}

		[PropertyCategory(PropertyCategories.Data)]
		[Description("Gets or sets the name of a field in a data source to bind to.")]
		[DefaultValue("")]
		[PropertyCode(FieldPropertyCodes.DataField)]
		public override string DataField {
			get { return base.DataField; }
			set { base.DataField = value; }
		}

		string IDateComboField.DataField {
			get { return DataField; }
			set { DataField = value; }
		}

		[PropertyCategory(PropertyCategories.Data)]
		[Description("Gets or sets the name of the data source.")]
		[DefaultValue("")]
		[PropertyCode(FieldPropertyCodes.DataSource)]
		public override string DataSource
		{
			get { return base.DataSource; }
			set { base.DataSource = value; }
		}

		string IDateComboField.DataSource
		{
			get { return DataSource; }
			set { DataSource = value; }
		}

		[PropertyCategory(PropertyCategories.Misc)]
		[DefaultValue("")]
		[Description("Gets or sets the date format string (if Form.AutoDetectDateFormats is false).")]
		[PropertyCode(FieldPropertyCodes.DateFormat)]
		[PropertyEditor("DateFormatPropertyEditor")]
		public override string DateFormat
		{
			// Reads pass through TrimDateFormat, so the stored value, or the base default, comes
			// back adjusted to fit the host length.
			get { return TrimDateFormat((string)this["DateFormat", base.DateFormat]); }
			set
			{
				// The check runs before trimming, so a format whose sample rendering is too long
				// throws here instead of being shortened. After storing, the date and display
				// format are detected again so that DisplayDateFormat listeners see the new value.
				if (!ValidateDateFormat(value))
				{
					throw new InvalidOperationException("'DateFormat' exceeds field length.");
				}
				this["DateFormat"] = TrimDateFormat(value);
				DetectSelectedDateAndFormat();
				OnPropertyChanged("DisplayDateFormat");
			}
		}

		public string DisplayDateFormat
		{
			get {
				// Worked out lazily; this also sets SelectedDate as a side effect.
				if (m_DisplayDateFormat == null)
				{
					DetectSelectedDateAndFormat();
				}

				return m_DisplayDateFormat;
			}
		}

		[PropertyCategory(PropertyCategories.Font)]
		[DefaultValue(false)]
		[Description("Gets or sets a value which determines if text should be shown in a bold font.")]
		[PropertyCode(FieldPropertyCodes.FontBold)]
		public override bool FontBold
		{
			get { return base.FontBold; }
			set { base.FontBold = value; }
		}

		[PropertyCategory(PropertyCategories.Font)]
		[DefaultValue(false)]
		[Description("Gets or sets a value which determines if text should be shown with an italic style.")]
		[PropertyCode(FieldPropertyCodes.FontItalic)]
		public override bool FontItalic
		{
			get { return base.FontItalic; }
			set { base.FontItalic = value; }
		}

		[PropertyCategory(PropertyCategories.Font)]
		[DefaultValue("")]
		[Description("Gets or sets the name of the font family used to display text.")]
		[PropertyCode(FieldPropertyCodes.FontName)]
		[PropertyEditor("FontNamePropertyEditor")]
		public override string FontName
		{
			get { return base.FontName; }
			set { base.FontName = value; }
		}

		[PropertyCategory(PropertyCategories.Font)]
		[DefaultValue(11)]
		[Description("Gets or sets the font point size used to display text.")]
		[PropertyCode(FieldPropertyCodes.FontSize)]
		[PropertyEditor("FontSizePropertyEditor")]
		public override int FontSize
		{
			get { return base.FontSize; }
			set { base.FontSize = value; }
		}

		[PropertyCategory(PropertyCategories.Font)]
		[DefaultValue(false)]
		[Description("Gets or sets a value which determines if text should be shown underlined.")]
		[PropertyCode(FieldPropertyCodes.FontUnderline)]
		public override bool FontUnderline
		{
			get { return base.FontUnderline; }
			set { base.FontUnderline = value; }
		}

		[PropertyCategory(PropertyCategories.Appearance)]
		[DefaultValue(LookColor.Black)]
		[Description("Gets or sets the foreground (text) color of the control.")]
		[TypeConverter(typeof(LookColorConverter))]
		[PropertyCode(FieldPropertyCodes.ForeColor)]
		public LookColor ForeColor {
			get { return (LookColor) this["ForeColor", ForeColorDefault]; }
			set { this["ForeColor"] = value; }
		}

		[PropertyCategory(PropertyCategories.Misc)]
		[DefaultValue(0)]
		[Description("Gets or sets the data type format which determines which characters are allowed for user input.")]
		[PropertyCode(FieldPropertyCodes.Format)]
		[TypeConverter(typeof(EnumConverter<Format>))]
		public Format Format {
			// Writes are silently dropped unless the screen is in design mode or the control is
			// added.
			get { return (Format) this["Format"]; }
			set
			{
				if (Screen.IsDesignMode || IsAdded) {
					this["Format"] = value;
				}
			}
		}

		[PropertyCategory(PropertyCategories.Behaviour)]
		[DefaultValue(false)]
		[Description("Gets or sets a value which specfies the start of a group of controls.")]
		[PropertyCode(FieldPropertyCodes.GroupStart)]
		[Advanced]
		[NewlookObsolete]
		public bool GroupStart {
			get { return (bool) this["GroupStart"]; }
			set { this["GroupStart"] = value; }
		}

		[Browsable(false)]
		public bool HasChanged { get; set; }

		[PropertyCategory(PropertyCategories.Behaviour)]
		[DefaultValue(0)]
		[Description("Gets or sets the maximum number of characters that can be entered.")]
		[PropertyCode(FieldPropertyCodes.MaxLength)]
		public int MaxLength {
			get { return (int) this["MaxLength", MaxLengthDefault]; }
			set
			{
				// Changing the length re-detects the date and format, then raises a Text change so
				// bound views refresh.
				this["MaxLength"] = value;
				DetectSelectedDateAndFormat();
				OnPropertyChanged("Text");
			}
		}

		private int MaxLengthDefault {
			// With no stored MaxLength, the host field's output length is used.
			get { return HostField.OutLength; }
		}

        int ITextFacet.MaxLength {
			get { return MaxLength; }
			set { MaxLength = value; }
		}

		[PropertyCategory(PropertyCategories.Events)]
		[DefaultValue("")]
		[Description("Gets or sets the name of the macro or script to be run when the Change event occurs.")]
		[PropertyCode(FieldPropertyCodes.OnChange)]
		public string OnChange {
			get { return (String) this["OnChange"]; }
			set { this["OnChange"] = value; }
		}

		[PropertyCategory(PropertyCategories.Events)]
		[DefaultValue("")]
		[Description("Gets or sets the name of the macro or script to be run when the Click event occurs.")]
		[PropertyCode(FieldPropertyCodes.OnClick)]
		[Advanced]
		public string OnClick {
			get { return (String) this["OnClick"]; }
			set { this["OnClick"] = value; }
		}

		[PropertyCategory(PropertyCategories.Events)]
		[DefaultValue("")]
		[Description("Gets or sets the name of the macro or script to be run when the DblClick event occurs.")]
		[PropertyCode(FieldPropertyCodes.OnDblClick)]
		[Advanced]
		public string OnDblClick {
			get { return (String) this["OnDblClick"]; }
			set { this["OnDblClick"] = value; }
		}

		[PropertyCategory(PropertyCategories.Events)]
		[DefaultValue("")]
		[Description("Gets or sets the name of the macro or script to be run when the DropDown event occurs.")]
		[PropertyCode(FieldPropertyCodes.OnDropDown)]
		[SupportedProduct(SupportedProduct.Workstation)]
		public string OnDropDown {
			get { return (String) this["OnDropDown"]; }
			set { this["OnDropDown"] = value; }
		}

		[PropertyCategory(PropertyCategories.Events)]
		[DefaultValue("")]
		[Description("Gets or sets the name of the macro or script to be run when the GotFocus event occurs.")]
		[PropertyCode(FieldPropertyCodes.OnGotFocus)]
		[Advanced]
		[SupportedProduct(SupportedProduct.Workstation)]
		public string OnGotFocus {
			get { return (String) this["OnGotFocus"]; }
			set { this["OnGotFocus"] = value; }
		}

		[PropertyCategory(PropertyCategories.Events)]
		[DefaultValue("")]
		[Description("Gets or sets the name of the macro or script to be run when the LostFocus event occurs.")]
		[PropertyCode(FieldPropertyCodes.OnLostFocus)]
		[Advanced]
		[SupportedProduct(SupportedProduct.Workstation)]
		public string OnLostFocus {
			get { return (String) this["OnLostFocus"]; }
			set { this["OnLostFocus"] = value; }
		}

		[PropertyCategory(PropertyCategories.Misc)]
		[DefaultValue("")]
		[Description("Gets or sets a short hint (a word or short phrase) intended to aid the user with data entry when " +
		             "the control has no value.")]
		[PropertyCode(FieldPropertyCodes.Placeholder)]
		[Advanced]
		public string Placeholder {
			get { return (string) this["Placeholder"]; }
			set { this["Placeholder"] = value; }
		}

		[PropertyCategory(PropertyCategories.Behaviour)]
		[DefaultValue(false)]
		[Description("Gets or sets the read-only status of the control.")]
		[PropertyCode(FieldPropertyCodes.ReadOnly)]
		public override bool ReadOnly
		{
			get { return base.ReadOnly; }
			set { base.ReadOnly = value; }
		}

		[Browsable(false)]
		public DateTime SelectedDate {
			// The setter always raises SelectedDate, even when the value is unchanged;
			// DetectSelectedDateAndFormat compares first to avoid a redundant notification.
			get { return m_SelectedDate; }
			set {
					m_SelectedDate = value;
					OnPropertyChanged("SelectedDate");
			}
		}

		[PropertyCategory(PropertyCategories.Behaviour)]
		[DefaultValue(true)]
		[Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control.")]
		[PropertyCode(FieldPropertyCodes.TabStop)]
		[Advanced]
		public override bool TabStop {
			get { return (bool) this["TabStop", TabStopDefault]; }
			set { this["TabStop"] = value; }
		}

		[PropertyCategory(PropertyCategories.Misc)]
		[DefaultValue("Text")]
		[Description("Gets or sets the text content of the control.")]
		[PropertyCode(FieldPropertyCodes.Text)]
		public override string Text {
			get { return base.Text; }
			set
			{
				// Assigning the current text is a no-op: HasChanged stays as it is and the
				// variable is not updated. This setter does not re-detect SelectedDate.
				if (Text != value)
				{
					if (!string.IsNullOrEmpty(value))
					{
						// The length check applies only to non-empty text on a control that is not
						// added. For example, with an OutLength of 8, a 10-character value throws.
						if (!IsAdded && value.Length > HostField.OutLength)
						{
							throw new InvalidOperationException("'Text' exceeds field length.");
						}
					}

					base.Text = value;
					HasChanged = true;
					// An unnamed control's summary is presumably built from its text, so it is
					// refreshed here.
					if (string.IsNullOrEmpty(Name)) {
						OnPropertyChanged("Summary");
					}
					// Keeps the bound variable in step. UpdateVariableValue comes back through
					// this setter, and the equality check above stops it from looping.
					UpdateVariableFromValue(Variable, new Objects.Value(value));
				}
			}
		}

		string ITextFacet.Text {
			get { return Text; }
			set { Text = value; }
		}

		[PropertyCategory(PropertyCategories.Misc)]
		[DefaultValue("")]
		[Description("Gets or sets the control's tool-tip text.")]
		[PropertyCode(FieldPropertyCodes.ToolTipText)]
		public string ToolTipText {
			get { return (string) this["ToolTipText"]; }
			set { this["ToolTipText"] = value; }
		}

		[PropertyCategory(PropertyCategories.Misc)]
		[DefaultValue(ControlType.DateCombo)]
		[Description("Gets the control's type.")]
		[PropertyCode(FieldPropertyCodes.FieldType)]
		[TypeConverter(typeof(EnumConverter<ControlType>))]
		[Advanced]
		public override ControlType Type {
			get { return ControlType.DateCombo; }
		}

		[PropertyCategory(PropertyCategories.Misc)]
		[DefaultValue(false)]
		[Description("Gets or sets a value which causes user input to be converted to uppercase.")]
		[PropertyCode(FieldPropertyCodes.Uppercase)]
		[Advanced]
		public bool Uppercase {
			get { return (bool) this["Uppercase"]; }
			set { this["Uppercase"] = value; }
		}

		[PropertyCategory(PropertyCategories.Misc)]
		[DefaultValue("")]
		[Description("Gets or sets the name of the variable that stays synchronized with the contents of the control.")]
		[PropertyCode(FieldPropertyCodes.Variable)]
		public string Variable {
			get { return base.Variable; }
			set { base.Variable = value; }
		}

		internal override void Create()
		{
			base.Create();
			DetectSelectedDateAndFormat();
		}

		public override Field Clone()
		{
			// The single-argument constructor gives the clone its own new manual host field; Copy
			// then brings over the property values.
			var clone = new DateComboField(Screen);
			clone.Copy(this);

			return clone;
		}

		public override DisplayCategory DisplayCategory 
		{
			// An added control reports UNKNOWNUNPROTECTED; any other control reports EXTENDED.
			get { return IsAdded ? DisplayCategory.UNKNOWNUNPROTECTED : DisplayCategory.EXTENDED; }
		}

		public override ObjectMetaInfo ObjectMetaInfo
		{
			get
			{
				// Computed once and cached. On generated forms it is passed through
				// DdsUtilities.CustomizeMetaInfo, and a later change to IsGeneratedForm has no
				// effect on the cached value.
				if (m_ObjectMetaInfo == null)
				{
					m_ObjectMetaInfo = base.ObjectMetaInfo;
					if (Screen.IsGeneratedForm)
					{
						m_ObjectMetaInfo = DdsUtilities.CustomizeMetaInfo(m_ObjectMetaInfo);
					}
				}

				return m_ObjectMetaInfo;
			}
		}

		bool ITextFacet.Validate(ref string text, out Exception exception)
		{
			return ValidateText(ref text, out exception);
		}

		public void Change()
		{
			// The modified-data tag on the host field's format word is set before the OnChange
			// script runs, so the script already sees the field flagged as modified.
			HostField.FieldFormatWord.IsModifiedDataTag = true;
			TriggerEvent("OnChange", OnChange);
		}

		public TriggerResult Click()
		{
			// OnClick is first tried as a hyperlink, and the script runs only if that fails. The
			// result bubbles up either way; it stays DefaultResult when the link opened.
			TriggerResult result = TriggerResult.DefaultResult;

			//If opening hyper link is not successful, then trigger event
            if (!OpenHyperlink(OnClick)) result = TriggerEvent("OnClick", OnClick);

			BubbleClickEvent(result);

			return result;
		}

		public Objects.Value? GetVariableValue()
		{
			// The variable value is always the raw Text, not the parsed SelectedDate.
			return new Objects.Value(Text);
		}

		public void UpdateVariableValue(Objects.Value value)
		{
			// Casts the value to String and goes through the Text setter, so the length check and
			// change tracking apply.
			Text = (String) value;
		}

		internal override System.Drawing.Size GetDefaultSize()
		{
			// Default design size in pixels: 120 wide and 18 high.
			return new System.Drawing.Size(120, 18);
		}

		private void DetectSelectedDateAndFormat()
		{
			// Starts from the configured format and the current SelectedDate.
			string dateFormat = DateFormat;
			DateTime date = SelectedDate;

			// With no date selected, today's date (time stripped) is used, so a blank Text still
			// ends with SelectedDate set to today.
			if (date == DateTime.MinValue) date = DateTime.Now.Date;

			if (!string.IsNullOrWhiteSpace(Text))
			{
				// The text is parsed against the configured DateFormat, which gives the same value
				// as dateFormat at this point.
				var actualDate = new LDate().StringToDate(Text, DateFormat, out var year, out var month, out var day, out var detectedDateFormat);

				switch (actualDate)
				{
					// For these three outcomes, the format detected from the text replaces the
					// configured one, but only when the screen auto-detects date formats; other
					// outcomes keep the configured format.
					case DateResult.Success:
					case DateResult.SuccessTwoDigitYear:
					case DateResult.WarningBadValues:
						if (Screen.AutoDetectDateFormats)
						{
							dateFormat = detectedDateFormat;
						}
						break;
				}

				// Only a full Success replaces the date. A two-digit-year or bad-value parse may
				// change the format, yet it keeps the previous or default date.
				if (actualDate == DateResult.Success)
				{
					date = new DateTime(year, month, day);
				}
			}

			// Assigns only on a real change, so listeners are not notified needlessly.
			if (date.CompareTo(m_SelectedDate) != 0)
			{
				SelectedDate = date;
			}

			// The cached format is trimmed to fit the host length, just like DateFormat reads.
			m_DisplayDateFormat = TrimDateFormat(dateFormat);
		}

		private bool ValidateDateFormat(string dateFormatValue)
		{
			// Added controls accept any format.
			if (IsAdded) return true;

			// Renders a fixed sample date with a four-digit year and two-digit month and day, so
			// the widest result of the format is measured. The result code is ignored, and only
			// the rendered length is compared with HostLength.
			var calculatedDateFormatResult = new LDate().DateToString(2000, 12, 31, dateFormatValue, out var calculatedDateFormat);

			return calculatedDateFormat.Length <= HostLength;
		}
		
		private string TrimDateFormat(string value)
		{
			// A lone 'y' is widened to two; for example "M/d/y" becomes "M/d/yy".
			if (value.Count(x => x == 'y') == 1) {
				value = value.Replace("y", "yy");
			}

			// When the rendered sample is still too long, the first "yyyy" is cut to "yy" and the
			// format string is then truncated to HostLength characters. For example, with
			// HostLength 8, "MM/dd/yyyy" renders to 10 characters, becomes "MM/dd/yy" and stays as
			// it is after truncation.
			if (!ValidateDateFormat(value))
			{
				var four = value.IndexOf("yyyy", StringComparison.Ordinal);
				if (four >= 0)
				{
					value = value.Substring(0, four) + "yy" + value.Substring(four + 4);
				}

				// The truncation counts characters of the format string, not of its rendered
				// output.
				int length = Math.Min(value.Length, HostLength);
				value = value.Substring(0, length);
			}

			return value;
		}

		/// <summary>
		/// Explicit interface member that exposes ObjectName to IObjectMetaInfoAccessor callers.
		/// </summary>
		string IObjectMetaInfoAccessor.ObjectName {
			get { return ObjectName; }
		}
	}
}
