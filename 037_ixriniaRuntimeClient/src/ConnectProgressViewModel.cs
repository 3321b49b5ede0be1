/*
 * Holds the state shown while a connection is being opened: a connecting message, source, target
 * and network images, and a tri-state IsConnected where null means still connecting. Setting
 * IsConnected re-signals the values derived from it, and NetworkImage then picks an ok, warning or
 * error image. The AnimationCompleted command passes the end of the view's animation on to the
 * callback given at construction.
 */
using ixrinia.Communications;
using ixrinia.Utilities;
using ImageSource = System.Windows.Media.ImageSource;

namespace ixrinia.RuntimeClient
{
    /// <summary>
    /// ConnectProgressViewModel
    /// </summary>
    public class ConnectProgressViewModel : ViewModelBase
    {
        /// <summary>
        /// Null while connecting, true when connected and false when the connection failed.
        /// </summary>
        private bool? m_IsConnected;
        private ImageSource m_SourceImage;
        private ImageSource m_TargetImage;
        private ImageSource m_NetworkImage;
        private System.Windows.Visibility m_ConnectProgressVisibility;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ConnectProgressViewModel class.
        /// You can also specify a completion callback method which will
        /// get called after the opening or closing animations completes.
        /// </summary>
        public ConnectProgressViewModel(Connection connection, CompletedEventHandler completedCallback)
        {
            Connection = connection;
            CompletedCallback = completedCallback;

            // Connection must be non-null here, because its Name is formatted into the connecting
            // message.
            Message = string.Format(Resources.UIStrings.ConnectingTo, Connection.Name);

            AnimationCompleted = new Utilities.UI.DelegateCommand(OnAnimationCompleted);
        }

        #endregion

        #region Public Properties

        public Connection Connection { get; }

        public bool ? IsConnected
        {
            get => m_IsConnected;
            set
            {
                m_IsConnected = value;
                // IsConnecting and NetworkImage are signalled as well, because both are computed
                // from this value and have no setters that would raise their own change.
                OnPropertyChanged("IsConnected");
                OnPropertyChanged("IsConnecting");
                OnPropertyChanged("NetworkImage");
            }
        }

        public bool IsConnecting
		{
            get => ! IsConnected.HasValue;
		}

        public bool IsAnimationReversed { get; set; }

        public bool IsSecure { get; set; }

        public ImageSource SourceImage
        {
            get
            {
                // Loaded on the first read and cached; the printer or monitor image is chosen from
                // the connection, and the unknown image is passed as the second argument to
                // LoadImage.
                if( m_SourceImage == null )
                    m_SourceImage = Utilities.UI.ResourceHelper.LoadImage( Connection.IsPrinterDevice ? "lookPrinterImage" : "lookMonitorImage",
                        "lookUnknownImage" );
                return m_SourceImage;
            }

            set => m_SourceImage = value;
        }

        public ImageSource TargetImage
        {
            get
            {
                if( m_TargetImage == null )
                    m_TargetImage = Utilities.UI.ResourceHelper.LoadImage( "lookHostImage",
                        "lookUnknownImage" );
                return m_TargetImage;
            }
        }

        public ImageSource NetworkImage
        {
            get
            {
                // While the connection is still in progress the network image is loaded once and
                // cached; once a result is set, it is reloaded on every read.
                if( IsConnected == null )
                {
                    if( m_NetworkImage == null )
                        m_NetworkImage = Utilities.UI.ResourceHelper.LoadImage( "lookNetworkImage",
                            "lookUnknownImage" );
                } else
                {
                    var resourceKey = IsConnected.Value ? "lookOkImage" : "lookErrorImage";
                    // Example: connected, with IsTelnetSecure true and IsSecure false, gives the
                    // warning image instead of the ok image; a failed connection always shows the
                    // error image.
                    if( IsConnected.Value && Connection.IsTelnetSecure && ! IsSecure )
                        resourceKey = "lookWarningImage";

                    m_NetworkImage = Utilities.UI.ResourceHelper.LoadImage( resourceKey, "lookUnknownImage" );
                }

                return m_NetworkImage;
            }
            set => m_NetworkImage = value;
        }

		public System.Windows.Visibility ConnectProgressVisibility
		{
			get
			{
                // While IsConnected is true every read returns Hidden and overwrites the stored
                // value; otherwise the last value given to the setter is returned.
                if (IsConnected == true)
                {
                    m_ConnectProgressVisibility = System.Windows.Visibility.Hidden;
				}
				return m_ConnectProgressVisibility;
			}
			set => m_ConnectProgressVisibility = value;

		}

		public string Message { get; set; }

        public System.Windows.Visibility SecureVisibility
        {
            get
            {
                // Collapsed rather than Hidden, so the secure indicator takes no layout space when
                // the connection is not telnet-secure.
                if (!Connection.IsTelnetSecure)
                {
                    return System.Windows.Visibility.Collapsed;
                }
                else
                {
                     return System.Windows.Visibility.Visible;
                }
            }
        }
        #endregion
        #region Public Command

        public CompletedEventHandler CompletedCallback { get; private set; }
        public Utilities.UI.DelegateCommand AnimationCompleted { get; }

        #endregion
        #region Private Methods

        private void OnAnimationCompleted()
        {
            // A null callback is skipped, so the end of the animation is then simply ignored.
            CompletedCallback?.Invoke();
        }

        #endregion
    }
}
