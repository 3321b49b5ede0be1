/*
 * Code-behind for the macro actions panel that handles the Browse and expression builder buttons
 * on parameter rows. Each handler takes the parameter view model from the clicked button's
 * `DataContext`, opens an editor chosen by the owning action's name, and writes the result back to
 * `Value`. `SelectFileName` is the shared step for file pickers. It seeds the dialog from the
 * current value and stores the chosen path after conversion by
 * `DataPathResolver.AbsoluteToRelative`. `SendKeys` instead opens a non-modal popup, and its
 * `Closed` handler appends the selection later.
 */
using System;
using System.Resources;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using ixrinia.Runtime;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Designer;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.ApplicationContext;
using static ixrinia.Utilities.UI.CommonFileDialog;


namespace ixrinia.IDE {
    /// <summary>
    /// Interaction logic for MacroActionsPanel.xaml
    /// </summary>
    public partial class MacroActionsPanel : System.Windows.Controls.UserControl {
        public MacroActionsPanel() {
            InitializeComponent();
        }

        /// <summary>
        /// Finds the parameter through the popup's `m_button`, the Browse button handed to its
        /// constructor. It appends `strSelectedItem` rather than replacing the value: "abc" plus a
        /// selection "x" gives "abcx", and a null selection leaves "abc" unchanged. A sender that
        /// is not a `SendKeysPopup` changes nothing.
        /// </summary>
        private void SendkeysPopup_Closed(object sender, RoutedEventArgs e) {
            SendKeysPopup sendKeysPopup = sender as SendKeysPopup;
            MacroActionParameterViewModel param = sendKeysPopup?.m_button.DataContext as MacroActionParameterViewModel;
            if (param != null)
                param.Value = param.Value + sendKeysPopup.strSelectedItem;
        }

