using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ixrinia.Utilities;
using ixrinia.Utilities.COM;
using ixrinia.Utilities.Logging;

namespace ixrinia.Designer
{
    /// <summary>
    /// Lists the ActiveX controls installed on the machine (the classes of the ActiveX control
    /// category), by their user type name, and preselects the one chosen last time.
    /// </summary>
    public class SelectActiveXDialogViewModel : ObservableObject
    {
        /// <summary>
        /// An installed ActiveX control: its class ID and the name shown for it.
        /// </summary>
        public class ActiveXControl
        {
            public ActiveXControl(Guid clsid, string name)
            {
                Clsid = clsid;
                Name = name;
            }

            public Guid Clsid { get; }

            public string Name { get; }

            public override string ToString() => Name;
        }

        private ActiveXControl m_SelectedActiveX;

        public SelectActiveXDialogViewModel()
        {
            List<Guid> clsids;
            try
            {
                clsids = ComRegistryHelper.QueryInstalledActiveXControls();
            }
            catch (Exception e) when (e is COMException || e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                DebugSingleton.Trace(LogCategory.Designer, "Error '{0}' listing the installed ActiveX controls.", e.Message);
                clsids = new List<Guid>();
            }

            ActiveXControls = clsids
                .Select(clsid => new ActiveXControl(clsid, NameOf(clsid)))
                .OrderBy(control => control.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
            m_SelectedActiveX = ActiveXControls.FirstOrDefault(control => control.Clsid == DesignerSettings.Current.LastSelectedActiveX);
        }

        public IReadOnlyList<ActiveXControl> ActiveXControls { get; }

        public ActiveXControl SelectedActiveX
        {
            get { return m_SelectedActiveX; }
            set
            {
                if (value == m_SelectedActiveX)
                    return;
                m_SelectedActiveX = value;
                OnPropertyChanged("SelectedActiveX");
            }
        }

        /// <summary>
        /// The user type name, else the ProgID, else the class ID.
        /// </summary>
        private static string NameOf(Guid clsid)
        {
            string name = ComHelper.GetUserType(ref clsid);
            if (string.IsNullOrWhiteSpace(name))
                name = ComHelper.ProgIDFromCLSID(clsid);
            return string.IsNullOrWhiteSpace(name) ? clsid.ToString("B") : name;
        }
    }
}
