/*
 * Implements a data-bound navigation control that reads records from a database and pushes the
 * current record's values into other fields on the same screen. Its settings are stored through
 * the field's name-keyed indexer. ConnectDataSource turns them into a DbNavigator built by the
 * injected factory for the chosen Server. UpdateDependentFields creates that navigator on first
 * use, reads the first record and copies column values into the Text or Caption of matching
 * fields. The Click, BOF and EOF methods move the navigator and refresh the bound fields before
 * running the configured event macro. The navigator belongs to this field and is released in
 * Dispose.
 */
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Recognition;
using ixrinia.Repository.Interfaces;
using ixrinia.Configuration;
using ixrinia.Communications;
using ixrinia.Database;
using ixrinia.License;
using ixrinia.Fields;
using ixrinia.Utilities;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace ixrinia.ApplicationContext
{
    [ixrinia.Objects.ObjectClass(ixrinia.Objects.ObjectClass.Building)]
    [ixrinia.Objects.ControlType(ixrinia.Objects.ControlType.Data, true)]
    public class DataField : ixrinia.ApplicationContext.Field, ixrinia.Fields.IDataField, ixrinia.Fields.IEventFacet
    {
        /// <summary>
        /// Factory that builds a navigator for a given Server setting. It is kept so that Clone can
        /// hand the same factory to the copy.
        /// </summary>
        private Func<DBServerType, DbNavigator> CreateDbNavigator { get; }

        /// <summary>
        /// The open navigator for the bound data source. It is null until UpdateDependentFields
        /// connects successfully and null again after Dispose, and the record-moving helpers do
        /// nothing while it is null.
        /// </summary>
        protected DbNavigator Navigator { get; private set; }

        public DataField(ixrinia.ApplicationContext.Screen screen, Func<DBServerType, DbNavigator> createDbNavigator) : this(screen, new ixrinia.Recognition.HostField(screen.HostScreen)
        {
            Type = ixrinia.Objects.FieldType.Data
        }, createDbNavigator)
        {
        }

        public DataField(ixrinia.ApplicationContext.Screen screen, ixrinia.Recognition.HostField hostField, Func<DBServerType, DbNavigator> createDbNavigator) : base(screen, hostField)
        {
            // Marks the host field as bound data, including a host field supplied by the caller,
            // which is changed in place.
            hostField.Class = FieldClass.BoundData;
            CreateDbNavigator = createDbNavigator;
        }

        protected override void Dispose(bool dispose)
        {
            // After the base cleanup, the navigator is disposed and cleared, so a later
            // UpdateDependentFields call opens a new connection instead of reusing the disposed
            // one.
            base.Dispose(dispose);
            if (Navigator != null)
            {
                Navigator.Dispose();
                Navigator = null;
            }
        }

        #region public properties

        [ixrinia.Objects.PropertyCategory("Appearance")]
        [System.ComponentModel.Description("Gets or sets the background color of the control.")]
        [System.ComponentModel.DefaultValue(0xffffff)]
        [System.ComponentModel.TypeConverter(typeof(ixrinia.Utilities.LookColorConverter))]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.BackColor)]
        public override ixrinia.Utilities.LookColor BackColor
        {
            get
            {
                // This override only attaches the data control's attributes (category, white
                // default, property code); the value is still stored in the base property.
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
            }
        }

        /// <summary>
        /// ConnectDataSource hands this value to the navigator when it builds one, so changing it
        /// later has no effect on a navigator that is already open.
        /// </summary>
        [ixrinia.Objects.PropertyCategory("Data")]
        [System.ComponentModel.Description("Gets or sets the action to take when the beginning of the recordset is reached.")]
        [System.ComponentModel.DefaultValue(DataBOFAction.StopAndWarn)]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.BOFAction)]
        [System.ComponentModel.TypeConverter(typeof(ixrinia.Utilities.EnumConverter<ixrinia.Fields.DataBOFAction>))]
        public DataBOFAction BOFAction
        {
            get
            {
                // The getter unboxes the indexer value directly, so the stored value must already
                // be a DataBOFAction; a missing value or one of another type fails the cast.
                return (DataBOFAction)this["BOFAction"];
            }
            set
            {
                this["BOFAction"] = value;
            }
        }

        [ixrinia.Objects.PropertyCategory("Data")]
        [System.ComponentModel.Description("Gets or sets the command type in the source object (ADO only).")]
        [System.ComponentModel.DefaultValue(DBCommandType.Unknown)]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.CommandType)]
        [System.ComponentModel.TypeConverter(typeof(ixrinia.Utilities.EnumConverter<ixrinia.Fields.DBCommandType>))]
        public DBCommandType CommandType
        {
            get
            {
                return (DBCommandType)this["CommandType"];
            }
            set
            {
                this["CommandType"] = value;
            }
        }

        [ixrinia.Objects.PropertyCategory("Data")]
        [System.ComponentModel.Description("Gets the connection string used to establish a connection to the data source.")]
        [System.ComponentModel.DefaultValue("")]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.ConnectionString)]
        [ixrinia.Objects.PropertyEditor("ConnectionStringPropertyEditor")]
        public string ConnectionString
        {
            get
            {
                // ConnectDataSource reads this setting again through GetText with an empty
                // default, so while it is unset no connection is attempted.
                return (string)this["ConnectionString"];
            }
            set
            {
                this["ConnectionString"] = value;
            }
        }

        /// <summary>
        /// Cursor location, cursor type, lock type and command type are read only when
        /// ConnectDataSource calls Open, so changing them affects only the next connection.
        /// </summary>
        [ixrinia.Objects.PropertyCategory("Data")]
        [System.ComponentModel.Description("Gets the location of the cursor service for a recordset (ADO only).")]
        [System.ComponentModel.DefaultValue(DBCursorLocation.Client)]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.CursorLocation)]
        [System.ComponentModel.TypeConverter(typeof(ixrinia.Utilities.EnumConverter<ixrinia.Fields.DBCursorLocation>))]
        public DBCursorLocation CursorLocation
        {
            get
            {
                return (DBCursorLocation)this["CursorLocation"];
            }
            set
            {
                this["CursorLocation"] = value;
            }
        }

        [ixrinia.Objects.PropertyCategory("Data")]
        [System.ComponentModel.Description("Gets the type of cursor for the recordset (ADO only).")]
        [System.ComponentModel.DefaultValue(DBCursorType.Static)]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.CursorType)]
        [System.ComponentModel.TypeConverter(typeof(ixrinia.Utilities.EnumConverter<ixrinia.Fields.DBCursorType>))]
        public DBCursorType CursorType
        {
            get
            {
                return (DBCursorType)this["CursorType"];
            }
            set
            {
                this["CursorType"] = value;
            }
        }

        public override DisplayCategory DisplayCategory
        {
            get
            {
                // The reported display category is fixed, whatever the field's settings are.
                return ixrinia.Configuration.DisplayCategory.UNKNOWNUNPROTECTED;
            }
        }

        /// <summary>
        /// Like BOFAction, this value is copied to the navigator only when ConnectDataSource builds
        /// it.
        /// </summary>
        [ixrinia.Objects.PropertyCategory("Data")]
        [System.ComponentModel.Description("Gets or sets the action to take when the end of the recordset is reached.")]
        [System.ComponentModel.DefaultValue(DataEOFAction.DoNothingAndWarn)]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.EOFAction)]
        [System.ComponentModel.TypeConverter(typeof(ixrinia.Utilities.EnumConverter<ixrinia.Fields.DataEOFAction>))]
        public DataEOFAction EOFAction
        {
            get
            {
                return (DataEOFAction)this["EOFAction"];
            }
            set
            {
                this["EOFAction"] = value;
            }
        }

        [ixrinia.Objects.PropertyCategory("Appearance")]
        [System.ComponentModel.Description("Gets or sets the foreground (text) color of the control.")]
        [System.ComponentModel.DefaultValue(0x000000)]
        [System.ComponentModel.TypeConverter(typeof(ixrinia.Utilities.LookColorConverter))]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.ForeColor)]
        public ixrinia.Utilities.LookColor ForeColor
        {
            get
            {
                return (ixrinia.Utilities.LookColor)this["ForeColor", ForeColorDefault];
            }
            set
            {
                this["ForeColor"] = value;
            }
        }

        [ixrinia.Objects.PropertyCategory("Behaviour")]
        [System.ComponentModel.Description("Gets or sets a value which specfies the start of a group of controls.")]
        [System.ComponentModel.DefaultValue(false)]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.GroupStart)]
        [ixrinia.Objects.Advanced]
        [ixrinia.Objects.NewlookObsolete(true)]
        public bool GroupStart
        {
            get
            {
                return (bool)this["GroupStart"];
            }
            set
            {
                this["GroupStart"] = value;
            }
        }

        [ixrinia.Objects.PropertyCategory("Data")]
        [System.ComponentModel.Description("Gets the type of lock placed on records in a recordset when editing (ADO only).")]
        [System.ComponentModel.DefaultValue(DBLockType.Optimistic)]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.LockType)]
        [System.ComponentModel.TypeConverter(typeof(ixrinia.Utilities.EnumConverter<ixrinia.Fields.DBLockType>))]
        public DBLockType LockType
        {
            get
            {
                return (DBLockType)this["LockType"];
            }
            set
            {
                this["LockType"] = value;
            }
        }

        [ixrinia.Objects.PropertyCategory("Events")]
        [System.ComponentModel.Description("Gets or sets the name of the macro or script to be run when the BOF event occurs.")]
        [System.ComponentModel.DefaultValue("")]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.OnBOF)]
        public string OnBOF
        {
            get
            {
                // BOF passes this macro or script name to TriggerEvent under the event name
                // "OnBOF".
                return (string)this["OnBOF"];
            }
            set
            {
                this["OnBOF"] = value;
            }
        }

        [ixrinia.Objects.PropertyCategory("Events")]
        [System.ComponentModel.Description("Gets or sets the name of the macro or script to be run when the Change event occurs.")]
        [System.ComponentModel.DefaultValue("")]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.OnChange)]
        public string OnChange
        {
            get
            {
                return (string)this["OnChange"];
            }
            set
            {
                this["OnChange"] = value;
            }
        }

        [ixrinia.Objects.PropertyCategory("Events")]
        [System.ComponentModel.Description("Gets or sets the name of the macro or script to be run when the first record button is pressed.")]
        [System.ComponentModel.DefaultValue("")]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.OnClickFirst)]
        public string OnClickFirst
        {
            get
            {
                return (string)this["OnClickFirst"];
            }
            set
            {
                this["OnClickFirst"] = value;
            }
        }

        [ixrinia.Objects.PropertyCategory("Events")]
        [System.ComponentModel.Description("Gets or sets the name of the macro or script to be run when the last record button is pressed.")]
        [System.ComponentModel.DefaultValue("")]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.OnClickLast)]
        public string OnClickLast
        {
            get
            {
                return (string)this["OnClickLast"];
            }
            set
            {
                this["OnClickLast"] = value;
            }
        }

        [ixrinia.Objects.PropertyCategory("Events")]
        [System.ComponentModel.Description("Gets or sets the name of the macro or script to be run when the next record button is pressed.")]
        [System.ComponentModel.DefaultValue("")]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.OnClickNext)]
        public string OnClickNext
        {
            get
            {
                return (string)this["OnClickNext"];
            }
            set
            {
                this["OnClickNext"] = value;
            }
        }

        [ixrinia.Objects.PropertyCategory("Events")]
        [System.ComponentModel.Description("Gets or sets the name of the macro or script to be run when the previous record button is pressed.")]
        [System.ComponentModel.DefaultValue("")]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.OnClickPrevious)]
        public string OnClickPrevious
        {
            get
            {
                return (string)this["OnClickPrevious"];
            }
            set
            {
                this["OnClickPrevious"] = value;
            }
        }

        [ixrinia.Objects.PropertyCategory("Events")]
        [System.ComponentModel.Description("Gets or sets the name of the macro or script to be run when the EOF event occurs.")]
        [System.ComponentModel.DefaultValue("")]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.OnEOF)]
        public string OnEOF
        {
            get
            {
                return (string)this["OnEOF"];
            }
            set
            {
                this["OnEOF"] = value;
            }
        }

        // The data control raises no double-click or drop-down event; the focus events below are
        // the ones its view triggers through IEventFacet.
        string ixrinia.Fields.IEventFacet.OnDblClick { get => string.Empty; set { } }
        string ixrinia.Fields.IEventFacet.OnDropDown { get => string.Empty; set { } }

        [ixrinia.Objects.PropertyCategory("Events")]
        [System.ComponentModel.Description("Gets or sets the name of the macro or script to be run when the GotFocus event occurs.")]
        [System.ComponentModel.DefaultValue("")]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.OnGotFocus)]
        [ixrinia.Objects.Advanced]
        [ixrinia.Objects.SupportedProduct(ixrinia.Objects.SupportedProduct.NewlookSessionClient)]
        public string OnGotFocus
        {
            get
            {
                return (string)this["OnGotFocus"];
            }
            set
            {
                this["OnGotFocus"] = value;
            }
        }

        [ixrinia.Objects.PropertyCategory("Events")]
        [System.ComponentModel.Description("Gets or sets the name of the macro or script to be run when the LostFocus event occurs.")]
        [System.ComponentModel.DefaultValue("")]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.OnLostFocus)]
        [ixrinia.Objects.Advanced]
        [ixrinia.Objects.SupportedProduct(ixrinia.Objects.SupportedProduct.NewlookSessionClient)]
        public string OnLostFocus
        {
            get
            {
                return (string)this["OnLostFocus"];
            }
            set
            {
                this["OnLostFocus"] = value;
            }
        }

        [ixrinia.Objects.PropertyCategory("Data")]
        [System.ComponentModel.Description("Gets the connection string used to establish a connection to the data source.")]
        [System.ComponentModel.DefaultValue(ixrinia.Fields.DBServerType.Unknown)]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.Server)]
        [System.ComponentModel.TypeConverter(typeof(ixrinia.Utilities.EnumConverter<ixrinia.Fields.DBServerType>))]
        public DBServerType Server
        {
            get
            {
                // ConnectDataSource passes this value to the navigator factory, so it selects
                // which navigator is built.
                return (DBServerType)this["Server"];
            }
            set
            {
                this["Server"] = value;
            }
        }

        [ixrinia.Objects.PropertyCategory("Data")]
        [System.ComponentModel.Description("Gets or sets the name of the data source.")]
        [System.ComponentModel.DefaultValue("")]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.Source)]
        public string Source
        {
            get
            {
                // This is the name opened on the connection. Like ConnectionString, it must be
                // non-empty for ConnectDataSource to try to connect.
                return (string)this["Source"];
            }
            set
            {
                this["Source"] = value;
            }
        }

        [ixrinia.Objects.PropertyCategory("Behaviour")]
        [System.ComponentModel.Description("Gets or sets a value which determines whether the Tab key can be used to set focus to the control.")]
        [System.ComponentModel.DefaultValue(true)]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.TabStop)]
        [ixrinia.Objects.Advanced]
        public override bool TabStop
        {
            get
            {
                return (bool)this["TabStop", TabStopDefault];
            }
            set
            {
                this["TabStop"] = value;
            }
        }

        [ixrinia.Objects.PropertyCategory("Behaviour")]
        [System.ComponentModel.Description("Gets or sets a value which specifies if the control will receive focus when the user clicks on it.")]
        [System.ComponentModel.DefaultValue(false)]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.TakeFocusOnClick)]
        [ixrinia.Objects.Advanced]
        [ixrinia.Objects.NewlookObsolete(true)]
        public bool TakeFocusOnClick
        {
            get
            {
                return (bool)this["TakeFocusOnClick"];
            }
            set
            {
                this["TakeFocusOnClick"] = value;
            }
        }

        [ixrinia.Objects.PropertyCategory("Misc")]
        [System.ComponentModel.Description("Gets the control's type.")]
        [System.ComponentModel.DefaultValue(ixrinia.Objects.ControlType.Data)]
        [ixrinia.Objects.PropertyCode(ixrinia.Fields.FieldPropertyCodes.TypeInt)]
        [System.ComponentModel.TypeConverter(typeof(ixrinia.Utilities.EnumConverter<ixrinia.Objects.ControlType>))]
        [ixrinia.Objects.Advanced]
        public override ixrinia.Objects.ControlType Type
        {
            get
            {
                return ixrinia.Objects.ControlType.Data;
            }
        }

        #endregion


        #region public functions

        public void BOF()
        {
            // MoveToFirstRecord does nothing when there is no navigator or UpdateCurrentRecord
            // returns false, but the OnBOF macro is triggered either way.
            this.MoveToFirstRecord();
            this.TriggerEvent("OnBOF", this.OnBOF);
        }

        public void EOF()
        {
            // EOF mirrors BOF: it jumps to the last record when possible, then runs OnEOF whether
            // or not the move happened.
            this.MoveToLastRecord();
            this.TriggerEvent("OnEOF", this.OnEOF);
        }

        public void Change()
        {
            // Change only runs the OnChange macro; no record is moved and no field is refreshed.
            this.TriggerEvent("OnChange", this.OnChange);
        }

        public void ClickFirst()
        {
            // When the move succeeds, the bound fields are already refreshed before OnClickFirst
            // runs, so the macro sees the first record's values in them.
            this.MoveToFirstRecord();
            this.TriggerEvent("OnClickFirst", this.OnClickFirst);
        }

        public void ClickLast()
        {
            this.MoveToLastRecord();
            this.TriggerEvent("OnClickLast", this.OnClickLast);
        }

        public void ClickNext()
        {
            // What happens past the last record is up to the navigator's own read, which was given
            // the EOF action in ConnectDataSource.
            this.MoveToNextRecord();
            this.TriggerEvent("OnClickNext", this.OnClickNext);
        }

        public void ClickPrevious()
        {
            this.MoveToPreviousRecord();
            this.TriggerEvent("OnClickPrevious", this.OnClickPrevious);
        }

        public override Field Clone()
        {
            // The copy shares the navigator factory but starts with a new host field from the
            // constructor; Copy then brings over this field's settings.
            var field = new ixrinia.ApplicationContext.DataField(this.Screen, this.CreateDbNavigator);
            field.Copy(this);
            return field;
        }

        #endregion


        #region protected functions

        internal override Size GetDefaultSize()
        {
            // A newly placed data control is 88 by 25.
            return new Size(88, 25);
        }

        protected DbNavigator ConnectDataSource()
        {
            // Both values are read with an empty default. If either one is empty, null is returned
            // without checking the license or creating a navigator.
            string source = this.GetText(FieldPropertyCodes.ConnectionString, string.Empty);
            string name = this.GetText(FieldPropertyCodes.Source, string.Empty);
            if (source.Length == 0 || name.Length == 0)
            {
                return null;
            }
            else
            {
                try
                {
                    var license = LicenseSingleton.License;
                    // The license exception is thrown inside the try block, so it ends up in the
                    // catch below: the message is traced and the method returns null, as for any
                    // other connection failure.
                    if (!license.IsDatabaseSupportAllowed)
                    {
                        throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.DataSourceNotSupported);
                    }
                    // The BOF and EOF actions are set on the new navigator before Connect and
                    // Open. The casts convert the field's enum values to the database enums by
                    // their underlying numbers.
                    DbNavigator navigator = this.CreateDbNavigator(this.Server);
                    navigator.SetBofAction((DatabaseBOFAction)this.BOFAction);
                    navigator.SetEofAction((DatabaseEOFAction)this.EOFAction);
                    navigator.Connect(source);
                    // Opens the Source name with the field's cursor location, cursor type, lock
                    // type and command type settings.
                    navigator.Open(name, this.CursorLocation, this.CursorType, this.LockType, this.CommandType);
                    return navigator;
                }
                catch (Exception exception)
                {
                    // Only the exception message is traced. The caller gets null and treats the
                    // field as not connected.
                    DebugSingleton.Trace(exception.Message);
                }
                return null;
            }
        }

        internal override void UpdateDependentFields()
        {
            // The first call connects and reads the first record. If connecting fails, Navigator
            // stays null and the next call tries again. If only ReadFirstRecord fails, Navigator
            // is kept, so the next call skips both steps and goes straight to copying values.
            if (Navigator == null)
            {
                Navigator = ConnectDataSource();
                if (Navigator == null)
                {
                    return;
                }
                if (!Navigator.ReadFirstRecord())
                {
                    return;
                }
            }
            // Fields are matched by this field's DataSourceName. Without one, nothing is copied,
            // even if the navigator has just been opened.
            string dataSourceName = this.GetText(FieldPropertyCodes.DataSourceName, string.Empty);
            if (string.IsNullOrEmpty(dataSourceName))
            {
                return;
            }
            // A lazy query over the screen's fields. It skips zapped fields, keeps those whose
            // data source matches dataSourceName, looks up each one's data field name, and keeps
            // only names that exist as columns in the navigator. For example, a label bound to
            // this source with the data field name NAME is kept when the open record set has a
            // NAME column.
            foreach (var field in Screen
                .Fields
                .Select(field => new { innerField           = field,
                                   outerField              = field })
                .Where(a => !a.innerField.IsZapped)
                .Where(b => b.innerField.HasMatchingDataSource(dataSourceName))
                .Select(a => new { a.innerField, dataFieldName = a.innerField.DataFieldName() })
                .Where(c => Navigator.HasField(c.dataFieldName))
                .Select(x => new { field = x.innerField, dataFieldName = x.dataFieldName }))
            {
                Field currentField = field.field;
                int fieldIndex = Navigator.GetFieldIndex(field.dataFieldName);
                // At end of file no value is read, and the field keeps its current contents.
                if (!Navigator.IsEof())
                {
                    object value = Navigator.GetValue(fieldIndex);
                    // Text-like host field types receive the value in Text, and labels receive it
                    // in Caption; fields of any other type are left unchanged. For example, an
                    // Entry field bound to column CITY, whose current value is "Paris", gets Text
                    // = "Paris".
                    switch (currentField.HostField.Type)
                    {
                        case FieldType.Line:
                        case FieldType.Entry:
                        case FieldType.Long:
                        case FieldType.String:
                        case FieldType.CommandEntry:
                        case FieldType.StatusBar:
                        case FieldType.Bidi:
                        {
                            ObjectMetaInfo.SetProperty(currentField, "Text", value);
                            break;
                        }
                        case FieldType.Label:
                        {
                            ObjectMetaInfo.SetProperty(currentField, "Caption", value);
                            break;
                        }

                    }
                }
            }
        }

        private void MoveToFirstRecord()
        {
            // A null navigator yields false through ?? so nothing moves. These helpers never
            // connect, so before the first UpdateDependentFields call the Click methods only run
            // their macros. The record is read only after UpdateCurrentRecord returns true, and
            // then the bound fields are refreshed.
            if (this.Navigator?.UpdateCurrentRecord() ?? false)
            {
                this.Navigator.ReadFirstRecord();
                this.UpdateDependentFields();
            }
        }

        private void MoveToLastRecord()
        {
            if (this.Navigator?.UpdateCurrentRecord() ?? false)
            {
                this.Navigator.ReadLastRecord();
                this.UpdateDependentFields();
            }
        }

        private void MoveToNextRecord()
        {
            if (this.Navigator?.UpdateCurrentRecord() ?? false)
            {
                // Uses the same guard as MoveToFirstRecord; only the read call differs.
                this.Navigator.ReadNextRecord();
                this.UpdateDependentFields();
            }
        }

        private void MoveToPreviousRecord()
        {
            if (this.Navigator?.UpdateCurrentRecord() ?? false)
            {
                this.Navigator.ReadPreviousRecord();
                this.UpdateDependentFields();
            }
        }
        #endregion

        /// <summary>
        /// Explicit IObjectMetaInfoAccessor implementation that returns the base ObjectName.
        /// </summary>
        string ixrinia.Objects.IObjectMetaInfoAccessor.ObjectName
        {
            get
            {
                return base.ObjectName;
            }
        }
    }
}
