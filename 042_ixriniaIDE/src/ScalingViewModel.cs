/*
 * Binds the display scaling options to DisplaySettings.Display without keeping its own copies.
 * ScalingType is exposed as an int for binding and cast to DisplayScalingType on write. The
 * percentage is also offered as a string with a "%" suffix. Setters write only on a real change,
 * and the OnPropertyChanged override marks the shared DisplaySettings as changed for the four
 * stored settings.
 */
using ixrinia.RuntimeClient;
using ixrinia.Configuration;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Resources;
using System;
using System.Diagnostics;

namespace ixrinia.IDE
{
    public class ScalingViewModel : ViewModelBase
    {
        /// <summary>
        /// Twelve choices written in the same "number%" form that ScalingPercentageString produces
        /// and parses.
        /// </summary>
        public static string[] AllowedScalingPercentages = new string[12]{ "50%", "75%", "80%", "90%", "100%", "110%", "120%", "125%", "150%", "175%", "200%", "250%" };

        private DisplaySettingsViewModel DisplaySettings { get; set; }
        private IDisplaySettings Display { [DebuggerStepThrough]get { return DisplaySettings.Display; } }

        public ScalingViewModel(DisplaySettingsViewModel displaySettings)
        {
            this.DisplaySettings = displaySettings;
        }

        public int ScalingType
        {
            get { return (int)Display.ScalingType; }
            set
            {
                // IsScalingFixed is read from Display and is re-announced alongside the type, so
                // bindings that depend on it refresh.
                if (value != this.ScalingType) { Display.ScalingType = (DisplayScalingType)value; OnPropertyChanged("ScalingType"); OnPropertyChanged("IsScalingFixed"); }
            }
        }

        public bool IsScalingFixed
        {
            get { return Display.IsScalingFixed; }
        }

        public int ScalingPercentage
        {
            get { return Display.ScalingPercentage; }
            set
            {
                if (value != this.ScalingPercentage) { Display.ScalingPercentage = value; OnPropertyChanged("ScalingPercentage"); }
            }
        }

        public string ScalingPercentageString
        {
            // Example: a stored 125 reads as "125%".
            get { return ScalingPercentage + "%"; }
            // Trim('%') strips percent signs at either end, so "125%" sets 125; text that is not
            // an integer after trimming makes int.Parse throw a FormatException.
            set { ScalingPercentage = int.Parse(value.Trim('%')); }
        }

        public bool Maintain24x80FontAspectRatio
        {
            get { return Display.Maintain24x80FontAspectRatio; }
            set
            {
                if (value != this.Maintain24x80FontAspectRatio) { Display.Maintain24x80FontAspectRatio = value; OnPropertyChanged("Maintain24x80FontAspectRatio"); }
            }
        }

        public bool Maintain27x132FontAspectRatio
        {
            get { return Display.Maintain27x132FontAspectRatio; }
            set
            {
                if (value != this.Maintain27x132FontAspectRatio) { Display.Maintain27x132FontAspectRatio = value; OnPropertyChanged("Maintain27x132FontAspectRatio"); }
            }
        }

        /// <summary>
        /// IsScalingFixed is not listed here, because it is derived and never written by this
        /// class.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            switch (propertyName)
            {
                case "ScalingType":
                case "ScalingPercentage":
                case "Maintain24x80FontAspectRatio":
                case "Maintain27x132FontAspectRatio":
                    DisplaySettings.ChangeState = EnumChanged.HasChanged;
                    break;
            }
            base.OnPropertyChanged(propertyName);
        }
    }
}
