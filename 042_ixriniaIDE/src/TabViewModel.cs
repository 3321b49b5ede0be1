/*
 * Abstract base for tab view models. Subclasses supply a header and an image path. It turns the
 * image path into an image, holds a replaceable status bar model, and ties an attention flag to a
 * visibility value.
 */
using System;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ixrinia.IDE {
    public abstract class TabViewModel : ObservableObject {
        #region Fields
        private StatusBarViewModel m_StatusBarViewModel = new StatusBarViewModel();
        private bool m_RequiresAttention;
        #endregion

        #region Constructors
        protected TabViewModel() {
        }
        #endregion

        #region Public Properties
        public abstract string Header { get; }
        public abstract string ImagePath { get; }
        public ImageSource ImageSource {
            get {
                if (ImagePath.StartsWith("{"))
                    return ResourceHelper.LoadImage(ImagePath, "lookDefaultImage");
                else
                    return new BitmapImage(new Uri("pack://application:,,," + ImagePath));
            }
        }

        /// <summary>
        /// Each tab starts with its own status bar model; only derived classes can swap it, and
        /// PropertyChanged fires only on a real change.
        /// </summary>
        public virtual StatusBarViewModel StatusBar {
            get {
                return m_StatusBarViewModel;
            }
            protected set {
                if (value != StatusBar) {
                    m_StatusBarViewModel = value;
                    OnPropertyChanged("StatusBar");
                }
            }
        }

        /// <summary>
        /// AttentionVisibility is announced together with the flag, because its value comes from
        /// this flag.
        /// </summary>
        public bool RequiresAttention {
            get { return m_RequiresAttention; }
            set {
                if (value != m_RequiresAttention) {
                    m_RequiresAttention = value;
                    OnPropertyChanged("RequiresAttention");
                    OnPropertyChanged("AttentionVisibility");
                }
            }
        }

        public Visibility AttentionVisibility {
            get {
                if (RequiresAttention)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }
        #endregion
    }
}
