/*
 * Edits host license counts, keys and expiry values for five license kinds and pushes them to a
 * host through a wrapped HostLicenseConfigurator. The constructor builds the fixed five-entry
 * Licenses list, then loads the last used values from the current user's registry, so stored
 * values override the built-in defaults. ApplyHostLicenses copies every entry into the
 * configurator by list position, sends the license over the given connection and saves the entries
 * back to the registry only when that succeeds. Host serial number and processor pass straight
 * through to the configurator rather than being cached here.
 */
using System;
using System.Collections.ObjectModel;
using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.Utilities;
using Microsoft.Win32;

namespace ixrinia.IDE
{
    public class HostLicenseConfiguratorViewModel : ObservableObject
    {
        HostLicenseConfigurator m_HostLicenseConfigurator;

        ~HostLicenseConfiguratorViewModel()
        {
            // Passes false, which returns at once, so only an explicit Dispose call releases the
            // configurator.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            // The field is cleared after disposal, so repeated Dispose calls do nothing further.
            m_HostLicenseConfigurator?.Dispose();
            m_HostLicenseConfigurator = null;
        }

        public HostLicenseConfiguratorViewModel()
        {
            m_HostLicenseConfigurator = new HostLicenseConfigurator();

            // Positions matter: ApplyHostLicenses reads entries 0 to 4 by index, so reordering
            // this list would send each entry's values to a different license kind.
            Licenses = new ObservableCollection<HostLicenseCountViewModel>
                {
                    new HostLicenseCountViewModel("Newlook Smartclient", "smartclient"),
                    new HostLicenseCountViewModel("Newlook Enterprise", "newlook Enterprise"),
                    new HostLicenseCountViewModel("Newlook Developer", "soarchitect"),
                    new HostLicenseCountViewModel("Newlook Direct", "lookdirect"),
                    new HostLicenseCountViewModel("Openlook", "openlook")
                };

            // Show the last one as unlimited
            Licenses[4].Count = -1;

            // Runs after the -1 default is set, so that default is kept unless the registry
            // already holds a count for that entry.
            Load();
        }

        public string Status => m_HostLicenseConfigurator.getStatus();

        public string HostSerialNo
        {
            get => m_HostLicenseConfigurator.getHostSerialNo();
            set
            {
                m_HostLicenseConfigurator.setHostSerialNo(value);
                OnPropertyChanged(nameof(HostSerialNo));
            }
        }

        public string HostProcessor
        {
            get => m_HostLicenseConfigurator.getHostProcessor();
            set
            {
                m_HostLicenseConfigurator.setHostProcessor(value);
                OnPropertyChanged(nameof(HostProcessor));
            }
        }

        public ObservableCollection<HostLicenseCountViewModel> Licenses { get; }

        public bool ApplyHostLicenses(Connection connection)
        {
            // With no connection nothing is written to the configurator and the registry is left
            // unchanged.
            if (connection == null)
            {
                return false;
            }

            m_HostLicenseConfigurator.setSmartClientCount(Licenses[0].Count);
            m_HostLicenseConfigurator.setSmartClientKey(FormatLicenseString(Licenses[0].Key));
            m_HostLicenseConfigurator.setSmartClientExpiry(Licenses[0].Expiry);

            m_HostLicenseConfigurator.setEnterpriseCount(Licenses[1].Count);
            m_HostLicenseConfigurator.setEnterpriseKey(FormatLicenseString(Licenses[1].Key));
            m_HostLicenseConfigurator.setEnterpriseExpiry(Licenses[1].Expiry);

            m_HostLicenseConfigurator.setSoarchitectCount(Licenses[2].Count);
            m_HostLicenseConfigurator.setSoarchitectKey(FormatLicenseString(Licenses[2].Key));
            m_HostLicenseConfigurator.setSoarchitectExpiry(Licenses[2].Expiry);

            m_HostLicenseConfigurator.setLookdirectCount(Licenses[3].Count);
            m_HostLicenseConfigurator.setLookdirectKey(FormatLicenseString(Licenses[3].Key));
            m_HostLicenseConfigurator.setLookdirectExpiry(Licenses[3].Expiry);

            m_HostLicenseConfigurator.setOpenLookCount(Licenses[4].Count);
            m_HostLicenseConfigurator.setOpenLookKey(FormatLicenseString(Licenses[4].Key));
            m_HostLicenseConfigurator.setOpenLookExpiry(Licenses[4].Expiry);

            // The result of sending decides whether the entries are persisted; a failed send keeps
            // the previously saved values for the next Load.
            bool result = m_HostLicenseConfigurator.setLicense(connection);

            if (result)
            {
                Save();
            }

            return result;
        }

        public void Load()
        {
            string keyname =
                "Software\\ixrinia\\newlook\\1.0\\License\\LastHostConfiguration";
            // CreateSubKey opens the key or creates it when absent, so a first run finds an empty
            // key and each GetValue falls back to the entry's current value.
            RegistryKey keyroot = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyname);

            if (keyroot != null)
            {
                foreach (var license in Licenses)
                {
                    // Save writes counts as integers; Convert.ToInt32 turns the returned object
                    // back into an int whether it comes from that stored value or from the
                    // default.
                    license.Count = Convert.ToInt32(keyroot.GetValue(license.OldName + "Count", license.Count));
                    license.Key = (string)keyroot.GetValue(license.OldName + "Key", license.Key);
                    license.Expiry = (string)keyroot.GetValue(license.OldName + "Expiry", license.Expiry);
                }
            }
        }

        public void Save()
        {
            string keyname =
                "Software\\ixrinia\\newlook\\1.0\\License\\LastHostConfiguration";
            RegistryKey keyroot = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyname);

            if (keyroot != null)
            {
                foreach (var license in Licenses)
                {
                    keyroot.SetValue(license.OldName + "Count", license.Count);
                    keyroot.SetValue(license.OldName + "Key", license.Key);
                    keyroot.SetValue(license.OldName + "Expiry", license.Expiry);
                }
            }
        }

        string FormatLicenseString(string strLicense)
        {
            // Strips dashes only, e.g. "ABCD-1234-EF" becomes "ABCD1234EF"; other characters pass
            // through unchanged.
            return strLicense.Replace("-", string.Empty);
        }
    }
}
