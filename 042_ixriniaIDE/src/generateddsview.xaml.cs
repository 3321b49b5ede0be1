/*
 * Code-behind for the DDS generation view. It exposes the source file, object file and active tab
 * index as bindable properties. On load it restores the property grid column's width from designer
 * settings, and it saves a new width after each splitter drag. Double-clicking a result line maps
 * that result's stage to the DDS text box or the generated code text box. It then switches to tab
 * 2, scrolls to the line number given in the stage text in parentheses, and selects that line.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using ixrinia.Controls;
using ixrinia.Designer;
using ixrinia.Repository;
using ixrinia.Utilities.UI;
using ixrinia.Utilities;

namespace ixrinia.IDE {
    public partial class GenerateDDSView : UserControl {

        #region Dependency Properties

        public static readonly DependencyProperty SourceFileProperty = DependencyProperty.Register( "SourceFile",
                                                                                               typeof( String ),
                                                                                               typeof( GenerateDDSView ),
                                                                                               new PropertyMetadata() );

        public static readonly DependencyProperty ObjectFileProperty = DependencyProperty.Register( "ObjectFile",
                                                                                               typeof( String ),
                                                                                               typeof( GenerateDDSView ),
                                                                                               new PropertyMetadata() );

        /// <summary>
        /// Binds two-way by default, so the tab switch made on double-click flows back to the bound
        /// source.
        /// </summary>
        public static readonly DependencyProperty ActiveTabIndexProperty = DependencyProperty.Register(
            "ActiveTabIndex",
            typeof( Int32 ),
            typeof( GenerateDDSView ),
            new FrameworkPropertyMetadata( 0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault ) );
        #endregion Dependency Properties

        #region Properties

        public String SourceFile {
            get {
                return (String)GetValue( SourceFileProperty );
            }

            set {
                SetValue( SourceFileProperty, value );
            }
        }

        public String ObjectFile {
            get {
                return (String)GetValue( ObjectFileProperty );
            }

            set {
                SetValue( ObjectFileProperty, value );
            }
        }

        public Int32 ActiveTabIndex {
            get {
                return (Int32)GetValue( ActiveTabIndexProperty );
            }

            set {
                SetValue( ActiveTabIndexProperty, value );
            }
        }
        #endregion Properties

        #region Private properties
        private DesignerSettings DesignerSettings {
            get {
                return DesignerSettings.Current;
            }
        }
        #endregion Private properties

        #region Constructor
        public GenerateDDSView() {
            InitializeComponent();

            // Both handlers are attached in code after InitializeComponent, because the named
            // controls exist only from that point.
            lvResults.ItemDoubleClick += this.OnResultLineDoubleClick;
            PropertyGridSplitter.DragCompleted += this.OnSplitterDragCompleted;
        }

        #endregion Constructor

        #region Events
        protected void OnLoaded( Object sender, RoutedEventArgs e ) {

            // Column 1 holds the property grid; its width comes from the saved PropertyGridWidth
            // setting.
            this.RootGrid.ColumnDefinitions[1].Width = new GridLength( this.DesignerSettings.PropertyGridSettings.PropertyGridWidth );

            this.Focus();

            e.Handled = true;
        }

        private void OnResultLineDoubleClick( Object sender, ListViewItemButtonEventArgs args ) {

            if (args.Item == null || !(args.Item.Content is GenerateDDSViewModel.Result)) {
                return;
            }

            var result = (GenerateDDSViewModel.Result)args.Item.Content;
            Int32 lineNumber = 0;

            // A "DDS-compilation" stage stands for the source file, and an "RPG-compilation" stage
            // for the object file. Any other stage text is used as it is.
            String stageSourceFile = result.Stage == "DDS-compilation" ? this.SourceFile : result.Stage;

            String stageObjectFile = stageSourceFile == "RPG-compilation" ? this.ObjectFile : stageSourceFile;

            // Try to extract line number from the stage source
            Int32 parenthesisIndex = stageObjectFile.IndexOf( '(' );
            // For a stage of "MYDSPF(12)", the parenthesis is at index 6. The line number becomes
            // 12, and the name becomes "MYDSPF". A parenthesis at index 0 is ignored. If the text
            // does not parse, the line number stays 0 and no line is selected.
            if (parenthesisIndex > 0) {
                String lineNumberText = stageObjectFile.Substring( parenthesisIndex + 1 ).Trim( new char[] { ')' } );
                Int32.TryParse( lineNumberText, out lineNumber );
                stageObjectFile = stageObjectFile.Substring( 0, parenthesisIndex );
            }

            TextBox sourceCode = null;
            // Only names equal to the view's SourceFile or ObjectFile open a text box; any other
            // stage is ignored.
            if (stageObjectFile == this.SourceFile) {
                this.ActiveTabIndex = 2;
                sourceCode = this.txtDDS;
            }
            else if (stageObjectFile == this.ObjectFile) {
                this.ActiveTabIndex = 2;
                sourceCode = this.txtCode;
            }
            else {
                return;
            }

            // Layout is updated first, so LineCount and line positions reflect the current text.
            sourceCode.UpdateLayout();

            // Scroll to a line and select it
            if (lineNumber > 0 && sourceCode.LineCount > 0 && lineNumber <= sourceCode.LineCount) {
                // Line numbers from results start at 1, while TextBox line indexes start at 0,
                // hence the -1.
                sourceCode.ScrollToLine( lineNumber - 1 );

                Int32 start = sourceCode.GetCharacterIndexFromLineIndex( lineNumber - 1 );
                Int32 length = sourceCode.GetLineLength( lineNumber - 1 );
                // An empty line, or an index that cannot be resolved, is scrolled to but not
                // selected.
                if (start >= 0 && length > 0) {
                    sourceCode.Select( start, length );
                }
            }

            sourceCode.Focus();
        }

        private void OnSplitterDragCompleted(Object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e) {
            if (sender == this.PropertyGridSplitter) {
                // The column width is truncated to Int32 and saved at once, so the next OnLoaded
                // restores it.
                this.DesignerSettings.PropertyGridSettings.PropertyGridWidth = (Int32)this.RootGrid.ColumnDefinitions[1].Width.Value;
                this.DesignerSettings.Save();
            }
        }

        #endregion Events
    }
}
