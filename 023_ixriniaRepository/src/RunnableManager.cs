/*
 * Keeps the scripts and macros from a shared and a local repository view in one paired collection
 * and hands them out as typed lists. Most methods cast between Runnable, IRunnable and IDbRunnable
 * and then call the base collection's operations. Export writes a Logic element that names each
 * shared, undeleted item. Import reads those names back, loads each item's own XML file and script
 * source from the import folder, and merges the items through Importer on the dispatcher. It then
 * saves every item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ixrinia.Configuration;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities;
using DateTime = System.DateTime;

namespace ixrinia.Repository
{
    public class RunnableManager : PairedDbItemCollection<IDbRunnable>, IRunnableManager
    {
        private readonly IDispatcher m_Dispatcher;

        /// <summary>
        /// Built on first use and then cached, so each read of Runnables returns the same
        /// collection object.
        /// </summary>
        private IList<Runnable> m_RunnablesListCastCollection;

        private IEnumerable<IRunnable> m_RunnablesCastCollection;

        public RunnableManager(
            ActionManager actionManager,
            IRepositoryView<IDbRunnable> sharedRepositoryView,
            IRepositoryView<IDbRunnable> localRepositoryView,
            IDispatcher dispatcher)
            : base(sharedRepositoryView, localRepositoryView)
        {
            ActionManager = actionManager;
            m_Dispatcher = dispatcher;
        }

        public ActionManager ActionManager { get; }

        public IList<Runnable> Runnables
        {
            get
            {
                return m_RunnablesListCastCollection ?? (m_RunnablesListCastCollection = CreateRunnablesCollection());
            }
        }

        private IList<Runnable> CreateRunnablesCollection()
        {
            // The conversion lambda casts directly, so an item that is not a Runnable throws
            // InvalidCastException when read through this list.
            return new ObservableCastCollection<IDbRunnable, Runnable>(
                this, 
                from => from as IDbRunnable, 
                to => (Runnable)to,
                true);
        }

        IEnumerable<IRunnable> IRunnableManager.Runnables
        {
            get
            {
                return m_RunnablesCastCollection ?? (m_RunnablesCastCollection = CreateReadOnlyRunnablesCollection());
            }
        }

        private IEnumerable<IRunnable> CreateReadOnlyRunnablesCollection()
        {
            return new ReadOnlyObservableCastCollection<IDbRunnable, IRunnable>(this, to => to as IRunnable);
        }

        public Runnable Duplicate(string name, Runnable copy)
        {
            return Duplicate(name, copy as IDbRunnable) as Runnable;
        }

        public void Delete(Runnable runnable)
        {
            Delete(runnable as IDbRunnable);
        }

        /// <summary>
        /// Hides the base Find and returns null both when no item has the name and when the
        /// matching item is soft-deleted.
        /// </summary>
        public new Runnable Find(string name)
        {
            var dbRunnable = base.Find(name);
            if (dbRunnable != null && !dbRunnable.IsDeleted)
            {
                return dbRunnable as Runnable;
            }
            return null;
        }

        /// <summary>
        /// Unlike the public Find, this returns deleted items too, because it does not check
        /// IsDeleted.
        /// </summary>
        IRunnable IRunnableManager.Find(string name)
        {
            return base.Find(name);
        }

        public bool Lock(Runnable runnable)
        {
            return Lock(runnable as IDbRunnable);
        }

        public bool Unlock(Runnable runnable)
        {
            return Unlock(runnable as IDbRunnable);
        }

        public void Save(Runnable runnable)
        {
            // ModifiedBy is set to the current user only while it still equals the original value,
            // so a name the caller set before saving is kept.
            runnable.DateModified = DateTime.UtcNow;

            if (runnable.ModifiedBy == runnable.OriginalModifiedBy)
            {
                runnable.ModifiedBy = OptionsSingleton.Options.UserName;
            }

            var dbRunnable = (IDbRunnable)runnable;
            // An item that is not yet in the collection is added first, so SaveItem always works
            // on a member.
            if (!Contains(dbRunnable))
            {
                AddItem(dbRunnable);
            }

            SaveItem(dbRunnable);
        }

        public bool Contains(Runnable runnable)
        {
            return Contains((IDbRunnable)runnable);
        }

        public Runnable Reload(Runnable runnable)
        {
            return (Runnable)ReloadItem((IDbRunnable)runnable);
        }

        /// <summary>
        /// IsChanged marks the new script as unsaved; passing sharedScript false makes it local,
        /// and Export then skips it.
        /// </summary>
        public DbScript CreateScript(string scriptName, bool sharedScript = true)
        {
            return new DbScript
            {
                Name = scriptName,
                Author = OptionsSingleton.Options.UserName,
                Company = OptionsSingleton.Options.Company,
                IsChanged = true,
                IsLocal = !sharedScript
            };
        }

        public DbMacro CreateMacro(string macroName, bool sharedMacro = true)
        {
            return new DbMacro(ActionManager)
            {
                Name = macroName,
                Author = OptionsSingleton.Options.UserName,
                Company = OptionsSingleton.Options.Company,
                IsChanged = true,
                IsLocal = !sharedMacro
            };
        }

        public override IDbRunnable Duplicate(string name, IDbRunnable runnable)
        {
            // The check skips the source item and ignores case, so duplicating "Foo" as "FOO"
            // passes unless some other item is named "foo". The copy is not added; callers must
            // Save it.
            if (!IsNameValid(runnable, name))
            {
                throw new InvalidOperationException("Duplicate name");
            }

            var copy = (IDbRunnable)runnable.Clone();
            copy.Name = name;

            return copy;
        }

        public void ForceDelete(Runnable runnable)
        {
            ForceDelete(runnable as IDbRunnable);
        }

        public XElement Export()
        {
            // Only each item's kind and name are written here, not its contents.
            var element = new XElement("Logic", new XAttribute("version", "10.0"));

            foreach (var runnable in Runnables)
            {
                if (runnable.IsLocal || ((IDbRunnable)runnable).IsDeleted)
                {
                    continue;
                }

                element.Add(
                    new XElement(
                        runnable.IsScript ? "Script" : "Macro",
                        new XAttribute("name", runnable.Name)));
            }

            return element;
        }

        public void Import(XElement xml, ImportCallback callback, string importPath)
        {
            if (xml.Name != "Logic")
            {
                throw new XmlException("Expecting <Logic> XML tag");
            }

            // Descendants searches the whole tree, not only direct children. The query is
            // deferred, so FromXElement runs while Importer enumerates it.
            var dbItems =
                from element in xml.Descendants()
                where element.Name == "Macro" || element.Name == "Script"
                select FromXElement(element, importPath);

            // An existing item counts as unchanged when its DateModified equals the imported one.
            Importer.Import(
                this,
                dbItems,
                (existingRunnable, newRunnable) => existingRunnable.DateModified == newRunnable.DateModified,
                callback,
                m_Dispatcher);

            // Give the UI a chance to show the new runtime object before saving them to disk.
            m_Dispatcher.Invoke(() => SaveItems());
        }

        private IDbRunnable FromXElement(XElement element, string importPath)
        {
            var scriptsFolder = Path.Combine(importPath, "Scripts");

            var scriptName = element.Attribute("name")?.Value;
            // A missing name attribute leaves scriptName null, so the file looked up is ".xml".
            // XDocument.Load throws if the file is absent, which ends the import.
            var xmlFilename = PathHelper.ValidFileName($"{scriptName}.xml");
            var document = XDocument.Load(Path.Combine(importPath, xmlFilename));

            // Items built here use the factory defaults, so every imported item is shared rather
            // than local.
            IDbRunnable runnable = element.Name == "Macro" ? (IDbRunnable)CreateMacro(scriptName) : CreateScript(scriptName);
            ((Runnable)runnable).FromXElement(document.Root);

            if (runnable is Script script)
            {
                // For example, a script named Foo with ScriptLanguage "Python" reads
                // Scripts/Foo.python. If that file is absent, Source is left as it was.
                var scriptFilename = Path.Combine(scriptsFolder, script.Name + "." + script.ScriptLanguage.ToLower());
                // Rejects names whose combined path resolves outside the Scripts folder, for
                // example through "..".
                if (IsInsideFolder(scriptsFolder, scriptFilename) && File.Exists(scriptFilename))
                {
                    script.Source = File.ReadAllText(scriptFilename);
                }
            }

            return runnable;
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // The trailing separator stops a sibling folder that shares the prefix from matching.
            // For example, "C:\Scripts2\a" does not start with "C:\Scripts\".
            var fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runnables need no extra setup after loading.
        /// </summary>
        protected override void Initialise(IDbRunnable dbItem)
        {
        }

        /// <summary>
        /// A new item gets only its name; all other fields keep their defaults.
        /// </summary>
        protected override void New(IDbRunnable dbItem, string name)
        {
            dbItem.Name = name;
        }

        private bool IsNameValid(IRunnable ignoreRunnable, string name)
        {
            // Returns false at the first other item whose name matches without regard to case.
            foreach (var runnable in Items)
            {
                if (!ignoreRunnable.Equals(runnable) && string.Compare(runnable.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
