/*
 * Wraps one EmulatorAppearanceScheme for editing. Font properties write straight to the scheme,
 * while the colour editor shows one foreground slot and one background slot at a time. The two
 * selected HostColors values choose those slots: SchemeForegroundColor and SchemeBackgroundColor
 * read and write the scheme's colour arrays at those indices, and the brush properties are derived
 * from them. The colour pickers open modally over the main window and leave a slot unchanged on
 * cancel. Validate hands the check to the scheme, refreshes the error image and passes the
 * scheme's Errors to ValidationOccurred listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.IDE.Helpers;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using System.Windows;
using System.ComponentModel;
using System.Windows.Media;
using ixrinia.Controls;

namespace ixrinia.IDE
{
    public class EmulatorSchemeViewModel : ViewModelBase, IDataValidator
    {
        readonly EmulatorAppearanceScheme m_Scheme;
        bool m_IsActive = false;
        /// <summary>
        /// Static: one sorted, filtered font view is shared by every scheme instance and built the
        /// first time FontNames is read.
        /// </summary>
        static CollectionViewSource s_Fonts;
        HostColors m_SelectedForegroundHostColor;
        HostColors m_SelectedBackgroundHostColor;
        public DelegateCommand SelectForegroundColorCommand { get; private set; }
        public DelegateCommand SelectBackgroundColorCommand { get; private set; }

        /// <summary>
        /// Every HostColors value, ordered by numeric value, for the slot pickers. The selected
        /// value is then used as an index into the scheme's colour arrays.
        /// </summary>
        public IList<HostColors> HostColors { get; } = ((HostColors[])Enum.GetValues(typeof(HostColors))).ToList();
        public EmulatorSchemeViewModel(EmulatorAppearanceScheme scheme)
        {
            m_Scheme = scheme;
            SelectForegroundColorCommand = new DelegateCommand((p) => { SelectForegroundColor(); });
            SelectBackgroundColorCommand = new DelegateCommand((p) => { SelectBackgroundColor(); });
            // Chooses the slots shown first, so the colour and brush properties point at defined
            // entries.
            SelectGreenOnBlack();
        }

        #region Public Propeties

        public EmulatorAppearanceScheme Scheme
        {
            get
            {
                return m_Scheme;
            }
        }

        public string Name
        {
            get
            {
                return m_Scheme.Name;
            }
            set
            {
                if (value != m_Scheme.Name)
                {
                    m_Scheme.Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string FontName
        {
            get
            {
                return m_Scheme.FontName;
            }
            set
            {
                if (value != m_Scheme.FontName)
                {
                    m_Scheme.FontName = value;
                    OnPropertyChanged("FontName");
                }
            }
        }

        /// <summary>
        /// Built lazily, sorted by Name and filtered to fixed-width fonts. Later reads return the
        /// same view, so any change made through it is seen by every instance.
        /// </summary>
        public ICollectionView FontNames
        {
            get
            {
                if (s_Fonts == null)
                {
                    s_Fonts = new CollectionViewSource();
                    s_Fonts.Source = InstalledFonts.AllFonts;
                    s_Fonts.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                    s_Fonts.Filter += FilterMonospacedFonts;
                }
                return s_Fonts.View;
            }
        }

        public int FontSize
        {
            get
            {
                return m_Scheme.FontSize;
            }
            set
            {
                if (value != m_Scheme.FontSize)
                {
                    m_Scheme.FontSize = value;
                    OnPropertyChanged("FontSize");
                }
            }
        }

        public bool IsFontBold
        {
            get
            {
                return m_Scheme.IsFontBold;
            }
            set
            {
                if (value != m_Scheme.IsFontBold)
                {
                    m_Scheme.IsFontBold = value;
                    OnPropertyChanged("IsFontBold");
                }
            }
        }

        public bool IsFontItalic
        {
            get
            {
                return m_Scheme.IsFontItalic;
            }
            set
            {
                if (value != m_Scheme.IsFontItalic)
                {
                    m_Scheme.IsFontItalic = value;
                    OnPropertyChanged("IsFontItalic");
                }
            }
        }

        public bool IsFontUnderline
        {
            get
            {
                return m_Scheme.IsFontUnderline;
            }
            set
            {
                if (value != m_Scheme.IsFontUnderline)
                {
                    m_Scheme.IsFontUnderline = value;
                    OnPropertyChanged("IsFontUnderline");
                }
            }
        }

        /// <summary>
        /// SetProperty also announces SchemeForegroundBrush, because the brush now shows a
        /// different array entry.
        /// </summary>
        public HostColors SelectedForegroundHostColor
        {
            get
            {
                return m_SelectedForegroundHostColor;
            }
            set
            {
                SetProperty(ref m_SelectedForegroundHostColor, value, "SelectedForegroundHostColor", "SchemeForegroundBrush");
            }
        }

        public HostColors SelectedBackgroundHostColor
        {
            get
            {
                return m_SelectedBackgroundHostColor;
            }
            set
            {
                SetProperty(ref m_SelectedBackgroundHostColor, value, "SelectedBackgroundHostColor", "SchemeBackgroundBrush");
            }
        }

        /// <summary>
        /// Indexes the scheme's ForegroundColors by the selected slot's numeric value; an index
        /// past the end of the array would throw.
        /// </summary>
        public LookColor SchemeForegroundColor
        {
            get
            {
                return m_Scheme.ForegroundColors[(int)SelectedForegroundHostColor];
            }
            set
            {
                // Compared with Equals so that assigning the same colour again, as happens when
                // the picker is cancelled, raises nothing.
                if (!(SchemeForegroundColor.Equals(value)))
                {
                    m_Scheme.ForegroundColors[(int)SelectedForegroundHostColor] = value;
                    OnPropertyChanged("SchemeForegroundColor");
                    OnPropertyChanged("SchemeForegroundBrush");
                }
            }
        }

        /// <summary>
        /// Background counterpart of SchemeForegroundColor, indexed by SelectedBackgroundHostColor
        /// into BackgroundColors.
        /// </summary>
        public LookColor SchemeBackgroundColor
        {
            get
            {
                return m_Scheme.BackgroundColors[(int)SelectedBackgroundHostColor];
            }
            set
            {
                if (!(SchemeBackgroundColor.Equals(value)))
                {
                    m_Scheme.BackgroundColors[(int)SelectedBackgroundHostColor] = value;
                    OnPropertyChanged("SchemeBackgroundColor");
                    OnPropertyChanged("SchemeBackgroundBrush");
                }
            }
        }

        public Brush SchemeForegroundBrush
        {
            get
            {
                return SchemeForegroundColor.ToSolidColorBrush();
            }
        }

        public Brush SchemeBackgroundBrush
        {
            get
            {
                return SchemeBackgroundColor.ToSolidColorBrush();
            }
        }

        public bool IsActive
        {
            get
            {
                return m_IsActive;
            }
            set
            {
                if (value != m_IsActive)
                {
                    m_IsActive = value;
                    OnPropertyChanged("IsActive");
                    OnPropertyChanged("IsActiveImage");
                }
            }
        }

        /// <summary>
        /// Null while the scheme is inactive; otherwise the image is loaded by the two names passed
        /// to ResourceHelper.LoadImage.
        /// </summary>
        public ImageSource IsActiveImage
        {
            get
            {
                if (!IsActive)
                {
                    return null;
                }
                return ResourceHelper.LoadImage("lookTickImage", "lookDefaultImage");
            }
        }
        #endregion Public Properties

        #region Private methods

        private void SelectForegroundColor()
        {
            SchemeForegroundColor = SelectColor(SchemeForegroundColor);
        }

        private void SelectBackgroundColor()
        {
            SchemeBackgroundColor = SelectColor(SchemeBackgroundColor);
        }

        /// <summary>
        /// Opens modally over the main window, starting from the current colour. Anything but an
        /// explicit OK returns the input colour unchanged.
        /// </summary>
        private LookColor SelectColor(LookColor color)
        {
            DeveloperApp app = (DeveloperApp)Application.Current;
            ColorPickerDialog dlg = new ColorPickerDialog() { StartingColor = color.ToMediaColor(), Owner = app.MainWindow};
            var result = dlg.ShowDialog();
            if (result.HasValue && result.Value)
            {
                return dlg.SelectedColor.ToLookColor();
            }
            return color;
        }


        /// <summary>
        /// Public, so callers can reset the displayed slots to this pair at any time.
        /// </summary>
        public void SelectGreenOnBlack()
        {
            SelectedForegroundHostColor = ixrinia.Communications.HostColors.GreenOnBlack;
            SelectedBackgroundHostColor = ixrinia.Communications.HostColors.BlackOnGreen;
        }

        /// <summary>
        /// Filter for the shared font view that accepts only items whose IsFixedWidth is true. The
        /// cast expects every source item to be an InstalledFonts.FontInfo.
        /// </summary>
        private void FilterMonospacedFonts(object sender, FilterEventArgs args)
        {
            var f = (InstalledFonts.FontInfo)args.Item;
            args.Accepted = f.IsFixedWidth;
        }

        #endregion

        #region IDataValidator members

        public event EventHandler<ValidationArgs> ValidationOccurred;

        /// <summary>
        /// Null while the scheme has no errors. Validate raises this property so the image updates
        /// after every check.
        /// </summary>
        public ImageSource ErrorImage
        {
            get
            {
                if (Errors.Count == 0)
                {
                    return null;
                }
                return ResourceHelper.LoadImage("lookErrorImage", "lookDefaultImage");
            }
        }

        /// <summary>
        /// Returned directly from the scheme, so it holds whatever the scheme's last Validate left
        /// in it.
        /// </summary>
        public IDictionary<string, string> Errors
        {
            get
            {
                return m_Scheme.Errors;
            }
        }

        /// <summary>
        /// Runs in order: validate the scheme, refresh ErrorImage, notify listeners with the same
        /// Errors, then return the scheme's result.
        /// </summary>
        public bool Validate()
        {
            bool valid = m_Scheme.Validate();
            OnPropertyChanged("ErrorImage");
            ValidationOccurred?.Invoke(this, new ValidationArgs(Errors));
            return valid;
        }

        #endregion IDataValidator members
    }
}
