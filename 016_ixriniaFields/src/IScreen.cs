using System;
using System.ComponentModel;
using ixrinia.Utilities;
using ixrinia.Objects;
using ixrinia.Communications;
using ixrinia.Repository.Interfaces;
using ixrinia.Fields.Interfaces;

namespace ixrinia.Fields
{
    /// <summary>
    /// Interface to Screen control
    /// </summary>
    public interface IScreen : IObjectAccessor, INotifyPropertyChanged, INotifyEventTriggered, IControlCanvas, IDisposed, IDisposable
    {
        #region public properties
        /// <summary>Gets or sets the currently active control</summary>
        IField ActiveControl { get; set; }
        /// <summary>Indicates whether the form has been added to the Forms collection or not</summary>
        bool Added { get; }
        /// <summary>
        /// Gets or sets whether a control allows dropping
        /// </summary>
        bool AllowDrop { get; set; }
        /// <summary>
        /// Gets or sets the background color of the form
        /// </summary>
        LookColor BackColor { get; set; }
        /// <summary>
        /// Gets or sets the default background color of the form
        /// </summary>
        LookColor BackColorDefault { get; }
        /// <summary>
        /// Gets or sets the type of calendar to use in the host system's data
        /// </summary>
        CalendarID CalendarID { get; set; }
        /// <summary>
        /// Gets or sets the Caption text of the form
        /// </summary>
        string Caption { get; set; }
        /// <summary>
        /// Gets or sets the Host code page
        /// </summary>
        int CCSID { get; set; }
        /// <summary>
        /// Gets or sets the close key from the function key collection
        /// </summary>
        AidKey CloseKey { get; set; }
        /// <summary>
        /// Gets the command control if present
        /// </summary>
        IField CommandControl { get; }
        /// <summary>
        /// Gets or sets the flag to indicate the creation of read-only controls
        /// on input fields
        /// </summary>
        bool CreateReadOnlyControls { get; set; }
        /// <summary>
        /// Gets or sets CSS class to apply on web forms
        /// </summary>
        string CssClass { get; set; }
        /// <summary>
        /// Gets or sets the currency-symbol override
        /// </summary>
        string CurrencySymbol { get; set; }
        /// <summary>
        /// Gets or sets the current internal timer count
        /// </summary>
        short CurrentTimerCount { get; set; }
        /// <summary>
        /// Gets or sets date format override
        /// </summary>
        string DateFormat { get; set; }
        /// <summary>
        /// Gets or sets the symbol used for the decimal point
        /// </summary>
        string DecimalSymbol { get; set; }
        /// <summary>
        /// Gets or sets the symbol used for the digit grouping character
        /// </summary>
        string DigitGroupingSymbol { get; set; }
        /// <summary>
        /// Gets or sets a collection of file names after a drop has been performed
        /// </summary>
        Collection DroppedFiles { get; set; }
        /// <summary>
        /// Indicates whether the form is enabled on web for user interaction
        /// </summary>
        bool Enabled { get; }
        /// <summary>
        /// Gets or sets a value indicating which events will be raised for a terminal control.
        /// </summary>
        ushort EventMask { get; set; }
        /// <summary>
        /// Gets or sets whether or not date formats should be used to constrain data
        /// entered into the input field
        /// </summary>
        bool FilterDateFormats { get; set; }
        /// <summary>
        /// Gets or sets whether or not numeric control defined with field ranges should use that
        /// information to constrain data entered into the input field
        /// </summary>
        bool FilterNumRanges { get; set; }
        /// <summary>
        /// Gets or sets whether or not numeric control defined with a smart choice list should use
        /// that information to constrain data entered into the input field
        /// </summary>
        bool FilterSmartChoices { get; set; }
        /// <summary>
        /// Gets or sets number of rows for VT-Grid when using terminal
        /// </summary>
        int GridHeight { get; set; }
        /// <summary>
        /// Gets or sets number of columns for VT-Grid when using terminal
        /// </summary>
        int GridWidth { get; set; }
        /// <summary>
        /// Gets whether or not the screen has a press-state
        /// </summary>
        bool HasPs { get; }
        /// <summary>
        /// Gets whether or not the screen can scroll up when using
        /// VT-Grid
        /// </summary>
        bool HasScrollUp { get; }
        /// <summary>
        /// Gets whether or not the screen can scroll down when using
        /// VT-Grid
        /// </summary>
        bool HasScrollDown { get; }
        /// <summary>
        /// Gets or sets the height of the screen/frame panel
        /// </summary>
        int Height { get; set; }
        /// <summary>
        /// Gets or sets whether or not underline attribute required for any control
        /// </summary>
        bool IgnoreUnderlineOnStatics { get; set; }
        /// <summary>
        /// Gets or sets  whether or not to ignore unwritten host screen areas, when reading TN3270 screens
        /// </summary>
        bool IgnoreUnwrittenHostScreenAreas { get; set; }
        /// <summary>
        ///     Gets or sets a value indicating whether date formats are automatically detected in the
        ///     HostScreenData
        /// </summary>
        /// <value>
        ///     True if automatic date format detection is enabled, otherwise False.
        /// </value>
        bool AutoDetectDateFormats { get; set; }

