/*
 * Base for chart fields that turn an observable data source into Google DataTable JSON. Designer
 * properties (data source, domain axis, data axis) are evaluated by the property calculator into
 * their runtime counterparts. Assigning DataSource subscribes an observer whose OnNext sets
 * DataTable, and every new table recalculates both axes. When an axis cannot be calculated it
 * falls back to the table's first or second column name. DataTableJson combines the table with the
 * two axis column names and stays null until all three are present. The subscription is replaced
 * whenever the source changes and released on Dispose.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;

using Google.DataTable.Net.Wrapper;

using ixrinia.Fields;
using ixrinia.Repository;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.ApplicationContext
{
    public abstract class ChartField : Field, IChartField
    {
        /// <summary>
        /// Builds a new host field of the given chart type on the screen's host screen.
        /// </summary>
        protected ChartField(Screen screen, FieldType fieldType)
            : this (screen, new HostField(screen.HostScreen) { Type = fieldType })
        {
        }

        private string m_DomainAxis = String.Empty;
        private string m_DataAxis = String.Empty;

        protected ChartField(Screen screen, HostField hostField)
            : base(screen, hostField)
        {
            // One observer is created per field and reused for every subscription to a data
            // source.
            m_DataTableObserver = new DataTableObserver(this);
        }

        internal override void Create()
        {
            base.Create();
            // Only in design mode are the properties calculated right away, with no error
            // callback, so the designer shows resolved values.
            if (Screen.IsDesignMode)
            {
                CalculateProperties((CalculatePropertyErrorCallback)null);
            }
        }

        protected override bool CalculateProperties(CalculatePropertyHelper helper)
        {
            // Runs the data source, then the data axis, then the domain axis, and always reports
            // success.
            CalculateDataSource(helper);
            CalculateDataAxis(helper);
            CalculateDomainAxis(helper);
            return true;
        }

        #region PropertyHandlers

        [PropertyCategory(PropertyCategory.Data),
        DisplayName("DataSource"),
        Description("Gets or sets chart data."),
        DefaultValue(""),
        PropertyCode(GoogleChartPropertyCodes.DesignerDataSource),
        PropertyEditor("ControlPickerPropertyEditor"),
        DesignOnly(true)]
        public string DesignerDataSource
        {
            get
            {
                return (string)this[nameof(DesignerDataSource)];
            }
            set
            {
                this[nameof(DesignerDataSource)] = value;
                // Recalculating at once keeps the runtime DataSource in step with the designer
                // choice.
                CalculateDataSource(CreatePropertyCalculator());
            }
        }

        [PropertyCode(GoogleChartPropertyCodes.DataSource), Browsable(false), RuntimeOnly]
        public object DataSource
        {
            get { return m_DataSource; }

            set
            {
                // Reassigning the same instance returns early, so the source is not subscribed a
                // second time.
                if (ReferenceEquals(m_DataSource, value))
                {
                    return;
                }

                // The previous subscription is released first, so an old source can no longer push
                // tables into this field.
                if (m_ObserverSubscription != null)
                {
                    m_ObserverSubscription.Dispose();
                    m_ObserverSubscription = null;
                }

                // A value that does not implement IDataSource is treated like null: it clears
                // DataTable and subscribes nothing.
                m_DataSource = value as IDataSource;
                if (null == m_DataSource)
                {
                    DataTable = null;
                    return;
                }

                // Tables then arrive through the observer's OnNext, which assigns DataTable.
                m_ObserverSubscription = m_DataSource.Subscribe(m_DataTableObserver);
            }
        }

        public IDataTable DataTable
        {
            get
            {
                return m_DataTable;
            }

            set
            {
                SetProperty(ref m_DataTable, value);

                // A new table can change the column defaults, so both axes are recalculated inside
                // a ScopePropertyChanged scope that names the JSON and all four axis properties.
                using(new ScopePropertyChanged(this, nameof(DataTableJson),
                        nameof(DesignerDomainAxis), nameof(DomainAxis),
                        nameof(DesignerDataAxis), nameof(DataAxis)))
                {
                    CalculateDataAxis(CreatePropertyCalculator());
                    CalculateDomainAxis(CreatePropertyCalculator());
                }
            }
        }

        [PropertyCategory(PropertyCategory.Data),
        Description("Gets or sets chart Domain Axis. Must be type of string"),
        DisplayName("DomainAxis"),
        DefaultValue((string)null),
        PropertyCode(GoogleChartPropertyCodes.DesignerDomainAxis),
        DesignOnly(true)]
        public string DesignerDomainAxis
        {
            get
            {
                // With nothing stored, this falls back to the first column name of the current
                // table.
                return (string)this[nameof(DesignerDomainAxis), DomainAxisDefault];
            }
            set
            {
                this[nameof(DesignerDomainAxis)] = value;
                CalculateDomainAxis(CreatePropertyCalculator());
            }
        }

        /// <summary>
        /// For columns [Month, Sales] this yields "Month". It yields null when there is no table or
        /// the table has no columns.
        /// </summary>
        public string DomainAxisDefault
        {
            get
            {
                //default is first column as X axis
                if (DataTable == null)
                {
                    return null;
                }

                if (DataTable.Columns.Count <= 0)
                {
                    return null;
                }

                return DataTable.Columns[0].Name;
            }
        }

        [PropertyCode(GoogleChartPropertyCodes.DomainAxis), RuntimeOnly]
        public string DomainAxis
        {
            get
            {
                return m_DomainAxis;
            }

            set
            {
                // DataTableJson is named as well, because the JSON is built from this axis.
                SetProperty(ref m_DomainAxis, value, nameof(DataTableJson));
            }
        }

        [PropertyCategory(PropertyCategory.Data),
        Description("Gets or sets chart Data Axis. Must be type of decimal"),
        DisplayName("DataAxis"),
        DefaultValue((string)null),
        PropertyCode(GoogleChartPropertyCodes.DesignerDataAxis)]
        public string DesignerDataAxis
        {
            get
            {
                return (string)this[nameof(DesignerDataAxis), DataAxisDefault];
            }
            set
            {
                this[nameof(DesignerDataAxis)] = value;
                CalculateDataAxis(CreatePropertyCalculator());
            }
        }

        [PropertyCode(GoogleChartPropertyCodes.DataAxis), RuntimeOnly]
        public string DataAxis
        {
            get
            {
                return m_DataAxis;
            }

            set
            {
                SetProperty(ref m_DataAxis, value, nameof(DataTableJson));
            }
        }

        /// <summary>
        /// For columns [Month, Sales] this yields "Sales". A table with fewer than two columns
        /// gives null, since the second column is the data axis.
        /// </summary>
        public string DataAxisDefault
        {
            get
            {
                if (DataTable == null)
                {
                    return null;
                }

                if (DataTable.Columns.Count < 2)
                {
                    return null; //X has default, need min 2 columns
                }

                if (DataTable.Columns.Count <= 1)
                {
                    return null;
                }

                return DataTable.Columns[1].Name;
            }
        }
        
        public virtual string DataTableJson
        {
            get
            {
                // For example, with only DomainAxis set and DataAxis still empty, the result is
                // null, not partial JSON.
                if (DataTable == null || string.IsNullOrEmpty(DataAxis) || string.IsNullOrEmpty(DomainAxis))
                {
                    return null;
                }

                // The domain column is typed as a string and the data column as a number in the
                // generated JSON.
                return DataTable.ToGoogleDataTableJson(
                            new KeyValuePair<string, ColumnType>(DomainAxis, ColumnType.String),
                            new KeyValuePair<string, ColumnType>(DataAxis, ColumnType.Number));
            }
        }
        #endregion

        protected override void Dispose(bool dispose)
        {
            base.Dispose(dispose);
            // The data source subscription is released after base disposal, so the source stops
            // calling into this field.
            if (m_ObserverSubscription != null)
                m_ObserverSubscription.Dispose();
        }

        protected override void ResetPropertyValue(PropertyMetaInfo propertyMetaInfo)
        {
            base.ResetPropertyValue(propertyMetaInfo);

            // Resetting a designer property also recalculates its runtime value. Resetting the
            // data source clears DataSource, which in turn sets DataTable to null.
            switch ((GoogleChartPropertyCodes)propertyMetaInfo.PropertyCode)
            {
                case GoogleChartPropertyCodes.DesignerDataAxis:
                    CalculateDataAxis(CreatePropertyCalculator());
                    break;
                case GoogleChartPropertyCodes.DesignerDomainAxis:
                    CalculateDomainAxis(CreatePropertyCalculator());
                    break;
                case GoogleChartPropertyCodes.DesignerDataSource:
                    DataSource = null;
                    break;
            }
        }

        #region Calculate

        private void CalculateDataSource(CalculatePropertyHelper helper)
        {
            helper.CalculateProperty<GoogleChartPropertyCodes>(GoogleChartPropertyCodes.DesignerDataSource, GoogleChartPropertyCodes.DataSource, false);
        }

        private void CalculateDomainAxis(CalculatePropertyHelper helper)
        {
            // When no value can be calculated, the domain axis falls back to DomainAxisDefault,
            // the first column.
            if (!helper.CalculateProperty(GoogleChartPropertyCodes.DesignerDomainAxis, GoogleChartPropertyCodes.DomainAxis,
                value => CoerceCalculatedValue<string>(value))) 
            {
                DomainAxis = DomainAxisDefault;
            }
        }

        private void CalculateDataAxis(CalculatePropertyHelper helper)
        {
            // When no value can be calculated, the data axis falls back to DataAxisDefault, the
            // second column.
            if (!helper.CalculateProperty(GoogleChartPropertyCodes.DesignerDataAxis, GoogleChartPropertyCodes.DataAxis,
                    value => CoerceCalculatedValue<string>(value)))
            {
                DataAxis = DataAxisDefault;
            }
        }

        /// <summary>
        /// Null input yields defaultValue. A Field input is first replaced by the value of its
        /// default property, then converted to TResultType, with defaultValue returned if
        /// conversion fails. For example, CoerceCalculatedValue&lt;string&gt;(null) returns null.
        /// </summary>
        public static TResultType CoerceCalculatedValue<TResultType>(object calculatedValue, TResultType defaultValue = default(TResultType))
        {
            if (calculatedValue == null)
            {
                return defaultValue;
            }
            var dynamicField = calculatedValue as Field;
            if (dynamicField != null && dynamicField.ObjectMetaInfo != null && dynamicField.ObjectMetaInfo.DefaultProperty != null)
            {
                calculatedValue = dynamicField.ObjectMetaInfo.DefaultProperty.GetValue(dynamicField); //use defaut property, equivalent of calling Value
            }

            object result;
            if (!Objects.Value.Converter.TryConvert(calculatedValue, typeof(TResultType), out result))
            {
                return defaultValue;
            }
            return (TResultType)result;
        }
        #endregion

        internal override Size GetDefaultSize()
        {
            return new Size(80, 80);
        }

        private readonly DataTableObserver m_DataTableObserver;
        private IDisposable m_ObserverSubscription;
        private IDataSource m_DataSource;
        private IDataTable m_DataTable;

        #region DataTable Observer

        /// <summary>
        /// Bridges data source notifications to the field. OnNext replaces DataTable, errors are
        /// only traced, and completion changes nothing.
        /// </summary>
        private class DataTableObserver : IObserver<IDataTable>
        {
            private readonly ChartField m_ChartField;

            public DataTableObserver(ChartField chartField)
            {
                m_ChartField = chartField;
            }

            public void OnNext(IDataTable value)
            {
                m_ChartField.DataTable = value;
            }

            public void OnError(Exception error)
            {
                // On error the current DataTable is kept; only a trace message records the
                // failure.
                DebugSingleton.Trace(LogCategory.DynamicChart, "Error while loading '{0}' from datasource: '{1}'.", GetType().Name, error.Message);
            }

            public void OnCompleted()
            {
            }
        }
        #endregion

        #region IObjectMetaInfoAccessor

        /// <summary>
        /// The explicit interface member exposes the field's ObjectName.
        /// </summary>
        string IObjectMetaInfoAccessor.ObjectName
        {
            get { return ObjectName; }
        }
        #endregion
    }
}
