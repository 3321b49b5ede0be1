/*
 * Adapts an up-down field for WPF binding: its commands call the field's Change, DownClick and
 * UpClick, and its properties map the field's range, orientation and value to bindable values.
 * Grid row and column definitions follow orientation. Field changes to Min, Max or Orientation
 * raise the properties derived from them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
  public class UpDownViewModel : ControlViewModel<IUpDownField>
  {
    public UpDownViewModel(FormViewModel form, IUpDownField field) : base(form, field)
    {
      OnChange = new DelegateCommand((p) => Field.Change());
      OnDownClick = new DelegateCommand((p) => Field.DownClick());
      OnUpClick = new DelegateCommand((p) => Field.UpClick());
    }

    /// <summary>
    /// A range with Min equal to Max disables the control even when the field is enabled. Example:
    /// Min 0 and Max 0 give false.
    /// </summary>
    public bool Enabled
    {
      get
      {
        return Field.Min != Field.Max && Field.Enabled;
      }
    }

    /// <summary>
    /// A new list is built on each read: horizontal gives two equal star columns, vertical one
    /// column. Row definitions mirror this, so the grid has two cells either side by side or
    /// stacked.
    /// </summary>
    public IList<ColumnDefinition> GridColumnDefinitions
    {
      get
      {
        var columns = new List<ColumnDefinition>() {
          new ColumnDefinition() { Width = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star) }
        };
        if (Orientation == System.Windows.Controls.Orientation.Horizontal)
        {
          columns.Add(new ColumnDefinition() { Width = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star) });
        }

        return columns;
      }
    }

    public IList<RowDefinition> GridRowDefinitions
    {
      get
      {
        var rows = new List<RowDefinition>() {
          new RowDefinition() { Height = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star) }
        };
        if (Orientation == System.Windows.Controls.Orientation.Vertical)
        {
          rows.Add(new RowDefinition() { Height = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star) });
        }

        return rows;
      }
    }

    public DelegateCommand OnChange { get; }
    public DelegateCommand OnDownClick { get; }
    public DelegateCommand OnUpClick { get; }

    /// <summary>
    /// Any field orientation other than Horizontal maps to Vertical.
    /// </summary>
    public System.Windows.Controls.Orientation Orientation
    {
      get
      {
        return Field.Orientation != Fields.Orientation.Horizontal ? 
          System.Windows.Controls.Orientation.Vertical : 
          System.Windows.Controls.Orientation.Horizontal;
      }
    }

    public bool TabStop
    {
      get
      {
        return Field.TabStop;
      }
    }

    public string ToolTipText
    {
      get
      {
        if (!string.IsNullOrEmpty(Field.ToolTipText))
        {
          return Field.ToolTipText;
        }
        else
        {
          return null;
        }
      }
    }

    public int Value
    {
      get
      {
        return Field.Value;
      }

      // Compares against the field's current value, so setting the same number neither writes nor
      // raises Value.
      set
      {
        if (value != Value)
        {
          Field.Value = value;
          OnPropertyChanged(nameof(Value));
        }

      }
    }

    /// <summary>
    /// The grid definitions are raised together because both read Orientation.
    /// </summary>
    protected override void OnFieldPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      base.OnFieldPropertyChanged(sender, e);
      
      if(e.PropertyName == nameof(IUpDownField.Min) || e.PropertyName == nameof(IUpDownField.Max))
      {
        OnPropertyChanged(nameof(Enabled));
      }

      if(e.PropertyName == nameof(IUpDownField.Orientation))
      {
        OnPropertyChanged(nameof(GridRowDefinitions));
        OnPropertyChanged(nameof(GridColumnDefinitions));
      }
    }
  }
}
