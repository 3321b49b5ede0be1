/*
 * Builds the designer's menu view models on first access and caches each one in a backing field,
 * so later reads return the same objects. The format menu and the default context menu are
 * assembled partly from shared submenu properties such as AlignSubMenu, OrderSubMenu and
 * SnapToSubMenu. The device submenu is built from m_DeviceList and is also placed inside the
 * format menu. Reading FormatMenu for the first time therefore also builds the device submenu. The
 * context menu starts with a default list, and callers can replace it through a change-notifying
 * setter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;


namespace ixrinia.Designer
{
    public partial class DesignerViewModel : ViewModelBase, IDesignerViewModel
    {
        #region Foundation

        /// <summary>
        /// Checkable size items for the form. Each entry in m_DeviceList becomes its own item, and
        /// all items share the CanChangeFormSize predicate.
        /// </summary>
        public MenuItemViewModel DeviceSubMenu
        {
            get
            {
                // The list is built once, so devices added to m_DeviceList after the first read
                // never appear in this submenu.
                if (m_DevicesSubMenu != null)
                {
                    return m_DevicesSubMenu;
                }
                m_DevicesSubMenu = new MenuItemViewModel
                {
                    Text = Resources.UIStrings.MenuDevice,
                    IconSource = "{lookDeviceImage}",
                    Children = new System.Collections.ObjectModel.ObservableCollection<IMenuItemViewModel>
                    {
                        new HeaderViewModel
                        {
                            Text = Resources.UIStrings.MenuAllClients
                        },
                        new MenuItemViewModel
                        {
                            Name = "miDefaultSize",
                            Text = Resources.UIStrings.MenuDefaultSize,
                            IsCheckable = true,
                            Command = new DelegateCommand(arg => ResetFormSize(), arg => CanChangeFormSize)
                        },
                        new HeaderViewModel
                        {
                            Text = Resources.UIStrings.MenuThinClientsOnly
                        },
                        new MenuItemViewModel
                        {
                            Name = "miCustomSize",
                            Text = Resources.UIStrings.MenuCustomSize,
                            IsCheckable = true,
                            Command = new DelegateCommand(arg => CustomFormSize(), arg => CanChangeFormSize)
                        }
                    }
                };
                // Device items are inserted in front of the custom-size item so they sit under the
                // thin-clients header. For example, with the custom item at index 3 and two
                // devices, the first device goes to 3 and the second to 4, which pushes the custom
                // item to 5.
                var customSizeMenuItem = m_DevicesSubMenu.Find("miCustomSize");
                int index = m_DevicesSubMenu.Children.IndexOf(customSizeMenuItem);
                foreach (var device in m_DeviceList)
                {
                    // The lambda captures the foreach variable, which C# gives a fresh copy on
                    // each iteration. Each item therefore resizes to its own device's width and
                    // height.
                    var menuItem = new MenuItemViewModel
                    {
                        Text = device.Name,
                        IsCheckable = true,
                        Command = new DelegateCommand(arg => ChangeFormSize(device.Width, device.Height), arg => CanChangeFormSize),
                        CommandParameter = device
                    };
                    // The post-increment keeps the devices in list order rather than reversing
                    // them.
                    m_DevicesSubMenu.Children.Insert(index++, menuItem);
                }
                return m_DevicesSubMenu;
            }
        }

        #endregion

        #region FormatMenu

        /// <summary>
        /// Top-level Format menu, created on first read. Its order is fixed: layout submenus, then
        /// a separator, the snap submenu, another separator, and the device submenu last.
        /// </summary>
        public MenuItemViewModel FormatMenu
        {
            get
            {
                if (m_FormatMenu != null)
                {
                    return m_FormatMenu;
                }
                m_FormatMenu = new MenuItemViewModel
                {
                    Name = "formatMenu",
                    Text = Resources.UIStrings.MenuFormat,
                    Children = new System.Collections.ObjectModel.ObservableCollection<IMenuItemViewModel>
                    {
                        AlignSubMenu,
                        SizeSubMenu,
                        HorizontalSpacingSubMenu,
                        VerticalSpacingSubMenu,
                        CenterInParentSubMenu,
                        OrderSubMenu,
                        new SeparatorViewModel(),
                        SnapToSubMenu,
                        new SeparatorViewModel(),
                        DeviceSubMenu
                    }
                };
                return m_FormatMenu;
            }
        }

        #endregion

        #region ToolsMenu

        /// <summary>
        /// Starts as an empty list that is created on first read. Callers fill this same instance,
        /// because later reads return the cached list.
        /// </summary>
        public List<MenuItemViewModel> ToolsMenuItems
        {
            get
            {
                return m_ToolsMenuItems ?? (m_ToolsMenuItems = new List<MenuItemViewModel>());
            }
        }

        #endregion

        #region ContextMenu

        /// <summary>
        /// When no list has been set, the getter stores and returns the default items without
        /// raising a change notification. Assigning null makes the next read fall back to the
        /// defaults again.
        /// </summary>
        public List<MenuItemViewModel> ContextMenuItems
        {
            get { return m_ContextMenuItems ?? (m_ContextMenuItems = DefaultContextMenuItems); }
            set
            {
                // The comparison is by reference, so setting the same list instance again raises
                // no notification.
                if (value == m_ContextMenuItems)
                    return;
                m_ContextMenuItems = value;
                OnPropertyChanged(nameof(ContextMenuItems));
            }
        }

        /// <summary>
        /// Cached default items for the design-surface context menu, built once and reused when
        /// ContextMenuItems falls back to them.
        /// </summary>
        private List<MenuItemViewModel> DefaultContextMenuItems
        {
            get
            {
                if (m_DefaultContextMenuItems != null)
                {
                    return m_DefaultContextMenuItems;
                }
                m_DefaultContextMenuItems = new List<MenuItemViewModel>
                {
                    new MenuItemViewModel
                    {
                        Text = Resources.UIStrings.MenuShow,
                        Children = new System.Collections.ObjectModel.ObservableCollection<IMenuItemViewModel>
                        {
                            ShowHiddenFieldsMenuItem,
                            ShowRulersMenuItem,
                            ShowTabOrderMenuItem,
                            ShowHostDatabaseMenuItem,
                            ShowToolBoxMenuItem
                        }
                    },
                    SnapToSubMenu,
                    new MenuItemViewModel
                    {
                        Name = "miLockControls",
                        Command = DesignerCommands.LockControls,
                        Text = Resources.UIStrings.MenuLockControls,
                        IconSource = "{lookLockImage}"
                    },
                    new SeparatorViewModel(),
                    AlignSubMenu,
                    OrderSubMenu,
                    new SeparatorViewModel(),
                    ConvertControlSubMenu,
                    new SeparatorViewModel(),
                    new MenuItemViewModel
                    {
                        Command = ApplicationCommands.Cut,
                        Text = Resources.UIStrings.MenuCut,
                        IconSource = "{lookCutImage}"
                    },
                    new MenuItemViewModel
                    {
                        Command = ApplicationCommands.Copy,
                        Text = Resources.UIStrings.MenuCopy,
                        IconSource = "{lookCopyImage}"
                    },
                    new MenuItemViewModel
                    {
                        Command = ApplicationCommands.Paste,
                        Text = Resources.UIStrings.MenuPaste,
                        IconSource = "{lookPasteImage}"
                    },
                    new SeparatorViewModel(),
                    new MenuItemViewModel
                    {
                        Command = ApplicationCommands.Delete,
                        Text = Resources.UIStrings.MenuDelete,
                        IconSource = "{lookDeleteImage}"
                    }
                };
                return m_DefaultContextMenuItems;
            }
        }

        #endregion
    }
}
