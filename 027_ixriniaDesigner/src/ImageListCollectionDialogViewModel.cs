/*
 * Collection editor for an image list whose items are image files. Each add, remove or reorder
 * changes the editor's collection first. It then rebuilds the image list's Images property from
 * the files' relative paths, recording an undo entry each time. The property pane is collapsed and
 * given zero width.
 */
using System.Text;
using System.Windows;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
    public class ImageListCollectionDialogViewModel : CollectionEditorDialogViewModel
    {
        private ImageListViewModel m_ImageList;

        public ImageListCollectionDialogViewModel(CollectionPropertyEditor editor)
            : base(editor)
        {
        }

        public ImageListViewModel ImageList
        {
            get { return m_ImageList ?? (m_ImageList = Designer.SelectedInstance as ImageListViewModel); }
        }

        public override string DisplayMemberPath
        {
            get { return null; }
        }

        public override Visibility PropertiesVisibility
        {
            get { return Visibility.Collapsed; }
        }

        public override GridLength PropertiesColumnWidth
        {
            get { return new GridLength(0); }
        }

        #region Collection Item Management 

        /// <summary>
        /// Shows a multi-select file dialog and adds one entry per chosen file; the last file added
        /// is returned and becomes the selection. Cancelling returns null and adds nothing.
        /// </summary>
        protected override object AddItem()
        {
            CommonFileDialog dialog = ImageBrowseDialog();
            if (!dialog.ShowOpenDialog(Application.Current.MainWindow))
                return null;
            ImageListFile imgFile = null;
            foreach (var fileName in dialog.FileNames)
            {
                imgFile = new ImageListFile(CollectionEditor.Collection, fileName);
                CollectionEditor.Collection.Add(imgFile);
            }
            // Images is rebuilt once after all files are added, so a batch of files produces a
            // single undo entry.
            UpdateImagesProperty();
            return imgFile;
        }

        protected override void RemoveItem(object item)
        {
            CollectionEditor.Collection.Remove(item);
            UpdateImagesProperty();
        }

        public override void ReorderItem(object item, int newIndex)
        {
            int index = CollectionEditor.Collection.IndexOf(item);
            CollectionEditor.Collection.Move(index, newIndex);
            UpdateImagesProperty();
        }

        #endregion

        #region Editor state 

        /// <summary>
        /// Joins the files' relative paths with semicolons in collection order; for example, a.png
        /// then b.png give "a.png;b.png". It records an undo entry and then stores the result as
        /// Images. The old value for undo comes from the editor's property item. Nothing is written
        /// when no image list is selected in the designer.
        /// </summary>
        private void UpdateImagesProperty()
        {
            StringBuilder sb = new StringBuilder();
            foreach (ImageListFile imgFile in CollectionEditor.Collection)
            {
                if (sb.Length > 0)
                    sb.Append(";");
                sb.Append(imgFile.FileNameRelativePath);
            }

            var imageListObj = ImageList?.Field;
            if (imageListObj != null)
            {
                var oldValue = CollectionEditor.PropertyItem.Value;
                var newValue = sb.ToString();
                UndoManager.CreateUndoForPropertyChange(imageListObj, "Images", oldValue, newValue);
                imageListObj.Images = newValue;
                foreach (ImageListFile imgFile in CollectionEditor.Collection)
                    imgFile.Index = null;
            }
        }

        #endregion

        #region File Browse

        /// <summary>
        /// Builds an open dialog that allows several files, filtered by common image types with an
        /// All Files fallback.
        /// </summary>
        private CommonFileDialog ImageBrowseDialog()
        {
            return new CommonFileDialog(FileDialogAction.Open)
            {
                Title = "Browsing for image file",
                DefaultExtension = @"*.bmp;*.cur;*.gif;*.ico;*.jpg;*.png;*.svg",
                MultiSelect = true,
                Filters =
            {
                new CommonFileDialog.FileFilter("All Image Files", @"*.bmp;*.cur;*.gif;*.ico;*.jpg;*.png;*.svg"),
                new CommonFileDialog.FileFilter("Bitmap Files (*.bmp)", @"*.bmp"),
                new CommonFileDialog.FileFilter("Cursor Files (*.cur)", @"*.cur"),
                new CommonFileDialog.FileFilter("GIF Files (*.gif)", @"*.gif"),
                new CommonFileDialog.FileFilter("Icon Files (*.ico)", @"*.ico"),
                new CommonFileDialog.FileFilter("JPEG Files (*.jpg)", @"*.jpg"),
                new CommonFileDialog.FileFilter("PNG Files (*.png)", @"*.png"),
                new CommonFileDialog.FileFilter("SVG Files (*.svg)", @"*.svg"),
                new CommonFileDialog.FileFilter("All Files (*.*)", @"*.*"),
            }
            };
        }

        #endregion
    }
}
