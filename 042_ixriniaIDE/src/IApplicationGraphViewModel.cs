/*
 * Exposes the application graph to a view: a read-only observable collection of GraphNode items, a
 * selected node, and DelegateCommand properties a view can bind to. The commands act on nodes,
 * groups, recordings and the root node. Callers can only observe the collection, so any change to
 * Nodes has to come from the implementer.
 */
using System.Collections.ObjectModel;
using System.Windows;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Objects;
using ixrinia.OpenAccess;
using ixrinia.Resources;
using ixrinia.Recognition;

namespace ixrinia.IDE {
    public interface IApplicationGraphViewModel {
        ReadOnlyObservableCollection<GraphNode> Nodes { get; }

        /// <summary>
        /// Settable, so a bound view can push its selection back into the view model.
        /// </summary>
        GraphNode SelectedNode { get; set; }

        DelegateCommand ImportRecordingCommand { get; }

        DelegateCommand ShowGroupCommand { get; }

        DelegateCommand IntersectGroupsCommand { get; }

        DelegateCommand OpenNodeCommand { get; }

        DelegateCommand RenameNodeCommand { get; }

        DelegateCommand SetRootNodeCommand { get; }

        DelegateCommand ResetUsageCommand { get; }

        DelegateCommand DeleteNodeCommand { get; }

        DelegateCommand DeleteTreeCommand { get; }

        DelegateCommand ReorderUpCommand { get; }

        DelegateCommand ReorderDownCommand { get; }

        DelegateCommand LoadInDesignerCommand { get; }

        DelegateCommand LoadInIdentifyCommand { get; }

        DelegateCommand EightyTwentyCommand { get; }

    }
}
