/*
 * Backs the options dialog by exposing each setting of an IOptions object as a bindable property
 * that reads and writes that object directly, so edits take effect as they are made. Most setters
 * act only when the value differs and then raise a property-changed notification. The skin,
 * language, author, company and port setters also call Validate, which rebuilds Errors, refreshes
 * IsOkEnabled and IsCancelEnabled and raises ValidationOccurred. Author and Company edits are also
 * written to the current user's registry, and reading Author can itself fill in a default user
 * name through its setter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.Win32;
using ixrinia.Configuration;
using ixrinia.Resources;
using ixrinia.Utilities;


namespace ixrinia.IDE
{
    /// <summary>
    /// Viewmodel for the options dialog
    /// </summary>
    public class OptionsDialogViewModel : ViewModelBase, IDataValidator
    {
        /// <summary>
        /// The single backing store for every setting below; this class keeps no copy of the
        /// values.
        /// </summary>
        private IOptions m_Options;
        private List<string> m_Languages;

        /// <summary>
        /// Maps a property name to its error message; Validate clears and refills it on every call,
        /// so it only ever reflects the latest check.
        /// </summary>
        private Dictionary<string, string> m_Errors = new Dictionary<string, string>();

        /// <summary>
        /// Registry key path under HKEY_CURRENT_USER that SetRegistry opens or creates to mirror
        /// the author and company.
        /// </summary>
        public const string REGKEY_SMARTCLIENT = @"Software\ixrinia\newlook\10.6\smartclient";
        public const string REGVAL_NAME = @"Name";
        public const string REGVAL_COMPANY = @"Company";
        /// <summary>
        /// Read only by IsCancelEnabled; setting it to false disables Cancel whatever the fields
        /// hold, and changing it raises no notification.
        /// </summary>
        public bool CanCancel = true;

        /// <summary>
        /// Constructor
        /// </summary>
        public OptionsDialogViewModel(IOptions options)
        {
            this.m_Options = options;
        }

        /// <summary>
        /// Plain auto-property with no change notification, so bindings see only the value present
        /// when they first read it.
        /// </summary>
        public int ActiveSection { get; set; }

        public bool LoadLastIniFile
        {
            get { return m_Options.LoadLastIniFile; }
            set
            {
                if (m_Options.LoadLastIniFile != value)
                {
                    m_Options.LoadLastIniFile = value;
                    OnPropertyChanged("LoadLastIniFile");
                }
            }
        }

        public bool ShowStartupPage
        {
            get { return m_Options.ShowStartupPage; }
            set {
                if (m_Options.ShowStartupPage != value)
                {
                    m_Options.ShowStartupPage = value;
                    OnPropertyChanged("ShowStartupPage");
                }
            }
        }


        public string SmartFrameURL
        {
            get { return m_Options.SmartFrameURL; }
            set
            {
                if (m_Options.SmartFrameURL != value)
                {
                    m_Options.SmartFrameURL = value;
                    OnPropertyChanged("SmartFrameURL");
                }
            }
        }

        /// <summary>
        /// Raises no SkinName notification of its own; only the notifications Validate raises
        /// follow a change.
        /// </summary>
        public string SkinName
        {
            get { return m_Options.SkinName; }
            set
            {
                if (m_Options.SkinName != value)
                {
                    m_Options.SkinName = value;
                    Validate();
                }
            }
        }

        public string Language
        {
            get
            {
                // Find any language that starts with our language code.
                // i.e. If the language string in the options file is "en" then find, and return, the full string from the
                // Language list of "en - English". This is just so the user can see our language options as something that makes "some" sense 
                // when they look at the combo rather than just the ISO-639-1 codes.
                string language = m_Options.Language;

                // The first entry whose text starts with the stored code wins; if none matches,
                // the raw code is returned unchanged, and an empty code matches the first entry.
                foreach (var l in Languages)
                {
                    if (l.StartsWith(m_Options.Language))
                    {
                        language = l;
                        break;
                    }
                }

                return language;
            }
            set
            {
                string language = value;

                // Just in case we have a language that is not in the list above,
                // we have to strip out the description text after the first space
                if (language != null)
                {
                    // Example: "ja - Japanese" has its first space at index 2, so "ja" is stored;
                    // a value with no space is stored as given.
                    int spacepos = language.IndexOf(' ');

                    if (spacepos >= 0)
                    {
                        language = language.Substring(0, spacepos);
                    }
                }

                // Comparison uses the stripped code, so picking the display entry for the language
                // already stored changes nothing and skips Validate.
                if (language != m_Options.Language)
                {
                    m_Options.Language = language;
                    Validate();
                }

            }
        }

        //language list into a combobox in options
        public List<string> Languages
        {
            get
            {
                // Builds a list of languages that we support. These show up in the Options dialog.
                //
                // Note: If we had a way of knowing the supported languages through some resource, then that would
                //  be superior to this hard coded list.
                if (m_Languages == null)
                {
                    m_Languages = new List<string>();
                    m_Languages.Add(UIStrings.English);
                    m_Languages.Add(UIStrings.Japanese);
                }
                
                return m_Languages;
            }
        }

        public bool AnimateSelectorBar
        {
            get { return m_Options.AnimateSelectorBar; }
            set
            {
                if (m_Options.AnimateSelectorBar != value)
                {
                    m_Options.AnimateSelectorBar = value;
                    OnPropertyChanged("AnimateSelectorBar");
                }
            }
        }

        public bool ShowDebuggingToolBar
        {
            get { return m_Options.ShowDebuggingToolBar; }
            set
            {
                if (m_Options.ShowDebuggingToolBar != value)
                {
                    m_Options.ShowDebuggingToolBar = value;
                    OnPropertyChanged("ShowDebuggingToolBar");
                }
            }
        }

        public bool ShowBrowserPreviewToolBar
        {
            get { return m_Options.ShowBrowserPreviewToolBar; }
            set
            {
                if (m_Options.ShowBrowserPreviewToolBar != value)
                {
                    m_Options.ShowBrowserPreviewToolBar = value;
                    OnPropertyChanged("ShowBrowserPreviewToolBar");
                }
            }
        }

        public bool ShowMacroEditorToolBar
        {
            get { return m_Options.ShowMacroEditorToolBar; }
            set
            {
                if (m_Options.ShowMacroEditorToolBar != value)
                {
                    m_Options.ShowMacroEditorToolBar = value;
                    OnPropertyChanged("ShowMacroEditorToolBar");
                }
            }
        }

        public bool ShowAlignToolBar
        {
            get { return m_Options.ShowAlignToolBar; }
            set
            {
                if (m_Options.ShowAlignToolBar != value)
                {
                    m_Options.ShowAlignToolBar = value;
                    OnPropertyChanged("ShowAlignToolBar");
                }
            }
        }

        public bool ShowSpacingToolBar
        {
            get { return m_Options.ShowSpacingToolBar; }
            set
            {
                if (m_Options.ShowSpacingToolBar != value)
                {
                    m_Options.ShowSpacingToolBar = value;
                    OnPropertyChanged("ShowSpacingToolBar");
                }
            }
        }

        public bool ShowOrderToolBar
        {
            get { return m_Options.ShowOrderToolBar; }
            set
            {
                if (m_Options.ShowOrderToolBar != value)
                {
                    m_Options.ShowOrderToolBar = value;
                    OnPropertyChanged("ShowOrderToolBar");
                }
            }
        }

        public string Author
        {
            get
            {
                // A getter with side effects: while the user name is empty and no change has yet
                // been accepted, reading Author assigns the default name through the setter below,
                // which writes the registry, raises notifications and runs Validate.
                if (string.IsNullOrEmpty(m_Options.UserName) && !IsAuthorEdited)
                {
                    Author = Options.GetDefaultUserName();
                }

                return m_Options.UserName;
            }
            set
            {
                // Any accepted change, including the automatic default above, sets IsAuthorEdited,
                // so a name later cleared to blank is not refilled.
                if (m_Options.UserName != value)
                {
                    IsAuthorEdited = true;

                    m_Options.UserName = value;
                    SetRegistry(REGVAL_NAME, m_Options.UserName);
                    OnPropertyChanged("Author");
                    Validate();
                }
            }
        }

        /// <summary>
        /// Stays false until the Author setter first accepts a different value; it is never reset
        /// in this class.
        /// </summary>
        private bool IsAuthorEdited;

        public string Company
        {
            get { return m_Options.Company; }
            set
            {
                if (m_Options.Company != value)
                {
                    m_Options.Company = value;
                    SetRegistry(REGVAL_COMPANY, m_Options.Company);
                    // REGVAL_COMPANY is "Company", so the same constant serves as registry value
                    // name, property name and error key.
                    OnPropertyChanged(REGVAL_COMPANY);
                    Validate();
                }
            }
        }

        public int ObderioPortStart
        {
            get { return m_Options.ObderioPortStart; }
            set
            {
                // Each port change revalidates both ports, because Validate also compares start
                // against end.
                if (m_Options.ObderioPortStart != value)
                {
                    m_Options.ObderioPortStart = value;
                    OnPropertyChanged("ObderioPortStart");
                    Validate();
                }
            }
        }

        public int ObderioPortEnd
        {
            get { return m_Options.ObderioPortEnd; }
            set
            {
                if (m_Options.ObderioPortEnd != value)
                {
                    m_Options.ObderioPortEnd = value;
                    OnPropertyChanged("ObderioPortEnd");
                    Validate();
                }
            }
        }

        public bool ObderioPortRandom
        {
            get { return m_Options.ObderioPortRandom; }
            set
            {
                if (m_Options.ObderioPortRandom != value)
                {
                    m_Options.ObderioPortRandom = value;
                    OnPropertyChanged("ObderioPortRandom");
                }
            }
        }

        public bool ObderioAllowRemote
        {
            get { return m_Options.ObderioAllowRemote; }
            set
            {
                if (m_Options.ObderioAllowRemote != value)
                {
                    m_Options.ObderioAllowRemote = value;
                    OnPropertyChanged("ObderioAllowRemote");
                }
            }
        }

        #region IDataValidator Members

        /// <summary>
        /// Errors are checked first; with none, author and company must both be non-blank, and
        /// reading Author here can trigger the default-name fill.
        /// </summary>
        public bool IsOkEnabled
        {
            get
            {
                if (Errors.Count > 0)
                {
                    return false;
                }

                return AreBothUserAndCompanyFilled;
            }
        }
        /// <summary>
        /// Ignores Errors, so Cancel stays available with invalid ports but not while author or
        /// company is blank.
        /// </summary>
        public bool IsCancelEnabled
        {
            get
            {
                return AreBothUserAndCompanyFilled && CanCancel;
            }
        }

        bool AreBothUserAndCompanyFilled
        {
            get
            {
                if (String.IsNullOrWhiteSpace(Author) || String.IsNullOrWhiteSpace(Company))
                {
                    return false;
                }
                return true;
            }
        }

        public IDictionary<string, string> Errors
        {
            get
            {
                return m_Errors;
            }
        }

        public bool Validate()
        {
            // Clearing first means an error fixed since the last call disappears rather than
            // lingering.
            Errors.Clear();

            // Validate Embedded Server settings
            if (ObderioPortStart <= 0 || ObderioPortStart > 65535)
                Errors["ObderioPortStart"] = "Invalid port number.";
            if (ObderioPortEnd <= 0 || ObderioPortEnd > 65535)
                Errors["ObderioPortEnd"] = "Invalid port number.";

            // Runs after the range checks and overwrites their messages; example: start 70000 and
            // end 100 first gives start "Invalid port number.", then end < start replaces it and
            // sets end too, so both show ordering messages. With start 0 and end 70000 both are
            // out of range but end is not below start, so both keep "Invalid port number.".
            if (ObderioPortEnd < ObderioPortStart)
            {
                Errors["ObderioPortEnd"] = "End port must be equal to or higher than start port.";
                Errors["ObderioPortStart"] = "Start port must be equal to or lower than end port.";
            }
            if (String.IsNullOrWhiteSpace(Author))
                Errors["Author"] = "Author must not be blank.";
            if (String.IsNullOrWhiteSpace(Company))
                Errors[REGVAL_COMPANY] = "Company must not be blank.";

            // Both enable flags depend on Errors and on author and company, so bindings must
            // re-read them after every check.
            OnPropertyChanged("IsOkEnabled");
            OnPropertyChanged("IsCancelEnabled");
            // Copying the delegate to a local before the null test keeps a handler removed between
            // the test and the call from causing a null invocation.
            var tmp = ValidationOccurred;
            if (tmp != null)
                tmp(this, new ValidationArgs(Errors));

            // True only when no rule added an entry; callers can use this result without reading
            // Errors.
            return Errors.Count == 0;
        }

        /// <summary>
        /// The first argument is used as the value name inside REGKEY_SMARTCLIENT; CreateSubKey
        /// opens the key if it exists or creates it, and the value is written only when a key
        /// object comes back.
        /// </summary>
        void SetRegistry(string subkey, string value)
        {
            var regkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(REGKEY_SMARTCLIENT);
            if (regkey != null)
            {
                regkey.SetValue(subkey, value);   
            }
        }

        /// <summary>
        /// Raised at the end of every Validate call, after the enable-flag notifications, with the
        /// current Errors.
        /// </summary>
        public event EventHandler<ValidationArgs> ValidationOccurred;

        #endregion
    }
}
