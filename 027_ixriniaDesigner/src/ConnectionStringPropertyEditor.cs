/*
 * Edits a connection string in a visible text box and offers two commands. The custom action opens
 * a connection editor chosen by the object's Server property; the bind command asks a data grid
 * field to bind to its data. Editing is offered only for a single selected object. Binding is
 * enabled only when that object is a DataGridField with a non-empty connection string, which is
 * rechecked each time Value is set. For ADO strings, a rooted data source or DSN path is rewritten
 * as a relative path before it is stored.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ixrinia.ApplicationContext;
using ixrinia.Fields;
using System.Data.Odbc;
using System.Data.OleDb;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Utilities.Logging;

namespace ixrinia.Designer
{
	public class ConnectionStringPropertyEditor : CustomPropertyEditor
	{
		public DelegateCommand CustomActionCommandBind { get; private set; }

		public ConnectionStringPropertyEditor(PropertyItem propertyItem) : base(propertyItem)
		{
			this.TextBoxVisibility = Visibility.Visible;

			this.CustomActionCommandBind = new DelegateCommand((obj) => { this.InternalPerformCustomActionBind(); }, (obj) => { return this.CanCustomBind; });
			// CanCustomEdit gates the base custom action command; CanCustomBind starts false and
			// is raised only through SetCanCustomBind.
			this.CanCustomEdit = this.PropertyItem.Objects.Count == 1;
			this.CanCustomBind = false;
            SetCanCustomBind(this.PropertyItem.Objects.FirstOrDefault());
        }

        /// <summary>
        /// The flag is set only in the enabling case; when the field has no connection string, the
        /// previous value is left as it is.
        /// </summary>
        private void SetCanCustomBind(object fieldInstance)
        {
            // Check if we need to set 'CanCustomBind, which is used to enable the "Set Fields" button.

            if (fieldInstance is DataGridField dataGridFieldInstance && !string.IsNullOrEmpty(dataGridFieldInstance.ConnectionString))
                this.CanCustomBind = this.PropertyItem.Objects.Count == 1;
        }

        public override object Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                base.Value = value;

                // The check runs again after every assignment, so the bind flag follows the
                // selected field's connection string.
                SetCanCustomBind(this.PropertyItem.Objects.FirstOrDefault());
            }
        }

        public bool CanCustomBind { get; protected set; }

		protected DBServerType DbServerType
		{
			get
			{
				// Look up "Server" attribute, which we know is the same for all selected objects.

				object targetObj = this.PropertyItem.Objects.FirstOrDefault();
				// With no selected object, no Server property, or a value of another type, the DDM
				// editor is used.
				if (targetObj != null && ObjectMetaInfo.TryGetProperty(targetObj, "Server", out object serverTypeValue) && serverTypeValue is DBServerType dbServerType)
					return dbServerType;
				
				// Default to DDM.

				return DBServerType.DDM;
			}
		}
	
		protected override void PerformCustomAction()
		{
			// Server types other than DDM and ADO open no editor.
			switch (this.DbServerType)
			{
				case DBServerType.DDM:
					this.ShowDdmConnectionStringEditor();
					break;

				case DBServerType.ADO:
					this.ShowAdoConnectionStringEditor();
					break;
			}
		}

		/// <summary>
		/// Any exception from binding is swallowed here, so a failed bind shows the user no error.
		/// </summary>
		private void InternalPerformCustomActionBind()
		{
			// Check if the selected object is a DataGrid field with a connection string. Currently we only
			// support DataGrid objects.

			try
			{
				// Get the first field object.

				if (this.PropertyItem.Objects.FirstOrDefault() is DataGridField dataGridFieldInstance && !string.IsNullOrEmpty(dataGridFieldInstance.ConnectionString))
					dataGridFieldInstance.DataBindNoThrow();
			}
			catch (Exception)
			{
			}
		}

		public override Control GetEditor()
		{
			return new ConnectionStringPropertyEditorControl() { DataContext = this };
		}

		private void ShowAdoConnectionStringEditor()
		{
			// The string returned by the ADO properties dialog replaces the current one. "Driver="
			// marks an ODBC string; otherwise "Data Source=" marks an OLE DB string. Both checks
			// ignore case, and a string with neither keyword is stored as returned.
			string connStr = Value.ToString();
			connStr = DatabaseDescriptionDialogViewModel.ADOProperties(connStr);
			
			if (connStr.IndexOf("Driver=", 0, StringComparison.OrdinalIgnoreCase) >= 0)
				connStr = ResolveOdbcDataSourcePath(connStr);
			else if (connStr.IndexOf("Data Source=", 0, StringComparison.OrdinalIgnoreCase) >= 0)
				connStr = ResolveOleDbDataSourcePath(connStr);

			this.Value = connStr;
		}

		private static string ResolveOleDbDataSourcePath(string connectionString)
		{
			try
			{
				OleDbConnectionStringBuilder connStrBuilder = new OleDbConnectionStringBuilder(connectionString);
				// Only a rooted path is converted; a relative DataSource is kept. A parse error is
				// traced, and the input string is returned unchanged.
				if (Path.IsPathRooted(connStrBuilder.DataSource))
				{
					string relPath = DataPathResolver.AbsoluteToRelative(connStrBuilder.DataSource);
					connStrBuilder.DataSource = relPath;
					connectionString = connStrBuilder.ConnectionString;
				}
			}
			catch (Exception e)
			{
				DebugSingleton.Trace(LogCategory.Designer, "Error '{0}' resolving path for connection string.", e.Message);
			}

			return connectionString;
		}

		private static string ResolveOdbcDataSourcePath(string connectionString)
		{
			try
			{
				OdbcConnectionStringBuilder connStrBuilder = new OdbcConnectionStringBuilder(connectionString);
				// Same handling as the OLE DB case, applied to the Dsn key.
				if (Path.IsPathRooted(connStrBuilder.Dsn))
				{
					string relPath = DataPathResolver.AbsoluteToRelative(connStrBuilder.Dsn);
					connStrBuilder.Dsn = relPath;
					connectionString = connStrBuilder.ConnectionString;
				}
			}
			catch (Exception e)
			{
				DebugSingleton.Trace(LogCategory.Designer, "Error '{0}' resolving path for connection string.", e.Message);
			}

			return connectionString;
		}

		private void ShowDdmConnectionStringEditor()
		{
			DataLinkDialog dialog = new DataLinkDialog()
			{
				ConnectionString = this.Value.ToString(),
				Owner = Application.Current.MainWindow
			};

			dialog.ShowDialog();
			// The value changes only when the dialog is accepted; cancelling keeps the old string.
			if (dialog.DialogResult == true)
				this.Value = dialog.ConnectionString;
		}
	}
}
