using ixrinia.Utilities;

namespace ixrinia.IDE
{
    /// <summary>
    /// One product row of the host licence configuration: how many users it may have (-1 shows as
    /// unlimited), its licence key and expiry as typed by the user. OldName is the product's
    /// earlier name, under which the values are kept in the registry.
    /// </summary>
    public class HostLicenseCountViewModel : ObservableObject
    {
        private int m_Count;
        private string m_Key = string.Empty;
        private string m_Expiry = string.Empty;

        public HostLicenseCountViewModel(string name, string oldName)
        {
            Name = name;
            OldName = oldName;
        }

        public string Name { get; }

        public string OldName { get; }

        public int Count
        {
            get => m_Count;
            set => SetProperty(ref m_Count, value);
        }

        public string Key
        {
            get => m_Key;
            set => SetProperty(ref m_Key, value);
        }

        public string Expiry
        {
            get => m_Expiry;
            set => SetProperty(ref m_Expiry, value);
        }
    }
}
