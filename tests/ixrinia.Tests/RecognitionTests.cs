/*
 * Runs the screen recognition engine on screens assembled in memory with HostScreenData.Builder
 * and checks how static text, entry fields and subfile rows are classed, typed and linked to each
 * other. Each test gets a repository mock from Repository, builds screen data, and hands both to
 * Recognise. Recognise runs RecognitionEngine at graphical level and asserts success before
 * returning the screen. Fields are then looked up by position with Live. Further tests cover a
 * save and reload of identified classes, default screen IDs, the line-of-text check and the size
 * of saved field properties.
 */
using System.Collections.Generic;
using System.Linq;
using ixrinia.Communications;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using Moq;
using Xunit;
using DefaultValue = Moq.DefaultValue;

namespace ixrinia.Tests
{
    /// <summary>
    /// In these tests the recognised field is looked up one column to the right of the column
    /// handed to the builder, for example a title added at column 32 is read at column 33.
    /// </summary>
    public class RecognitionTests
    {
        /// <summary>
        /// A repository with every recognition category switched on and no rules but the given
        /// subfile markers (the engine needs a repository; the real one is 023's SidRepository).
        /// </summary>
        private static IRepository Repository(params ISubMarker[] markers)
        {
            // SetReturnsDefault(true) makes every bool-returning member of the mock answer true,
            // so no category has to be named one by one.
            var categories = new Mock<ICategoryRules>();
            categories.SetReturnsDefault(true);
            // With DefaultValue.Mock, any member left unset that returns a mockable interface
            // gives back a further mock instead of null, so the engine can read repository
            // sections this helper never sets up.
            var repository = new Mock<IRepository> { DefaultValue = DefaultValue.Mock };
            repository.Setup(r => r.Categories).Returns(categories.Object);
            // Setting up the nested Subfiles.SubMarkers path relies on that recursive mocking;
            // called with no arguments, the engine sees an empty marker array.
            repository.Setup(r => r.Subfiles.SubMarkers).Returns(markers);
            return repository.Object;
        }

        private static HostScreen Recognise(IRepository repository, HostScreenData data, IScreenID screenID = null)
        {
            var screen = new HostScreen(new RecognitionConfiguration(), repository, data) { ScreenID = screenID };
            // With no screen ID the engine is only asked to search; with one, SpecificScreenID is
            // added beside the search flag, which the save-and-load test relies on.
            RecognitionFlags flags = screenID == null
                ? RecognitionFlags.SearchForScreenID
                : RecognitionFlags.SearchForScreenID | RecognitionFlags.SpecificScreenID;
            // Asserting here fails the calling test at once if recognition reports failure, so no
            // later lookup runs on an unrecognised screen.
            Assert.True(new RecognitionEngine(repository, new HostScreenHistory()).Recognise(screen, flags, RecognitionLevel.Graphical));
            return screen;
        }

        /// <summary>
        /// A list screen used by several tests: a title, two prompted entry fields, an options
        /// line, a subfile of four rows under a header with an editable option column, and a
        /// function key line on row 22.
        /// </summary>
        private static HostScreenData.Builder WorkWithItems()
        {
            var builder = new HostScreenData.Builder();
            builder.AddTitle(0, 32, "Work with Items");
            builder.AddStaticField(2, 2, "Position to . . . . .");
            builder.AddEntryField(2, 24, 10, "", DbcsType.Neither);
            builder.AddStaticField(3, 2, "Warehouse . . . . . .");
            builder.AddEntryField(3, 24, 3, "", DbcsType.Neither);
            builder.AddStaticField(5, 2, "Type options, press Enter.");
            builder.AddStaticField(6, 4, "2=Change   4=Delete");
            // The first test expects the resulting grid to start at row 8 with a height of 5.
            builder.AddSubfile(8)
                .AddColumn(3, "Opt").EditableCell().EditableCell().EditableCell().EditableCell().EndColumn()
                .AddColumn(8, "Item").Cell("A100").Cell("A200").Cell("B300").Cell("C400").EndColumn()
                .AddColumn(30, "Description").Cell("Bolts").Cell("Nuts").Cell("Screws").Cell("Washers").EndColumn()
                .EndWithMarker(5);
            builder.AddStaticField(22, 1, "F3=Exit   F5=Refresh   F12=Cancel");
            return builder;
        }

        /// <summary>
        /// Enter maps to "Enter" and any other key is numbered from F1, so a code eleven above F1
        /// yields "F12"; this gives the labels used in the expected strings.
        /// </summary>
        private static string KeyName(int key) =>
            key == (int)VirtualKey.Enter ? "Enter" : "F" + (key - (int)VirtualKey.F1 + 1);

