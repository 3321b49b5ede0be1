using System;
using ixrinia.Utilities;

namespace ixrinia.Configuration
{
    /// <summary>
    /// The user's preferences. The options are kept as the packed values of the settings file:
    /// startup, status help, smart controls, confirmations, sounds and window position bits.
    /// </summary>
    public class PreferenceSettings : ObservableObject, IPreferenceSettings
    {
        /// <summary>
        /// Default milliseconds before a processing screen is shown.
        /// </summary>
        public const int INTERMEDIATE_WAIT = 1000;

        /// <summary>
        /// The keys ClosePopup can be set to: none (closing the pop-up exits the session) or a
        /// function key F1-F24.
        /// </summary>
        public static readonly VirtualKey[] m_ClosePopupOptions = BuildClosePopupOptions();

        private static VirtualKey[] BuildClosePopupOptions()
        {
            var options = new VirtualKey[25];
            for (int i = 1; i < options.Length; i++)
            {
                options[i] = VirtualKey.F1 + (i - 1);
            }
            return options;
        }

        protected uint m_ClosePopupVirtualKey;
        /// <summary>Bit 0 centres the main window, bit 1 centres pop-ups.</summary>
        protected ushort m_Position;
        /// <summary>Bit 0 splash screen, bit 1 connection dialog.</summary>
        protected ushort m_Startup = 3;
        /// <summary>Bit 0 toolbars, bit 1 menus, bit 2 function keys.</summary>
        protected ushort m_StatusHelp = 1;
        /// <summary>Bit 0 grid options, bit 1 command entry, bit 2 combo boxes.</summary>
        protected ushort m_SmartControls = 5;
        /// <summary>Bit 0 delete, bit 1 cancel, bit 2 disconnect, bit 3 exit.</summary>
        protected ushort m_Confirm = 0xFFFF;
        protected ushort m_Sounds = 0xFFFF;
        protected ushort m_IntermediateWait = INTERMEDIATE_WAIT;

        private bool m_SuppressBrowseScreen;
        private TimeSpan? m_KeepAlive;
        private int m_TimeoutRetryLimit = 3;
        private bool m_HideConnectionDialog;
        private TimeSpan m_WaitForScreenDelayWhenBusy = TimeSpan.FromMilliseconds(10000);
        private TimeSpan m_WaitForScreenDelayWhenIdle = TimeSpan.FromMilliseconds(600);

        private bool GetBit(ushort bits, int mask) => (bits & mask) != 0;

        private void SetBit(ref ushort bits, int mask, bool value, string propertyName)
        {
            var newBits = (ushort)(value ? bits | mask : bits & ~mask);
            SetProperty(ref bits, newBits, propertyName);
        }

        public bool SplashScreen { get => GetBit(m_Startup, 1); set => SetBit(ref m_Startup, 1, value, nameof(SplashScreen)); }

        public bool ConnectionDialog { get => GetBit(m_Startup, 2); set => SetBit(ref m_Startup, 2, value, nameof(ConnectionDialog)); }

        public bool HelpToolbars { get => GetBit(m_StatusHelp, 1); set => SetBit(ref m_StatusHelp, 1, value, nameof(HelpToolbars)); }

        public bool HelpMenus { get => GetBit(m_StatusHelp, 2); set => SetBit(ref m_StatusHelp, 2, value, nameof(HelpMenus)); }

        public bool HelpFunctionKeys { get => GetBit(m_StatusHelp, 4); set => SetBit(ref m_StatusHelp, 4, value, nameof(HelpFunctionKeys)); }

        public bool Sounds { get => GetBit(m_Sounds, 1); set => SetBit(ref m_Sounds, 1, value, nameof(Sounds)); }

        public bool WindowCenterMain { get => GetBit(m_Position, 1); set => SetBit(ref m_Position, 1, value, nameof(WindowCenterMain)); }

        public bool WindowCenterPopup { get => GetBit(m_Position, 2); set => SetBit(ref m_Position, 2, value, nameof(WindowCenterPopup)); }

        public VirtualKey ClosePopup
        {
            get => (VirtualKey)m_ClosePopupVirtualKey;
            set => SetProperty(ref m_ClosePopupVirtualKey, (uint)value);
        }

        public bool ConfirmDelete { get => GetBit(m_Confirm, 1); set => SetBit(ref m_Confirm, 1, value, nameof(ConfirmDelete)); }

        public bool ConfirmCancel { get => GetBit(m_Confirm, 2); set => SetBit(ref m_Confirm, 2, value, nameof(ConfirmCancel)); }

        public bool ConfirmDisconnect { get => GetBit(m_Confirm, 4); set => SetBit(ref m_Confirm, 4, value, nameof(ConfirmDisconnect)); }

        public bool ConfirmExit { get => GetBit(m_Confirm, 8); set => SetBit(ref m_Confirm, 8, value, nameof(ConfirmExit)); }

        public bool SmartGridOption { get => GetBit(m_SmartControls, 1); set => SetBit(ref m_SmartControls, 1, value, nameof(SmartGridOption)); }

        public bool SmartCommandEntry { get => GetBit(m_SmartControls, 2); set => SetBit(ref m_SmartControls, 2, value, nameof(SmartCommandEntry)); }

        public bool SmartCombo { get => GetBit(m_SmartControls, 4); set => SetBit(ref m_SmartControls, 4, value, nameof(SmartCombo)); }

        /// <summary>
        /// Kept as a ushort, as in the settings file, so larger values wrap.
        /// </summary>
        public int IntermediateWait
        {
            get => m_IntermediateWait;
            set => SetProperty(ref m_IntermediateWait, (ushort)value, nameof(IntermediateWait), nameof(SuppressIntermediateScreen));
        }

        /// <summary>
        /// Intermediate screens are held back while a wait time is set.
        /// </summary>
        public bool SuppressIntermediateScreen => m_IntermediateWait != 0;

        public bool SuppressBrowseScreen { get => m_SuppressBrowseScreen; set => SetProperty(ref m_SuppressBrowseScreen, value); }

        public TimeSpan? KeepAlive { get => m_KeepAlive; set => SetProperty(ref m_KeepAlive, value); }

        public int TimeoutRetryLimit { get => m_TimeoutRetryLimit; set => SetProperty(ref m_TimeoutRetryLimit, value); }

        public bool HideConnectionDialog { get => m_HideConnectionDialog; set => SetProperty(ref m_HideConnectionDialog, value); }

        public TimeSpan WaitForScreenDelayWhenBusy { get => m_WaitForScreenDelayWhenBusy; set => SetProperty(ref m_WaitForScreenDelayWhenBusy, value); }

        public TimeSpan WaitForScreenDelayWhenIdle { get => m_WaitForScreenDelayWhenIdle; set => SetProperty(ref m_WaitForScreenDelayWhenIdle, value); }

        public override string ToString()
        {
            return "Preferences";
        }
    }
}
