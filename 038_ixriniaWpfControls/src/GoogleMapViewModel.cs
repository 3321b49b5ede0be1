/*
 * Passes map settings from the field to a WPF map view: address, coordinates, zoom limits, map
 * type and which map controls are shown. It also keeps a local collection of CefSharp console
 * messages. That collection and the ShowConsoleMessages flag exist only in this view model, not on
 * the field. Both feed ConsoleMessagesVisibility, which is re-raised when the collection changes
 * or the flag flips. Back and fore colors are fixed at white and black rather than read from the
 * field.
 */
using System.Windows.Media;
using System.Collections.ObjectModel;
using CefSharp;
using System.Windows;
using ixrinia.Fields;

namespace ixrinia.WpfControls {
    public class GoogleMapViewModel : ControlViewModel<IGoogleMapField> {
        /// <summary>
        /// Starts false, so the console panel stays hidden until something sets
        /// ShowConsoleMessages.
        /// </summary>
        private bool m_ShowConsoleMessages = false;

        public GoogleMapViewModel(FormViewModel form, IGoogleMapField field) : base(form, field) {
            // The collection is created once, here, and its setter is private. Because the
            // instance is never replaced outside this class, this one handler covers every add,
            // remove or clear.
            ConsoleMessages = new ObservableCollection<ConsoleMessageEventArgs>();
            ConsoleMessages.CollectionChanged += (s, e) => {
                OnPropertyChanged("ConsoleMessagesVisibility");
            };
        }

        public string ApiKey {
            get {
                return Field.ApiKey;
            }
        }

        public string Address {
            get {
                return Field.Address;
            }
        }
        public Brush BackColor {
            get {
                return Brushes.White;
            }
        }

        public ObservableCollection<ConsoleMessageEventArgs> ConsoleMessages { get; private set; }

        public bool Draggable {
            get {
                return Field.Draggable;
            }
        }

        public bool Enabled {
            get {
                return Field.Enabled;
            }
        }

        public Brush ForeColor {
            get {
                return Brushes.Black;
            }
        }

        public double Latitude {
            get {
                return Field.Latitude;
            }
        }

        public double Longitude {
            get {
                return Field.Longitude;
            }
        }

        public GoogleMapType MapType {
            get {
                return Field.MapType;
            }
        }

        public string MarkerToolTipText {
            get {
                return Field.MarkerToolTipText;
            }
        }

        public int MaxZoomLevel {
            get {
                return Field.MaxZoomLevel;
            }
        }

        public int MinZoomLevel {
            get {
                return Field.MinZoomLevel;
            }
        }

        public bool ShowConsoleMessages {
            get {
                return this.m_ShowConsoleMessages;
            }

            // Assigning the current value again raises nothing. A real change raises both the flag
            // and ConsoleMessagesVisibility, because the visibility is derived from the flag.
            set {
                if (value != this.m_ShowConsoleMessages) {
                    this.m_ShowConsoleMessages = value;
                    this.OnPropertyChanged("ShowConsoleMessages");
                    this.OnPropertyChanged("ConsoleMessagesVisibility");
                }
            }
        }

        /// <summary>
        /// Visible only when IsDesigner is true and the flag is set. Outside the designer the
        /// result is always Collapsed, whatever the flag or the number of messages. The message
        /// count is not checked here.
        /// </summary>
        public Visibility ConsoleMessagesVisibility {
            get {
                if (!IsDesigner)
                    return Visibility.Collapsed;

                if (!this.ShowConsoleMessages)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public bool ShowMapType {
            get {
                return Field.ShowMapType;
            }
        }

        public bool ShowPan {
            get {
                return Field.ShowPan;
            }
        }

        public bool ShowScale {
            get {
                return Field.ShowScale;
            }
        }

        public bool ShowStreetView {
            get {
                return Field.ShowStreetView;
            }
        }

        public bool ShowZoom {
            get {
                return Field.ShowZoom;
            }
        }

        public bool TabStop {
            get {
                return Field.TabStop;
            }
        }

        public int ZoomLevel {
            get {
                return Field.ZoomLevel;
            }
        }
    }
}
