using ixrinia.ApplicationContext;
using ixrinia.Designer;
using ixrinia.Fields;
using ixrinia.Resources;

namespace ixrinia.IDE {
    public sealed class FormDesignViewModel : TabViewModel {

        /// <summary>
        /// Design panel viewModel
        /// </summary>
        public DesignerViewModel Designer { get; private set; }

        #region Constructor
        public FormDesignViewModel( IScreen screen ) {
            this.Designer = new DesignerViewModel( screen );

            // Status bar
            this.StatusBar = new FormDesignStatusBarViewModel( this.Designer );
        }
        #endregion Constructor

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
                    this.Designer = new DesignerViewModel( value );
                    OnPropertyChanged( "Designer" );
                }
            }
        }
        #endregion
    }
}
