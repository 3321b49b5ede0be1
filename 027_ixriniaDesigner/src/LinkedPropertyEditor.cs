/*
 * Presents a property that may be bound to a data field mapping, and shows the mapped field name
 * in brackets beside the editor. The constructor subscribes to the linked FieldMappingViewModel,
 * if there is one. It then re-raises FieldName changes from that mapping as this editor's own
 * FieldName notification. The Designer property walks up from the editor control to the enclosing
 * DesignerView the first time it is read and caches that view's view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.Designer
{
  public class LinkedPropertyEditor : PropertyEditor
  {
    //===========================================================================
    #region Data Members

    private IDesignerViewModel m_Designer;

    #endregion
    //===========================================================================
    #region Properties

    /// <summary>
    /// Gets or sets the designer surface of the property editor.
    /// </summary>
    public IDesignerViewModel Designer
    {
      get
      {
        // Resolved on first read, once the control sits under a DesignerView, and cached
        // afterwards; if the DataContext is not a DesignerViewModel the as-cast yields null and
        // the walk repeats on the next read.
        if (m_Designer == null)
        {
          // find the designer surface as the designer is not passed in initially on construction.
          var designerView = this.PropertyItem.PropertyEditorControl.FindParent<DesignerView>(null);
          m_Designer = designerView.DataContext as DesignerViewModel;
        }

        return m_Designer;
      }

      set
      {
        m_Designer = value;
      }
    }

    public string FieldName
    {
      get
      {
        var fieldMappingViewModel = this.PropertyItem.LinkedProperty as FieldMappingViewModel;
        // Three outcomes: null when the property has no field mapping, empty when it is mapped
        // without a field name, otherwise a bracketed name such as "[CustomerId]".
        if (fieldMappingViewModel == null)
          return null;
        else if (string.IsNullOrEmpty(fieldMappingViewModel.FieldName))
          return string.Empty;
        else
          return $"[{fieldMappingViewModel.FieldName}]";
      }
    }

    public string ToolTip
    {
      get
      {
        var fieldMappingViewModel = this.PropertyItem.LinkedProperty as FieldMappingViewModel;
        // Unlike FieldName, this has no brackets, and it returns null rather than an empty string
        // when there is no name, so no tooltip appears.
        if (fieldMappingViewModel != null && !string.IsNullOrEmpty(fieldMappingViewModel.FieldName))
          return fieldMappingViewModel.FieldName;
        return null;
      }
    }

    #endregion
    //===========================================================================
    #region Construction and Initialization

    public LinkedPropertyEditor(PropertyItem item) : base(item)
    {
      var fieldMappingViewModel = this.PropertyItem.LinkedProperty as FieldMappingViewModel;
      // With no mapping, no handler is attached and FieldName stays null for the life of the
      // editor.
      if (fieldMappingViewModel != null)
        fieldMappingViewModel.PropertyChanged += OnFieldMappingPropertyChanged;
    }

    private void OnFieldMappingPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Other property changes on the mapping are ignored.
      if (e.PropertyName == nameof(FieldMappingViewModel.FieldName))
        OnPropertyChanged(nameof(this.FieldName));
    }

    #endregion
    //===========================================================================
    #region Methods

    public override Control GetEditor()
    {
      return new LinkedPropertyEditorControl() { DataContext = this };
    }

    #endregion
  }
}