        /// <summary>
        /// Gets whether or not this is a dummy form for hosting controls
        /// </summary>
        bool IsDummy { get; }
        /// <summary>
        /// Gets if a form is running in emulator mode
        /// </summary>
        bool IsEmulatorMode { get; }
        /// <summary>
        /// Gets whether or not this form has been previously
        /// generated from an editor session
        /// </summary>
        bool IsGeneratedForm { get; }
        /// <summary>
        /// Gets the loaded state of the screen
        /// </summary>
        bool IsLoaded { get; }
        /// <summary>
        /// Gets whether or not the forms presentation language is right to
        /// left so culture specific considerations can be taken into account
        /// when running on web forms
        /// </summary>
        bool IsRightToLeft { get; }
        /// <summary>
        /// Gets the layout engine for control-to-field mappings
        /// </summary>
        LayoutEngine Layout { get; }
        /// <summary>
        /// Gets a reference to the screen layout
        /// </summary>
        IScreenLayout ScreenLayout { get; }
        /// <summary>
        /// Gets or sets the flag to indicate a presentation mask color
        /// </summary>
        LookColor MaskColor { get; set; }
        /// <summary>
        /// Gets or sets whether or not this is a master form
        /// </summary>
        bool MasterForm { get; }
        /// <summary>
        /// Gets or sets a plain text message to display on any host or emulator screen
        /// </summary>
        string Message { get; set; }
        /// <summary>
        /// Gets the color of the currently displayed message
        /// </summary>
        LookColor MessageColor { get; }
        /// <summary>
        /// Gets or sets the name of the screen in the solution/project
        /// </summary>
        /// <remarks>This is required when a new form is added to the solution.
        /// If a form is designed first - the backing code for the form will not be
        /// generated until such time as the form has a name...otherwise the designer will
        /// no know what name to call the file when generating the code-file</remarks>
        string Name { get; set; }
        /// <summary>
        /// Gets or sets whether or not the events on the form are enabled
        /// </summary>
        bool IsEventsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the numeric formatting string
        /// </summary>
        string NumericFormat { get; set; }
        /// <summary>
        /// Gets or sets the activate event expression
        /// </summary>
        string OnActivate { get; set; }
        /// <summary>
        /// Gets or sets the click event expression
        /// </summary>
        string OnClick { get; set; }
        /// <summary>
        /// Gets or sets the close event expression
        /// </summary>
        string OnClose { get; set; }
        /// <summary>
        /// Gets or sets the double-click event expression
        /// </summary>
        string OnDblClick { get; set; }
        /// <summary>
        /// Gets or sets the deactivate event expression
        /// </summary>
        string OnDeactivate { get; set; }
        /// <summary>Expression to evaluate after a drop</summary>
        string OnDrop { get; set; }
        /// <summary>
        /// Gets or sets the  got focus event expression
        /// </summary>
        string OnGotFocus { get; set; }
        /// <summary>
        /// Gets or sets the lost focus event expression
        /// </summary>
        string OnLostFocus { get; set; }
        /// <summary>
        /// Gets or sets the open event expression
        /// </summary>
        string OnOpen { get; set; }
        /// <summary>
        /// Gets or sets the receive event expression
        /// </summary>
        string OnReceive { get; set; }
        /// <summary>
        /// Gets or sets the refresh event expression
        /// </summary>
        string OnRefresh { get; set; }
        /// <summary>
        /// Gets or sets the resize event expression
        /// </summary>
        string OnResize { get; set; }
        /// <summary>
        /// Gets or sets the event to evaluate when sending host screen data
        /// </summary>
        string OnSend { get; set; }
        /// <summary>
        /// Gets or sets the expression to evaluate when the internal timer expires
        /// </summary>
        string OnTimer { get; set; }
        /// <summary>
        /// Gets or sets the background picture of the form
        /// </summary>
        string Picture { get; set; }
        /// <summary>
        /// Gets or sets the alignment of the picture within the field
        /// </summary>
        PictureAlignment PictureAlignment { get; set; }
        /// <summary>
        /// Gets or sets the color of the picture
        /// </summary>
        PictureColor PictureColor { get; set; }
        /// <summary>
        /// Gets or sets the opacity of the image
        /// </summary>
        int PictureOpacity { get; set; }
        /// <summary>
        /// Gets or sets the quality of the picture
        /// </summary>
        PictureQuality PictureQuality { get; set; }
        /// <summary>
        /// Gets or sets the width and height of the picture
        /// </summary>
        PictureSize PictureSize { get; set; }
        /// <summary>
        /// Gets or sets the repeating style of the picture
        /// </summary>
        PictureTile PictureTile { get; set; }
        /// <summary>
        /// Gets whether or not the screen is a popup modal dialog
        /// </summary>
        bool Popup { get; }
        /// <summary>
        /// Gets or sets whether or not to recognise field prompts when doing screen scraping
        /// </summary>
        bool RecogniseFieldPrompts { get; set; }
        /// <summary>
        /// Gets or sets whether or not to recognise field choices when doing screen scraping
        /// </summary>
        bool RecogniseFieldChoices { get; set; }
        /// <summary>
        /// Gets or sets flag to indicate that the form can be resized
        /// </summary>
        bool Resizable { get; set; }
        /// <summary>
        /// Gets or sets the culture code of the screen layout designer
        /// </summary>
        int DesignerLocaleID { get; set; }
        /// <summary>
        /// Gets the host screen data value setup
        /// Influences how various control to field on-host recognition occurs by
        /// setting data on this form's HostScreenData
        /// </summary>
        HostScreenData ScreenData { get; }
        /// <summary>
        /// Gets the shell screen id for the generated screen by a visual designer
        /// </summary>
        IScreenID ScreenID { get; }
        /// <summary>
        /// Gets or sets the sendCursor command
        /// </summary>
        string SendCursor { get; set; }
        /// <summary>
        /// Gets or sets whether to show values for drop-down lists
        /// </summary>
        bool ShowDropDownListValues { get; set; }
        /// <summary>
        /// Gets or sets whether field prompts and choices are displayed along with controns
        /// </summary>
        bool ShowFieldChoices { get; set; }
        /// <summary>
        /// Gets or sets whether page markers are displayed to help make control to field mappings
        /// </summary>
        bool ShowFieldMarkers { get; set; }
        /// <summary>
        /// Gets or sets whether gridlines are displayed for multi-output pages control are generated for
        /// </summary>
        bool ShowGridOptions { get; set; }
        /// <summary>
        /// Gets or sets whether output borders are displayed to give the user a visual indication of what areas
        /// can output text
        /// </summary>
        bool ShowOutputBorders { get; set; }
        /// <summary>
        ///  Gets or sets whether screen info, such as workstation size is displayed
        /// </summary>
        bool ShowScreenInfo { get; set; }
        /// <summary>
        /// Gets or sets whether or not to display the screentitle in the status bar
        /// when rendering host screens
        /// </summary>
        bool ShowScreenTitle { get; set; }
        /// <summary>
        /// Gets or sets the tag text for the screen
        /// </summary>
        string Tag { get; set; }
        /// <summary>
        /// Gets the screen title text
        /// </summary>
        string Title { get; }
        /// <summary>
        /// Gets or sets the timer count value
        /// </summary>
        short TimerCount { get; set; }
        /// <summary>
        /// Gets or sets the timer interval value
        /// </summary>
        int TimerInterval { get; set; }
        /// <summary>
        /// Gets or sets whether or not the screen is a transitional screen
        /// </summary>
        bool Transitional { get; }
        /// <summary>
        /// Gets or set whether to generate checkboxes for check squareControl in the field layout
        /// </summary>
        bool UseCheckBoxes { get; set; }
        /// <summary>
        /// Gets or sets whether to generate combos for field ranges and smart choices
        /// </summary>
        bool UseComboBoxes { get; set; }
        /// <summary>
        /// Gets or sets whether to generate comands in combo style ect
        /// </summary>
        bool UseCommandCombos { get; set; }
        /// <summary>
        /// Gets or sets whether to generate date combobox for date fields to support
        /// year rollover
        /// </summary>
        bool UseDateCombos { get; set; }
        /// <summary>
        /// Gets or sets a flag to indicate whether or not to trigger a send when
        /// exiting the last text entry field on the screen
        /// </summary>
        bool UseFieldExit { get; }
        /// <summary>
        /// Gets or sets whether to generate Smart Grids where multi-line field ranges exist in the layout
        /// </summary>
        bool UseGrids { get; set; }
        /// <summary>
        /// Gets or sets whether to use/recognise hyperlinks when doing screen scraping
        /// </summary>
        bool UseHyperlinks { get; set; }
        /// <summary>
        /// Gets or sets whether to reconstitute lines from display characters when scraping host screens
        /// </summary>
        bool UseLines { get; set; }
        /// <summary>
        /// Gets or sets the flag to indicate the use of the mask color on this screen
        /// </summary>
        bool UseMaskColor { get; set; }
        /// <summary>
        /// Gets or sets whether to generate menus when doing screen scraping of host screens
        /// </summary>
        bool UseMenus { get; set; }
        /// <summary>
        /// Gets or sets whether to generate multi-line text boxes for long data fields in the layout
        /// </summary>
        bool UseMultiLineTextBoxes { get; set; }
        /// <summary>
        /// Gets or sets whether to use option buttons for check circleControl in the layout
        /// </summary>
        bool UseOptionButtons { get; set; }
        /// <summary>
        /// Gets or sets whether to generate buttons with prompt text as per the host
        /// </summary>
        bool UsePromptButtons { get; set; }
        /// <summary>
        /// Gets or sets the flag to indicate whether a custom theme is to be applied
        /// </summary>
        bool UseThemes { get; set; }
        /// <summary>
        /// Gets or sets whether to generate up-down buttons for numeric-up/down fields only
        /// </summary>
        bool UseUpDowns { get; set; }
        /// <summary>
        /// Gets or sets whether to use url's when doing screen scraping
        /// </summary>
        bool UseURLs { get; set; }
        /// <summary>
        /// Gets whether or not the screen is a visible or invisible popup
        /// </summary>
        bool Visible { get; }
        /// <summary>
        /// Gets or sets the width of the screen/frame panel
        /// </summary>
        int Width { get; set; }
        /// <summary>
        /// Gets or sets the state of the presententation window
        /// </summary>
        WindowState WindowState { get; }
        #region controls and fields
        /// <summary>
        /// Gets the form's collection of fields
        /// </summary>
        System.Collections.Generic.IReadOnlyList<IField> Fields { get; }
        /// <summary>
        /// Gets the form's collection of controls
        /// </summary>
        IControlCollection Controls { get; }
        /// <summary>
        /// Gets the form's collection of function keys
        /// </summary>
        IFunctionKeyCollection FunctionKeys { get; }
        #endregion

