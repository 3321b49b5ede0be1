namespace ixrinia.Objects
{
    /// <summary>
    /// Values are explicit and gapped (no 2, jumps to 99 and 100), so they are likely stored or
    /// exchanged as numbers; append new kinds with fresh values rather than renumbering.
    /// </summary>
    public enum FieldType
    {
        // special field types
        Form = -1,
        /// <summary>
        /// Unknown is zero, so a default-initialised FieldType reads as Unknown.
        /// </summary>
        Unknown = 0,
        NotAControl = 1,

        // static field types
        MenuButton = 3,
        Label = 4,
        OutputField = 5,
        OutputOnly = OutputField, // name 014 JobData uses
        Frame = 6,
        OptionButton = 7,
        CheckBox = 8,
        CommandButton = 9,
        TextBox = 10,
        MLE = 11,
        ComboBox = 12,
        ErrorMessage = 13,
        DataGrid = 14,
        DataGridHeader = 15,
        DataGridCell = 16,
        SubfileOption = 17,
        Line = 18,
        Icon = 19,
        UpDown = 20,
        DateCombo = 21,
        PictureBox = 22,
        ListBox = 23,
        FunctionKey = 24,

        // dynamic field types
        Data = 25,
        NumericCombo = 26,

        ListView = 27,
        ImageList = 28,

        ActiveX = 29,

        TreeView = 30,

        ProgressBar = 31,
        ScrollBar = 32,
        TrackBar = 33,

        TabControl = 34,
        TabPage = 35,

        Panel = 36,

        CommandEntry = 37,

        SmartNav = 38,
        SmartNavGroup = 39,

        Placeholder = 40,
        Html = 41,
        GoogleMap = 42,
        IFrame = 43,

        GooglePieChart = 44,
        GoogleBarChart = 45,

        Static = 46,

        // all types hereafter are not used in editor.

        EmulatorEntry = 99,

        //internal
        FakeField = 100,
        /// <summary>
        /// Types from 99 upward sit outside the editor's range; checks against the upper editor
        /// value must stop before them.
        /// </summary>
        FakeFieldWithOverrides = 101,
    }
}
