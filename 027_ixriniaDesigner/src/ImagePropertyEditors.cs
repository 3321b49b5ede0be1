/*
 * Turns a semicolon-separated string of image paths into an editable collection of per-file view
 * models, and throws that collection away when the dialog is cancelled. The editor's Collection
 * getter builds the list lazily. It splits the property value on ';', resolves each relative entry
 * to an absolute path, and wraps each one in an ImageListFile that keeps a reference to the
 * collection holding it. That reference lets each entry report its own position as "(n)". After
 * the dialog closes, any result other than true nulls the cached collection, so the next read
 * rebuilds it from the unchanged property value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Designer
{
  /// <summary>
  /// Holds one image path in two forms: the absolute path given at construction and a relative form
  /// computed from it once, so later changes to either property are not reflected in the other.
  /// </summary>
  public class ImageListFile : ViewModelBase
  {
    //===========================================================================
    #region Data Members

    private readonly IList m_Collection;

    #endregion
    //===========================================================================
    #region Properties

    public string Index
    {
      get
      {
        // The position is recomputed on every read, so it follows reordering; IList.IndexOf gives
        // -1 when the entry is not in the collection, which shows as "(-1)".
        int index = m_Collection.IndexOf(this);
        return $"({index})";
      }
      set
      {
        // The assigned value is ignored; the setter only raises a change notification so bindings
        // re-read the recomputed index.
        this.OnPropertyChanged(nameof(this.Index));
      }
    }

    public string FileNameRelativePath { get; set; }

    // the file name with absolute path
    [Browsable(false)]
    public string FileNameAbsolutePath { get; set; }

    [Browsable(false)]
    public string ShortFileName
    {
      get
      {
        try
        {
          // For an absolute path such as C:\img\logo.png this yields logo.
          return Path.GetFileNameWithoutExtension(this.FileNameAbsolutePath);
        }
        catch (Exception)
        {
          // if the path is invalid, just return the relative filename
          return this.FileNameRelativePath;
        }
      }
    }

    #endregion
    //===========================================================================
    #region Construction and Initialization

    public ImageListFile(IList collection, string filenameAbsolutePath)
    {
      m_Collection = collection;
      FileNameAbsolutePath = filenameAbsolutePath;
      // The relative form is derived only here; assigning FileNameAbsolutePath later does not
      // update it.
      FileNameRelativePath = DataPathResolver.AbsoluteToRelative(filenameAbsolutePath);
    }

    #endregion
    //===========================================================================
    #region Methods

    public override string ToString()
    {
      // Shows only the bare name without extension, so two files with the same name in different
      // folders display identically.
      return this.ShortFileName;
    }

    #endregion
  }

  public class ImageListCollectionPropertyEditor : CollectionPropertyEditor
  {
    /// <summary>
    /// Cached collection; null means it is rebuilt from PropertyItem.Value on the next read of
    /// Collection.
    /// </summary>
    private Collection m_ImageListCollection;

    public override string Title => Resources.UIStrings.ImageListFilesEditor;

    public ImageListCollectionPropertyEditor(PropertyItem item) : base(item)
    {}

    public override Collection Collection 
    { 
      get 
      {
        if (m_ImageListCollection != null)
          return m_ImageListCollection;

        m_ImageListCollection = new Collection();

        // The cast assumes the property holds a string; any other non-null type throws
        // InvalidCastException.
        string sValue = (string)this.PropertyItem.Value;
        if (!string.IsNullOrEmpty(sValue))
        {
          // For "a.png;C:\img\b.png" this yields two entries, one resolved and one kept as given;
          // empty segments are not removed.
          string[] fileNames = sValue.Split(';');
          foreach (var item in fileNames)
          {
            string filename = item;
            if (!Path.IsPathRooted(item))
              filename = DataPathResolver.RelativeToAbsolute(item);
            // Each entry is given the collection it lives in so its Index can be looked up.
            m_ImageListCollection.Add(new ImageListFile(m_ImageListCollection, filename));
          }
        }
        return m_ImageListCollection;
      } 
    }

    public override Control GetEditor()
    {
      return new CollectionPropertyEditorControl() { DataContext = this };
    }

    protected override CollectionEditorDialogViewModel CreateCollectionEditorViewModel()
    {
      return new ImageListCollectionDialogViewModel(this);
    }

    protected override void PostShowModelDialog(CollectionEditorDialogViewModel viewModel, bool? result)
    {
      // Base handling runs first, before the cache may be dropped.
      base.PostShowModelDialog(viewModel, result);

      // cancel pressed, dirty the collection and revert back to original
      if (result != true)
        m_ImageListCollection = null;
    }
  }
}
