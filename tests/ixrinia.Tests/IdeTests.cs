/*
 * Drives the IDE's non-WPF view models and services against a temporary data folder. The
 * constructor points the static DataPathResolver.BasePath at a fresh folder, and Dispose restores
 * the old path and deletes the folder, so every solution, repository and package a test makes
 * lands there. InstalledSolution writes a settings file with its repository beside it. The
 * solution tests open it by setting DeveloperSolution.SettingsFileName, which loads the solution
 * and repository when given a path and unloads them on null. Other tests publish deployment
 * packages from files written into an install folder, read the resulting .nupkg back through
 * NuGet, and check the DDS mapping and package file tree view models.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ixrinia.Configuration;
using ixrinia.IDE;
using ixrinia.IDE.Dialogs;
using ixrinia.License;
using ixrinia.Recognition;
using ixrinia.Repository;
using ixrinia.Runtime;
using ixrinia.RuntimeClient;
using ixrinia.Utilities;
using ixrinia.Utilities.IO;
using ixrinia.Utilities.Platform;
using Xunit;

namespace ixrinia.Tests
{
    /// <summary>
    /// The logic under the IDE's jobs (042) that needs no WPF: a new solution, a macro and its
    /// breakpoint, a form's DDS mappings, and a deployment package. The application graph import runs only through WPF (a progress dialog and
    /// Application.Current.Dispatcher in its worker) and is not tested here.
    /// </summary>
    public class IdeTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder from the
        /// Guid.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "ixrinia ide " + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Field initializers run before the constructor body, so this holds the path in force
        /// before the constructor replaces it.
        /// </summary>
        private readonly string m_BasePath = DataPathResolver.BasePath;

        public IdeTests()
        {
            Directory.CreateDirectory(m_Folder);
            // BasePath is static, so every data path the code under test resolves now points into
            // this test's folder until Dispose.
            DataPathResolver.BasePath = m_Folder;
        }

        public void Dispose()
        {
            DataPathResolver.BasePath = m_BasePath;
            // Restoring the path comes first. The recursive delete then removes everything the
            // test created, including subfolders such as a new solution's.
            Directory.Delete(m_Folder, true);
        }

        /// <summary>
        /// A solution as installed: the settings file naming its repository relative to the data folder.
        /// </summary>
        private string InstalledSolution(string name)
        {
            // The settings file names its repository only by file name, and the repository is
            // created beside it in the data folder.
            var iniFile = Path.Combine(m_Folder, name + ".ini");
            IniSettings.CreateIniFile(iniFile, name + ".sid");
            SidRepository.Create(Path.Combine(m_Folder, name + ".sid"));
            return iniFile;
        }

        [Fact]
        public void ANewSolutionIsACopyOfTheDefaultThatOpensSavesAndClosesOnItsOwnRepository()
        {
            // The new-solution dialog copies Default.ini, so a Default solution must be installed
            // first.
            InstalledSolution("Default");
            // As DeveloperFrameViewModel.NewSolution: the dialog copies Default.ini, then the solution opens it.
            var dialog = new NewSolutionDialogViewModel(null, null) { OldSolutionFileName = Path.Combine(DataPathResolver.BasePath, "Default.ini"), NewSolutionName = "Shop" };
            // When validation fails, the dialog's Error text becomes the assertion message.
            Assert.True(dialog.Valid, dialog.Error);
            // The copy makes a Shop folder with Shop.ini and Shop.sid, as the paths asserted below
            // show.
            dialog.CopySolution();

            using (var solution = new DeveloperSolution(new CommandLineParameters(), new LicenseProvider(), new WindowsUserContext(), () => null, NullDispatcher.Instance))
            {
                // Setting the settings file opens the solution and loads its repository from the
                // path the ini names.
                solution.SettingsFileName = dialog.NewSolutionFileName;

                Assert.Equal(Path.Combine(m_Folder, "Shop", "Shop.ini"), solution.SettingsFileName);
                Assert.True(solution.IsRepositoryLoaded);
                Assert.Equal(Path.Combine(m_Folder, "Shop", "Shop.sid"), solution.Repository.SharedFileName);
                // The saved connection is found again below only if it reached the repository
                // file.
                solution.Repository.ConnectionManager.Save(solution.Repository.ConnectionManager.NewConnection("MAIN"));

                // Null closes both the solution and its repository. Reopening the same file then
                // reads MAIN back from disk.
                solution.SettingsFileName = null;
                Assert.False(solution.IsSolutionLoaded);
                Assert.False(solution.IsRepositoryLoaded);

                solution.SettingsFileName = dialog.NewSolutionFileName;
                Assert.NotNull(solution.ConnectionManager.Find("MAIN"));
            }
        }

        [Fact]
        public void AMacroMadeInTheIdeKeepsItsActionsAndItsBreakPointReachesTheRuntime()
        {
            var iniFile = InstalledSolution("Logic");
            // The Guid keeps this run's breakpoints apart from those of any other run that reads
            // the same breakpoint store.
            var name = "Greet " + Guid.NewGuid().ToString("N");
            using (var solution = new DeveloperSolution(new CommandLineParameters(), new LicenseProvider(), new WindowsUserContext(), () => null, NullDispatcher.Instance))
            {
                solution.SettingsFileName = iniFile;
                // As MacrosSelector.NewItem, then MacroDetailsViewModel: a blank row takes an action of
                // ixrinia.Actions and a parameter; its rows follow the macro's changes. Saved as InternalSave does.
                var macro = solution.RunnableManager.CreateMacro(name);
                var changes = new List<string>();
                // Records each change to the macro's action list, so the test can check that only
                // the insert raised one.
                macro.Actions.CollectionChanged += (sender, args) => changes.Add(args.Action + " at " + args.NewStartingIndex);
                var action = new Runtime.Action(null, string.Empty, string.Empty, string.Empty);
                // The action is inserted before its Info and parameter are set, which is the order
                // the details view uses.
                macro.Insert(0, action);
                action.Info = solution.RunnableManager.ActionManager.FindActionInfo("MsgBox");
                action.Parameters[1].Value = "\"Hello\"";
                solution.RunnableManager.Save(macro);
                solution.RunnableManager.Unlock(macro);
                // Exactly one Add at 0: setting Info and the parameter raised no further list
                // changes.
                Assert.Equal(new[] { "Add at 0" }, changes);

                // As RunnableDetailsViewModel.RunnableBreakPoints (the frame's breakpoints are the solution's)
                // and MacroDetailsViewModel on a row's breakpoint: the runtime reads it under the macro's name.
                var breakPoints = new FilteredObservableCollection<BreakPoint>(solution.BreakPoints, breakPoint => breakPoint.RunnableName == name);
                breakPoints.Add(new BreakPoint(name, 0, false));
                Assert.Equal(new[] { 0 }, new RegistryBreakPointSource(new Registry()).ForRunnable(name, false).Select(breakPoint => breakPoint.LineNumber));

                // Closing and reopening makes the checks below read the saved macro from the
                // repository rather than the object in memory.
                solution.SettingsFileName = null;
                solution.SettingsFileName = iniFile;
                var stored = (Macro)solution.RunnableManager.Find(name);
                Assert.Equal("MsgBox", stored.Actions.Single().Info.Name);
                Assert.Equal("\"Hello\"", stored.Actions.Single().Parameters[1].Value);
                Assert.Contains(new BreakPoint(name, 0, false), solution.BreakPoints);

                // Remove succeeds with a new instance, so breakpoints compare by value. Removing
                // from the solution's list also clears the runtime store.
                solution.BreakPoints.Remove(new BreakPoint(name, 0, false));
                Assert.Empty(new RegistryBreakPointSource(new Registry()).ForRunnable(name, false));
            }
        }

        [Fact]
        public void TheDdsMappingsOfAFormReadBackAsTheyWereSet()
        {
            // As the Generate DDS tab (GenerateDDSViewModel.DDSMappings over the screen's OA): a new row made a signed
            // numeric of two decimals is written to the screen's mappings, which the tab reads when the form opens again.
            var oa = new OpenAccessScreenInfo(new HostObject());
            // Adding with a null parameter creates a mapping and selects it, so the setters below
            // edit that new row.
            var mappings = new DDSMappingsViewModel(oa, null);
            mappings.AddMappingCommand.Execute(null);
            mappings.SelectedMapping.FieldName = "AMOUNT";
            mappings.SelectedMapping.DataTypeDdsCode = "S";
            mappings.SelectedMapping.Length = 9;
            mappings.SelectedMapping.Decimals = 2;

            // A second view model over the same screen info reads back exactly one mapping with
            // all four values.
            var reopened = new DDSMappingsViewModel(oa, null).Mappings.Single();
            Assert.Equal(new object[] { "AMOUNT", "S", 9, 2 }, new object[] { reopened.FieldName, reopened.DataTypeDdsCode, reopened.Length, reopened.Decimals });
        }

        [Fact]
        public void ADeploymentPackageHoldsTheSolutionsFilesAndTheProgramsItRunsOn()
        {
            var iniFile = InstalledSolution("shop");
            // Both files sit in the data folder, but only the logo is ticked below, so notes.txt
            // must be missing from the package.
            File.WriteAllText(Path.Combine(m_Folder, "logo.bmp"), "BM");
            File.WriteAllText(Path.Combine(m_Folder, "notes.txt"), "not shipped");
            var install = Path.Combine(m_Folder, "install");
            // Each deployment file is written at its relative path under the install folder, with
            // subfolders created and its own path as content.
            foreach (var file in DeploymentPublisher.DeploymentFiles)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(install, file)));
                File.WriteAllText(Path.Combine(install, file), file);
            }
            // As DeploymentDetailsViewModel.DoNewPackage: the solution's files, then the user ticks the logo.
            var package = new DeploymentPackage { Name = "Shop" };
            package.AddFile(DataPathResolver.BasePath, iniFile);
            package.AddFile(DataPathResolver.BasePath, Path.Combine(m_Folder, "shop.sid"));
            // The description is set on the view model and must appear in the package's metadata.
            var viewModel = new DeploymentPackageViewModel(null, package, null, null, null) { Description = "Shop floor" };
            viewModel.Files.Children.Single(file => file.FileName == "logo.bmp").IsChecked = true;

            var publisher = new DeploymentPublisher(new DeploymentPublisher.PackageBuilderWrapper(), new FileHelper(), new WindowsUserContext()) { InstallFolder = install };
            // Publishing writes <package name>.nupkg into the given folder, here Shop.nupkg in the
            // data folder.
            publisher.Publish(viewModel.Model, m_Folder);

            var nupkg = new NuGet.ZipPackage(Path.Combine(m_Folder, "Shop.nupkg"));
            Assert.Equal("Shop", nupkg.Id);
            Assert.Equal("Shop floor", nupkg.Description);
            // The expected path of each program file is its target folder plus its file name.
            // Slashes are normalized on both sides, and both lists are sorted, so order does not
            // matter.
            var shipped = DeploymentPublisher.DeploymentFiles.Select(file => Path.Combine(DeploymentPublisher.ResolvePackageTargetPath(file), Path.GetFileName(file)).Replace('/', '\\'));
            Assert.Equal(new[] { @"lib\net45\logo.bmp", @"lib\net45\shop.ini", @"lib\net45\shop.sid" }.Concat(shipped).OrderBy(name => name),
                nupkg.GetFiles().Select(file => file.Path.Replace('/', '\\')).OrderBy(name => name));
        }

        [Fact]
        public void EachPackageThePublisherMakesHoldsOnlyItsOwnFiles()
        {
            // As DeploymentDetailsViewModel publishing two packages in turn through its one publisher.
            var install = Path.Combine(m_Folder, "install");
            foreach (var file in DeploymentPublisher.DeploymentFiles)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(install, file)));
                File.WriteAllText(Path.Combine(install, file), file);
            }
            var publisher = new DeploymentPublisher(new DeploymentPublisher.PackageBuilderWrapper(), new FileHelper(), new WindowsUserContext()) { InstallFolder = install };
            // Both packages go through the same publisher in turn.
            foreach (var name in new[] { "Shop", "Depot" })
            {
                File.WriteAllText(Path.Combine(m_Folder, name + ".ini"), name);
                var package = new DeploymentPackage { Name = name, Description = name };
                package.AddFile(DataPathResolver.BasePath, Path.Combine(m_Folder, name + ".ini"));
                publisher.Publish(package, m_Folder);
            }

            // Depot, published second, must not contain Shop's ini, so files added for one package
            // do not carry into the next.
            var depot = new NuGet.ZipPackage(Path.Combine(m_Folder, "Depot.nupkg")).GetFiles().Select(file => file.Path.Replace('/', '\\'));
            Assert.Contains(@"lib\net45\Depot.ini", depot);
            Assert.DoesNotContain(@"lib\net45\Shop.ini", depot);
        }

        [Fact]
        public void ThePackagesFileTreeShowsItsSortAndTheFilesAddedAfterIt()
        {
            // As DeploymentPackageViewModel: the tree shows a folder's children, sorts them ticked first, then adds a file.
            File.WriteAllText(Path.Combine(m_Folder, "a.txt"), "a");
            File.WriteAllText(Path.Combine(m_Folder, "b.txt"), "b");
            var root = new DeploymentFileViewModel(new DeploymentPackage(), m_Folder, m_Folder, true);
            // The children collection is taken before sorting and adding, so the assertion shows
            // that this same collection reflects both.
            var shown = root.Children;
            shown.Single(file => file.FileName == "b.txt").IsChecked = true;
            root.Sort();
            root.Add(m_Folder, "c.txt", false);

            // The ticked b.txt is sorted ahead of a.txt, and c.txt, added after the sort, is
            // appended at the end.
            Assert.Equal(new[] { "b.txt", "a.txt", "c.txt" }, shown.Select(file => file.FileName));
        }
    }
}
