/*
 * Code-behind for the form designer's status bar, paired with the view model that it binds to. The
 * zoom command handlers forward to the zoom commands of the designer held by the current
 * DataContext view model, and show a zoom hint after each zoom. The hint handlers delegate to the
 * shared HintAssistant. The view model exposes that designer and the short and long English names
 * of the screen's designer locale.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ixrinia.Controls;

namespace ixrinia.IDE {
    public partial class FormDesignStatusBar : StatusBar {

        /// <summary>
        /// HintAssistant.Current is read on each access rather than cached.
        /// </summary>
        private HintAssistant HintAssistant {
            get {
                return HintAssistant.Current;
            }
        }

        public FormDesignStatusBar() {
            InitializeComponent();
        }

        // Zoom In
        private void CanZoomIn( Object sender, CanExecuteRoutedEventArgs e ) {

            // Zoom is disabled unless the DataContext is a FormDesignStatusBarViewModel, and the
            // event is marked handled so it does not route further.
            e.CanExecute = false;
            e.Handled = true;

            var formDesignStatusBarViewModel = this.DataContext as FormDesignStatusBarViewModel;
            if (formDesignStatusBarViewModel != null) {
                // Enablement mirrors the designer's own ZoomInCommand.
                e.CanExecute = formDesignStatusBarViewModel.Designer.ZoomInCommand.CanExecute( null );
            }
        }

        private void DoZoomIn( Object sender, ExecutedRoutedEventArgs e ) {
            var formDesignStatusBarViewModel = this.DataContext as FormDesignStatusBarViewModel;
            if (formDesignStatusBarViewModel != null) {
                formDesignStatusBarViewModel.Designer.ZoomInCommand.Execute( null );
                this.HintAssistant.Show( "HintDesignerZoom" );
            }
        }

        // Zoom Out
        private void CanZoomOut( Object sender, CanExecuteRoutedEventArgs e ) {

            // Same rule as CanZoomIn, using ZoomOutCommand.
            e.CanExecute = false;
            e.Handled = true;

            var formDesignStatusBarViewModel = this.DataContext as FormDesignStatusBarViewModel;
            if (formDesignStatusBarViewModel != null) {
                e.CanExecute = formDesignStatusBarViewModel.Designer.ZoomOutCommand.CanExecute( null );
            }
        }

        private void DoZoomOut( Object sender, ExecutedRoutedEventArgs e ) {
            var formDesignStatusBarViewModel = this.DataContext as FormDesignStatusBarViewModel;
            if (formDesignStatusBarViewModel != null) {
                formDesignStatusBarViewModel.Designer.ZoomOutCommand.Execute( null );
                this.HintAssistant.Show( "HintDesignerZoom" );
            }
        }

        // Hints
        private void CanShowLastHint( Object sender, CanExecuteRoutedEventArgs e ) {
            // Enabled only while the hint assistant has a hint it can show again.
            e.CanExecute = this.HintAssistant.IsHintAvailable;
            e.Handled = true;
        }

        private void DoShowLastHint( Object sender, ExecutedRoutedEventArgs e ) {
            this.HintAssistant.ShowAvailableHint();
        }
    }

    public class FormDesignStatusBarViewModel : StatusBarViewModel {

        public FormDesignStatusBarViewModel( ixrinia.Designer.IDesignerViewModel designer ) {
            this.Designer = designer;
        }

        /// <summary>
        /// Design panel viewModel
        /// </summary>
        public ixrinia.Designer.IDesignerViewModel Designer { get; private set; }

        public String LocaleShortName {
            get {
                // The designer locale ID is cast to UInt32 for the locale lookup; this getter and
                // LocaleLongName read it from the designer's screen on each access.
                return ixrinia.Utilities.Locale.GetDefaultAbbreviatedEnglishName( (UInt32)this.Designer.Screen.DesignerLocaleID );
            }
        }

        public String LocaleLongName {
            get {
                return ixrinia.Utilities.Locale.GetDefaultEnglishName( (UInt32)this.Designer.Screen.DesignerLocaleID );
            }
        }
    }
}
