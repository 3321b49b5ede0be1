/*
 * Describes a chart field: a design-time DesignerDataSource name and, at run time, a DataSource
 * object, a read-only DataTable, a read-only DataTableJson string, and the DataAxis and DomainAxis
 * names. It also inherits the field, object-access, meta-info, property-change and event-triggered
 * contracts.
 */
namespace ixrinia.Fields.Interfaces
{
    using ixrinia.Objects;
    using ixrinia.Utilities;
    using System.ComponentModel;

    public interface IChartField : IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyPropertyChanged, INotifyEventTriggered
    {
        //*********************************************************************************
        //Design time only                        
        //*********************************************************************************
        string DesignerDataSource { get; set; }

        //*********************************************************************************
        //Run time element
        //*********************************************************************************
        string DataAxis { get; set; }
        IDataTable DataTable { get; }
        string DataTableJson { get; }

        object DataSource { get; set; }
        string DomainAxis { get; set; }
    }
}
