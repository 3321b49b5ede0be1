/*
 * Exposes the result of one SQL query as an observable data source. The constructor starts the
 * query immediately through ExecuteAsync, and GetTableAsync wraps the web service's query results
 * in an OpenAccessSqlDataTable that becomes the item's value.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Fields.Interfaces;
using ixrinia.Utilities;
using ixrinia.Utilities.Observables;

namespace ixrinia.OpenAccess
{
	[TypeConverter(typeof(OpenAccessDataSourceConverter))]
	public class OpenAccessSqlDataSource : AsyncObservableItem<IDataTable>, IDataSource
	{
		public OpenAccessSqlDataSource(IDispatcher dispatcher, IOpenAccessSqlWebServices sqlWebServices, string sqlQuery, CancellationToken cancellationToken)
			: base(dispatcher)
		{
			ExecuteAsync(() => GetTableAsync(sqlWebServices, sqlQuery, cancellationToken));
		}

		protected async Task<IDataTable> GetTableAsync(IOpenAccessSqlWebServices sqlWebServices, string sqlQuery, CancellationToken cancellationToken)
		{
			var queryResults = await sqlWebServices.ExecuteQueryAsync(sqlQuery, cancellationToken).ConfigureAwait(false);
			return new OpenAccessSqlDataTable(queryResults);
		}
	}

	public class OpenAccessDataSourceConverter : TypeConverter
	{
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Converting to a string always yields an empty string whatever the value; other
			// target types are handled by the base converter.
			if (destinationType == typeof(string)) return String.Empty;
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
