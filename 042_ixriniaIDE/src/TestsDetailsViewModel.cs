/*
 * Details view listing the tests held by its own TestManager and tracking the selected test and
 * screen. Its RunTest command is enabled only while a test is selected. When run, the command
 * loads a type by name through reflection and calls its static ShowDialog method with the main
 * window handle, the solution's settings file name and the test's name.
 */
using System;
using System.Linq;
using ixrinia.Utilities;
using System.Windows.Input;
using ixrinia.Resources;
using System.Windows;
using System.Windows.Interop;
using System.Reflection;
using System.Collections.ObjectModel;

namespace ixrinia.IDE {
    public class TestsDetailsViewModel : DetailsViewModel {
        #region Fields
        private readonly IDeveloperSolution m_Solution;
        private readonly TestManager m_TestManager;
        private Test m_SelectedTest;
        private TestScreen m_SelectedTestScreen;
        #endregion

        #region Commands
        /// <summary>
        /// Static and shared by all instances; each instance binds its own handlers to it through
        /// its CommandSink.
        /// </summary>
        public static readonly RoutedCommand RunTest = new RoutedCommand();
        #endregion

        #region Constructors
        public TestsDetailsViewModel(IDetailsPaneViewModel detailsPane, IDeveloperSolution solution)
            : base(detailsPane) {
            m_Solution = solution;
            m_TestManager = new TestManager();

            // The can-execute check reads CanRunTest each time, so the command follows
            // SelectedTest.
            CommandSink.RegisterCommand(
                RunTest,
                param => CanRunTest,
                param => DoRunTest()
             );
        }
        #endregion

        #region Overrides of DetailsViewModel

        public override string Title {
            get { return UIStrings.Tests; }
        }
        #endregion

        #region Public Properties
        public ObservableCollection<Test> Tests {
            get { return m_TestManager.Tests; }
        }

        public Test SelectedTest {
            get { return m_SelectedTest; }
            set {
                // Assigning the current test again returns early, so the selected screen is not
                // reset.
                if (value == SelectedTest)
                    return;

                m_SelectedTest = value;
                // A chosen test with no screens, or a null test, clears the
                // selected screen. The screen is set before SelectedTest is notified.
                SelectedTestScreen = m_SelectedTest?.Screens.FirstOrDefault();
                OnPropertyChanged("SelectedTest");
            }
        }

        public TestScreen SelectedTestScreen {
            get { return m_SelectedTestScreen; }
            set {
                // Re-assigning the same screen raises no notification.
                if (value == SelectedTestScreen)
                    return;

                m_SelectedTestScreen = value;
                OnPropertyChanged("SelectedTestScreen");
            }
        }
        #endregion

        #region Command Handlers
        private bool CanRunTest {
            get { return SelectedTest != null; }
        }

        /// <summary>
        /// Type.GetType returns null when the type cannot be found, and the command then does
        /// nothing, with no message.
        /// </summary>
        private void DoRunTest() {
            var testPlayerType = Type.GetType("ixrinia.IDE.NativeTools.TestPlayer, ixrinia.IDE.NativeTools");
            if (testPlayerType == null)
                return;

            var app = (DeveloperApp)Application.Current;
            // The main window's handle is passed to ShowDialog as its first argument.
            var mainHandle = new WindowInteropHelper(app.MainWindow).Handle;

            try {
                // Invoke is called with a null target, so ShowDialog is called as a static method.
                // Any exception from the lookup or the call is caught and its message is shown in
                // a message box.
                MethodInfo showDialogRef = testPlayerType.GetMethod("ShowDialog");
                showDialogRef.Invoke(null, new object[] { mainHandle,  m_Solution.SettingsFileName, SelectedTest.Name });
            } catch (Exception e) {
                MessageBox.Show(e.Message);
            }
        }
        #endregion
    }
}
