/*
 * Adapts a tree field and its nodes for WPF binding. TreeViewViewModel wraps the field, exposing
 * its settings as bindable values and brushes and forwarding UI events as commands that run the
 * field's handlers. It wraps the field's hidden root in a node view model whose lazily built
 * Children become RootNodes. Each TreeViewNodeViewModel holds its node model, its parent view
 * model and the owning TreeViewViewModel; it reads colors, icons and Material brushes from the
 * owner and calls the owner's commands when check or expand state changes. Node models'
 * PropertyChanged events are relayed by name, and field changes to fore color, icons or nodes
 * rebuild the whole node tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
  [DebuggerDisplay("TreeViewNodeViewModel({Text})")]
  public class TreeViewNodeViewModel : INotifyPropertyChanged
  {
    private bool m_EditMode;

    /// <summary>
    /// Falls back to Transparent, not to the owner's color, when the node has no BackColor value of
    /// its own; the cast requires Model to also implement IObjectAccessor, or it throws
    /// InvalidCastException.
    /// </summary>
    public Brush BackColor
    {
      get
      {
        if (((ixrinia.Objects.IObjectAccessor)Model).HasPropertyValue(nameof(ITreeViewNode.BackColor)))
        {
          return Model.BackColor?.ToSolidColorBrush();
        }
        else
        {
          return Brushes.Transparent;
        }
      }
    }

    private IList<TreeViewNodeViewModel> m_Children;

    public IList<TreeViewNodeViewModel> Children
    {
      get
      {
        // Built on first read and then cached: the collection is created over Model.Children with
        // a factory that wraps each node in a view model with the same Owner and this node as
        // Parent. A new root from RecreateAllNodes starts with an empty cache, so the tree is
        // rebuilt as it is read.
        return m_Children ?? (m_Children = new MvvmObservableCollection<ITreeViewNode, TreeViewNodeViewModel>(
          Model.Children,
          model => new TreeViewNodeViewModel(Owner, this, model),
          viewModel => { }));
      }
    }

    public TreeViewNodeViewModel(TreeViewViewModel owner, TreeViewNodeViewModel parent, ITreeViewNode node)
    {
      Owner = owner;
      Parent = parent;
      Model = node;
      m_EditMode = false;

      // The subscription lets model-side changes reach bindings through OnNodePropertyChanged.
      node.PropertyChanged += OnNodePropertyChanged;
    }

    /// <summary>
    /// Unlike BackColor, a node without its own ForeColor inherits the tree's ForeColor, which is
    /// why a tree ForeColor change rebuilds all nodes.
    /// </summary>
    public Brush ForeColor
    {
      get
      {
        if(((ixrinia.Objects.IObjectAccessor)Model).HasPropertyValue(nameof(ITreeViewNode.ForeColor)))
        {
          return Model.ForeColor?.ToSolidColorBrush();
        }
        else
        {
          return Owner.ForeColor;
        }
      }
    }

    /// <summary>
    /// The setter writes the model first and then runs the owner's OnNodeCheck command with this
    /// node. It raises no PropertyChanged itself, so a binding refresh depends on the model raising
    /// Checked, relayed by OnNodePropertyChanged.
    /// </summary>
    public bool Checked
    {
      get
      {
        return Model.Checked;
      }

      set
      {
        if (value != Model.Checked)
        {
          Model.Checked = value;
          Owner.OnNodeCheck.Execute(this);
        }
      }
    }

    public bool EditMode
    {
      get
      {
        return m_EditMode;
      }

      set
      {
        if (value != m_EditMode)
        {
          m_EditMode = value;
          OnPropertyChanged(nameof(EditMode));
          OnPropertyChanged(nameof(EditModeVisibility));
        }
      }
    }

    public Visibility EditModeVisibility
    {
      get
      {
        if (EditMode)
        {
          return Visibility.Visible;
        }
        else
        {
          return Visibility.Collapsed;
        }
      }
    }

    /// <summary>
    /// Setting acts only on a real change: the model is updated, then OnExpand runs for true or
    /// OnCollapse for false, each with this node as parameter.
    /// </summary>
    public bool Expanded
    {
      get
      {
        return Model.Expanded;
      }

      set
      {
        if (value != Model.Expanded)
        {
          Model.Expanded = value;
          if (value)
          {
            Owner.OnExpand.Execute(this);
          }
          else
          {
            Owner.OnCollapse.Execute(this);
          }
        }
      }
    }

    /// <summary>
    /// Model.Icon is an index into the owner's image list, and an out-of-range index returns null.
    /// Example: with three images, 0 to 2 give an entry while -1 or 3 give null, and IconVisibility
    /// then collapses.
    /// </summary>
    public string Icon
    {
      get
      {
        var icons = Owner.Icons;
        if (icons == null)
        {
          return null;
        }

        var imagelist = icons.ImageList;
        if (Model.Icon < 0 || Model.Icon >= imagelist.Count)
        {
          return null;
        }

        return imagelist[Model.Icon];
      }
    }

    public double IconHeight { get { return Owner.Icons == null ? 0 : Owner.Icons.ImageHeight; } }
    public double IconWidth { get { return Owner.Icons == null ? 0 : Owner.Icons.ImageWidth; } }

    public Visibility IconVisibility
    {
      get
      {
        return Icon == null ? Visibility.Collapsed : Visibility.Visible;
      }
    }

    /// <summary>
    /// Each Material brush below is read from the owner on every get, so all nodes of a tree share
    /// the owner's values.
    /// </summary>
    public Brush MaterialPrimaryBrush
    {
      get
      {
        return Owner.MaterialPrimaryBrush;
      }
    }

    public Brush MaterialBorderBrush
    {
      get
      {
        return Owner.MaterialBorderBrush;
      }
    }

    public Brush MaterialHoverBrush
    {
      get
      {
        return Owner.MaterialHoverBrush;
      }
    }

    public Brush MaterialSelectedBrush
    {
      get
      {
        return Owner.MaterialSelectedBrush;
      }
    }

    public Brush MaterialFocusedBrush
    {
      get
      {
        return Owner.MaterialFocusedBrush;
      }
    }

    public Brush MaterialPressedBrush
    {
      get
      {
        return Owner.MaterialPressedBrush;
      }
    }

    public Brush MaterialOnDisabledBrush
    {
      get
      {
        return Owner.MaterialOnDisabledBrush;
      }
    }

    public ITreeViewNode Model
    {
      get;
    }

    public TreeViewViewModel Owner
    {
      get;
    }

    public TreeViewNodeViewModel Parent
    {
      get;
    }

    /// <summary>
    /// Selecting a node clears Selected on its parent node's model, not on the parent view model,
    /// so the parent's binding updates only if its model raises PropertyChanged. Example: selecting
    /// child C of P sets C true and P false; deselecting C leaves P unchanged.
    /// </summary>
    public bool Selected
    {
      get
      {
        return Model.Selected;
      }

      set
      {
        if (value != Model.Selected)
        {
          Model.Selected = value;
          OnPropertyChanged(nameof(Selected));

          if (value && Model.ParentNode != null)
          {
            Model.ParentNode.Selected = false;
          }
        }
      }
    }

    public string Text
    {
      get
      {
        return Model.Text;
      }

      set
      {
        Model.Text = value;
      }
    }

    private void OnNodePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Names are relayed unchanged, so a model property only refreshes a binding here if it has
      // the same name, such as Text or Checked. Icon also refreshes IconVisibility, derived from it.
      OnPropertyChanged(e.PropertyName);
      if (e.PropertyName == nameof(ITreeViewNode.Icon))
      {
        OnPropertyChanged(nameof(IconVisibility));
      }
    }

    public virtual event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

  }

  public class TreeViewViewModel : ControlViewModel<ITreeViewField>
  {
    /// <summary>
    /// Wrapper of the field's hidden root; it is replaced by RecreateAllNodes, which also raises
    /// RootNodes.
    /// </summary>
    private TreeViewNodeViewModel m_Root;
    /// <summary>
    /// Cached image list field, resolved by name in Icons and cleared when the field's Icons name
    /// changes.
    /// </summary>
    private IImageListField m_ImageList;

    public TreeViewViewModel(FormViewModel form, ITreeViewField field) : base(form, field)
    {
      m_Root = new TreeViewNodeViewModel(this, null, field.Nodes.HiddenRoot);

      OnAfterLabelEdit = new DelegateCommand((p) =>
      {
        TriggerEvent(nameof(OnAfterLabelEdit), Field.OnAfterLabelEdit);
      });

      OnBeforeLabelEdit = new DelegateCommand((p) =>
      {
        TriggerEvent(nameof(OnBeforeLabelEdit), Field.OnBeforeLabelEdit);
      });

      // Unlike the other commands, OnClick calls the field's Click directly instead of going
      // through TriggerEvent.
      OnClick = new DelegateCommand((p) => Field.Click());

      OnCollapse = new DelegateCommand((p) =>
      {
        TriggerEvent(nameof(OnCollapse), Field.OnCollapse);
      });

      OnDrop = new DelegateCommand(FireOnDrop);

      OnExpand = new DelegateCommand((p) =>
      {
        TriggerEvent(nameof(OnExpand), Field.OnExpand);
      });

      OnGotFocus = new DelegateCommand((p) =>
      {
        TriggerEvent(nameof(OnGotFocus), Field.OnGotFocus);
      });

      OnLostFocus = new DelegateCommand((p) =>
      {
        TriggerEvent(nameof(OnLostFocus), Field.OnLostFocus);
      });

      OnNodeCheck = new DelegateCommand((p) =>
      {
        TriggerEvent(nameof(OnNodeCheck), Field.OnNodeCheck);
      });

      OnNodeClick = new DelegateCommand((p) =>
      {
        TriggerEvent(nameof(OnNodeClick), Field.OnNodeClick);
      });

      // The parameter must be a CommandTriggerResult; the result of TriggerEvent is stored in it
      // so the caller that executed the command can read it.
      OnNodeDoubleClick = new DelegateCommand<CommandTriggerResult>((p) =>
      {
        p.Result = TriggerEvent(nameof(OnNodeDoubleClick), Field.OnNodeDoubleClick);
      });
    }

    public bool AllowDrop
    {
      get
      {
        return Field.AllowDrop;
      }
    }

    public Brush BackColor
    {
      get
      {
        return Field.BackColor?.ToSolidColorBrush();
      }
    }

    public double BorderThickness
    {
      get
      {
        return Field.BorderStyle != ListViewBorderStyle.None ? 1.0 : 0.0;
      }
    }

    public Visibility CheckBoxes
    {
      get
      {
        return Field.CheckBoxes ? Visibility.Visible : Visibility.Collapsed;
      }
    }

    public bool Enabled
    {
      get
      {
        return Field.Enabled;
      }
    }

    /// <summary>
    /// Write-only: passes the wrapped node model to the field, or null when given null.
    /// </summary>
    public TreeViewNodeViewModel FirstVisibleNode
    {
      set
      {
        Field.FirstVisibleNode = value?.Model;
      }
    }

    public FontWeight FontBold
    {
      get
      {
        return Field.FontBold ? FontWeights.Bold : FontWeights.Normal;
      }
    }

    public FontStyle FontItalic
    {
      get
      {
        return Field.FontItalic ? FontStyles.Italic : FontStyles.Normal;
      }
    }

    public FontFamily FontName
    {
      get
      {
        return GetFontFamily();
      }
    }

    public double FontSize
    {
      get
      {
        return ScaleFontSize(GetFontSize());
      }
    }

    public TextDecorationCollection FontUnderline
    {
      get
      {
        return Field.FontUnderline ? TextDecorations.Underline : null;
      }
    }

    public Brush ForeColor
    {
      get
      {
        return Field.ForeColor?.ToSolidColorBrush();
      }
    }

    public bool HideSelection
    {
      get
      {
        return Field.HideSelection;
      }
    }

    public bool HotTracking
    {
      get
      {
        return Field.HotTracking;
      }
    }

    /// <summary>
    /// Resolves the named image list field on the screen on first use and caches it. A blank name
    /// returns null without caching, so later reads look again; a found field of another type makes
    /// the cast throw.
    /// </summary>
    public IImageListField Icons
    {
      get
      {
        if (m_ImageList == null)
        {
          var icons = Field.Icons;
          if (string.IsNullOrWhiteSpace(icons))
          {
            return null;
          }
          m_ImageList = (IImageListField)Field.Screen.FindFieldByName(icons);
        }

        return m_ImageList;
      }
    }

    public bool LabelEdit
    {
      get
      {
        return Field.LabelEdit;
      }
    }

    public TreeViewNodeViewModel LastClickedNode
    {
      set
      {
        Field.LastClickedNode = value?.Model;
      }
    }

    public TreeViewLineStyle LineStyle
    {
      get
      {
        return Field.LineStyle;
      }
    }

    /// <summary>
    /// Returns the field's color only when that property has been set, otherwise null, so
    /// CreateBrush gets null together with the Material default passed beside it.
    /// </summary>
    private ixrinia.Utilities.LookColor OnlyIfSetForeColor
    {
      get
      {
        return Field.HasPropertyValue((ushort)FieldPropertyCodes.FORECLR) ? Field.ForeColor : null;
      }
    }

    private ixrinia.Utilities.LookColor OnlyIfSetBackColor
    {
      get
      {
        return Field.HasPropertyValue((ushort)FieldPropertyCodes.BACKCLR) ? Field.BackColor : null;
      }
    }

    public System.Windows.Media.Brush MaterialOnBrush
    {
      get
      {
        return ixrinia.Utilities.UI.Material.CreateBrush(
          OnlyIfSetForeColor,
          ixrinia.Utilities.UI.Material.OnSurfaceColor,
          0.0);
      }
    }

    public System.Windows.Media.Brush MaterialBrush
    {
      get
      {
        return ixrinia.Utilities.UI.Material.CreateBrush(
          OnlyIfSetBackColor,
          ixrinia.Utilities.UI.Material.SurfaceColor,
          0.0);
      }
    }

    /// <summary>
    /// The hover, selected, focused and pressed brushes differ only by the last factor: 0.9, 0.8,
    /// 0.7 and 0.5, each with the Material border color.
    /// </summary>
    public System.Windows.Media.Brush MaterialHoverBrush
    {
      get
      {
        return ixrinia.Utilities.UI.Material.CreateBrush(
          OnlyIfSetBackColor,
          ixrinia.Utilities.UI.Material.BorderColor,
          0.9);
      }
    }

    public System.Windows.Media.Brush MaterialSelectedBrush
    {
      get
      {
        return ixrinia.Utilities.UI.Material.CreateBrush(
          OnlyIfSetBackColor,
          ixrinia.Utilities.UI.Material.BorderColor,
          0.8);
      }
    }

    public System.Windows.Media.Brush MaterialFocusedBrush
    {
      get
      {
        return ixrinia.Utilities.UI.Material.CreateBrush(
          OnlyIfSetBackColor,
          ixrinia.Utilities.UI.Material.BorderColor,
          0.7);
      }
    }

    public System.Windows.Media.Brush MaterialPressedBrush
    {
      get
      {
        return ixrinia.Utilities.UI.Material.CreateBrush(
          OnlyIfSetBackColor,
          ixrinia.Utilities.UI.Material.BorderColor,
          0.5);
      }
    }

    /// <summary>
    /// Uses one point less than the field's font size, converted to pixels and multiplied by
    /// Form.ScaleY. Example: FontSize 10 passes 9 points; if that converts to 12 pixels and ScaleY
    /// is 1.5, the size is 18.
    /// </summary>
    public double MaterialCheckBoxSize
    {
      get
      {
        var pointsize = ConvertFontPointsToPixels(Field.FontSize - 1);
        return pointsize * Form.ScaleY;
      }
    }

    /// <summary>
    /// The right margin is a third of MaterialCheckBoxSize, multiplied by ScaleY again. Example:
    /// size 18 and ScaleY 1.5 give 6 × 1.5 = 9.
    /// </summary>
    public Thickness MaterialSpacing
    {
      get
      {
        var fontSize = MaterialCheckBoxSize / 3.0;
        return new Thickness(0.0, 0.0, fontSize * Form.ScaleY, 0.0);
      }
    }

    public DelegateCommand OnAfterLabelEdit { get; }
    public DelegateCommand OnBeforeLabelEdit { get; }
    public DelegateCommand OnClick { get; }
    public DelegateCommand OnCollapse { get; }
    public DelegateCommand OnDrop { get; }
    public DelegateCommand OnExpand { get; }
    public DelegateCommand OnGotFocus { get; }
    public DelegateCommand OnLostFocus { get; }
    public DelegateCommand OnNodeCheck { get; }
    public DelegateCommand OnNodeClick { get; }
    public DelegateCommand<CommandTriggerResult> OnNodeDoubleClick { get; }

    public IList<TreeViewNodeViewModel> RootNodes
    {
      get
      {
        return m_Root.Children;
      }
    }

    public TreeViewStyle Style
    {
      get
      {
        return Field.Style;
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

    /// <summary>
    /// Raises only values that depend on the scale; the Material sizes are raised only while the
    /// Material skin is active.
    /// </summary>
    public override void ScaleControl()
    {
      base.ScaleControl();

      OnPropertyChanged(nameof(FontSize));
      if (SkinHelper.IsMaterial)
      {
        OnPropertyChanged(nameof(MaterialCheckBoxSize));
        OnPropertyChanged(nameof(MaterialSpacing));
      }
    }

    /// <summary>
    /// A string array replaces DroppedFiles with a new collection. Any other parameter, null
    /// included, clears the existing collection instead, which requires DroppedFiles to be
    /// non-null. The field's OnDrop handler runs in both cases.
    /// </summary>
    private void FireOnDrop(object parameter)
    {
      string[] dropped = parameter as string[];

      if (dropped != null)
      {
        Field.DroppedFiles = new Objects.Collection(dropped);
      }
      else
      {
        Field.DroppedFiles.Clear();
      }

      TriggerEvent(nameof(OnDrop), Field.OnDrop);
    }

    protected override void OnFieldPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      base.OnFieldPropertyChanged(sender, args);

      switch(args.PropertyName)
      {
      case nameof(ITreeViewField.BorderStyle):
        OnPropertyChanged(nameof(BorderThickness));
        break;
      // Nodes without their own ForeColor read the tree's, so every node view model is rebuilt to
      // re-read it.
      case nameof(ITreeViewField.ForeColor):
        RecreateAllNodes();
        // Propagate to materials
        if (SkinHelper.IsMaterial)
        {
          OnPropertyChanged(nameof(MaterialOnBrush));
        }
        break;
      // No rebuild here, because node BackColor falls back to Transparent, never to the tree's
      // color.
      case nameof(ITreeViewField.BackColor):
        // Propagate to materials
        if (SkinHelper.IsMaterial)
        {
          OnPropertyChanged(nameof(MaterialBrush));
        }
        break;
      // The cache must be cleared before rebuilding, since each new node's Icon reads Owner.Icons
      // and would otherwise get the old list.
      case nameof(ITreeViewField.Icons):
        // Reset cached icon list
        m_ImageList = null;
        RecreateAllNodes();
        break;

      case nameof(ITreeViewField.Nodes):
        RecreateAllNodes();
        break;
      }
    }

    /// <summary>
    /// The new root's Children are created on the next RootNodes read, after the RootNodes change
    /// notification.
    /// </summary>
    private void RecreateAllNodes()
    {
      m_Root = new TreeViewNodeViewModel(this, null, Field.Nodes.HiddenRoot);
      OnPropertyChanged(nameof(RootNodes));
    }
  }
}