        /// <summary>
        /// Does nothing unless the app is a `DeveloperApp` and the button carries a parameter view
        /// model. Action names not matched by the switch are ignored.
        /// </summary>
        private void Browse_Click(object sender, RoutedEventArgs e) {
            DeveloperApp app = Application.Current as DeveloperApp;
            if (app == null)
                return;
            Button button = sender as Button;
            MacroActionParameterViewModel param = button?.DataContext as MacroActionParameterViewModel;
            if (param == null)
                return;

            string actionName = param.Action.Name;
            switch(actionName) {
                case "SendKeys": {
                        // The popup does not block, so this returns at once. The value changes
                        // only when the `Closed` handler runs.
                        SendKeysPopup popup = new SendKeysPopup(button) { IsOpen=true };
                        popup.Closed += new RoutedEventHandler(SendkeysPopup_Closed);
                        break;
                    }
                case "OpenHelp": {
                        CommonFileDialog dialog = new CommonFileDialog(FileDialogAction.Open) {
                                Title = "Select a help file"
                            };
                        dialog.Filters.Add(new FileFilter("Help Files (*.hlp, *.chm)", "*.hlp;*.chm"));
                        dialog.Filters.Add(new FileFilter("All Files (*.*)", "*.*"));
                        SelectFileName(dialog, param);
                        break;
                    }
                case "PlaySound": {
                        CommonFileDialog dialog = new CommonFileDialog(FileDialogAction.Open) {
                            Title = "Select a wave file"
                        };
                        dialog.Filters.Add(new FileFilter("Wave Files (*.wav)", "*.wav"));
                        dialog.Filters.Add(new FileFilter("All Files (*.*)", "*.*"));
                        SelectFileName(dialog, param);
                        break;
                    }
                case "RunApp": {
                        CommonFileDialog dialog = new CommonFileDialog(FileDialogAction.Open) {
                                Title = "Select a file"
                            };
                        dialog.Filters.Add(new FileFilter("Program Files (*.exe)", "*.exe"));
                        dialog.Filters.Add(new FileFilter("Batch File (*.bat)", "*.bat"));
                        dialog.Filters.Add(new FileFilter("All Files (*.*)", "*.*"));
                        // `RunApp` splits the chosen path and overwrites the value
                        // `SelectFileName` just stored. The parameter keeps only the file name,
                        // and the converted directory goes into the action's parameter at index 2.
                        // For example, picking C:\Tools\run.exe stores "run.exe" here and
                        // C:\Tools, after `AbsoluteToRelative`, in the other parameter.
                        // `ElementAt` throws `ArgumentOutOfRangeException` if the action has fewer
                        // than three parameters.
                        if (SelectFileName(dialog, param)) {
                            param.Value = Path.GetFileName(dialog.FileName);
                            param.Action.Parameters.ElementAt(2).Value = DataPathResolver.AbsoluteToRelative(Path.GetDirectoryName(dialog.FileName));
                        }
                        break;
                    }
                case "OpenHyperlink": {
                        CommonFileDialog dialog = new CommonFileDialog(FileDialogAction.Open) {
                                Title = "Select a file"
                            };
                        dialog.Filters.Add(new FileFilter("All Files (*.*)", "*.*"));
                        dialog.Filters.Add(new FileFilter("Newlook Files (*.nl, *.nll, *.nlc)", "*.nl;*.nll;*.nlc"));
                        dialog.Filters.Add(new FileFilter("Internet Files (*.htm, *.html, *.txt, *.gif, *.jpg)", "*.htm;*.html;*.txt;*.gif;*.jpg"));
                        dialog.Filters.Add(new FileFilter("Text Files (*.txt)", "*.txt"));
                        dialog.Filters.Add(new FileFilter("Documents (*.doc)", "*.doc"));
                        dialog.Filters.Add(new FileFilter("Image Files (*.bmp, *.gif, *.jpg)", "*.bmp;*.gif;*.jpg"));
                        dialog.DefaultExtension = "*.*";
                        SelectFileName(dialog, param);
                        break;
                    }
                case "Declare": {
                        CommonFileDialog dialog = new CommonFileDialog(FileDialogAction.Open) {
                            Title = "Select a file"
                        };
                        dialog.Filters.Add(new FileFilter("Library Files (*.dll)", "*.dll"));
                        dialog.Filters.Add(new FileFilter("All Files (*.*)", "*.*"));
                        SelectFileName(dialog, param);
                        break;
                    }
                case "OpenFile": {
                        CommonFileDialog dialog = new CommonFileDialog(FileDialogAction.Open) {
                            Title = "Select a file"
                        };
                        dialog.Filters.Add(new FileFilter("All Host Files (*.nll, *.nl)", "*.nll;*.nl"));
                        dialog.Filters.Add(new FileFilter("Host File (*.nl)", "*.nl"));
                        dialog.Filters.Add(new FileFilter("Host Batch File (*.nll)", "*.nll"));
                        dialog.Filters.Add(new FileFilter("All Files (*.*)", "*.*"));
                        SelectFileName(dialog, param);
                        break;
                    }
                case "FTPConnect":
                case "RPCConnect":
                // The three connect actions share one branch. The value of the parameter at index
                // 1 selects the editor, and this parameter's current value seeds it as the
                // starting connection string.
                case "DBConnect": {
                        string actionDBConnectType = param.Action.Parameters.ElementAt(1).Value;
                        switch(actionDBConnectType) {
                            case "DBServerDDM": {
                                    DataLinkDialog dialog = new DataLinkDialog {
                                        ConnectionString = param.Value,
                                        Owner = app.MainWindow
                                    };
                                    bool? result = dialog.ShowDialog();
                                    // A null or false dialog result leaves the value as it was.
                                    // Only a true result writes the edited connection string.
                                    if (result ?? false)
                                        param.Value = dialog.ConnectionString;
                                    break;
                                }
                            case "DBServerADO": {
                                // No confirmation check happens in this branch: whatever
                                // `ADOProperties` returns replaces the value.
                                param.Value = DatabaseDescriptionDialogViewModel.ADOProperties(param.Value);
                                break;
                            }
                            // Any other connect type, including a null or empty one, falls back to
                            // the generic connection string dialog.
                            default: {
                                    ConnectionStringDialog dialog = new ConnectionStringDialog {
                                        ConnectionString = param.Value,
                                        Owner = app.MainWindow
                                    };
                                    bool? result = dialog.ShowDialog();
                                    if (result ?? false)
                                        param.Value = dialog.ConnectionString;
                                    break;
                                }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Unlike `Browse_Click`, this uses direct casts on the app and its runtime environment,
        /// which throw `InvalidCastException` if the types differ. The builder receives the current
        /// value and the builtins of the parser environment.
        /// </summary>
        private void ExpBuild_Click(object sender, RoutedEventArgs e) {
            if (sender is Button) {
                Button btn = (Button)sender;
                MacroActionParameterViewModel param = btn.DataContext as MacroActionParameterViewModel;
                if (param != null) {
                    DeveloperApp app = (DeveloperApp)DeveloperApp.Current;
                    ExpressionBuilderDialog expressionBuilder = new ExpressionBuilderDialog(((IParserEnvironment)app.Frame.RuntimeEnvironment).Builtins) {
                        Expression = param.Value,
                        Owner = app.MainWindow
                    };

                    bool? result = expressionBuilder.ShowDialog();
                    // Comparing the nullable result with true treats a null result like cancel, so
                    // the value is kept.
                    if (result == true)
                        param.Value = expressionBuilder.Expression;
                } // end if
            } // end if
		}

        #region Utility methods
        /// <summary>
        /// Returns true only when the user confirms, which lets `RunApp` post-process the choice. A
        /// non-empty value is converted with `RelativeToAbsolute` and split so the dialog reopens
        /// at the previous file. An empty value leaves the dialog's defaults. If the app is not a
        /// `DeveloperApp`, a null owner is passed.
        /// </summary>
        bool SelectFileName(CommonFileDialog dialog, MacroActionParameterViewModel param) {
            if (!string.IsNullOrEmpty(param.Value)) {
                string path = DataPathResolver.RelativeToAbsolute(param.Value);
                dialog.InitialDirectory = Path.GetDirectoryName(path);
                dialog.FileName = Path.GetFileName(path);
            }
            DeveloperApp app = Application.Current as DeveloperApp;
            if (dialog.ShowOpenDialog(app?.MainWindow)) {
                // Stored through `AbsoluteToRelative`, the counterpart of the conversion applied
                // when seeding the dialog, so the next browse starts from the same file.
                param.Value = DataPathResolver.AbsoluteToRelative(dialog.FileName);
                return true;
            }
            return false;
        }
        #endregion
    }
}
