/*
 * Represents one cell of a data grid on a screen, with its text held in one of two places. When
 * the field's Link is a DataGridField, Create makes a backing cell from that grid's shared
 * subfile, and text writes and output then go through that cell. When there is no Link, the text
 * stays on the field itself. Protected host fields reject linked writes and send no output.
 */
using System;
using System.ComponentModel;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Recognition;
using ApplicationException = System.ApplicationException;

namespace ixrinia.ApplicationContext
{
    [ObjectClass(ObjectClass.DataGridCell)]
    [Browsable(false)]
    [DefaultProperty("Text")]
    public class DataGridCellField : Field
    {
        internal DataGridHostCell Cell { get; set; }
        public DataGridCellField(Screen screen, HostField hostField) : base(screen, hostField) { }
        [PropertyCategory("Misc")]
        [Description("Gets or sets the text content of the control.")]
        [DefaultValue("Text")]
        [PropertyCode(FieldPropertyCodes.Text)]
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                // Writing the same text returns at once, so an unchanged value never throws on a
                // protected cell and never touches the grid cell.
                if  (Text == value)  { return; }
                if (Link == null )
                {
                    base.Text = value;
                }
                else if  (HostField.IsProtected )
                {
                    throw new ApplicationException();
                }
                else if  (Cell  != null )
                {
                    Cell.Text = value;
                }
            }
        }   
        public override Field Clone()
        {
            // Only Type is set on the new HostField here; everything else comes from Copy(this).
            var result = new DataGridCellField(Screen, new HostField(Screen.HostScreen) { Type = HostField.Type });
            result.Copy(this);
            return result;
        }
        internal override void Create()
        {
            if(Link is DataGridField datagrid)
            {
                // Cell stays null when Link is not a DataGridField, so linked Text writes and
                // output then skip the cell.
                Cell = datagrid.Shared.Subfile.CreateCell(HostField);
            }
        }
        public override DisplayCategory DisplayCategory => DisplayCategory.UNKNOWNSTATIC;
        protected override bool GetFieldText(out string text)
        {
            text = HostField.VisibleText;
            return true;
        }
        protected override void PrepareOutput()
        {
            // This returns before base.PrepareOutput too, so no output step runs for protected
            // fields.
            if (HostField.IsProtected) { return; }
            if  (Link == null )
            {
                // Unlinked cells send the text kept locally by the Text setter.
                HostField.OutputText = Text;
            } 
            else if  (Cell  != null  )
            {
                HostField.OutputText = Cell.Text;
            }
            base.PrepareOutput();
        }
    }
}
