using System.Windows.Media;
using System.Windows.Controls;
using System.ComponentModel;

using ixrinia.Utilities;
using ixrinia.Fields;
using ixrinia.Objects;

namespace ixrinia.Designer
{
  /// <summary>
  /// Base view model that binds one grid row to its PropertyItem and relays the item's change
  /// notifications to the editor control.
  /// </summary>
  public abstract class PropertyEditor : ObservableObject
  {
    //===========================================================================
    #region Data Members

    private bool m_BlockValuePropertyChanged;

    #endregion
    //===========================================================================
    #region Properties

    public Brush Background 
    {
      get 
      {
        // Invalid takes precedence over mixed values, so a row that is both invalid and
        // multi-valued shows pink.
        if (this.PropertyItem.IsInvalid)
          return Brushes.LightPink;
        else if (this.PropertyItem.IsMultipleValues)
          return Brushes.LightYellow;
        else
          return Brushes.White;
      }
    }

    /// <summary>
    /// Gets if the property is read only.
    /// </summary>
    public bool IsReadOnly
    {
      get
      {
        return this.PropertyItem.IsReadOnly;
      }
    }

    /// <summary>
    /// Gets if the property is writable.
    /// </summary>
    public bool IsWriteable
    {
      get
      {
        return this.PropertyItem.IsWritable;
      }
    }

    /// <summary>
    /// Gets if the property is invalid.
    /// </summary>
    public bool IsInvalid
    {
      get
      {
        return this.PropertyItem.IsInvalid;
      }
    }

    /// <summary>
    /// Gets the underlying property item.
    /// </summary>
    public PropertyItem PropertyItem { get; }

    /// <summary>
    /// Gets or sets the maximum length of the property editor.
    /// </summary>
    public int MaxLength { get; protected set; }

    /// <summary>
    /// Gets or sets the casing style of the property editor.
    /// </summary>
    public CharacterCasing CharacterCasing { get; protected set; }

    /// <summary>
    /// Gets the tooltip show on the property editor.
    /// </summary>
    public string ToolTip
    {
      get
      {
        // if the property item has an error, return it.
        if (!string.IsNullOrEmpty(this.PropertyItem.Error))
          return this.PropertyItem.Error;

        // if the value is not null and not empty, then return it as the tooltip.
        string value = this.Value?.ToString();
        // Null is returned instead of an empty string so that no empty tooltip pops up.
        if (!string.IsNullOrEmpty(value))
          return value;

        // otherwise return null to prevent the tooltip.
        return null;
      }
    }

    /// <summary>
    /// Gets or sets the property value.
    /// </summary>
    public virtual object Value
    {
      get
      {
        return this.PropertyItem.Value;
      }
      set
      {
        try
        {
          // The flag suppresses the echo from OnItemPropertyChanged while this setter writes, so
          // Value is raised once, below, rather than twice.
          m_BlockValuePropertyChanged = true;
          this.PropertyItem.Value = value;
        }
        finally
        {
          m_BlockValuePropertyChanged = false;
        }
        // Raised after the finally block, so the notification still fires when the item's own
        // handler has already run; ToolTip follows because it may show the value.
        this.OnPropertyChanged("Value");
        this.OnPropertyChanged("ToolTip");
      }
    }

    /// <summary>
    /// Gets or sets the property error.
    /// </summary>
    public virtual string Error
    {
      get
      {
        return this.PropertyItem.Error;
      }
      set
      {
        // ToolTip shows the error first, so it has to be refreshed whenever the error changes.
        this.PropertyItem.Error = value;
        this.OnPropertyChanged("Error");
        this.OnPropertyChanged("ToolTip");
      }
    }

    /// <summary>
    /// Gets the selected item from the list.
    /// </summary>
    public virtual object SelectedItem
    {
      get
      {
        return this.PropertyItem.Value;
      }
    }

    #endregion
    //===========================================================================
    #region Construction and Initialization

    /// <summary>
    /// Initializes an instance of <see cref="PropertyEditor"/>.
    /// </summary>
    /// <param name="item">The property item being edited.</param>
    protected PropertyEditor(PropertyItem item)
    {
      this.PropertyItem = item;
      // The editor holds this subscription for as long as the item lives; nothing shown here
      // unsubscribes it.
      this.PropertyItem.PropertyChanged += OnItemPropertyChanged;
      this.CharacterCasing = CharacterCasing.Normal;
    }

    #endregion
    //===========================================================================
    #region Methods

    /// <summary>
    /// Returns the default textbox editor for this property editor type.
    /// </summary>
    /// <returns>A control to use as the editor.</returns>
    public virtual Control GetEditor()
    {
      return new TextBoxPropertyEditorControl() { DataContext = this };
    }

    /// <summary>
    /// Refreshes the property value.
    /// </summary>
    public void RefreshValue()
    {
      this.OnPropertyChanged("Value");
    }

    /// <summary>
    /// Reverts the value back to as it was before editing.
    /// </summary>
    public void RevertValue()
    {
      this.PropertyItem.RestoreValueFromObject();
      // SelectedItem also reads the item's value, so list-style editors rebind after a revert.
      OnPropertyChanged("SelectedItem");
    }

    /// <summary>
    /// A property item has notified it value has changed.
    /// </summary>
    /// <param name="sender">The property item.</param>
    /// <param name="args">The changed property.</param>
    protected virtual void OnItemPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      // Image change notifications are ignored here entirely.
      if (args.PropertyName == "ChangedImage")
        return;

      // Only changes from outside this editor are forwarded; changes from the Value setter are
      // announced by that setter.
      if (!m_BlockValuePropertyChanged && args.PropertyName == "Value")
        this.OnPropertyChanged("Value");

      // Background depends on both flags, so either one forces it to be recalculated.
      if (args.PropertyName == "IsInvalid" || args.PropertyName == "IsMultipleValues")
        this.OnPropertyChanged("Background");
    }

    #endregion
  }
}
