/*
 * Exposes the menu appearance settings as bindable properties: whether to use a mask colour, the
 * mask colour itself, option numbering, and image paths for the normal, hover, pressed and
 * disabled states. Each property reads and writes straight through to DisplaySettings.Display, so
 * the class keeps no copy of these values. Setters write only when the value differs and then
 * raise a notification. The OnPropertyChanged override turns those notifications into a HasChanged
 * state on the shared DisplaySettings. The browse commands open a file dialog seeded from the
 * current path and store the chosen file as a path relative to the data folder; the mask colour
 * command uses a colour picker owned by the main window.
 */
using ixrinia.RuntimeClient;
using ixrinia.Configuration;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using System.Diagnostics;
using System.Windows.Media;

namespace ixrinia.IDE
{
    public class MenusViewModel : ViewModelBase
    {
        private DisplaySettingsViewModel DisplaySettings { get; set; }
        private IDisplaySettings Display { [DebuggerStepThrough]get { return DisplaySettings.Display; } }

        public DelegateCommand BrowseNormalImageCommand { get; private set; }
        public DelegateCommand BrowseHoverImageCommand { get; private set; }
        public DelegateCommand BrowsePressedImageCommand { get; private set; }
        public DelegateCommand BrowseDisabledImageCommand { get; private set; }
        public DelegateCommand SelectMaskColorCommand { get; private set; }

        public MenusViewModel(DisplaySettingsViewModel displaySettings)
        {
            this.DisplaySettings = displaySettings;

            // These commands are built without a can-execute delegate.
            BrowseNormalImageCommand = new DelegateCommand((object p) =>
            {
                BrowseNormalImage();
            });

            BrowseHoverImageCommand = new DelegateCommand((object p) =>
            {
                BrowseHoverImage();
            });

            BrowsePressedImageCommand = new DelegateCommand((object p) =>
            {
                BrowsePressedImage();
            });

            BrowseDisabledImageCommand = new DelegateCommand((object p) =>
            {
                BrowseDisabledImage();
            });

            SelectMaskColorCommand = new DelegateCommand((object p) =>
            {
                SelectMaskColor();
            });
        }

        public bool UseMaskColor
        {
            get { return Display.MenuUseMaskColor; }
            set
            {
                // Comparing with the getter means writing an equal value neither touches Display
                // nor marks the page changed.
                if (value != this.UseMaskColor) { Display.MenuUseMaskColor = value; OnPropertyChanged("UseMaskColor"); }
            }
        }

        public bool UseOptionNumbers
        {
            get { return Display.MenuUseOptionNumbers; }
            set
            {
                if (value != this.UseOptionNumbers) { Display.MenuUseOptionNumbers = value; OnPropertyChanged("UseOptionNumbers"); }
            }
        }

        public LookColor MaskColor
        {
            get { return Display.MenuMaskColor; }
            set
            {
                // MaskBrush is derived from MaskColor, so its binding is refreshed too;
                // "MaskColor" alone already marks the change.
                if (value != this.MaskColor) { Display.MenuMaskColor = value; OnPropertyChanged("MaskColor"); OnPropertyChanged("MaskBrush");}
            }
        }

        public SolidColorBrush MaskBrush
        {
            // Each read converts the current colour into a new brush.
            get { return MaskColor.ToSolidColorBrush(); }
        }

        public string NormalImage
        {
            get { return Display.MenuNormal; }
            set
            {
                if (value != this.NormalImage) { Display.MenuNormal = value; OnPropertyChanged("NormalImage"); }
            }
        }

        public string HoverImage
        {
            get { return Display.MenuHover; }
            set
            {
                if (value != this.HoverImage) { Display.MenuHover = value; OnPropertyChanged("HoverImage"); }
            }
        }

        public string PressedImage
        {
            get { return Display.MenuDown; }
            set
            {
                if (value != this.PressedImage) { Display.MenuDown = value; OnPropertyChanged("PressedImage"); }
            }
        }

        public string DisabledImage
        {
            get { return Display.MenuDisabled; }
            set
            {
                if (value != this.DisabledImage) { Display.MenuDisabled = value; OnPropertyChanged("DisabledImage"); }
            }
        }

