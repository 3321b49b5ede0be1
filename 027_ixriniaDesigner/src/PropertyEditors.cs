/*
 * Holds the concrete editors for integer, SQL list, locale, numeric-format, password,
 * picture-alignment, string, multiline, screen, key and image-file properties. Each one pairs a
 * PropertyItem with a WPF control through GetEditor, using itself as the control's DataContext,
 * and reads and writes go through the base Value. Several build their choice lists on demand: by
 * reflection over enum fields, from a repository service, from locale data, or once into a static
 * cache. The list and image editors open modal dialogs and write back a composed string only when
 * the user confirms.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Reflection;

using ixrinia.Database;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Communications;
using ixrinia.Repository;
using ixrinia.Controls;
using System.ComponentModel;
using FieldInfo = System.Reflection.FieldInfo;

namespace ixrinia.Designer
{
  public class IntegerPropertyEditor : PropertyEditor
  {
    public int IntValue 
    {
      get 
      {
        // Convert.ToInt32(null) returns 0, so an unset nullable value shows as 0.
        return Convert.ToInt32(this.Value);
      }
      set 
      {
        // Converts the int to the property's declared type, using the underlying type for
        // nullables; for example, 5 becomes a boxed int for int? and 5L for a long property.
        object To(object obj, Type targetType) 
        {
          var type = Nullable.GetUnderlyingType(targetType);
          if (type != null)
            return !(obj == null) ? Convert.ChangeType(obj, type) : null;
          return Convert.ChangeType(obj, targetType);
        }

        this.Value = To(value, this.PropertyItem.PropertyType);
      }
    }

    public string Info
    {
      get
      {
        // Nullable integer properties get the Auto caption beside the spinner; others get empty
        // text.
        var type = Nullable.GetUnderlyingType(this.PropertyItem.PropertyType);
        if (type != null)
          return Resources.UIStrings.Auto;
        return string.Empty;
      }
    }

    public IntegerPropertyEditor(PropertyItem item) : base(item) 
    {}

    public override Control GetEditor()
    {
      return new SpinButtonPropertyEditorControl() { DataContext = this };
    }

    protected override void OnItemPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      base.OnItemPropertyChanged(sender, args);

      // Raised so the spin control rebinds when the value changes from outside this editor.
      if (args.PropertyName == nameof(this.Value))
       this.OnPropertyChanged(nameof(this.IntValue));
    } 
  }

  public class ListPropertyEditor : CustomPropertyEditor
  {
    protected DBServerType DbServerType 
    {
      get 
      {
        // Reads a Server member from the first selected object; it returns 0 as a DBServerType
        // when there is no object, no such member, or a value of another type.
        var firstObject = this.PropertyItem.Objects.FirstOrDefault();
        if (firstObject != null 
            && ObjectMetaInfo.TryGetProperty(firstObject, "Server", out var oValue) && oValue is DBServerType)
        {
          return (DBServerType)oValue;
        }
        return 0;
      }
    }

    public ListPropertyEditor(PropertyItem propertyItem) : base(propertyItem) 
    {
      this.TextBoxVisibility = Visibility.Visible;
      // Custom editing is offered only when exactly one object is selected.
      this.CanCustomEdit = this.PropertyItem.Objects.Count == 1;
    }

    protected override void PerformCustomAction() 
    {
      this.ShowListPropertySQLEditor();
    }

    public override Control GetEditor() 
    {
      return new ListPropertyEditorControl() { DataContext = this };
    }

    /// <summary>
    /// Shows the list property SQL editor.
    /// </summary>
    private void ShowListPropertySQLEditor() 
    {
      string connectionName = string.Empty;
      string data = string.Empty;

      // if a SQL property is being updated, look up the connection and data
      // and pre-populate the dialog.
      string sValue = this.Value?.ToString();
      // Only values of the form =SQL(...) are parsed; anything else opens the dialog empty.
      if (!string.IsNullOrEmpty(sValue) && sValue.StartsWith(@"=SQL(") && sValue.EndsWith(")"))
      {
        // remove =SQL( and ) from start and end so left are parameters.
        string sTokens = sValue.Substring(5, sValue.Length - 6);

        // get first param as string
        int length = 0;
        // For =SQL("Main", "select 1"), Substring(5, Length - 6) drops the first five characters
        // and the last one, leaving "Main", "select 1" for the two parameter reads.
        connectionName = StringHelper.ParseQuotes(sTokens, 0, out length);

        // remove first token and whitespace
        sTokens = sTokens.Substring(length).Trim();

        // if next character is a comma, remove
        if (sTokens.Length > 0 && sTokens[0] == ',')
          sTokens = sTokens.Substring(1).Trim();

        // get second param as string
        data = StringHelper.ParseQuotes(sTokens, 0);
      }

      var sqlEditorViewModel = new SQLFunctionDialogViewModel(
        connectionName,
        data,
        new ApplicationDispatcher(Application.Current.Dispatcher));

      // Owned by the main window; ShowDialog blocks until the dialog closes.
      var sqlEditor = new SQLFunctionDialog { DataContext = sqlEditorViewModel, Owner = Application.Current.MainWindow };
      sqlEditor.ShowDialog();
      if (sqlEditor.DialogResult == true)
      {
        // Written only on confirmation, recomposed from the dialog's chosen connection name and
        // SQL text.
        this.Value = $"=SQL(\"{sqlEditorViewModel.Connection.Name}\", \"{sqlEditorViewModel.SQL}\")";
      }
    }
  }

  public class LocalePropertyEditor : ComboBoxPropertyEditor
  {
    public LocalePropertyEditor(PropertyItem item) : base(item) {}

    /// <summary>
    /// Re-sorted by display name on every read.
    /// </summary>
    public override IEnumerable ItemsSource => LocaleList.Instance().Locales.OrderBy(x => x.DisplayName);
    public override string Text
    {
      get 
      {
        // The cast to int assumes Value is a boxed int; a null Value matches no locale.
        var foundLocale = this.ItemsSource.Cast<Locale>().FirstOrDefault(x => this.Value != null && x.Id == (int)this.Value);
        // For a Value of 12345 with no matching locale, the text is "12345 - Unsupported Locale".
        return (foundLocale != null) ? foundLocale.DisplayName : this.Value?.ToString() + " - Unsupported Locale";
      }
      set 
      {
        try 
        {
          // Matched exactly against display names; an unmatched name clears the value to null.
          var foundLocale = this.ItemsSource.Cast<Locale>().FirstOrDefault(x => x.DisplayName.Equals(value));
          if (foundLocale != null)
            this.Value = foundLocale.Id;
          else
            this.Value = null;
        }
        catch 
        {
          // Any failure during the lookup also clears the value.
          this.Value = null;
        }
      }
    }
  }

  public class NumericFormatPropertyEditor : ComboBoxPropertyEditor
  {
    public NumericFormatPropertyEditor(PropertyItem item) : base(item) {}

    public override IEnumerable ItemsSource => LocaleList.Instance().NumericFormats.OrderBy(x => x);
  }

  public class PasswordPropertyEditor : PropertyEditor
  {
    public PasswordPropertyEditor(PropertyItem item) : base(item) {}

    public override Control GetEditor()
    {
      return new PasswordPropertyEditorControl() { DataContext = this };
    }
  }

  public class PictureAlignmentPropertyEditor : EnumPropertyEditor
  {
    public PictureAlignmentPropertyEditor(PropertyItem item) : base(item) {}

    public override IEnumerable ItemsSource 
    { 
      get 
      {
        return this.GetVisibleEnumValues(this.PropertyItem.PropertyType);
      }
    }

    public override Control GetEditor()
    {
      return new PictureAlignmentPropertyEditorControl() { DataContext = this };
    }

    /// <summary>
    /// Public static fields of an enum type are its members, returned in declaration order.
    /// </summary>
    private Array GetVisibleEnumValues(Type type)
    {
      var enums = new List<object>(16);

      var fields = type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
      foreach (FieldInfo field in fields)
      {
        var enumMembers = field.GetCustomAttributes(false);
        // Members without attributes are always shown; otherwise a single non-browsable or
        // disabled-feature attribute hides the member.
        if (enumMembers.Length > 0)
        {
          // support browsable and feature attributes
          bool visible = true;
          foreach (var item in enumMembers)
          {
            if (item is BrowsableAttribute ba && !ba.Browsable)
              visible = false;

            if (item is FeatureAttribute fa && !fa.IsEnabled)
              visible = false;
          }

          // if invisible, skip
          if (!visible)
            continue;
        }

        // GetValue(null) works because enum members are static.
        enums.Add(field.GetValue(null));
      }

      // do not sort
      if (!this.PropertyItem.IsSorted)
        return enums.ToArray();

      // otherwise sort by display name
      return enums.OrderBy(x => Enum.GetName(type, x)).ToArray();
    }
  }

  public class StringPropertyEditor : PropertyEditor
  {
    public StringPropertyEditor(PropertyItem item) : base(item) 
    {}

    public override Control GetEditor()
    {
      return new TextBoxPropertyEditorControl() { DataContext = this };
    }
  }

  /// <summary>
  /// This class defines the property editor control for multiline input.
  /// </summary>
  public class MultiLinePropertyEditor : PropertyEditor
  {
    public MultiLinePropertyEditor(PropertyItem item) : base(item) {}

    public override Control GetEditor()
    {
      return new MultiLinePropertyEditorControl() { DataContext = this };
    }
  }

  public class TransactionStepFormPropertyEditor : ComboBoxPropertyEditor
  {
    public TransactionStepFormPropertyEditor(PropertyItem item): base(item) {}

    public override IEnumerable ItemsSource
    {
      get 
      {
        var screenIds = new List<string>();
        // Rebuilt and sorted on every read, so newly added screens appear.
        foreach (ScreenID sid in ServiceProvider.Current.GetService<SidRepository>().ScreenIDs)
        {
          screenIds.Add(sid.Name);
        }
        screenIds.Sort();
        return screenIds;
      }
    }
  }

  public class TransactionPathAidKeyPropertyEditor : ComboBoxPropertyEditor
  {
    /// <summary>
    /// Static, so the list is built once per process and shared by all instances.
    /// </summary>
    static List<string> s_Items;

    public TransactionPathAidKeyPropertyEditor(PropertyItem item): base(item) {}

    public override IEnumerable ItemsSource
    {
      get 
      {
        if (s_Items == null)
        {
          // populate items once
          s_Items = new List<string>();
          foreach (VirtualKey key in Enum.GetValues(typeof(VirtualKey)))
          {
            // Only aid keys with a known description are kept, and the extra Auto Advance entry is
            // appended last.
            if (!key.IsAidKey())
              continue;
            string desc = VirtualKeyDescriptions.GetKeyDesc(key);
            if (desc == "Unknown")
              continue;
            else
              s_Items.Add(desc);
          }
          s_Items.Add("Auto Advance");
        }
        return s_Items;
      }
    }
  }

  public class ImageFilePropertyEditor : FileNamePropertyEditor
  {
    public ImageFilePropertyEditor(PropertyItem item) : base(item) {}

    public override void ShowFileDialog(Window owner)
    {
      var dialog = new CommonFileDialog(FileDialogAction.OpenFile);
      dialog.Filters.Add(new CommonFileDialog.FileFilter("All Image Files", "*.bmp;*.cur;*.gif;*.ico;*.jpg;*.png;*.svg"));
      dialog.Filters.Add(new CommonFileDialog.FileFilter("Bitmap Files (*.bmp)", "*.bmp"));
      dialog.Filters.Add(new CommonFileDialog.FileFilter("Cursor Files (*.cur)", "*.cur"));
      dialog.Filters.Add(new CommonFileDialog.FileFilter("Icon Files (*.ico)", "*.ico"));
      dialog.Filters.Add(new CommonFileDialog.FileFilter("JPEG Files (*.jpg)", "*.jpg"));
      dialog.Filters.Add(new CommonFileDialog.FileFilter("PNG Files (*.png)", "*.png"));
      dialog.Filters.Add(new CommonFileDialog.FileFilter("SVG Files (*.svg)", "*.svg"));
      dialog.Filters.Add(new CommonFileDialog.FileFilter("All Files (*.*)", "*.*"));
      dialog.Title = "Select an image file";
      dialog.DefaultExtension = "*.bmp;*.cur;*.gif;*.ico;*.jpg;*.png;*.svg";

      // set initial path and filename from current value.
      string oldValue = (string)this.Value;
      // An empty value leaves the dialog's directory and file name at their defaults.
      if (!string.IsNullOrEmpty(oldValue))
      {
        try
        {
          // resolve tokens
          var resolvedValue = DataPathResolver.RelativeToAbsolute(oldValue);
          // Both parts come from the resolved absolute path; if resolving or splitting throws, the
          // raw value is used as the file name instead.
          dialog.InitialDirectory = Path.GetDirectoryName(resolvedValue);
          dialog.FileName = Path.GetFileName(resolvedValue);
        }
        catch
        {
          dialog.FileName = oldValue;
        }
      }
      
      // show dialog and set result to new value
      if (!dialog.ShowOpenDialog(owner))
        return;

      // convert result to relative path
      string newValue = DataPathResolver.AbsoluteToRelative(dialog.FileName);

      // set value
      this.Value = newValue;
    }
  }
}
