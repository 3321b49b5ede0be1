using ixrinia.ApplicationContext;
using ixrinia.Designer;
using ixrinia.Fields;
using ixrinia.Resources;
using ixrinia.Configuration;
using ixrinia.Utilities;

namespace ixrinia.IDE {
    public sealed class FormDesignViewModel : TabViewModel {

        /// <summary>
        /// Design panel viewModel
        /// </summary>
        public DesignerViewModel Designer { get; private set; }

        #region Constructor
        public FormDesignViewModel( IScreen screen ) {
            this.Designer = CreateDesigner( screen );

            // Status bar
            this.StatusBar = new FormDesignStatusBarViewModel( this.Designer );
        }
        #endregion Constructor

        /// <summary>
        /// The designer takes the solution's display settings, dialogs, clipboard and dispatcher
        /// from the service provider the IDE pushed.
        /// </summary>
        private static DesignerViewModel CreateDesigner( IScreen screen ) {
            var services = ServiceProvider.Current;
            return new DesignerViewModel( screen,
                services.GetService<ISettings>().Display,
                services.GetService<IModalDialogService>(),
                services.GetService<IClipboard>(),
                services.GetService<IDispatcher>() );
        }

        #region Properties

        public override string Header { get { return UIStrings.DesignTab; } }

        public override string ImagePath { get { return "{lookDesignerImage}"; } }


        // Provide a way to recreate designer passing a new screen to existing form designer (the presentation may not be compatible if the screen has been re-hosted before rendering the form designer.
        public IScreen Screen {
            get {
                return this.Designer.Screen;
            }

            set {
                if (value != this.Screen) {
                    this.Designer = CreateDesigner( value );
                    OnPropertyChanged( "Designer" );
                }
            }
        }
        #endregion
    }
}