        /// <summary>
        /// Zapped and zero-length fields can share a position with the live one, so both are
        /// filtered out; Single then throws if none or more than one remains, which fails the test.
        /// </summary>
        private static HostField Live(HostScreen screen, int row, int column) =>
            screen.Fields.Single(f => !f.IsZapped && f.Row == row && f.Column == column && f.Length > 0);

        [Fact]
        public void RecognisesTitlePromptsFunctionKeysAndSubfile()
        {
            // The only marker in the repository: it matches "More..." with a standard search,
            // enables page down and accepts any locale; the test ends by expecting HasScrollDown.
            ISubMarker more = Mock.Of<ISubMarker>(m => m.SearchString == "More..." && m.SearchType == SearchTypeOptions.Standard &&
                m.EnablePageDown && m.SupportsLocale(It.IsAny<uint>()));
            HostScreen screen = Recognise(Repository(more), WorkWithItems().Build());

            // Besides being classed as a title, the text also becomes the screen's Title.
            HostField title = Live(screen, 0, 33);
            Assert.Equal(FieldClass.Title, title.Class);
            Assert.Equal("Work with Items", title.Text);
            Assert.Equal("Work with Items", screen.Title);

            // The dot leaders are stripped, so "Position to . . . . ." reads "Position to", and
            // the entry field's Link points back at that prompt; the Warehouse pair on row 3 is
            // linked the same way.
            HostField prompt = Live(screen, 2, 3);
            HostField entry = Live(screen, 2, 25);
            Assert.Equal(FieldClass.Prompt, prompt.Class);
            Assert.Equal("Position to", prompt.Text);
            Assert.Equal(FieldClass.EntryField, entry.Class);
            Assert.Equal(FieldType.TextBox, entry.Type);
            Assert.Same(prompt, entry.Link);
            Assert.Same(Live(screen, 3, 3), Live(screen, 3, 25).Link);

            // Each "Fn=Label" pair on row 22 becomes one function key button, keyed by its
            // VirtualKey and holding only the label text.
            var keys = screen.Fields.Where(f => !f.IsZapped && f.Class == FieldClass.Button && f.Type == FieldType.FunctionKey && f.Length > 0)
                .ToDictionary(f => (VirtualKey)f.Key, f => f.Text);
            Assert.Equal(new Dictionary<VirtualKey, string> { [VirtualKey.F3] = "Exit", [VirtualKey.F5] = "Refresh", [VirtualKey.F12] = "Cancel" }, keys);

            // Header, option and data fields point at the grid through Link, which is how they are
            // gathered below.
            HostField grid = screen.Fields.Single(f => f.Class == FieldClass.Subfile);
            Assert.Equal(FieldType.DataGrid, grid.Type);
            Assert.Equal(8, grid.Row);
            Assert.Equal(5, grid.Height);
            Assert.Equal(new[] { "Opt", "Item", "Description" },
                screen.Fields.Where(f => f.Link == grid && f.Type == FieldType.DataGridHeader).Select(f => f.Text));
            // The four editable Opt cells become one subfile option per data row, and none may be
            // protected.
            var options = screen.Fields.Where(f => f.Link == grid && f.Class == FieldClass.SubfileOption).ToList();
            Assert.Equal(4, options.Count);
            Assert.All(options, f => Assert.False(f.IsProtected));
            // Row 9 is the first row below the header on row 8.
            Assert.Equal(FieldClass.SubfileData, Live(screen, 9, 6).Class);
            Assert.Same(grid, Live(screen, 9, 6).Link);
            Assert.Same(grid, Live(screen, 13, 72).Link);
            Assert.True(screen.HasScrollDown);
        }

        /// <summary>
        /// Each case is one function key line and the expected buttons in screen order: a CMD
        /// prefix or a bare number still names an F key, a label may come before its key, Enter
        /// counts as a key, and prose such as "Press Enter to continue." yields no button.
        /// </summary>
        [Theory]
        [InlineData("CMD3=Exit  12=Cancel", "F3=Exit|F12=Cancel")]
        [InlineData("Exit F3", "F3=Exit")]
        [InlineData("F5=Refresh   Press Enter to continue.", "F5=Refresh")]
        [InlineData("Enter=Continue  F12=Cancel", "Enter=Continue|F12=Cancel")]
        public void ReadsFunctionKeyLines(string line, string expected)
        {
            var builder = new HostScreenData.Builder();
            builder.AddStaticField(22, 1, line);
            HostScreen screen = Recognise(Repository(), builder.Build());

            // This filter has no FieldType condition, so buttons of any type, Enter included, are
            // listed.
            string keys = string.Join("|", screen.Fields
                .Where(f => !f.IsZapped && f.Class == FieldClass.Button && f.Length > 0)
                .Select(f => KeyName(f.Key) + "=" + f.Text));
            Assert.Equal(expected, keys);
        }

