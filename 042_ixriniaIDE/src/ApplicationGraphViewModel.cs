/*
 * Keeps the graph as a tree under RootNode, with a dictionary from Id to node beside the flat
 * Nodes and Links lists; edits go through AddNode, AddLink and RemoveNode, which keep all three in
 * step. Commands act on their parameter node or, without one, on SelectedNode. Usage changes
 * recompute heat, and heat recomputes which nodes are shown, so UpdateHeat refreshes both. Save
 * writes XML with each node before its children, and Load rebuilds it with change tracking held
 * off by m_IsLoading until the whole file is read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.Recognition;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using FormViewMode = ixrinia.RuntimeClient.Interfaces.FormViewMode;
using RegionInfo = ixrinia.Utilities.RegionInfo;

namespace ixrinia.IDE
{
    /// <summary>
    /// The application graph (.nlapp): the screens of an application as a tree of nodes, the
    /// moves between them as links, and how often users took them, imported from recordings. The
    /// hidden root node holds the first screens of each session. Nodes and Links list every node
    /// (but the root) and link in the order they were added; the control builds its node and link
    /// controls from their change events.
    /// </summary>
    public class ApplicationGraphViewModel : DetailsViewModel, IApplicationGraphViewModel
    {
        /// <summary>
        /// What the heat of a node is measured by.
        /// </summary>
        public enum HeatTypes
        {
            ByVisits,
            ByTime
        }

        /// <summary>
        /// The root node gets this Id and never enters m_NodesById, so FindNode cannot return it;
        /// Save and Load use the Id to mean the root as a parent or as a link end.
        /// </summary>
        private const string RootId = "";
        private readonly ObservableCollection<GraphNode> m_Nodes = new ObservableCollection<GraphNode>();
        private readonly ObservableCollection<GraphLink> m_Links = new ObservableCollection<GraphLink>();
        /// <summary>
        /// Index used by FindNode, Link and GetUniqueNodeName; AddNode and RemoveNode keep it in
        /// step with m_Nodes.
        /// </summary>
        private readonly Dictionary<string, GraphNode> m_NodesById = new Dictionary<string, GraphNode>();
        private GraphNode m_SelectedNode;
        private HeatTypes m_HeatType = HeatTypes.ByVisits;
        private string m_UserRoot;
        private bool m_IsEditTextMode;
        private bool m_IsIntersectingGroups;
        private bool m_IsEightyTwenty;
        /// <summary>
        /// Set while Load runs so adding each node and link neither marks the graph as changed nor
        /// recomputes heat.
        /// </summary>
        private bool m_IsLoading;

        public ApplicationGraphViewModel(IDetailsPaneViewModel detailsPane, IDeveloperSolution solution, MRUFileList appGraphMRUList, string fileName)
            : base(detailsPane)
        {
            Solution = solution;
            AppGraphMRUList = appGraphMRUList;
            RootNode = new GraphNode(this, RootId);
            Nodes = new ReadOnlyObservableCollection<GraphNode>(m_Nodes);
            Links = new ReadOnlyObservableCollection<GraphLink>(m_Links);
            Groups = new ObservableCollection<UsageGroup>();
            // solution may be null: Settings are then built from null, and CanOpenNode stays
            // false.
            Settings = new ApplicationGraphSettings(solution?.UserSettings);

            ImportRecordingCommand = new DelegateCommand(p => ImportRecording());
            ShowGroupCommand = new DelegateCommand(p => ShowGroup(p as UsageGroup), p => p is UsageGroup);
            IntersectGroupsCommand = new DelegateCommand(p => IsIntersectingGroups = !IsIntersectingGroups);
            // Node commands take the node from their parameter or fall back to SelectedNode
            // (NodeOf); IsNode keeps the hidden root out of rename, reset, delete and reorder.
            OpenNodeCommand = new DelegateCommand(p => OpenNode(NodeOf(p), FormViewMode.DesignerView), p => CanOpenNode(NodeOf(p)));
            RenameNodeCommand = new DelegateCommand(p => IsEditTextMode = true, p => IsNode(NodeOf(p)));
            // Choosing the root clears UserRoot, which shows the whole graph again; any other node
            // limits the view to its tree.
            SetRootNodeCommand = new DelegateCommand(p => UserRoot = NodeOf(p) == RootNode ? null : NodeOf(p)?.Id, p => NodeOf(p) != null);
            ResetUsageCommand = new DelegateCommand(p => ResetUsage(NodeOf(p)), p => IsNode(NodeOf(p)));
            DeleteNodeCommand = new DelegateCommand(p => DeleteNode(NodeOf(p)), p => IsNode(NodeOf(p)));
            DeleteTreeCommand = new DelegateCommand(p => DeleteTree(NodeOf(p)), p => IsNode(NodeOf(p)));
            ReorderUpCommand = new DelegateCommand(p => Reorder(NodeOf(p), -1), p => IsNode(NodeOf(p)));
            ReorderDownCommand = new DelegateCommand(p => Reorder(NodeOf(p), 1), p => IsNode(NodeOf(p)));
            LoadInDesignerCommand = new DelegateCommand(p => OpenNode(NodeOf(p), FormViewMode.DesignerView), p => CanOpenNode(NodeOf(p)));
            LoadInIdentifyCommand = new DelegateCommand(p => OpenNode(NodeOf(p), FormViewMode.IdentifyView), p => CanOpenNode(NodeOf(p)));
            EightyTwentyCommand = new DelegateCommand(p => IsEightyTwenty = !IsEightyTwenty);

            // With no file name, or a file that does not exist, the graph starts empty and unsaved
            // and nothing goes into the recent list.
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                Load(fileName);
                AddToMRUList();
            }
        }

        #region Properties

        public IDeveloperSolution Solution { get; private set; }

        public MRUFileList AppGraphMRUList { get; private set; }

        public ApplicationGraphSettings Settings { get; private set; }

        /// <summary>
        /// The .nlapp file; empty until the graph is saved.
        /// </summary>
        public string FileName { get; private set; }

        public override string Title => string.IsNullOrEmpty(FileName) ? UIStrings.UnsavedAppGraph : Path.GetFileNameWithoutExtension(FileName);

        public override bool CanSaveAs => true;

        public GraphNode RootNode { get; private set; }

        public ReadOnlyObservableCollection<GraphNode> Nodes { get; private set; }

        public ReadOnlyObservableCollection<GraphLink> Links { get; private set; }

        /// <summary>
        /// One group per import; a hidden group's usage is left out of the counts and the heat.
        /// </summary>
        public ObservableCollection<UsageGroup> Groups { get; private set; }

        public GraphNode SelectedNode
        {
            get { return m_SelectedNode; }
            set
            {
                if (value != m_SelectedNode)
                {
                    m_SelectedNode = value;
                    OnPropertyChanged("SelectedNode");
                }
            }
        }

        public HeatTypes HeatType
        {
            get { return m_HeatType; }
            // A new measure recomputes heat, and UpdateHeat also refreshes visibility.
            set
            {
                if (value != m_HeatType)
                {
                    m_HeatType = value;
                    OnPropertyChanged("HeatType");
                    UpdateHeat();
                }
            }
        }

        /// <summary>
        /// The Id of the node whose tree alone is shown; null shows the whole graph.
        /// </summary>
        public string UserRoot
        {
            get { return m_UserRoot; }
            // Narrowing to a tree changes only visibility; heat stays as it was.
            set
            {
                if (value != m_UserRoot)
                {
                    m_UserRoot = value;
                    OnPropertyChanged("UserRoot");
                    UpdateVisibility();
                }
            }
        }

        public bool IsEditTextMode
        {
            get { return m_IsEditTextMode; }
            set
            {
                if (value != m_IsEditTextMode)
                {
                    m_IsEditTextMode = value;
                    OnPropertyChanged("IsEditTextMode");
                }
            }
        }

        /// <summary>
        /// When set, only screens seen in every shown group are shown.
        /// </summary>
        public bool IsIntersectingGroups
        {
            get { return m_IsIntersectingGroups; }
            set
            {
                if (value != m_IsIntersectingGroups)
                {
                    m_IsIntersectingGroups = value;
                    OnPropertyChanged("IsIntersectingGroups");
                    UpdateVisibility();
                }
            }
        }

        /// <summary>
        /// When set, only the busiest screens that together make up 80% of the visits are shown.
        /// </summary>
        public bool IsEightyTwenty
        {
            get { return m_IsEightyTwenty; }
            set
            {
                if (value != m_IsEightyTwenty)
                {
                    m_IsEightyTwenty = value;
                    OnPropertyChanged("IsEightyTwenty");
                    UpdateVisibility();
                }
            }
        }

        #endregion

        #region Commands

        public DelegateCommand ImportRecordingCommand { get; }
        public DelegateCommand ShowGroupCommand { get; }
        public DelegateCommand IntersectGroupsCommand { get; }
        public DelegateCommand OpenNodeCommand { get; }
        public DelegateCommand RenameNodeCommand { get; }
        public DelegateCommand SetRootNodeCommand { get; }
        public DelegateCommand ResetUsageCommand { get; }
        public DelegateCommand DeleteNodeCommand { get; }
        public DelegateCommand DeleteTreeCommand { get; }
        public DelegateCommand ReorderUpCommand { get; }
        public DelegateCommand ReorderDownCommand { get; }
        public DelegateCommand LoadInDesignerCommand { get; }
        public DelegateCommand LoadInIdentifyCommand { get; }
        public DelegateCommand EightyTwentyCommand { get; }

        #endregion

        #region Graph

        public GraphNode FindNode(string id)
        {
            // null, as for an unset UserRoot, gives null rather than reaching the dictionary.
            if (id == null)
                return null;
            GraphNode node;
            return m_NodesById.TryGetValue(id, out node) ? node : null;
        }

        /// <summary>
        /// "Screen 1", "Screen 2", ...: the first name no node has.
        /// </summary>
        public string GetUniqueNodeName()
        {
            // Tries 1, 2, 3 in turn against the node Ids: with Screen 1 and Screen 3 taken, it
            // returns Screen 2.
            for (int i = 1; ; i++)
            {
                string name = "Screen " + i.ToString(CultureInfo.InvariantCulture);
                if (!m_NodesById.ContainsKey(name))
                    return name;
            }
        }

        /// <summary>
        /// Links fromNode to toNode and returns the link. A node not yet in the graph joins it as
        /// the last child of fromNode, and the link is the tree link (linkType). Otherwise an
        /// existing link is reused (a link back along it makes it BothWays), or a new one is typed
        /// by where toNode sits: Ancestor, Sibling or Other.
        /// </summary>
        public GraphLink Link(GraphNode fromNode, GraphNode toNode, LinkTypes linkType)
        {
            // A node new to the graph is placed under fromNode and linked with the given type. The
            // root never takes this path, since it is never indexed.
            if (toNode != RootNode && !m_NodesById.ContainsKey(toNode.Id))
            {
                AddNode(fromNode, toNode);
                return AddLink(new GraphLink(fromNode, toNode, linkType));
            }
            // AddLink puts each link in the Links of both ends, so fromNode.Links holds links in
            // either direction and finds both the same link and the reverse one.
            var link = fromNode.Links.FirstOrDefault(item => item.FromNode == fromNode && item.ToNode == toNode);
            if (link != null)
                return link;
            var reverse = fromNode.Links.FirstOrDefault(item => item.FromNode == toNode && item.ToNode == fromNode);
            if (reverse != null)
            {
                reverse.LinkType = LinkTypes.BothWays;
                return reverse;
            }
            LinkTypes type = LinkTypes.Other;
            // Order matters: a move up to an ancestor wins over the sibling test, and the given
            // type is used only for a move to an existing child. For A with children B and C, C to
            // A is Ancestor and B to C is Sibling.
            if (fromNode.IsDescendantOf(toNode))
                type = LinkTypes.Ancestor;
            else if (fromNode.ParentNode == toNode.ParentNode)
                type = LinkTypes.Sibling;
            else if (toNode.ParentNode == fromNode)
                type = linkType;
            return AddLink(new GraphLink(fromNode, toNode, type));
        }

        public GraphNode FindNodeLeft(GraphNode node)
        {
            // Left is the parent, but never the hidden root, so a top-level node has nothing to
            // its left.
            return node?.ParentNode == null || node.ParentNode == RootNode ? null : node.ParentNode;
        }

        public GraphNode FindNodeRight(GraphNode node)
        {
            // Right is the first shown child; hidden children are skipped.
            return node?.ChildNodes.FirstOrDefault(child => child.IsShown);
        }

        public GraphNode FindNodeAbove(GraphNode node)
        {
            var siblings = node?.ParentNode?.ChildNodes;
            if (siblings == null)
                return null;
            // The nearest shown sibling before the node: for children A, B and C with B hidden,
            // above C is A.
            return siblings.Take(siblings.IndexOf(node)).LastOrDefault(sibling => sibling.IsShown);
        }

        public GraphNode FindNodeBelow(GraphNode node)
        {
            var siblings = node?.ParentNode?.ChildNodes;
            if (siblings == null)
                return null;
            // The nearest shown sibling after the node; null for the last shown one.
            return siblings.Skip(siblings.IndexOf(node) + 1).FirstOrDefault(sibling => sibling.IsShown);
        }

        internal void OnGraphChanged()
        {
            // Structure edits only mark the graph as changed, while usage edits also recompute
            // heat.
            if (!m_IsLoading)
                ChangeState = EnumChanged.HasChanged;
        }

        internal void OnUsageChanged()
        {
            if (m_IsLoading)
                return;
            ChangeState = EnumChanged.HasChanged;
            UpdateHeat();
        }

        private void AddNode(GraphNode parentNode, GraphNode node)
        {
            // Appends the node as last child of its parent; its own children are not visited, so
            // only this node is indexed.
            node.ParentNode = parentNode;
            parentNode.ChildNodes.Add(node);
            m_NodesById[node.Id] = node;
            m_Nodes.Add(node);
            OnGraphChanged();
        }

        private GraphLink AddLink(GraphLink link)
        {
            link.FromNode.Links.Add(link);
            // A link from a node to itself is added to that node's Links once.
            if (link.ToNode != link.FromNode)
                link.ToNode.Links.Add(link);
            m_Links.Add(link);
            OnGraphChanged();
            return link;
        }

        private void RemoveLink(GraphLink link)
        {
            link.FromNode.Links.Remove(link);
            link.ToNode.Links.Remove(link);
            m_Links.Remove(link);
        }

        /// <summary>
        /// Removes the node and its links; its children take its place under its parent.
        /// </summary>
        private void RemoveNode(GraphNode node)
        {
            // Links go first, iterating a copy because RemoveLink edits node.Links. The children
            // then move into the node's place, in order: a parent with A, N, B, where N has x and
            // y, ends with A, x, y, B.
            foreach (var link in node.Links.ToList())
                RemoveLink(link);
            var parent = node.ParentNode;
            int index = parent.ChildNodes.IndexOf(node);
            parent.ChildNodes.RemoveAt(index);
            foreach (var child in node.ChildNodes.ToList())
            {
                child.ParentNode = parent;
                parent.ChildNodes.Insert(index++, child);
            }
            node.ChildNodes.Clear();
            m_NodesById.Remove(node.Id);
            m_Nodes.Remove(node);
            // A removed selection is cleared so commands do not fall back to a node outside the
            // graph; change state and heat are left to the callers.
            if (SelectedNode == node)
                SelectedNode = null;
        }

        private void DeleteNode(GraphNode node)
        {
            RemoveNode(node);
            OnGraphChanged();
            UpdateHeat();
        }

        private void DeleteTree(GraphNode node)
        {
            // Children are deleted first, deepest first, so each node has no children left to lift
            // up when it is removed.
            foreach (var child in node.ChildNodes.ToList())
                DeleteTree(child);
            DeleteNode(node);
        }

        /// <summary>
        /// Moves the node one place up (-1) or down (1) among its siblings.
        /// </summary>
        private void Reorder(GraphNode node, int step)
        {
            var siblings = node.ParentNode.ChildNodes;
            int i = siblings.IndexOf(node);
            int j = i + step;
            // At either end the move is ignored: the first child does not go up, nor the last
            // down.
            if (j < 0 || j >= siblings.Count)
                return;
            var other = siblings[j];
            siblings.Move(i, j);
            // The flat list follows the tree so the control's order matches: the node takes the
            // index the other sibling had.
            m_Nodes.Move(m_Nodes.IndexOf(node), m_Nodes.IndexOf(other));
            OnGraphChanged();
        }

        private void ResetUsage(GraphNode node)
        {
            node.ResetUsage();
            // Only links into the node lose their usage; links out of it keep theirs.
            foreach (var link in node.Links.Where(item => item.ToNode == node))
                link.Usages.Clear();
            OnGraphChanged();
            UpdateHeat();
        }

        private void ShowGroup(UsageGroup group)
        {
            // Toggles the group, then recomputes heat and visibility.
            group.IsShown = !group.IsShown;
            UpdateHeat();
        }

        private GraphNode NodeOf(object parameter) => parameter as GraphNode ?? SelectedNode;

        private bool IsNode(GraphNode node) => node != null && node != RootNode;

        /// <summary>
        /// Heat is the node's visits (or seconds) against the busiest shown node.
        /// </summary>
        private void UpdateHeat()
        {
            // With visits 10, 5 and 0, max is 10 and the heats are 1.0, 0.5 and 0.0. With no
            // nodes, or all at zero, max is 0 and every heat is 0.0 rather than a division by
            // zero.
            Func<GraphNode, int> measure = node => HeatType == HeatTypes.ByTime ? node.Seconds : node.Visits;
            int max = m_Nodes.Select(measure).DefaultIfEmpty(0).Max();
            foreach (var node in m_Nodes)
                node.Heat = max > 0 ? (double)measure(node) / max : 0.0;
            // Visibility rests on the same counts, so it is refreshed here too.
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            var shownGroups = Groups.Where(group => group.IsShown).ToList();
            HashSet<GraphNode> busiest = null;
            // Takes nodes busiest first until 80% of all visits is reached. With visits 50, 30, 15
            // and 5 the total is 100: 50 and 30 are taken, then the sum 80 meets 80 and the loop
            // stops. Nodes with no visits are never taken, so with every count at zero no node is
            // shown.
            if (IsEightyTwenty)
            {
                busiest = new HashSet<GraphNode>();
                int total = m_Nodes.Sum(node => node.Visits);
                int sum = 0;
                foreach (var node in m_Nodes.OrderByDescending(node => node.Visits))
                {
                    if (sum >= total * 0.8 || node.Visits == 0)
                        break;
                    busiest.Add(node);
                    sum += node.Visits;
                }
            }
            var userRoot = FindNode(UserRoot);
            foreach (var node in m_Nodes)
            {
                // A node with no usage passes the group rule. Otherwise, intersecting needs every
                // shown group to have used it (true when no group is shown), and the plain rule
                // needs one shown group, or usage that all has no group.
                bool shown = node.ScreenUsages.Count == 0 || (IsIntersectingGroups
                    ? shownGroups.All(node.IsUsedIn)
                    : shownGroups.Any(node.IsUsedIn) || node.ScreenUsages.All(usage => usage.Group == null));
                // The 80/20 and UserRoot filters only hide nodes; they never show one the group
                // rule hid.
                if (busiest != null && !busiest.Contains(node))
                    shown = false;
                if (userRoot != null && node != userRoot && !node.IsDescendantOf(userRoot))
                    shown = false;
                node.IsShown = shown;
            }
        }

        #endregion

        #region Commands

        private void ImportRecording()
        {
            var dialog = new CommonFileDialog(FileDialogAction.Open)
            {
                Title = UIStrings.MenuImportRecording,
                DefaultExtension = "*.nlrecording",
                MultiSelect = true
            };
            dialog.Filters.Add(new CommonFileDialog.FileFilter("Recordings (*.nlrecording;*.nll;*.log)", "*.nlrecording;*.nll;*.log"));
            dialog.Filters.Add(new CommonFileDialog.FileFilter(@"All Files (*.*)", "*.*"));
            if (!dialog.ShowOpenDialog(Application.Current.MainWindow))
                return;
            // When FileNames is null the single FileName is used; the group is named by the file
            // names without extensions, joined by commas.
            string[] fileNames = dialog.FileNames ?? new[] { dialog.FileName };
            var group = new UsageGroup(string.Join(", ", fileNames.Select(Path.GetFileNameWithoutExtension)));
            Groups.Add(group);
            var importer = new ApplicationGraphImporter(this);
            // On completion the usage refresh is posted to the application's dispatcher, which
            // marks the graph changed and recomputes heat after the import.
            importer.Completed += (sender, e) => Application.Current.Dispatcher.InvokeAsync(() => OnUsageChanged());
            importer.Import(group, fileNames);
        }

        /// <summary>
        /// Opening needs a real node with a captured screen and a solution that can build screens.
        /// </summary>
        private bool CanOpenNode(GraphNode node) => IsNode(node) && node.HostScreenData != null && Solution?.ScreenFactory != null;

        /// <summary>
        /// Opens the node's screen as a form in the designer or in identify.
        /// </summary>
        private void OpenNode(GraphNode node, FormViewMode mode)
        {
            if (!CanOpenNode(node))
                return;
            // The screen is recognised with GenerateFieldNames and shown in a new details view in
            // the requested mode.
            Screen screen = Solution.ScreenFactory.CreateScreen(node.HostScreenData, RecognitionFlags.GenerateFieldNames);
            var details = new FormDetailsViewModel(DetailsPane, Solution, screen)
            {
                ViewMode = mode
            };
            DetailsPane.Add(details);
        }

        #endregion

        #region Save and load

        protected override void InternalSave()
        {
            // A graph never saved has no file name, so saving goes through the dialog;
            // base.InternalSave runs only after a write to the known file.
            if (string.IsNullOrEmpty(FileName))
            {
                SaveAs();
                return;
            }
            Save(FileName);
            base.InternalSave();
        }

        public override void SaveAs()
        {
            var dialog = new CommonFileDialog(FileDialogAction.Save)
            {
                Title = UIStrings.MenuOpenAppGraph,
                DefaultExtension = "*.nlapp",
                FileName = string.IsNullOrEmpty(FileName) ? "" : FileName
            };
            dialog.Filters.Add(new CommonFileDialog.FileFilter(@"Application Graphs", "*.nlapp"));
            // Cancelling leaves the file name and change state as they were.
            if (!dialog.ShowSaveAsDialog(Application.Current.MainWindow))
                return;
            Save(dialog.FileName);
            base.SaveAs();
        }

        /// <summary>
        /// Writes the graph as XML: the groups, the nodes parent first (each with its screen, its
        /// usage and its field usage), then the links.
        /// </summary>
        public void Save(string fileName)
        {
            var groups = new XElement("Groups", Groups.Select(group =>
                new XElement("Group", new XAttribute("name", group.Name), new XAttribute("shown", group.IsShown))));
            var nodes = new List<XElement>();
            // Nodes are written depth first, each before its children; Load relies on this to find
            // each parent already added. The root itself is not written.
            foreach (var child in RootNode.ChildNodes)
                WriteNode(child, nodes);
            var links = m_Links.Select(link => new XElement("Link",
                new XAttribute("from", link.FromNode.Id),
                new XAttribute("to", link.ToNode.Id),
                new XAttribute("type", link.LinkType),
                link.AidKeys.Select(key => new XElement("AidKey", key)),
                link.Usages.Select(usage => new XElement("LinkUsage", GroupAttribute(usage.Group), new XAttribute("count", usage.UsageCount)))));
            var root = new XElement("ApplicationGraph", new XAttribute("version", 1), groups, nodes, links);
            // The root attribute is written only while the view is narrowed to a tree.
            if (!string.IsNullOrEmpty(UserRoot))
                root.Add(new XAttribute("root", UserRoot));
            new XDocument(root).Save(fileName);
            // After the write the graph takes the new name, the title refreshes, and the file
            // becomes the last loaded one and goes into the recent list.
            FileName = fileName;
            OnPropertyChanged("Title");
            Settings.LastLoadedFile = fileName;
            Settings.Save();
            AddToMRUList();
        }

        private void WriteNode(GraphNode node, List<XElement> nodes)
        {
            var element = new XElement("Node",
                new XAttribute("id", node.Id),
                new XAttribute("text", node.Text),
                new XAttribute("parent", node.ParentNode?.Id ?? RootId));
            if (node.HostScreenData != null)
                element.Add(WriteScreen(node.HostScreenData));
            foreach (var usage in node.ScreenUsages)
                element.Add(new XElement("ScreenUsage", GroupAttribute(usage.Group), new XAttribute("visits", usage.Visits), new XAttribute("seconds", usage.Seconds)));
            foreach (var usage in node.FieldUsages)
                element.Add(new XElement("FieldUsage",
                    new XAttribute("row", usage.Row), new XAttribute("column", usage.Column),
                    new XAttribute("name", usage.Name ?? ""), new XAttribute("id", usage.ID), new XAttribute("count", usage.UsageCount)));
            nodes.Add(element);
            foreach (var child in node.ChildNodes)
                WriteNode(child, nodes);
        }

        /// <summary>
        /// The screen in the form of a recording's "received" element: eight hex digits a cell.
        /// </summary>
        private static XElement WriteScreen(HostScreenData data)
        {
            // Eight hex digits for each cell: a cell of 0x1F is written as 0000001F, so a 24 by 80
            // screen gives 1920 cells and 15360 characters.
            var hex = new StringBuilder(data.PS.Length * 8);
            foreach (uint cell in data.PS.Attributes)
                hex.Append(cell.ToString("X8", CultureInfo.InvariantCulture));
            return new XElement("Screen",
                new XAttribute("rows", data.PS.Rows),
                new XAttribute("columns", data.PS.Columns),
                new XAttribute("ccsid", data.RegionInfo.HostCodePage),
                new XAttribute("cursor", data.Cursor),
                new XAttribute("homeCursor", data.HomeCursor),
                hex.ToString());
        }

        private static HostScreenData ReadScreen(XElement element)
        {
            int rows = (int)element.Attribute("rows");
            int columns = (int)element.Attribute("columns");
            var regionInfo = new RegionInfo();
            // The code page is stored as a plain number and narrowed back to short here.
            regionInfo.HostCodePage = (short)(int)element.Attribute("ccsid");
            string hex = element.Value;
            // The text is read back in 8-character chunks, rows times columns of them; a shorter
            // text makes Substring throw, and a non-hex chunk makes Parse throw.
            uint[] cells = new uint[rows * columns];
            for (int i = 0; i < cells.Length; i++)
                cells[i] = uint.Parse(hex.Substring(i * 8, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new HostScreenData(new PresentationSpace(columns, rows, cells), regionInfo, -1, (int)element.Attribute("cursor"), (int)element.Attribute("homeCursor"));
        }

        /// <summary>
        /// A usage with no group still gets a group attribute.
        /// </summary>
        private XAttribute GroupAttribute(UsageGroup group) => new XAttribute("group", group == null ? "" : group.Name);

        private UsageGroup FindGroup(XElement element)
        {
            // Groups are matched by name, so the first group of that name wins; no match gives
            // null, as for a usage without a group.
            string name = (string)element.Attribute("group");
            return Groups.FirstOrDefault(group => group.Name == name);
        }

        public void Load(string fileName)
        {
            // AddNode and AddLink do not mark the graph changed while this is set; finally clears
            // it even when the file fails to load, so later edits are tracked.
            m_IsLoading = true;
            try
            {
                var root = XDocument.Load(fileName).Root;
                foreach (var element in root.Elements("Groups").Elements("Group"))
                    Groups.Add(new UsageGroup((string)element.Attribute("name")) { IsShown = (bool?)element.Attribute("shown") ?? true });
                foreach (var element in root.Elements("Node"))
                {
                    var node = new GraphNode(this, (string)element.Attribute("id"));
                    node.Text = (string)element.Attribute("text");
                    var screen = element.Element("Screen");
                    if (screen != null)
                        node.HostScreenData = ReadScreen(screen);
                    foreach (var usage in element.Elements("ScreenUsage"))
                        node.AddScreenUsage(new ScreenUsage(FindGroup(usage), (int)usage.Attribute("visits"), (int)usage.Attribute("seconds")));
                    foreach (var usage in element.Elements("FieldUsage"))
                        node.AddFieldUsage(new FieldUsage
                        {
                            Row = (int)usage.Attribute("row"),
                            Column = (int)usage.Attribute("column"),
                            Name = (string)usage.Attribute("name"),
                            ID = (int)usage.Attribute("id"),
                            UsageCount = (int)usage.Attribute("count")
                        });
                    // The parent is looked up among the nodes read so far; a parent that is
                    // missing or comes later puts the node under the root.
                    AddNode(FindNode((string)element.Attribute("parent")) ?? RootNode, node);
                }
                foreach (var element in root.Elements("Link"))
                {
                    // A link whose from Id is the root Id starts at RootNode; a link with an end
                    // not in the index is dropped.
                    var from = (string)element.Attribute("from") == RootId ? RootNode : FindNode((string)element.Attribute("from"));
                    var to = FindNode((string)element.Attribute("to"));
                    if (from == null || to == null)
                        continue;
                    LinkTypes type;
                    // An unparsed type leaves the enum's default value.
                    Enum.TryParse((string)element.Attribute("type"), out type);
                    var link = AddLink(new GraphLink(from, to, type));
                    foreach (var key in element.Elements("AidKey"))
                        link.AddAidKey(key.Value);
                    foreach (var usage in element.Elements("LinkUsage"))
                        link.AddUsage(new LinkUsage(FindGroup(usage), (int)usage.Attribute("count")));
                }
                // Set through the field so no change event or visibility update runs mid-load;
                // UpdateHeat below refreshes heat and visibility once for the whole file.
                m_UserRoot = (string)root.Attribute("root");
                FileName = fileName;
            }
            finally
            {
                m_IsLoading = false;
            }
            UpdateHeat();
            // Only the in-memory setting is updated here; Save is what persists it.
            Settings.LastLoadedFile = fileName;
        }

        private void AddToMRUList()
        {
            // Skipped when there is no list or the graph has no file name yet.
            if (AppGraphMRUList == null || string.IsNullOrEmpty(FileName))
                return;
            AppGraphMRUList.Add(FileName, false);
            AppGraphMRUList.Save();
        }

        #endregion
    }
}
