/*
 * View model for the start page. It supplies the title, a licensed product string, and a
 * recent-solutions list that is rebuilt whenever the MRU list reports a change to Files. It also
 * supplies a start URL that is normalized each time it is read, and a show-on-startup flag kept in
 * the options and saved at once. Its visibility values follow license validity and the URL. The
 * constructor subscribes to the MRU list, and to option saves only when the options object is an
 * OptionsViewModel.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using ixrinia.Configuration;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using System.Windows;

namespace ixrinia.IDE {
    public class StartPageViewModel : DetailsViewModel {
        #region Fields
        private IOptions m_Options;
        private string m_StartPageURL;
        private MRUFileList m_MruSolutions;
        private ObservableCollection<RecentSolution> m_RecentSolutions;
        #endregion

        #region Constructors
        /// <summary>
        /// Only an OptionsViewModel raises OptionsSaved here; with any other IOptions,
        /// ShowStartupPage is not re-announced after a save. The recent list is built here so
        /// RecentSolutions is never null after construction.
        /// </summary>
        public StartPageViewModel(IDetailsPaneViewModel detailsPane, IOptions options, MRUFileList solutions)
            : base(detailsPane) {
            m_Options = options;
            if (m_Options is OptionsViewModel)
                ((OptionsViewModel)m_Options).OptionsSaved += OnOptionsChanged;

            m_MruSolutions = solutions;
            m_MruSolutions.PropertyChanged += OnSolutionsPropertyChanged;
            BuildRecentSolutions();
        }
        #endregion

        #region DetailsViewModel Members
        public override string Title {
            get { return UIStrings.StartPageTitle; }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Adds a fixed version suffix to the licensed product name.
        /// </summary>
        public string Product {
            get {
                var license = License.LicenseSingleton.License;
                return license.ProductName + " 10.6";
            }
        }

        public ObservableCollection<RecentSolution> RecentSolutions {
            get { return m_RecentSolutions; }
        }

        public string StartupPageURL {
            get {
                string url = m_StartPageURL;
                if (string.IsNullOrEmpty(url))
                    return string.Empty;

                string result = null;
                try {
                    if (url.StartsWith("http://", true, CultureInfo.CurrentCulture)
                        || url.StartsWith("https://", true, CultureInfo.CurrentCulture))
                        result = url;
                    else {
                        url = "http://" + url;

                        Uri uri = null;
                        if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri))
                            result = url;
                        else
                            throw new Exception("Invalid URL: " + url);
                    }
                }
                catch (Exception exception) {
                    DetailsPane.MessageBoxService.Show(exception.Message, DetailsPane.Frame.Title + " - Options start page URL", MessageBoxButton.OK, MessageBoxImage.Hand);
                    result = null;
                }

                return result;
            }
            // The two visibility properties are announced together with the URL so bindings
            // re-read them; ShowStartupPageVisibility depends on the URL's text.
            set {
                if (value != m_StartPageURL) {
                    m_StartPageURL = value;
                    OnPropertyChanged("StartupPageURL");
                    OnPropertyChanged("ShowStartupPageVisibility");
                    OnPropertyChanged("LicenseVisibility");
                }
            }
        }

        /// <summary>
        /// The flag is kept in the options, and each change is saved at once before listeners are
        /// notified.
        /// </summary>
        public bool ShowStartupPage {
            get {
                return m_Options.ShowStartupPage;
            }
            set {
                if (value != ShowStartupPage) {
                    m_Options.ShowStartupPage = value;
                    m_Options.Save();
                    OnPropertyChanged("ShowStartupPage");
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Only a change to the MRU list's Files property causes a rebuild.
        /// </summary>
        private void OnSolutionsPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "Files")
                BuildRecentSolutions();
        }

        /// <summary>
        /// A save elsewhere may have changed the stored flag, so ShowStartupPage is announced again
        /// for bindings to re-read.
        /// </summary>
        private void OnOptionsChanged(object sender, EventArgs e) {
            OnPropertyChanged("ShowStartupPage");
        }

        /// <summary>
        /// The first call creates the collection, and later calls clear and refill the same
        /// instance so bound views keep it. Each entry's name is the file name without its
        /// extension; for example, Projects\Demo.sln becomes "Demo".
        /// </summary>
        private void BuildRecentSolutions() {
            if (m_RecentSolutions == null)
                m_RecentSolutions = new ObservableCollection<RecentSolution>();
            else
                m_RecentSolutions.Clear();

            foreach (var item in m_MruSolutions.Files) {
                string name = System.IO.Path.GetFileNameWithoutExtension(item.FullPath);
                m_RecentSolutions.Add(new RecentSolution() { Name = name, FullPath = item.FullPath });
            }

            // Needed on the first build, when the property changes from null to the new
            // collection.
            OnPropertyChanged("RecentSolutions");
        }
        #endregion

        /// <summary>
        /// Collapsed whenever the URL contains "getting-started"; otherwise it matches
        /// LicenseVisibility.
        /// </summary>
        public Visibility ShowStartupPageVisibility {
            get {
                if (StartupPageURL.Contains("getting-started"))
                    return Visibility.Collapsed;
                else
                    return LicenseVisibility;
            }
        }

        /// <summary>
        /// Visible only with a valid license; NoLicenseVisibility below is always the opposite.
        /// </summary>
        public Visibility LicenseVisibility {
            get {
                if (License.LicenseSingleton.License.IsValid) {
                    return Visibility.Visible;
                } else {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility NoLicenseVisibility {
            get {
                if (License.LicenseSingleton.License.IsValid) {
                    return Visibility.Collapsed;
                } else {
                    return Visibility.Visible;
                }
            }
        }

        #region Nested Types
        /// <summary>
        /// Simple display entry: Name is for the list, and FullPath identifies the solution file.
        /// </summary>
        public class RecentSolution {
            public string Name { get; set; }
            public string FullPath { get; set; }
        }
        #endregion
    }
}
