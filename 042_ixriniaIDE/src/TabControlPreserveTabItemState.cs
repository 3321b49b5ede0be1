/*
 * Keeps one ContentPresenter per visited tab in the template's items-holder panel, each tagged
 * with its item, and shows only the one whose Tag is the selected item. Switching tabs therefore
 * hides content instead of rebuilding it. UpdateSelectedItem does all of this work and runs at
 * four points: after the template is applied, on each selection change, on each items change, and
 * once the generator has made containers. A presenter is only created the first time its tab is
 * selected. Items reported as old in a collection change lose their presenter, and a Reset drops
 * every presenter.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ixrinia.IDE
{
    /// <summary>
    /// A tab control that keeps the content of every open tab alive instead of rebuilding it on
    /// each switch: its template holds a panel named PART_ItemsHolder, in which each tab gets its
    /// own ContentPresenter and only the selected one is visible. Without that part it works as a
    /// plain TabControl.
    /// </summary>
    [TemplatePart(Name = "PART_ItemsHolder", Type = typeof(Panel))]
    public class TabControlPreserveTabItemState : System.Windows.Controls.TabControl
    {
        /// <summary>
        /// Stays null when the template has no such part; each method checks it first and then
        /// leaves presenters alone.
        /// </summary>
        private Panel m_ItemsHolder;

        /// <summary>
        /// The tab item the control generates for its items.
        /// </summary>
        public class TabItem : System.Windows.Controls.TabItem
        {
        }

        public TabControlPreserveTabItemState()
        {
            // Before generation ends, ContainerFromItem gives null for a bound data item, so the
            // selected tab's presenter can only be built once containers exist.
            ItemContainerGenerator.StatusChanged += OnGeneratorStatusChanged;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_ItemsHolder = GetTemplateChild("PART_ItemsHolder") as Panel;
            UpdateSelectedItem();
        }

        /// <summary>
        /// Inside this class TabItem means the nested type, so only those items serve as their own
        /// containers; a plain WPF TabItem placed in Items gets wrapped in a new container.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TabItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TabItem();
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (m_ItemsHolder == null)
            {
                return;
            }

            // After a Reset the content of each tab is rebuilt the next time that tab is selected.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                m_ItemsHolder.Children.Clear();
            }
            else if (e.OldItems != null)
            {
                // A Move also lists the item as old, so its presenter is dropped; if the item is
                // selected, UpdateSelectedItem builds a new presenter right away.
                foreach (var item in e.OldItems)
                {
                    var presenter = FindPresenter(item);
                    if (presenter != null)
                    {
                        m_ItemsHolder.Children.Remove(presenter);
                    }
                }
            }
            UpdateSelectedItem();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            UpdateSelectedItem();
        }

        private void OnGeneratorStatusChanged(object sender, System.EventArgs e)
        {
            if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                UpdateSelectedItem();
            }
        }

        private void UpdateSelectedItem()
        {
            if (m_ItemsHolder == null)
            {
                return;
            }

            var selected = SelectedItem == null ? null : (SelectedItem as System.Windows.Controls.TabItem ?? ItemContainerGenerator.ContainerFromItem(SelectedItem) as System.Windows.Controls.TabItem);
            // Presenters are keyed by the item, not by its container, and Tags are compared by
            // reference; two equal but distinct items therefore get separate presenters.
            if (selected != null && FindPresenter(SelectedItem) == null)
            {
                // Content and format are copied as values, not bound, so a later change to the
                // tab's Content does not reach this presenter; the templates fall back to the
                // control's own when the tab sets none.
                m_ItemsHolder.Children.Add(new ContentPresenter
                {
                    Content = selected.Content,
                    ContentTemplate = selected.ContentTemplate ?? ContentTemplate,
                    ContentTemplateSelector = selected.ContentTemplateSelector ?? ContentTemplateSelector,
                    ContentStringFormat = selected.ContentStringFormat,
                    Tag = SelectedItem
                });
            }

            foreach (ContentPresenter presenter in m_ItemsHolder.Children.OfType<ContentPresenter>())
            {
                // With nothing selected every presenter is collapsed, since a presenter is only
                // created for a non-null item, so no Tag is null.
                presenter.Visibility = ReferenceEquals(presenter.Tag, SelectedItem) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private ContentPresenter FindPresenter(object item)
        {
            return m_ItemsHolder?.Children.OfType<ContentPresenter>().FirstOrDefault(presenter => ReferenceEquals(presenter.Tag, item));
        }
    }
}
