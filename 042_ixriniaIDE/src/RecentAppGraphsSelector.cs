/*
 * Shows recently used application graph files as a selector list and opens the one chosen. Items
 * and SelectedItem are read from the MRUFileList. CreateDetailsViewModel turns an entry or a plain
 * path string into an ApplicationGraphViewModel that also receives the solution and the MRU list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Communications;
using ixrinia.IDE.Helpers;

using ixrinia.Configuration;

using Microsoft.Win32.SafeHandles;
using ixrinia.Controls;
using System.Collections.Generic;
using ixrinia.Fields.Interfaces;
using lookProperty = ixrinia.Objects.Property;
using ixrinia.Utilities.Fonts;
using ixrinia.Database;
using System.ComponentModel;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Communications;
using ixrinia.Configuration;

namespace ixrinia.IDE
{
    public class RecentAppGraphsSelector : SelectorBase
    {
        MRUFileList AppGraphMRUList
        {
            get;
        }

        IDeveloperSolution Solution
        {
            get;
        }

        public RecentAppGraphsSelector(IDeveloperSolution solution, MRUFileList appGraphMRUFileList, IDetailsPaneViewModel detailsPane) : base(detailsPane)
        {
            Solution = solution;
            AppGraphMRUList = appGraphMRUFileList;
        }

        public override string Name => "Recent";

        public override string Description => "Recent application graphs.";

        public override string Icon => "/ixrinia.IDE.Resources;Component/Graphics/SelectorBar/AppGraph.ico";

        public override ICollection Items => AppGraphMRUList.Files;

        /// <summary>
        /// The first file in the MRU list, or null when the list is empty.
        /// </summary>
        public object SelectedItem => AppGraphMRUList.Files.FirstOrDefault();

        public override Visibility NewVisibility => Visibility.Visible;

        public override object NewItem()
        {
            return null;
        }

        public override DetailsViewModel CreateDetailsViewModel(object item)
        {
            string fullAppGraphPath = string.Empty;
            // Accepts an MRU entry or a raw path string. A null item gives a null path, and any
            // other type makes the string cast throw.
            MRUFileList.MRUEntry mruEntry = item as MRUFileList.MRUEntry;
            if (mruEntry != null)
            {
                fullAppGraphPath = mruEntry.FullPath;
            }
            else
            {
                fullAppGraphPath = (string)item;
            }
            ApplicationGraphViewModel res = new ApplicationGraphViewModel(DetailsPane, Solution, AppGraphMRUList, fullAppGraphPath);
            // Raised after the details view model is built, so bindings read SelectedItem again
            // after the MRU list may have changed.
            OnPropertyChanged("SelectedItem");
            return res;
        }
    }
}
