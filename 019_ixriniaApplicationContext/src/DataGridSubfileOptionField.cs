using System;
using ixrinia.Configuration;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Repository.Interfaces;

namespace ixrinia.ApplicationContext
{
	/// <summary>
	/// Button shown at the upper left corner of a DataGrid that indicates that a DataGrid is sortable.
	/// When popping up, the button shows options to sort the grid's columns.
	/// </summary>
	[ObjectClass(ObjectClass.SubfileOption)]
	[ControlType(ControlType.Button, false)]
	[ControlDesigner("LabelControlDesigner")]
	[System.ComponentModel.DefaultProperty("Caption")]
	[System.ComponentModel.Browsable(false)]
	public class DataGridSubfileOptionField : LabelField
	{
		public DataGridSubfileOptionField(Screen screen)
			: this(screen, new HostField(screen.HostScreen) { Type = FieldType.DataGridSubfileOptionField, Class = FieldClass.DataGridSubfileOption })
		{}

		public DataGridSubfileOptionField(Screen screen, HostField hostField)
			: base(screen, hostField)
		{}

		public override string Caption
		{
			get {
				// The caption is empty when the field has no text or the host screen hides subfile
				// options, so the button shows no label.
				if (this.HostField.HasText == false || this.Screen.HostScreen.ShowSubfileOptions == false) {
					return string.Empty;
				} else {
					return base.Caption;
				}
			}
		}

		#region ICloneable Members
		public override Field Clone()
		{
			// The clone starts from a fresh host field of the option type, and Copy then brings
			// over this field's state.
			DataGridSubfileOptionField newField = new DataGridSubfileOptionField(this.Screen);
			newField.Copy(this);
			return newField;
		}
		#endregion

		#region IDesignObject Members
		public override DisplayCategory DisplayCategory {
			get { return DisplayCategory.GRID; }
		}
		#endregion
	}
}