        [Fact]
        public void TurnsPromptMarkersAndChoiceTextsIntoControls()
        {
            // Three prompted inputs, each followed on its row by a hint: a "+" sign, a range
            // "1-255", and a comma list of special values.
            var builder = new HostScreenData.Builder();
            builder.AddStaticField(4, 2, "Output queue  . . . .");
            builder.AddEntryField(4, 24, 10, "", DbcsType.Neither);
            builder.AddStaticField(4, 36, "+");
            builder.AddStaticField(5, 2, "Copies  . . . . . . .");
            builder.AddEntryField(5, 24, 3, "1", DbcsType.Neither);
            builder.AddStaticField(5, 29, "1-255");
            builder.AddStaticField(6, 2, "Form type . . . . . .");
            builder.AddEntryField(6, 24, 10, "*STD", DbcsType.Neither);
            builder.AddStaticField(6, 36, "*STD, *ALL, *FORMS");
            HostScreen screen = Recognise(Repository(), builder.Build());

            // The "+" becomes an F4 command button linked to its entry field, and that field is
            // reclassed as a prompted entry field.
            HostField queue = Live(screen, 4, 25);
            HostField button = Live(screen, 4, 37);
            Assert.Equal(FieldClass.PromptButton, button.Class);
            Assert.Equal(FieldType.CommandButton, button.Type);
            Assert.Equal((int)VirtualKey.F4, button.Key);
            Assert.Same(queue, button.Link);
            Assert.Equal(FieldClass.PromptedEntryField, queue.Class);

            HostField copies = Live(screen, 5, 25);
            // A numeric range turns the field into an up-down control that keeps the range text; a
            // comma list turns it into a combo box whose choices are joined with "|".
            Assert.Equal(FieldType.UpDown, copies.Type);
            Assert.Equal("1-255", copies.ChoiceValues);

            HostField form = Live(screen, 6, 25);
            Assert.Equal(FieldType.ComboBox, form.Type);
            Assert.Equal("*STD|*ALL|*FORMS", form.ChoiceValues);
        }

        [Fact]
        public void BuildsMenuItemsForTheSelectionLine()
        {
            // A menu: numbered option lines on rows 4 to 6 and a "===>" selection line on row 20,
            // whose choices are expected to be the option numbers in screen order.
            var builder = new HostScreenData.Builder();
            builder.AddTitle(0, 35, "MAIN MENU");
            builder.AddStaticField(4, 5, "1 User tasks");
            builder.AddStaticField(5, 5, "2 Office tasks");
            builder.AddStaticField(6, 5, "90 Sign off");
            builder.AddStaticField(20, 1, "===>");
            builder.AddEntryField(20, 6, 60, "", DbcsType.Neither);
            HostScreen screen = Recognise(Repository(), builder.Build());

            HostField selection = Live(screen, 20, 7);
            Assert.True(screen.IsMenu);
            Assert.Equal(FieldClass.MenuEntry, selection.Class);
            Assert.Equal("1|2|90", selection.ChoiceValues);

            // Each option line becomes a menu button whose text drops the number, holds that
            // number as its only choice, and links to the selection field.
            HostField signOff = Live(screen, 6, 6);
            Assert.Equal(FieldType.MenuButton, signOff.Type);
            Assert.Equal("Sign off", signOff.Text);
            Assert.Equal("90", signOff.ChoiceValues);
            Assert.Same(selection, signOff.Link);
        }

        /// <summary>
        /// The second text pads two words with blanks; the blanks add nothing, so it falls short
        /// where three words pass.
        /// </summary>
        [Theory]
        [InlineData("see the manual", true)]
        [InlineData("see manual   ", false)]
        public void CountsOnlyWordsTowardsALineOfText(string text, bool expected)
        {
            // A screen built directly from empty data, without running recognition, is enough to
            // own the field tested.
            var screen = new HostScreen(new RecognitionConfiguration(), Repository(), new HostScreenData.Builder().Build());
            Assert.Equal(expected, RecognitionEngine.IsLineOfText(new HostField(screen) { Text = text }));
        }

        [Fact]
        public void HidesTheTextOfANonDisplayEntryField()
        {
            var builder = new HostScreenData.Builder();
            builder.AddStaticField(6, 2, "Password  . . . . . .");
            builder.AddEntryField(6, 24, 10, "secret", HostColors.Green, HostAttributes.Underline, HostAttributes.Protected | HostAttributes.Display);
            // The recognised field must report itself hidden, with no text and an empty
            // VisibleText, even though the builder gave it a value.
            HostField password = Live(Recognise(Repository(), builder.Build()), 6, 25);

            Assert.True(password.IsHiddenEntry);
            Assert.False(password.HasText);
            Assert.Equal("", password.VisibleText);
        }

