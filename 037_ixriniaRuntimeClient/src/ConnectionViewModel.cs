/*
 * Wraps one repository connection for lists and editors, exposing its name, address, type icon,
 * tooltip and local-repository markers. The name, errors and validation come from a
 * ConnectionPropertiesViewModel that is built on first use. Its property changes are relayed under
 * this view model's own names. Replacing the model discards it, so the next read builds one for
 * the new connection.
 */
using System.Collections.Generic;
using ixrinia.Communications;
using ixrinia.Controls;
using ixrinia.Repository;
using ixrinia.Resources;
using ixrinia.RuntimeClient.Repository;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ImageSource = System.Windows.Media.ImageSource;

namespace ixrinia.RuntimeClient
{
    public class ConnectionViewModel : RepositoryPairedItemViewModelBase<Connection>
    {
        /// <summary>
        /// Null until Properties is first read, and reset to null whenever Model is replaced.
        /// </summary>
        private ConnectionPropertiesViewModel m_Properties;

        #region Constructors

        public ConnectionViewModel(RepositoryPairedItem<Connection> connection, IEnumerable<Connection> manager,
            RepositoryItemViewModelBase<RepositoryPairedItem<Connection>>.ChangedDelegate onChanged)
            : base(connection, onChanged)
        {
            // Kept only so it can be handed to ConnectionPropertiesViewModel when Properties is
            // built.
            Connections = manager;
        }

        #endregion

        #region Public Properties

        public Connection Connection => Model.Item;

        private IEnumerable<Connection> Connections { get; }

        public string Name => Properties.Name;

        public override string DisplayName => Name;

        public bool Local => Model.IsLocal;

        /// <summary>
        /// True only for VPN security.
        /// </summary>
        public bool IsSecure => Connection.Security == ConnectionSecurityTypes.VPN;

        /// <summary>
        /// Only FTP devices are reported as unsupported.
        /// </summary>
        public bool IsSupported => Connection.DeviceType != ConnectionDevices.FTP;

        public string Address => Connection.InternetAddress;

        protected override RepositoryPairedItem<Connection> Model
        {
            get => base.Model;
            set
            {
                // Cleared before the base setter runs, so the next read of Properties builds a
                // fresh object for the new connection instead of keeping the old one's values.
                m_Properties = null;
                base.Model = value;
            }
        }

        public ConnectionPropertiesViewModel Properties
        {
            get
            {
                if (m_Properties == null)
                {
                    m_Properties = new ConnectionPropertiesViewModel(Connection, Connections, OnChanged);
                    // Uses the WPF weak event manager with an empty property name, so every
                    // property change reaches OnConnectionPropertyChanged without the properties
                    // object holding a strong reference to this handler.
                    System.ComponentModel.PropertyChangedEventManager.AddHandler(m_Properties, OnConnectionPropertyChanged, string.Empty);
                }
                return m_Properties;
            }
        }

        public override ImageSource RecordStateImage
        {
            get
            {
                var ret = base.RecordStateImage;

                // The base state image wins; only local items without one get the user image.
                if (ret == null && Model.IsLocal)
                    ret = ResourceHelper.LoadImage("lookUserImage", "lookUnknownImage");

                return ret;
            }
        }

        public override string RecordStateToolTip
        {
            get
            {
                var ret = base.RecordStateToolTip;

                if (ret == null && Model.IsLocal)
                    ret = UIStrings.UserRepository;

                return ret;
            }
        }

        public ImageSource TypeImage
        {
            get
            {
                var resourceKey = "lookMonitorImage";

                // Checked in order: group, then FTP, then printer, then 3270 versus plain monitor;
                // for example, an FTP connection that is also a printer device shows the FTP
                // image.
                if (Connection.ConnectionType == ConnectionTypes.Group)
                    resourceKey = "lookConnectGroupImage";
                else if (Connection.DeviceType == ConnectionDevices.FTP)
                    resourceKey = "lookFtpImage";
                else if (Connection.IsPrinterDevice)
                    resourceKey = "lookPrinterImage";
                else
                    resourceKey = Connection.Is3270Device ? "lookMonitorZImage" : "lookMonitorImage";

                return ResourceHelper.LoadImage(resourceKey, "lookUnknownImage");
            }
        }

        public string TypeToolTip
        {
            get
            {
                if (Connection.ConnectionType == ConnectionTypes.Group)
                    return UIStrings.ConnectionGroup;
                if (Connection.DeviceType == ConnectionDevices.FTP)
                    return UIStrings.ConnectionFtpToolTip;
                if (Connection.IsPrinterDevice)
                    return UIStrings.ConnectionPrinterToolTip;
                // Follows the same order as TypeImage; any terminal that is not 3270 gets the 5250
                // tooltip.
                return Connection.Is3270Device ? UIStrings.Connection3270ToolTip : UIStrings.Connection5250ToolTip;
            }
        }

        #endregion

        #region ViewModelBase Overrides

        public override IDictionary<string, string> Errors => Properties?.Errors ?? base.Errors;

        /// <summary>
        /// Handler for OnValidationOccurred
        /// </summary>
        protected override void OnValidationOccurred(ValidationArgs validationArgs)
        {
            base.OnValidationOccurred(validationArgs);

            // Runs after the base handler, so Errors, which reads Properties.Errors, reflects this
            // check.
            Properties.Validate();
        }

        #endregion

        #region Event Handlers

        private void OnConnectionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "Name":
                    OnPropertyChanged("Name");
                    break;
                case "ConnectionType":
                case "DeviceType":
                    OnPropertyChanged("TypeImage");
                    OnPropertyChanged("TypeToolTip");
                    break;
                // "IsSecured" is relayed under the name "IsSecure"; property names not listed here
                // are ignored.
                case "IsSecured":
                    OnPropertyChanged("IsSecure");
                    break;
                case "InternetAddress":
                    OnPropertyChanged("Address");
                    break;
            }
        }

        #endregion
    }
}