        void BrowseNormalImage()
        {
            // A null result means the dialog was cancelled, and the existing path is kept.
            string filename = this.BrowseImageFile(NormalImage);
            if (filename != null)
                NormalImage = filename;
        }

        void BrowseHoverImage()
        {
            string filename = this.BrowseImageFile(HoverImage);
            if (filename != null)
                 HoverImage = filename;
        }

        void BrowsePressedImage()
        {
            string filename = this.BrowseImageFile(PressedImage);
            if (filename != null)
                 PressedImage = filename;
        }

        void BrowseDisabledImage()
        {
            string filename = this.BrowseImageFile(DisabledImage);
            if (filename != null)
                DisabledImage = filename;
        }

        /// <summary>
        /// The stored path may be relative, so it is resolved to an absolute path only to seed the
        /// dialog's folder and file name; the chosen file is returned relative again, or null if
        /// the dialog was not confirmed. A null or empty path leaves the dialog's starting location
        /// at its default.
        /// </summary>
        string BrowseImageFile(string filename)
        {
            // Configure open file dialog box
            CommonFileDialog dlg = new CommonFileDialog(FileDialogAction.Open);
            dlg.Title = "Browsing for image file";
            // The first filter combines every image type; the last accepts any file, so the
            // returned path is not guaranteed to be an image.
            dlg.Filters.Add(new CommonFileDialog.FileFilter("All Image Files", "*.bmp;*.cur;*.gif;*.ico;*.jpg;*.png"));
            dlg.Filters.Add(new CommonFileDialog.FileFilter("Bitmap Files (*.bmp)", "*.bmp"));
            dlg.Filters.Add(new CommonFileDialog.FileFilter("Cursor Files (*.cur)", "*.cur"));
            dlg.Filters.Add(new CommonFileDialog.FileFilter("GIF Files (*.gif)", "*.gif"));
            dlg.Filters.Add(new CommonFileDialog.FileFilter("Icon Files (*.ico)", "*.ico"));
            dlg.Filters.Add(new CommonFileDialog.FileFilter("JPEG Files (*.jpg)", "*.jpg"));
            dlg.Filters.Add(new CommonFileDialog.FileFilter("PNG Files (*.png)", "*.png"));
            dlg.Filters.Add(new CommonFileDialog.FileFilter("All Files (*.*)", "*.*"));
            dlg.DefaultExtension = "*.bmp;*.cur;*.gif;*.ico;*.jpg;*.png";

            if (!string.IsNullOrEmpty(filename))
            {
                string filepath = DataPathResolver.RelativeToAbsolute(filename);
                dlg.InitialDirectory = System.IO.Path.GetDirectoryName(filepath);
                dlg.FileName = System.IO.Path.GetFileName(filepath);
            }

            // Show CommonFileDialog box
            DeveloperApp app = System.Windows.Application.Current as DeveloperApp;
            // The dialog is owned by the main window of the running DeveloperApp.
            bool? result = dlg.ShowOpenDialog(app.MainWindow);

            // Process CommonFileDialog box results 
            if (result == true)
            {
                return DataPathResolver.AbsoluteToRelative(dlg.FileName);
            }
            return null;
        }

        void SelectMaskColor()
        {
            DeveloperApp app = System.Windows.Application.Current as DeveloperApp;
            ixrinia.Controls.ColorPickerDialog dialog = new ixrinia.Controls.ColorPickerDialog();
            // The colour is converted to a media colour for the picker and back to a LookColor
            // afterwards.
            dialog.StartingColor = this.MaskColor.ToMediaColor();
            dialog.Owner = app.MainWindow;
            bool? result = dialog.ShowDialog();
            // Only a confirmed true result replaces the colour; false or no result leaves it
            // unchanged.
            if (result.HasValue && result.Value == true)
                this.MaskColor = dialog.SelectedColor.ToLookColor();
        }

        /// <summary>
        /// Each listed setting name marks the display settings changed; "MaskBrush" is not listed
        /// because it only mirrors MaskColor.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            switch (propertyName)
            {
                case "UseMaskColor":
                case "UseOptionNumbers":
                case "MaskColor":
                case "NormalImage":
                case "HoverImage":
                case "PressedImage":
                case "DisabledImage":
                    DisplaySettings.ChangeState = EnumChanged.HasChanged;
                    break;
            }
            base.OnPropertyChanged(propertyName);
        }
    }
}
