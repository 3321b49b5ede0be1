/*
 * Provides the view models for editing the command history and the background-picture settings,
 * plus WPF converters that turn bound booleans, names and point sizes into font values and back.
 * CommandsViewModel works on an IIniCommandSettings object directly. It listens to that object's
 * PropertyChanged, marks itself dirty when MaxCommands or History change, and on Close reloads the
 * stored values if edits were never saved, then detaches. BackgroundViewModel keeps no values of
 * its own: every setter writes into the parent DisplaySettingsViewModel's Display object and flags
 * the parent as changed, so saving or reverting is left to the parent.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;
using ixrinia.Configuration;
using ixrinia.Controls;
using ixrinia.Utilities.UI;
using ixrinia.Utilities;
using System.Windows.Input;
using System.Collections.Generic;
using RESX = ixrinia.Resources.UIStrings;

namespace ixrinia.IDE
{
    /// <summary>
    /// Lets the user trim the command history and set its size limit. All edits go straight to the
    /// shared settings object, and ChangeState records whether they still need saving.
    /// </summary>
    public class CommandsViewModel : DetailsViewModel
    {
        /// <summary>
        /// The same object passed to the base constructor, kept here with its full type so that
        /// History, Count, the indexer and Load/Save can be used.
        /// </summary>
        readonly ixrinia.Configuration.IIniCommandSettings m_CommandSettings = null;
        /// <summary>
        /// The entry chosen in the history list. It is null when the history starts empty and
        /// string.Empty after Remove All; both values turn the Remove command off.
        /// </summary>
        string m_SelectedItem = null;
        bool m_IsFocused = true;


        /// <summary>
        /// Shared by every instance; each instance binds its own can-execute and execute handlers
        /// through CommandSink in the constructor.
        /// </summary>
        public static readonly RoutedCommand RemoveCommand = new RoutedCommand();
        public static readonly RoutedCommand RemoveAllCommand = new RoutedCommand();


        public CommandsViewModel(IDetailsPaneViewModel detailsPane, IIniCommandSettings commandSettings)
            : base(detailsPane, commandSettings)
        {
            m_CommandSettings = commandSettings;
            // Removed again in Close; as long as this subscription exists, the settings object
            // keeps this view model reachable.
            m_CommandSettings.PropertyChanged += OnCommandSettingsPropertyChanged;

            // Selects the first history entry so Remove works straight away; an empty history
            // leaves the selection null.
            if (m_CommandSettings.Count > 0)
            {
                m_SelectedItem = m_CommandSettings[0];
            }
            // Remove is enabled only while a non-empty entry is selected, and Remove All only
            // while at least one command remains.
            CommandSink.RegisterCommand(RemoveCommand, (param) => { return !string.IsNullOrEmpty(SelectedItem); }, (param) => { DoRemoveCommand(); });
            CommandSink.RegisterCommand(RemoveAllCommand, (param) => { return (m_CommandSettings.Count != 0); }, (param) => { DoRemoveAllCommands(); });
        }

        public bool IsFocused
        {
            get
            {
                return m_IsFocused;
            }
            set
            {
                if (value != m_IsFocused)
                {
                    m_IsFocused = value;
                    OnPropertyChanged("IsFocused");
                }
            }
        }

        public override string Title
        {
            get
            {
                return RESX.Commands;
            }
        }
        public override bool IsViewOfSettings => true;

        public ICommandSettings Commands => m_CommandSettings;

        /// <summary>
        /// The setter compares by string value, so choosing the same text again raises no
        /// notification.
        /// </summary>
        public string SelectedItem
        {
            get
            {
                return m_SelectedItem;
            }
            set
            {
                if (value != SelectedItem)
                {
                    m_SelectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        public IEnumerable<string> History
        {
            get { return m_CommandSettings.History; }
        }

        /// <summary>
        /// Passes straight through. The change is marked dirty and re-raised only when the settings
        /// object reports MaxCommands through OnCommandSettingsPropertyChanged.
        /// </summary>
        public int MaxCommands
        {
            get { return m_CommandSettings.MaxCommands; }
            set { m_CommandSettings.MaxCommands = value; }
        }

        /// <summary>
        /// Removes the selected entry and moves the selection to the entry that now sits at the
        /// same position, or to the new last entry.
        /// </summary>
        private void DoRemoveCommand()
        {
            // The index has to be taken before removal; afterwards the entry is gone and IndexOf
            // would return -1.
            int selectedIndex = m_CommandSettings.History.IndexOf(SelectedItem);
            m_CommandSettings.Remove(SelectedItem);
            // Removing the last entry leaves the index one past the end, so step back to the new
            // last entry. Example: history [a, b, c] with c selected gives index 2; after removal
            // Count is 2, so the index becomes 1 and b is selected.
            if (selectedIndex >= m_CommandSettings.History.Count)
            {
                --selectedIndex;
            }
            // A value of -1 means the history is now empty, or the selection was not found in it;
            // the selection is then left as it was.
            if (selectedIndex >= 0)
            {
                SelectedItem = m_CommandSettings.History[selectedIndex];
            }
        }

        private void DoRemoveAllCommands()
        {
            m_CommandSettings.Clear();
            // Assigned through the property so the binding refreshes, and so Remove's can-execute
            // check sees an empty selection.
            SelectedItem = string.Empty;
        }

        /// <summary>
        /// Unsaved edits were already applied to the shared settings object, so Load re-reads the
        /// stored values and drops those edits before the view goes away.
        /// </summary>
        public override void Close()
        {
            if (ChangeState == EnumChanged.HasChanged)
            {
                m_CommandSettings.Load();
            }
            m_CommandSettings.PropertyChanged -= OnCommandSettingsPropertyChanged;
            base.Close();
        }
        /// <summary>
        /// Writes first, then marks the view clean, then lets the base class finish its own save
        /// steps.
        /// </summary>
        protected override void InternalSave()
        {
            m_CommandSettings.Save();
            ChangeState = EnumChanged.HasNotChanged;
            base.InternalSave();
        }

        /// <summary>
        /// Reacts only to events from its own settings object and only to MaxCommands and History;
        /// other senders and other property names change nothing.
        /// </summary>
        private void OnCommandSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == m_CommandSettings)
            {
                switch (e.PropertyName)
                {
                    case "MaxCommands":
                        ChangeState = EnumChanged.HasChanged;
                        OnPropertyChanged("MaxCommands");
                        break;
                    // History edits mark the view dirty; History is re-raised so the list refreshes.
                    case "History":
                        ChangeState = EnumChanged.HasChanged;
                        OnPropertyChanged("History");
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Exposes the background-picture settings of one display configuration for binding. Each
    /// setter writes into the parent's Display object and raises its own property name; the
    /// OnPropertyChanged override then marks the parent as changed.
    /// </summary>
    public class BackgroundViewModel : ViewModelBase
    {
        /// <summary>
        /// The parent that owns both the settings object and the change state; set once in the
        /// constructor.
        /// </summary>
        DisplaySettingsViewModel DisplaySettings { get; set; }

        /// <summary>
        /// Read again on every access, so it always returns the parent's current Display object.
        /// </summary>
        IDisplaySettings Display
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return DisplaySettings.Display; }
        }

        public DelegateCommand BrowsePictureCommand { get; private set; }
        public DelegateCommand SelectMaskColorCommand { get; private set; }

        public BackgroundViewModel(DisplaySettingsViewModel displaySettings)
        {
            DisplaySettings = displaySettings;
            BrowsePictureCommand = new DelegateCommand((p) => { BrowsePicture(); });
            SelectMaskColorCommand = new DelegateCommand(p => { SelectMaskColor(); });
        }

        public string Picture
        {
            get
            {
                return Display.BgPicture;
            }
            set
            {
                if (value != Picture)
                {
                    Display.BgPicture = value;
                    OnPropertyChanged("Picture");
                }
            }
        }

        /// <summary>
        /// The index is the enum's numeric value, cast through short. A list bound to this property
        /// has to order its entries by that value. ColorIndex, QualityIndex, SizeIndex and
        /// TileIndex use the same mapping.
        /// </summary>
        public int AlignmentIndex
        {
            get
            {
                return (int)Display.BgAlignment;
            }
            set
            {
                if (value != AlignmentIndex)
                {
                    Display.BgAlignment = (Fields.PictureAlignment)(short)value;
                    OnPropertyChanged("AlignmentIndex");
                }
            }
        }

        public int ColorIndex
        {
            get
            {
                return (int)Display.BgColor;
            }
            set
            {
                if (value != ColorIndex)
                {
                    Display.BgColor = (Fields.PictureColor)(short)value;
                    OnPropertyChanged("ColorIndex");
                }
            }
        }

        public int QualityIndex
        {
            get
            {
                return (int)Display.BgQuality;
            }
            set
            {
                if (value != QualityIndex)
                {
                    Display.BgQuality = (Fields.PictureQuality)(short)value;
                    OnPropertyChanged("QualityIndex");
                }
            }
        }

        public int SizeIndex
        {
            get
            {
                return (int)Display.BgSize;
            }
            set
            {
                if (value != SizeIndex)
                {
                    Display.BgSize = (Fields.PictureSize)(short)value;
                    OnPropertyChanged("SizeIndex");
                }
            }
        }

        public int TileIndex
        {
            get
            {
                return (int)Display.BgTile;
            }
            set
            {
                if (value != TileIndex)
                {
                    Display.BgTile = (Fields.PictureTile)(short)value;
                    OnPropertyChanged("TileIndex");
                }
            }
        }

        /// <summary>
        /// The value is stored exactly as given; no range is checked here.
        /// </summary>
        public int Opacity
        {
            get
            {
                return Display.BgOpacity;
            }
            set
            {
                if (value != Opacity)
                {
                    Display.BgOpacity = value;
                    OnPropertyChanged("Opacity");
                }
            }
        }

        public bool UseMaskColor
        {
            get
            {
                return Display.BgUseMaskColor;
            }
            set
            {
                if (value != UseMaskColor)
                {
                    Display.BgUseMaskColor = value;
                    OnPropertyChanged("UseMaskColor");
                }
            }
        }

        /// <summary>
        /// MaskBrush is derived from this value, so its change is raised together with MaskColor's.
        /// </summary>
        public LookColor MaskColor
        {
            get
            {
                return Display.BgMaskColor;
            }
            set
            {
                if (value != MaskColor)
                {
                    Display.BgMaskColor = value;
                    OnPropertyChanged("MaskColor");
                    OnPropertyChanged("MaskBrush");
                }
            }
        }

        /// <summary>
        /// A new brush is built from MaskColor on every read. The property has no setter and
        /// refreshes only when MaskColor raises its notification.
        /// </summary>
        public System.Windows.Media.SolidColorBrush MaskBrush
        {
            get
            {
                return LookColorExtensions.ToSolidColorBrush(MaskColor);
            }
        }

        private void BrowsePicture()
        {
            var dlg = new CommonFileDialog(FileDialogAction.Open);
            dlg.Title = "Browsing for image file";
            dlg.Filters.Add(new CommonFileDialog.FileFilter("All Image Files", "*.bmp;*.cur;*.gif;*.ico;*.jpg;*.png"));
            dlg.Filters.Add(new CommonFileDialog.FileFilter("Bitmap Files (*.bmp)", "*.bmp"));
            dlg.Filters.Add(new CommonFileDialog.FileFilter("Cursor Files (*.cur)", "*.cur"));
            dlg.Filters.Add(new CommonFileDialog.FileFilter("GIF Files (*.gif)", "*.gif"));
            dlg.Filters.Add(new CommonFileDialog.FileFilter("Icon Files (*.ico)", "*.ico"));
            dlg.Filters.Add(new CommonFileDialog.FileFilter("JPEG Files (*.jpg)", "*.jpg"));
            dlg.Filters.Add(new CommonFileDialog.FileFilter("PNG Files (*.png)", "*.png"));
            dlg.Filters.Add(new CommonFileDialog.FileFilter("All Files (*.*)", "*.*"));

            dlg.DefaultExtension = "*.bmp;*.cur;*.gif;*.ico;*.jpg;*.png";

            // The stored Picture is passed through DataPathResolver.RelativeToAbsolute before
            // being split into folder and file name, so the dialog opens at the current picture.
            // The chosen file goes back through AbsoluteToRelative, so Picture keeps the same form
            // in both directions.
            if (string.IsNullOrEmpty(Picture) == false)
            {
                string initialFilename = DataPathResolver.RelativeToAbsolute(Picture);
                dlg.InitialDirectory = System.IO.Path.GetDirectoryName(initialFilename);
                dlg.FileName = System.IO.Path.GetFileName(initialFilename);
            }
            DeveloperApp app = Application.Current as DeveloperApp;
            // Cancel leaves Picture unchanged; a chosen file is assigned through the setter, which
            // marks the display settings dirty.
            if (dlg.ShowOpenDialog(app.MainWindow))
            {
                Picture = DataPathResolver.AbsoluteToRelative(dlg.FileName);
            }
        }

        private void SelectMaskColor()
        {
            DeveloperApp app = Application.Current as DeveloperApp;
            ColorPickerDialog dlg = new ColorPickerDialog();
            dlg.StartingColor = MaskColor.ToMediaColor();
            dlg.Owner = app.MainWindow;
            var result = dlg.ShowDialog();
            // ShowDialog returns null, false or true; only true applies the picked colour.
            if (result.HasValue && result.Value)
            {
                MaskColor = dlg.SelectedColor.ToLookColor();
            }
        }

        /// <summary>
        /// Each property listed here flags the parent as changed before the event is raised.
        /// MaskBrush is not listed, because the MaskColor setter that raises it has already set the
        /// flag.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            switch (propertyName)
            {
                case "Picture":
                case "AlignmentIndex":
                case "ColorIndex":
                case "QualityIndex":
                case "SizeIndex":
                case "TileIndex":
                case "Opacity":
                case "UseMaskColor":
                case "MaskColor":
                    {
                        DisplaySettings.ChangeState = EnumChanged.HasChanged;
                    }
                    break;
                default:
                    break;
            }
            base.OnPropertyChanged(propertyName);
        }
    }

    /// <summary>
    /// Null or false gives Normal, true gives Italic. ConvertBack returns true only for Italic, so
    /// any other style reads back as false.
    /// </summary>
    public class FontStyleConverter : IValueConverter
    {
        #region IValueConverter members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                bool isItalic = (bool)value;
                if (isItalic)
                {
                    return FontStyles.Italic;
                }
            }
            return FontStyles.Normal;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((FontStyle)value) == FontStyles.Italic;
        }

        #endregion IValueConverter members
    }

    /// <summary>
    /// Null or false gives Normal weight, true gives Bold. ConvertBack returns true only for Bold.
    /// </summary>
    public class FontWeightConverter : IValueConverter
    {
        #region IValueConverter members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                bool isBold = (bool)value;
                if (isBold)
                {
                    return FontWeights.Bold;
                }
            }
            return FontWeights.Normal;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((FontWeight)value) == FontWeights.Bold;
        }

        #endregion IValueConverter members
    }

    /// <summary>
    /// Null falls back to Arial; any other value's ToString is used as the family name. ConvertBack
    /// returns the family's string form.
    /// </summary>
    public class FontFamilyConverter : IValueConverter
    {
        #region IValueConverter members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                return new System.Windows.Media.FontFamily(value.ToString());
            }
            return new System.Windows.Media.FontFamily("Arial");

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((System.Windows.Media.FontFamily)value).ToString();
        }

        #endregion IValueConverter members
    }

    /// <summary>
    /// Turns a point size, held as an int or a numeric string, into device-independent pixels at 96
    /// per inch. Example: 12 points gives 12 × 96/72 = 16. Null, strings that cannot be parsed and
    /// other types keep the default of 8 points, about 10.67 pixels.
    /// </summary>
    public class IntToPxConverter : IValueConverter
    {
        #region IValueConverter members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double fontSizeDouble = 8;

            if (value != null)
            {
                if (value is int)
                {
                    fontSizeDouble = (int)value;
                }

                string valueString = value as string;
                if (valueString != null)
                {
                    int result = 0;
                    if (int.TryParse(valueString, out result))
                    {
                        fontSizeDouble = result;
                    }
                }
            }
            // Prevent zero because the framework will eat that
            if (fontSizeDouble == 0)
            {
                fontSizeDouble = 0.1;
            }
            return fontSizeDouble * (96d / 72d);
        }

        /// <summary>
        /// Reverses the scale and truncates toward zero: 16 pixels gives 12, while 15 pixels gives
        /// 11.25 and is stored as 11. The 0.1-point value used in place of zero comes back as 0.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)(((double)value) * (72d / 96d));
        }

        #endregion IValueConverter members
    }
}