        [Fact]
        public void KeepsAnIdentifiedClassThroughSaveAndLoad()
        {
            IRepository repository = Repository();
            HostScreenData data = WorkWithItems().Build();
            HostScreen screen = Recognise(repository, data);
            // "Type options, press Enter." is 26 characters and, added at column 2, starts at
            // column 3, so columns 3 to 28 of row 5 are marked as an identified instruction.
            for (int c = 3; c < 3 + 26; c++)
            {
                screen.Map[5, c].Class = FieldClass.Instruction;
                screen.Map[5, c].IsIdentified = true;
            }

            // Item2 of Serialize is the saved byte buffer; it is handed back as the stored record
            // for the ID, so the second recognition can take the saved classes from it.
            byte[] buffer = screen.Serialize().Item2;
            // FindByScreenID is set up for this exact mock instance, which Recognise assigns to
            // the screen's ScreenID.
            IScreenID id = Mock.Of<IScreenID>(i => i.Name == "ITEMS" && i.IdStrings == new List<IdString>());
            Mock.Get(repository).Setup(r => r.FindByScreenID(id)).Returns(Mock.Of<IScreenRecord>(r => r.ScreenBuffer == buffer));

            // The same data is recognised again, now with the ID, and the marked cells must keep
            // the class and identified flag set before saving.
            HostField instruction = Live(Recognise(repository, data, id), 5, 3);
            Assert.Equal(FieldClass.Instruction, instruction.Class);
            Assert.True(instruction.IsIdentified);
            Assert.Equal("Type options, press Enter.", instruction.Text);
        }

        [Fact]
        public void AppliesADefaultScreenIDOnlyWhenAllItsStringsAreShown()
        {
            // The title string matches the text at row 0, column 33, so an ID with only that
            // string applies; adding a string expected at row 20, where nothing is written, makes
            // the whole ID fail.
            HostScreen screen = Recognise(Repository(), WorkWithItems().Build());
            var title = new IdString { Row = 0, Column = 33, Match = "Work with Items" };
            var missing = new IdString { Row = 20, Column = 2, Match = "Missing" };

            Assert.True(SidFind.ApplyDefaultScreenID(screen, Mock.Of<IScreenID>(i => i.IdStrings == new List<IdString> { title })));
            Assert.False(SidFind.ApplyDefaultScreenID(screen, Mock.Of<IScreenID>(i => i.IdStrings == new List<IdString> { title, missing })));
        }

        [Fact]
        public void SavesAnOpenAccessPropertyOfAFieldOnce()
        {
            HostScreen screen = Recognise(Repository(), WorkWithItems().Build());
            HostField entry = Live(screen, 2, 25);
            // Setting DataType first means the second save differs from the first only by the date
            // format.
            entry.OA.DataType = "CHAR";
            int before = screen.Serialize().Item2.Length;
            entry.OA.DateFormat = "*YMD";
            int after = screen.Serialize().Item2.Length;

            // Writes, into a fresh stream, the one record the date format should add, in the old
            // format with the TEXT type code; the saved buffer must grow by exactly that record's
            // length.
            var record = new PropertyWriter(new BufferWriter(new System.IO.MemoryStream()));
            record.WriteOldFormatValue(30101, (byte)PropertyTypeCode.TEXT, new Value("*YMD"));
            Assert.Equal(before + record.BufferWriter.Buffer.Length, after);
        }

        [Fact]
        public void ClassesAnOptionLabelOnlyWhenTextFollowsItsSeparator()
        {
            // "1=" has nothing after it. In "2=" followed by 59 blanks and "Change", the "2="
            // takes columns 2 and 3 and the blanks columns 4 to 62, so "Change" starts at column
            // 63.
            var builder = new HostScreenData.Builder();
            builder.AddStaticField(6, 4, "1=");
            builder.AddStaticField(8, 1, "2=" + new string(' ', 59) + "Change");
            HostScreen screen = Recognise(Repository(), builder.Build());

            // The bare "1=" must not become an option label, while both the "2=" field and the
            // word after the gap are classed as one.
            Assert.NotEqual(FieldClass.NUMERIClABEL, Live(screen, 6, 5).Class);
            Assert.Equal(FieldClass.NUMERIClABEL, Live(screen, 8, 2).Class);
            Assert.Equal(FieldClass.NUMERIClABEL, Live(screen, 8, 63).Class);
        }
    }
}
