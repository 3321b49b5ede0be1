/*
 * View model for an expandable font editor whose properties read and write the ComStdFont held in
 * the property item's value directly. Each setter changes the font only when the new value
 * differs, then raises change notices for itself and for Summary, which keeps a bound summary line
 * current. IsExpanded switches between two views through a pair of opposite Visibility properties.
 * Name and size choice lists are also supplied; the name list is built once from the system fonts
 * and shared by all instances.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ixrinia.Utilities.COM;
namespace ixrinia.Designer
{
    public class ComStdFontPropertyEditor : PropertyEditor
    {
        private bool m_IsExpanded;
        /// <summary>
        /// Static, so the system font scan in FontNames runs once and every instance shares the
        /// result.
        /// </summary>
        private static List<string> m_FontNames = null;
        
        public ComStdFontPropertyEditor(PropertyItem item) : base(item)
        {
        }
        
        public bool IsExpanded
        {
            get
            {
                return m_IsExpanded;
            }
            set
            {
                if (value != m_IsExpanded)
                {
                    m_IsExpanded = value;
                    OnPropertyChanged("IsExpanded");
                    // ExpandedVisibility and NotExpandedVisibility depend on IsExpanded and are raised with it.
                    OnPropertyChanged("ExpandedVisibility");
                    OnPropertyChanged("NotExpandedVisibility");
                }
            }
        }
        
        public Visibility ExpandedVisibility
        {
            get
            {
                return IsExpanded ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility NotExpandedVisibility
        {
            get 
            { 
                return IsExpanded ? Visibility.Collapsed : Visibility.Visible; 
            }
        }
        
        public bool Bold
        {
            get
            {
                // Each font property casts PropertyItem.Value to ComStdFont without a null check,
                // so the value is expected to be a ComStdFont.
                return (this.PropertyItem.Value as ComStdFont).Bold;
            }
            set
            {
                ComStdFont font = (this.PropertyItem.Value as ComStdFont);
                if (value != font.Bold)
                {
                    font.Bold = value;
                    OnPropertyChanged("Bold");
                    OnPropertyChanged("Summary");
                }
            }
        }
        
        public bool Italic
        {
            get
            {
                return (this.PropertyItem.Value as ComStdFont).Italic;
            }
            set
            {
                ComStdFont font = (this.PropertyItem.Value as ComStdFont);
                if (value != font.Italic)
                {
                    font.Italic = value;
                    OnPropertyChanged("Italic");
                    OnPropertyChanged("Summary");
                }
            }
        }
        
        public string Name
        {
            get
            {
                return (this.PropertyItem.Value as ComStdFont).Name;
            }
            set
            {
                ComStdFont font = (this.PropertyItem.Value as ComStdFont);
                if (value != font.Name)
                {
                    font.Name = value;
                    OnPropertyChanged("Name");
                    OnPropertyChanged("Summary");
                }
            }
        }
        
        public string Size
        {
            get
            {
                ComStdFont font = (this.PropertyItem.Value as ComStdFont);

                // NaN marks an unset size and is shown as an empty string.
                return double.IsNaN(font.Size) ? string.Empty : font.Size.ToString();
            }
            set
            {
                ComStdFont font = (this.PropertyItem.Value as ComStdFont);
                // TryParse writes 0 on failure, replacing the NaN start, and 0 is then turned back
                // to NaN; so empty text, "abc" and "0" all store an unset size, while "12" stores
                // 12.
                double size = double.NaN;
                double.TryParse(value, out size);
                if (size == 0)
                    size = double.NaN;
                // NaN never equals NaN, so clearing a size that is already unset still assigns it
                // and raises the notices.
                if (size != font.Size)
                {
                    font.Size = size;
                    OnPropertyChanged("Size");
                    OnPropertyChanged("Summary");
                }
            }
        }
        
        public string Summary
        {
            get
            {
                // Summary has no setter; it is read from the font and refreshed by the Summary
                // notices the other setters raise.
                return (this.PropertyItem.Value as ComStdFont).Summary;
            }
        }
        
        public bool Underline
        {
            get
            {
                return (this.PropertyItem.Value as ComStdFont).Underline;
            }
            set
            {
                ComStdFont font = (this.PropertyItem.Value as ComStdFont);
                if (value != font.Underline)
                {
                    font.Underline = value;
                    OnPropertyChanged("Underline");
                    OnPropertyChanged("Summary");
                }
            }
        }
        
        public List<string> FontNames
        {
            get
            {
                // The list is filled only on the first read, so fonts installed afterwards are not
                // shown.
                if (m_FontNames == null)
                {
                    m_FontNames = new List<string>();
                    
                    foreach (FontFamily font in Fonts.SystemFontFamilies)
                        m_FontNames.Add(font.ToString());
                }

                return m_FontNames;
            }
        }
        
        public int[] FontSizes
        {
            get 
            { 
                // A new array is returned on each read; these are only the offered presets, and
                // Size accepts any other number typed in.
                return new int[] { 6, 7, 8, 9, 10, 11, 12, 13, 14, 16, 18, 20, 22, 24, 36, 48, 72 }; 
            }
        }

        public override Control GetEditor()
        {
            return new ComStdFontPropertyEditorControl() { DataContext = this};
        }

    }
}
