using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ixrinia.Communications;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
    /// <summary>
    /// One screen of the application graph. Nodes form a tree: a node hangs under the screen it
    /// was first reached from (or under the hidden root). Links holds every link that starts or
    /// ends here, tree or not. Usage is counted per usage group, so hiding a group takes its
    /// visits out of Visits, Seconds and the heat.
    /// </summary>
    public class GraphNode : ViewModelBase
    {
        private string m_Text;
        private double m_Heat;
        private bool m_IsShown = true;

        public GraphNode(ApplicationGraphViewModel graph, string id)
        {
            Graph = graph;
            Id = id;
            ChildNodes = new ObservableCollection<GraphNode>();
            Links = new ObservableCollection<GraphLink>();
            ScreenUsages = new List<ScreenUsage>();
            FieldUsages = new ObservableCollection<FieldUsage>();
        }

        public ApplicationGraphViewModel Graph { get; private set; }

        /// <summary>
        /// The node key: the screen ID name or the matched ID strings of the screen.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Shown in the graph; the Id until a title or a name is given. An empty name is ignored,
        /// so a cancelled rename keeps the old text.
        /// </summary>
        public string Text
        {
            get { return string.IsNullOrEmpty(m_Text) ? Id : m_Text; }
            set
            {
                if (string.IsNullOrWhiteSpace(value) || value == m_Text)
                    return;
                m_Text = value;
                OnPropertyChanged("Text");
                Graph?.OnGraphChanged();
            }
        }

        public GraphNode ParentNode { get; internal set; }

        public ObservableCollection<GraphNode> ChildNodes { get; private set; }

        public ObservableCollection<GraphLink> Links { get; private set; }

        /// <summary>
        /// The last screen received for this node; null for the root and for nodes whose screen
        /// was not kept.
        /// </summary>
        public HostScreenData HostScreenData { get; set; }

        public List<ScreenUsage> ScreenUsages { get; private set; }

        public ObservableCollection<FieldUsage> FieldUsages { get; private set; }

        public int Visits => ScreenUsages.Where(IsCounted).Sum(usage => usage.Visits);

        public int Seconds => ScreenUsages.Where(IsCounted).Sum(usage => usage.Seconds);

        /// <summary>
        /// 0 to 1: this node's visits (or time) against the busiest node of the graph.
        /// </summary>
        public double Heat
        {
            get { return m_Heat; }
            internal set
            {
                if (value != m_Heat)
                {
                    m_Heat = value;
                    OnPropertyChanged("Heat");
                }
            }
        }

        /// <summary>
        /// False when the shown groups, the 80/20 view or the chosen root leave this node out.
        /// </summary>
        public bool IsShown
        {
            get { return m_IsShown; }
            internal set
            {
                if (value != m_IsShown)
                {
                    m_IsShown = value;
                    OnPropertyChanged("IsShown");
                }
            }
        }

        /// <summary>
        /// True when any of the given groups has seen this screen.
        /// </summary>
        public bool IsUsedIn(UsageGroup group) => ScreenUsages.Any(usage => usage.Group == group && usage.Visits > 0);

        public bool IsDescendantOf(GraphNode node)
        {
            for (var parent = ParentNode; parent != null; parent = parent.ParentNode)
            {
                if (parent == node)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds to the usage of the same field, or lists the field.
        /// </summary>
        public void AddFieldUsage(FieldUsage usage)
        {
            var existing = FieldUsages.FirstOrDefault(item => item.IsSameField(usage));
            if (existing != null)
                existing.UsageCount += usage.UsageCount;
            else
                FieldUsages.Add(usage);
            Graph?.OnGraphChanged();
        }

        /// <summary>
        /// Adds the visits and seconds to this node's usage in the usage's group.
        /// </summary>
        public void AddScreenUsage(ScreenUsage usage)
        {
            var existing = ScreenUsages.FirstOrDefault(item => item.Group == usage.Group);
            if (existing != null)
            {
                existing.Visits += usage.Visits;
                existing.Seconds += usage.Seconds;
            }
            else
            {
                ScreenUsages.Add(usage);
            }
            OnPropertyChanged("Visits");
            OnPropertyChanged("Seconds");
            Graph?.OnUsageChanged();
        }

        public void ResetUsage()
        {
            ScreenUsages.Clear();
            FieldUsages.Clear();
            OnPropertyChanged("Visits");
            OnPropertyChanged("Seconds");
        }

        private static bool IsCounted(ScreenUsage usage) => usage.Group == null || usage.Group.IsShown;

        public override string ToString() => Text;
    }
}
