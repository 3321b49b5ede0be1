using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
    /// <summary>
    /// A move from one screen of the application graph to another, with the aid keys that made
    /// it and how often it was taken in each usage group.
    /// </summary>
    public class GraphLink : ViewModelBase
    {
        private LinkTypes m_LinkType;

        public GraphLink(GraphNode fromNode, GraphNode toNode, LinkTypes linkType)
        {
            FromNode = fromNode;
            ToNode = toNode;
            m_LinkType = linkType;
            AidKeys = new ObservableCollection<string>();
            Usages = new List<LinkUsage>();
        }

        public GraphNode FromNode { get; private set; }

        public GraphNode ToNode { get; private set; }

        public LinkTypes LinkType
        {
            get { return m_LinkType; }
            set
            {
                if (value != m_LinkType)
                {
                    m_LinkType = value;
                    OnPropertyChanged("LinkType");
                }
            }
        }

        public ObservableCollection<string> AidKeys { get; private set; }

        public List<LinkUsage> Usages { get; private set; }

        public int UsageCount => Usages.Where(usage => usage.Group == null || usage.Group.IsShown).Sum(usage => usage.UsageCount);

        /// <summary>
        /// Lists the aid key once; an empty key (no key sent yet) is not listed.
        /// </summary>
        public void AddAidKey(string aidKey)
        {
            if (!string.IsNullOrEmpty(aidKey) && !AidKeys.Contains(aidKey))
                AidKeys.Add(aidKey);
        }

        public void AddUsage(LinkUsage usage)
        {
            var existing = Usages.FirstOrDefault(item => item.Group == usage.Group);
            if (existing != null)
                existing.UsageCount += usage.UsageCount;
            else
                Usages.Add(usage);
            OnPropertyChanged("UsageCount");
        }

        public override string ToString() => FromNode + " -> " + ToNode;
    }
}
