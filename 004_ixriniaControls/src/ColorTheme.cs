/*
 * Holds the palettes a colour picker offers: fixed sets of standard and theme colours, each kept
 * both as a LookColor and as a matching solid brush, plus a recent-colours list. The constructor
 * unpacks packed RGB integers into both array pairs. The recent list lives in static arrays shared
 * by every instance. AddPreviousColor reorders it and raises change notifications, while
 * LoadPreviousColors and SavePreviousColors move it to and from the user settings through the
 * theme from ColorThemeControl.CurrentTheme.
 */
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using Drawing = System.Drawing;
using System;
using System.ComponentModel;
using System.Windows.Media;
using mUI = System.Windows.Media;
using System.Xml.Linq;
using ixrinia.Resources;

namespace ixrinia.Controls
{
    public class ColorTheme : INotifyPropertyChanged
    {
        /// <summary>
        /// These fix the array lengths; the constructor reads exactly this many entries from each
        /// input array, so a shorter array throws IndexOutOfRangeException and extra entries are
        /// ignored.
        /// </summary>
        const int MaxStandardColors = 10;
        const int MaxThemeColors = 60;
        const int MaxPreviousColors = 10;

        public LookColor []? ThemeColors { get; set; }
        public Brush[]? ThemeBrushes { get; set; }

        public LookColor []? StandardColors { get; set; }
        public Brush[]? StandardBrushes { get; set; }

        /// <summary>
        /// Static, so all ColorTheme instances share one recent list; slot n of the brush array is
        /// written together with slot n of the colour array.
        /// </summary>
        static LookColor[]? s_PreviousColors = null;
        static Brush[]? s_PreviousBrushes = null;
        public LookColor []? PreviousColors 
        { 
            get 
            {
                return s_PreviousColors;
            } 
        }
        public Brush[]? PreviousBrushes
        {
            get
            {
                return s_PreviousBrushes;
            }
        }

        public ColorTheme(uint[] standardColors, uint[] themeColors)
        {
            StandardColors = new LookColor[MaxStandardColors];
            StandardBrushes = new Brush[MaxStandardColors];
            for (int n = 0; n < MaxStandardColors; n++)
            {
                // Each value is packed as 0xRRGGBB and any top byte is dropped; for example
                // 0xFF8000 gives red 255, green 128, blue 0.
                uint x = standardColors[n];
                StandardColors[n] = LookColor.FromCOLORREF(LookColor.ConvertToCOLORREF(
                    (byte)((x >> 16) & 255), 
                    (byte)((x >> 8) & 255), 
                    (byte)(x & 255)));
                StandardBrushes[n] = new SolidColorBrush(StandardColors[n].ToMediaColor());
            }

            ThemeColors = new LookColor[MaxThemeColors];
            ThemeBrushes = new Brush[MaxThemeColors];
            for (int n = 0; n < MaxThemeColors; n++)
            {
                uint x = themeColors[n];
                ThemeColors[n] = LookColor.FromCOLORREF(LookColor.ConvertToCOLORREF(
                    (byte)((x >> 16) & 255),
                    (byte)((x >> 8) & 255),
                    (byte)(x & 255)));
                ThemeBrushes[n] = new SolidColorBrush(ThemeColors[n].ToMediaColor());
            }

            // Only the first instance allocates the recent list; later instances keep what it
            // already holds.
            if (s_PreviousColors == null)
            {
                s_PreviousColors = new LookColor[MaxPreviousColors];
                s_PreviousBrushes = new Brush[MaxPreviousColors];
            }
        }

        public void AddPreviousColor(LookColor color)
        {
            if (color == null)
                return;

            // Re-adding the most recent colour changes nothing and raises no notification.
            if (s_PreviousColors![0] != null)
            {
                if (s_PreviousColors[0]!.Equals(color))
                    return;
            }

            // A colour already further down is removed by shifting the later entries left, so it
            // never appears twice once it is moved to the front.
            for (int n = 0; n < MaxPreviousColors; n++)
            {
                if (s_PreviousColors![n] != null && s_PreviousColors[n]!.Equals(color))
                {
                    for (int m = n; m < MaxPreviousColors - 1; m++)
                    {
                        s_PreviousColors[m] = s_PreviousColors[m + 1];
                        s_PreviousBrushes![m] = s_PreviousBrushes![m + 1];
                    }
                    break;
                }
            }

            // Shifting right drops the last slot and frees slot 0; for example with A, B, C at the
            // front, adding C gives C, A, B, and a new colour added to a full list of ten drops
            // the oldest.
            for (int n = MaxPreviousColors - 1; n > 0; n--)
            {
                s_PreviousColors![n] = s_PreviousColors[n - 1];
                s_PreviousBrushes![n] = s_PreviousBrushes![n - 1];
            }

            s_PreviousColors![0] = color;
            s_PreviousBrushes![0] = new SolidColorBrush(color.ToMediaColor());

            OnPropertyChanged("PreviousColors");
            OnPropertyChanged("PreviousBrushes");
        }

        public void LoadPreviousColors()
        {
            // Nothing changes when the settings have no PreviousColors section.
            XElement? x = GlobalUserSettings.Instance.GetSection("PreviousColors");
            if (x == null)
                return;

            ColorTheme? theme = ColorThemeControl.CurrentTheme;
            if (theme == null)
                return;

            int ndx = 0;
            foreach (XElement xc in x.Elements("Color"))
            {
                // Empty, unparseable or throwing entries are skipped without advancing ndx, so
                // valid colours fill slots from 0 upward; at most ten are read, and slots past the
                // last one loaded keep their earlier contents.
                if (!String.IsNullOrEmpty(xc.Value))
                {
                    try
                    {
                        LookColor c;
                        if (LookColor.TryParse(xc.Value!, out c))
                        {
                            // Only the red, green and blue components of the parsed colour are
                            // kept.
                            theme.PreviousColors![ndx] = new LookColor(c.R, c.G, c.B);
                            theme.PreviousBrushes![ndx] = new SolidColorBrush(c.ToMediaColor());
                            ndx++;
                            if (ndx >= MaxPreviousColors)
                                break;
                        }
                    }
                    catch
                    {
                    }
                }
            }

            OnPropertyChanged("PreviousColors");
            OnPropertyChanged("PreviousBrushes");
        }

        public void SavePreviousColors()
        {
            ColorTheme? theme = ColorThemeControl.CurrentTheme;
            XElement x = new XElement("PreviousColors");
            // Empty slots are skipped, so the most recent colour is written first and reloads into
            // slot 0.
            foreach (LookColor c in theme!.PreviousColors!)
            {
                if (c != null)
                    x.Add(new XElement("Color", c.ToString()));
            }

            // The whole section is replaced and the settings are written out at once.
            GlobalUserSettings.Instance.SetSection("PreviousColors", x);
            GlobalUserSettings.Instance.Save();
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propName)
        {
            OnPropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(sender, e);
        }
        #endregion
    }
}
