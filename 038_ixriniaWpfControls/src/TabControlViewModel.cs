using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ixrinia.Attributes;
using BindableAttribute = ixrinia.Attributes.BindableAttribute;
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
	/// <summary>
	/// Facet dependency wrapper on TabControlField
	/// </summary>
	public class TabControlViewModel : ControlViewModel<ITabControlField>
	{
		#region Fields
		/// <summary>
		/// Visible pages only, built together with m_TabPages in the TabPages getter. It is null
		/// until TabPages has been read once.
		/// </summary>
		private FilteredObservableCollection<TabPageViewModel> m_FilteredTabPageViewModels;
		private ObservableCastCollection<ControlViewModel, TabPageViewModel> m_TabPages;
		/// <summary>
		/// Design-time list of the pages plus a trailing NewTab entry. It is cached until the
		/// visible-page collection changes.
		/// </summary>
		private IEnumerable m_TabPagesPlusNewTab;
		private TabPageViewModel m_ActivePage;
		#endregion
		
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="TabControlViewModel"/> class.
		/// </summary>
		/// <param name="form">Form owning the control.</param>
		/// <param name="field">Control field to wrap.</param>
		public TabControlViewModel(FormViewModel form, ITabControlField field)
			: base(form, field)
		{
			Children = new ChildControlCollection(form, this, field.TabPages);

			if (TabPages.Count > 0)
			{
				// Children must be assigned first, because TabPages wraps it. This read also
				// creates the filtered collection that TabPagesPlusNewTab returns at runtime.
				UpdateActivePageFromActivePageIndex();
			}

			OnClick = new DelegateCommand(p => Field.Click());
			OnDblClick = new DelegateCommand(p => TriggerEvent("OnDblClick", Field.OnDblClick));
			OnGotFocus = new DelegateCommand(p => TriggerEvent("OnGotFocus", Field.OnGotFocus));
			OnLostFocus = new DelegateCommand(p => TriggerEvent("OnLostFocus", Field.OnLostFocus));
			OnSelChanged = new DelegateCommand(p =>
			{
				// When design editor sends this command, the item has already been selected and IndexOf(ActivePage) will
				// return 0.
				if (m_ActivePage != null && !IsDesigner)
				{
					Field.ActivePageIndex = TabPages.IndexOf(m_ActivePage);
				}

				TriggerEvent("OnSelChanged", Field.OnSelChanged);
			});
			// Unlike the nav bar, this always forwards to the script, whether or not the index
			// would change.
			OnSelChanging = new DelegateCommand<CommandTriggerResult>(p => { p.Result = TriggerEvent("OnSelChanging", Field.OnSelChanging); });
		}
		#endregion
		
		#region Properties
		/// <summary>
		/// Gets or sets the currently active tab page.
		/// </summary>
		public TabPageViewModel ActivePage
		{
			get { return m_ActivePage; }
			set
			{
				if (value != ActivePage)
				{
					// A null page counts as index 0, so clearing the selection animates like a
					// move toward the first tab.
					int previousIndex = m_ActivePage == null ? 0 : TabPages.IndexOf(m_ActivePage);
					int newIndex = value == null ? 0 : TabPages.IndexOf(value);
					// The index difference is clamped to -1, 0 or 1. For example, moving from tab
					// 1 to tab 4 gives a difference of 3, which becomes a direction of 1.
					int direction = Math.Max(-1, Math.Min(1, newIndex - previousIndex));

					if (m_ActivePage != null)
					{
						switch (direction)
						{
							case 0:
								m_ActivePage.MaterialAnimationOrigin = new Point(0.5, 1);
								break;

							case 1:
								// The outgoing page leaves toward the side of the newer tab, and
								// the incoming page enters from the opposite side. Moving right,
								// the old page gets origin (1, 1) and the new one gets (0, 1).
								m_ActivePage.MaterialAnimationOrigin = new Point(1, 1);
								break;

							case -1:
								m_ActivePage.MaterialAnimationOrigin = new Point(0, 1);
								break;
						}
					}

					if (value != null)
					{
						switch (direction)
						{
							case 0:
								value.MaterialAnimationOrigin = new Point(0.5, 1);
								break;

							case 1:
								value.MaterialAnimationOrigin = new Point(0, 1);
								break;

							case -1:
								value.MaterialAnimationOrigin = new Point(1, 1);
								break;
						}
					}

					m_ActivePage = value;
					// The field index is not written here. That happens only in OnSelChanged, so
					// setting ActivePage from code does not update the field by itself.
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets the tab item orientation.
		/// </summary>
		public Dock Alignment
		{
			get
			{
				switch (Field.Alignment)
				{
				case TabAlignment.Bottom:
					return Dock.Bottom;
				case TabAlignment.Left:
					// Side placement is honoured only with the classic skin. Other skins fall
					// through to Top for Left and Right.
					if (SkinHelper.IsClassic)
					{
						return Dock.Left;
					}

					break;

				case TabAlignment.Right:
					if (SkinHelper.IsClassic)
					{
						return Dock.Right;
					}

					break;
				}

				return Dock.Top;
			}
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public bool Enabled
		{
			get { return Field.Enabled; }
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public FontWeight FontBold
		{
			get { return Field.FontBold ? FontWeights.Bold : FontWeights.Normal; }
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public FontStyle FontItalic
		{
			get { return Field.FontItalic ? FontStyles.Italic : FontStyles.Normal; }
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public FontFamily FontName
		{
			get { return GetFontFamily(); }
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public double FontSize
		{
			get { return ScaleFontSize(GetFontSize()); }
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public TextDecorationCollection FontUnderline
		{
			get { return Field.FontUnderline ? TextDecorations.Underline : null; }
		}

		/// <summary>
		/// Determines if tabs are highlighted as the mouse passes over them.
		/// </summary>
		public bool HotTrack
		{
			get { return Field.HotTrack; }
		}

		/// <summary>
		/// Gets or sets the images shown on the tabs.
		/// </summary>
		public IImageListField ImageList
		{
			get
			{
				string imageListFieldName = Field.ImageList;

				if (string.IsNullOrWhiteSpace(imageListFieldName))
				{
					return null;
				}

				// The image list is looked up by name on every read. A name that does not match an
				// image-list field makes the cast throw.
				return (IImageListField)Field.Screen.FindFieldByName(imageListFieldName);
			}
		}

		/// <summary>
		/// Indicates if tabs can span multiple lines.
		/// </summary>
		public bool MultiLine
		{
			get { return Field.MultiLine; }
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public DelegateCommand OnClick
		{
			get;
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public DelegateCommand OnDblClick
		{
			get;
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public DelegateCommand OnGotFocus
		{
			get;
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public DelegateCommand OnLostFocus
		{
			get;
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public DelegateCommand OnSelChanged
		{
			get;
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public DelegateCommand<CommandTriggerResult> OnSelChanging
		{
			get;
		}

		/// <summary>
		/// Gets or sets the tab size mode.
		/// </summary>
		public TabSizeMode SizeMode
		{
			get { return Field.SizeMode; }
		}

		/// <summary>
		/// Gets the angle for tab item rotation.
		/// </summary>
		public double TabItemRotation
		{
			get
			{
				// Rotation matches Alignment: side tabs are turned only under the classic skin,
				// where Alignment actually docks them to the side.
				if (SkinHelper.IsClassic)
				{
					switch (Field.Alignment)
					{
					case TabAlignment.Left:
						return -90;

					case TabAlignment.Right:
						return 90;
					}
				}

				return 0;
			}
		}
		
		/// <summary>
		/// Gets the collection of tab pages of the tab control.
		/// </summary>
		public IList<TabPageViewModel> TabPages
		{
			get
			{
				if (m_TabPages == null)
				{
					m_TabPages = new ObservableCastCollection<ControlViewModel, TabPageViewModel>(
						Children,
						tabPageViewModel => tabPageViewModel,
						viewModel => (TabPageViewModel)viewModel);
					m_FilteredTabPageViewModels = new FilteredObservableCollection<TabPageViewModel>(m_TabPages, tabpage => tabpage.Visible == Visibility.Visible);
					// The handler listens to the filtered view rather than the raw pages, so
					// visibility refreshes also reset the design-time list.
					m_FilteredTabPageViewModels.CollectionChanged += OnTabPagesCollectionChanged;
				}

				return m_TabPages;
			}
		}

		/// <summary>
		/// Gets the collection of tab pages of the tab control and a NewTab object.
		/// </summary>
		public IEnumerable TabPagesPlusNewTab
		{
			get
			{
				if (!IsDesigner)
				{
					// At runtime only visible pages are shown, with no NewTab entry. This returns
					// null if TabPages has never been read.
					return m_FilteredTabPageViewModels;
				}

				// The snapshot is cached until OnTabPagesCollectionChanged clears it, so adding or
				// removing pages rebuilds the list.
				return m_TabPagesPlusNewTab ?? (m_TabPagesPlusNewTab = new List<object>(TabPages) { new NewTabPageViewModel(this) });
			}
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public bool TabStop
		{
			get { return Field.TabStop; }
		}

		/// <summary>
		/// Gets or sets the tab style.
		/// </summary>
		public TabStyle TabStyle
		{
			get { return Field.TabStyle; }
		}
		#endregion

		#region Methods
		/// <inheritdoc />
		public override void ScaleControl()
		{
			base.ScaleControl();

			OnPropertyChanged(nameof(FontSize));
		}

		/// <summary>
		/// Adds a tab page to the tab control.
		/// </summary>
		/// <param name="name">Identifying name of the tab page.</param>
		/// <param name="text">Text to show on the tab page.</param>
		/// <param name="id">Identy number of the field.</param>
		/// <returns>The added tab page.</returns>
		[Callable(Description = "Adds a tab page to the tab control.", DefaultName = "AddTab", Returns = "TabPage")]
		// ReSharper disable once IdentifierTypo
		public ITabPageField AddTabPage(string name, string text, int? id = null)
		{
			return Field.TabPages.Add(name, text, id);
		}

		/// <summary>
		/// Remove a tab page from the tab control.
		/// </summary>
		/// <param name="tabPageViewModel">Tab page to remove.</param>
		[Callable(Description = "Remove a tab page in the tab control", DefaultName = "RemoveTab")]
		// ReSharper disable once IdentifierTypo
		public void RemoveTabPage(TabPageViewModel tabPageViewModel)
		{
			Field.TabPages.Remove(tabPageViewModel.Field);
		}

		/// <summary>
		/// Move a tab page to another position.
		/// </summary>
		/// <param name="tabPageViewModel">Tab page to move.</param>
		/// <param name="newIndex">New position in the tab control.</param>
		[Callable(Description = "Move a tab page to a new position in the tab control", DefaultName = "ReorderTab")]
		public void ReorderTabPage(TabPageViewModel tabPageViewModel, int newIndex)
		{
			Field.TabPages.Reorder(tabPageViewModel.Field, newIndex);
		}
		#endregion

		#region Event handlers
		private void OnTabPagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			m_TabPagesPlusNewTab = null;
			OnPropertyChanged(nameof(TabPagesPlusNewTab));
		}

		/// <summary>
		/// Refreshes the tab pages
		/// </summary>
		public void RefreshTabPages()
		{
			m_FilteredTabPageViewModels.Refresh();
		}
		#endregion

		#region Control View-model overrides
		/// <inheritdoc />
		protected override void OnFieldPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			base.OnPropertyChanged(args.PropertyName);

			if (args.PropertyName == nameof(Field.ActivePageIndex))
			{
				UpdateActivePageFromActivePageIndex();
			}

			// The alignment notification is already re-raised by the base call. TabItemRotation
			// depends on alignment too, so it needs its own notification.
			if (args.PropertyName == nameof(Field.Alignment))
			{
				OnPropertyChanged(nameof(TabItemRotation));
			}
		}
		#endregion

		#region Helper methods
		private void UpdateActivePageFromActivePageIndex()
		{
			// The bound is checked against the field's collection but indexing goes through
			// TabPages. This assumes the two lists stay the same length and order.
			if (Field.ActivePageIndex >= 0 && Field.ActivePageIndex < Field.TabPages.Count)
			{
				ActivePage = TabPages[Field.ActivePageIndex];
			}
			else
			{
				ActivePage = null;
			}
		}
		#endregion
	}
}
