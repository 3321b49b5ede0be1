using System;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// View model of a single item within a <see cref="ListViewViewModel"/>.
    /// </summary>
    [DebuggerDisplay("ListViewItemViewModel({Text})")]
    public class ListViewItemViewModel : ObservableObject
    {
        private readonly ListViewViewModel m_Owner;

        private readonly IListViewItem m_Item;

        private bool m_EditMode;

        private readonly PropertyObserver<IListViewItem> m_ListItemPropertyObserver;

        /// <summary>
        /// Gets the model.
        /// </summary>
        public IListViewItem Model => m_Item;

        /// <summary>
        /// Gets the <see cref="ListViewSubItemViewModel"/> at the specified index.
        /// </summary>
        /// <value></value>
        public IListViewSubItem this[int index] => m_Item[index];

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemViewModel"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="listViewItem">The list view item.</param>
        public ListViewItemViewModel(ListViewViewModel owner, IListViewItem listViewItem)
        {
            m_Owner = owner;
            m_Item = listViewItem;
            m_EditMode = false;

            // The observer maps each model property change to the matching view property so the
            // row refreshes without being rebuilt.
            m_ListItemPropertyObserver = new PropertyObserver<IListViewItem>(listViewItem);

            m_ListItemPropertyObserver.RegisterHandler(
                item => item.Text, item => OnPropertyChanged(nameof(Text)));

            // Either icon index can change the image chosen, so both raise the same two
            // notifications.
            void OnIconOrSmallIconChanged(IListViewItem item)
            {
                OnPropertyChanged(nameof(Icon));
                OnPropertyChanged(nameof(IconVisibility));
            }

            m_ListItemPropertyObserver.RegisterHandler(item => item.Icon, OnIconOrSmallIconChanged);
            m_ListItemPropertyObserver.RegisterHandler(item => item.SmallIcon, OnIconOrSmallIconChanged);

            m_ListItemPropertyObserver.RegisterHandler(
                item => item.BackColor, item => OnPropertyChanged(nameof(BackColor)));
            m_ListItemPropertyObserver.RegisterHandler(
                item => item.ForeColor, item => OnPropertyChanged(nameof(ForeColor)));
            m_ListItemPropertyObserver.RegisterHandler(
                item => item.Checked, item => OnPropertyChanged(nameof(Checked)));
            m_ListItemPropertyObserver.RegisterHandler(
                item => item.Selected, item => OnPropertyChanged(nameof(Selected)));
        }

        /// <summary>
        /// Gets the background color.
        /// </summary>
        /// <value>The back color.</value>
        public Brush BackColor => m_Item.BackColor?.ToSolidColorBrush() ?? Brushes.Transparent;

        /// <summary>
        /// Gets or sets a value indicating whether this instance of a <see cref="ListViewItemViewModel"/> is Checked.
        /// </summary>
        /// <value><c>true</c> if checked; otherwise, <c>false</c>.</value>
        public bool Checked
        {
            get { return m_Item.Checked; }
            set
            {
                // OnItemCheck runs only on a real change, with this item as its parameter, after
                // the model already holds the new state.
                if (value != m_Item.Checked)
                {
                    m_Item.Checked = value;
                    Owner.OnItemCheck.Execute(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the edit mode.
        /// </summary>
        /// <value>The edit mode.</value>
        public bool EditMode
        {
            get { return m_EditMode; }
            set
            {
                if (value != m_EditMode)
                {
                    m_EditMode = value;
                    OnPropertyChanged(nameof(EditMode));
                    OnPropertyChanged(nameof(EditModeVisibility));
                }
            }
        }

        /// <summary>
        /// Gets the edit mode visibility.
        /// </summary>
        /// <value>The edit mode visibility.</value>
        public Visibility EditModeVisibility => !EditMode ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Gets the foreground color.
        /// </summary>
        /// <value>The fore color.</value>
        public Brush ForeColor => m_Item.ForeColor?.ToSolidColorBrush();

        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public object Icon
        {
            get
            {
                if (IconImageList != null)
                {
                    var index = m_Item.Icon;
                    // Outside LargeIcon view the small-icon index is used, but only when a small
                    // image list exists; otherwise the large index is kept.
                    if (m_Owner.Field.View != ListViewView.LargeIcon && m_Owner.SmallIcons != null)
                    {
                        index = m_Item.SmallIcon;
                    }

                    var icons = IconImageList.ImageList;
                    // An index out of range, or an empty entry, falls back to the blank image
                    // instead of failing.
                    if (index >= 0 && index < icons.Count)
                    {
                        var iconName = icons[index];
                        if (!string.IsNullOrEmpty(iconName))
                        {
                            // Image names are stored relative to the data path and returned as
                            // absolute paths.
                            return DataPathResolver.RelativeToAbsolute(iconName);
                        }
                    }
                }

                return ResourceHelper.LoadImage("lookBlankImage", "lookUnknownImage");
            }
        }

        /// <summary>
        /// Gets the Width of the icon.
        /// </summary>
        /// <value>The width of the icon.</value>
        public double IconWidth
        {
            get
            {
                // With no image list, LargeIcon view defaults to 32 and other views to 0. Outside
                // LargeIcon the size is capped at 16, so a 48 px list shows at 16.
                double width = m_Owner.Field.View == ListViewView.LargeIcon ? 32 : 0;
                var imageList = IconImageList;
                if (imageList != null)
                {
                    width = imageList.ImageWidth;
                }

                if (m_Owner.Field.View != ListViewView.LargeIcon)
                {
                    width = Math.Min(16, width);
                }

                return width;
            }
        }

        /// <summary>
        /// Gets the Height of the icon.
        /// </summary>
        /// <value>The height of the icon.</value>
        public double IconHeight
        {
            get
            {
                double height = m_Owner.Field.View == ListViewView.LargeIcon ? 32 : 0;
                var imageList = IconImageList;
                if (imageList != null)
                {
                    height = imageList.ImageHeight;
                }

                if (m_Owner.Field.View != ListViewView.LargeIcon)
                {
                    height = Math.Min(16, height);
                }

                return height;
            }
        }

        /// <summary>
        /// Gets the icon image list.
        /// </summary>
        /// <value>The icon image list.</value>
        public IImageListField IconImageList
        {
            get
            {
                var icons = m_Owner.SmallIcons;
                // LargeIcon view prefers the large list; other views prefer the small list. Each
                // falls back to whichever one exists.
                if (icons == null || m_Owner.Field.View == ListViewView.LargeIcon)
                {
                    if (m_Owner.Icons != null)
                    {
                        icons = m_Owner.Icons;
                    }
                }

                return icons;
            }
        }

        /// <summary>
        /// Gets the icon visibility.
        /// </summary>
        /// <value>The icon visibility.</value>
        public Visibility IconVisibility => Icon == null ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Gets a brush for the border of check boxes.
        /// </summary>
        /// <value>The checkbox border.</value>
        public Brush MaterialBorderBrush
        {
            // These Material properties only forward to the owner, so a theme change has to be
            // raised on each item separately to refresh.
            get { return Owner.MaterialBorderBrush; }
        }

        /// <summary>
        /// Gets a brush for Checked state.
        /// </summary>
        /// <value>The primary brush.</value>
        public Brush MaterialPrimaryBrush
        {
            get { return Owner.MaterialPrimaryBrush; }
        }

        /// <summary>
        /// Gets the material on brush.
        /// </summary>
        /// <value>The material on brush.</value>
        public Brush MaterialOnDisabledBrush
        {
            get { return Owner.MaterialOnDisabledBrush; }
        }

        /// <summary>
        /// Gets the material hover brush.
        /// </summary>
        /// <value>The material hover brush.</value>
        public Brush MaterialHoverBrush
        {
            get { return Owner.MaterialHoverBrush; }
        }

        /// <summary>
        /// Gets the material focused brush.
        /// </summary>
        /// <value>The material focused brush.</value>
        public Brush MaterialFocusedBrush
        {
            get { return Owner.MaterialFocusedBrush; }
        }

        /// <summary>
        /// Gets the the material brush to use when selected.
        /// </summary>
        /// <value>The material selected brush.</value>
        public Brush MaterialSelectedBrush
        {
            get { return Owner.MaterialSelectedBrush; }
        }

        /// <summary>
        /// Gets the size of the material check box.
        /// </summary>
        /// <value>The size of the material check box.</value>
        public double MaterialCheckBoxSize
        {
            get { return Owner.MaterialCheckBoxSize; }
        }

        /// <summary>
        /// Gets the item text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get { return m_Item.Text; }
            set
            {
                // Editing the text of a sorted list does not move the item until the view
                // refreshes or the list is rebuilt.
                if (value != m_Item.Text)
                {
                    m_Item.Text = value;
                    OnPropertyChanged(nameof(Text));
                }
            }
        }

        /// <summary>
        /// Gets the owner.
        /// </summary>
        /// <value>The owner.</value>
        public ListViewViewModel Owner => m_Owner;

        /// <summary>
        /// Gets or sets a value indicating whether this instance of a <see cref="ListViewItemViewModel" /> is selected.
        /// </summary>
        /// <value><c>true</c> if selected; otherwise, <c>false</c>.</value>
        public bool Selected
        {
            get { return m_Item.Selected; }
            set
            {
                if (value != m_Item.Selected)
                {
                    m_Item.Selected = value;
                    OnPropertyChanged(nameof(Selected));
                }
            }
        }
    }
}
