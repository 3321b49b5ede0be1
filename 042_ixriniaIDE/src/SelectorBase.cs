using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
    /// <summary>
    /// One group of the selector bar (host forms, macros, recent items...): its caption and icon,
    /// the items it lists, how a new item is made and which details view opens an item.
    /// </summary>
    public abstract class SelectorBase : ObservableObject
    {
        private CollectionViewSource m_ViewSource;

        protected SelectorBase(IDetailsPaneViewModel detailsPane)
        {
            DetailsPane = detailsPane;
        }

        public IDetailsPaneViewModel DetailsPane { get; }

        public abstract string Name { get; }

        public abstract string Description { get; }

        public abstract string Icon { get; }

        /// <summary>
        /// Whether the selector offers a New button.
        /// </summary>
        public virtual Visibility NewVisibility => Visibility.Visible;

        public abstract ICollection Items { get; }

        /// <summary>
        /// The items as the selector bar shows them (sorted where a selector asks for it).
        /// </summary>
        public ICollectionView View => (m_ViewSource ?? (m_ViewSource = CreateCollectionViewSource(Items))).View;

        /// <summary>
        /// Makes a new item; selectors without a New button make none.
        /// </summary>
        public virtual object NewItem()
        {
            return null;
        }

        public abstract DetailsViewModel CreateDetailsViewModel(object item);

        /// <summary>
        /// The object a details view is built on for a listed item.
        /// </summary>
        public virtual object GetDataContext(object item)
        {
            return item;
        }

        /// <summary>
        /// Opens the view listing all items of this selector; selectors without one do nothing.
        /// </summary>
        public virtual void ShowDetailsView()
        {
        }

        protected virtual CollectionViewSource CreateCollectionViewSource(ICollection sourceCollection)
        {
            return new CollectionViewSource { Source = sourceCollection };
        }
    }
}