        #region properties for view panel
        /// <summary>
        /// Gets the screens presentatation space image data
        /// </summary>
        PresentationSpace PS { get; }
        /// <summary>
        /// Gets number of rows in the presentation space
        /// </summary>
        int PsRows { get; }
        /// <summary>
        /// Gets number of columns in the presentation space
        /// </summary>
        int PsCols { get; }
        #endregion
        #region properties for IntegratedForm [only]
        /// <summary>
        /// Gets the host's cursor position (rc) for the previously focused host field
        /// </summary>
        int HostCursorPosition { get; }
        /// <summary>
        /// Gets the host's cursor home position (rc)
        /// </summary>
        int HostHomeCursorPosition { get; }
        /// <summary>
        /// Gets a flag indicating whether or not the host/form is in
        /// designer-dialog mode
        /// </summary>
        bool IsDesignMode { get; }
        #endregion
        #endregion
        #region public events        
        /// <summary>
        /// Gets or sets the method to execute when the form's dispatching loop sees an end of transmission indicator
        /// </summary>
        event EventHandler<LoadedEventArgs> Loaded;
        /// <summary>
        /// Gets or sets the method to execute when the form's dispatching
        /// loop sees an end of transmission indicator
        /// </summary>
        event EventHandler<ReloadedEventArgs> PreviewReloaded;
        /// <summary>
        /// Gets or sets the method to execute when the form's dispatching
        /// loop sees an end of transmission indicator
        /// </summary>
        event EventHandler<ReloadedEventArgs> Reloaded;
        /// <summary>
        /// Gets or sets the method to execute when the form sees an ending
        /// keystroke (an attention key, if using emulation)
        /// </summary>
        event EventHandler<SubmitEventArgs> Submit;
        /// <summary>
        /// Gets or sets the method to execute when the form changes
        /// from one page to another
        /// </summary>
        event EventHandler<EventArgs> ViewChanged;
        #endregion
        #region public methods
        /// <summary>
        /// Invokes a click event on a form designed in UI Designer
        /// </summary>
        void Click();
        /// <summary>
        /// Manual trigger for the forms init event
        /// </summary>
        void TriggerInitEvent();
        /// <summary>
        /// Manual trigger for the screens close events
        /// This method mimics the method executed by the system
        /// </summary>
        void TriggerCloseEvents();
        /// <summary>
        /// Saves the current host screen data to a file
        /// </summary>
        /// <param name="fileName">file name to save the host screen data to</param>
        void SaveScreenData(string fileName);
        /// <summary>
        /// Submits host screen data submission as per the normal behavior
        /// </summary>
        /// <param name="hostKey">Host terminal key to submit when sending an updated host screen</param>
        void SubmitEvent(HostKey hostKey);
        /// <summary>
        /// Submits host screen data submission as per the normal behavior
        /// </summary>
        /// <param name="buddyField">IBuddyFacet field that takes the focus after submit event</param>
        /// <param name="hostKey">Host terminal key to submit when sending an updated host screen</param>
        void SubmitEvent(IField buddyField, HostKey hostKey);
        /// <summary>
        /// Submits host screen data submission as per the normal behavior
        /// </summary>
        /// <param name="hostKey">Host terminal key to submit when sending an updated host screen</param>
        /// <param name="autoEnter">IField to set value for prior to submitting</param>
        void SubmitEvent(HostKey hostKey, IField autoEnter);
        /// <summary>
        /// Looks up a field by id
        /// </summary>
        /// <param name="id">ID to look up</param>
        /// <returns>The matching field instance</returns>
        IField FindFieldById(uint id);
        /// <summary>
        /// Gets a field by name
        /// </summary>
        /// <param name="name">Name of the field</param>
        /// <returns>The matching field instance</returns>
        IField FindFieldByName(string name);
        /// <summary>
        /// Gets a field by cursor position
        /// </summary>
        /// <param name="row">Cursor row position</param>
        /// <param name="col">Cursor column position</param>
        /// <returns>The matching field instance</returns>
        IField FindFieldByRowCol(int row, int col);
        /// <summary>
        /// Sets the position of the cursor to a specified field
        /// </summary>
        void SetActiveControl(IField control);
        /// <summary>
        /// Clears the internal timer
        /// </summary>
        void ClearTimer();
        /// <summary>
        /// Triggers the timer process
        /// </summary>
        void TriggerTimer();
        /// <summary>
        /// Gets whether or not data binding is enabled
        /// </summary>
        bool IsDataBindingEnabled { get; }
        #endregion
    }
}
