/*
 * Offers, as combo box choices, the column names of the data grid fields on the same screen as the
 * first selected field.
 */
using System.Collections;
using System.Collections.Generic;
using ixrinia.Fields;
namespace ixrinia.Designer
{
	public class ColumnNamePropertyEditor : ComboBoxPropertyEditor
	{
		public ColumnNamePropertyEditor(PropertyItem item) : base(item)
        {}
 
		public override IEnumerable ItemsSource
        {
            get
            {
                List<string> names = new List<string>();
                List<object> items = this.PropertyItem.Objects;
            
                if(items.Count > 0)
                {
                    // Only the first selected object is used to find the screen; if nothing is
                    // selected or it is not an IField, the list is empty.
                    IField field = items[0] as IField;
                    if(field != null)
                    {
                        foreach (IField item in field.Screen.Fields)
                        {
                            IDataGridField dataGridField = item as IDataGridField;
                            if (dataGridField != null)
                            {
                                foreach(IDataGridColumn column in dataGridField.Columns)
                                {
                                    // Hidden columns and blank names are skipped, and a name used
                                    // by several grids appears once, in first-seen order; grids
                                    // with columns A,B and B,C give A,B,C.
                                    if(column.Visible && !string.IsNullOrWhiteSpace(column.Name) && !names.Contains(column.Name))
                                        names.Add(column.Name);
                                }
                            }
                        }
                    }
                }
            
                return names;
            }
        }
	
	}
}
