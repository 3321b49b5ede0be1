using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ixrinia.Attributes;
using BindableAttribute = ixrinia.Attributes.BindableAttribute;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
	/// <summary>
	/// Facet dependency wrapper on SmartNavField
	/// </summary>
	public class SmartNavViewModel : ControlViewModel<ISmartNavField>
	{
		#region Fields
		/// <summary>
		/// Built lazily by the Groups getter, so read it through Groups. ActiveGroupIndex reads
		/// m_Groups directly and assumes Groups has been touched first.
		/// </summary>
		private IList<SmartNavGroupViewModel> m_Groups;
		/// <summary>
		/// -1 means no group is active. The getter keeps a stale index, and ActiveGroup turns any
		/// out-of-range value into null.
		/// </summary>
		private int m_ActiveGroupIndex = -1;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="SmartNavViewModel"/> class.
		/// </summary>
		/// <param name="form">Form owning the control.</param>
		/// <param name="field">Control field to wrap.</param>
		public SmartNavViewModel(FormViewModel form, ISmartNavField field)
			: base(form, field)
		{
			// Children must exist before UpdateActiveGroup runs, because Groups wraps this
			// collection.
			Children = new ChildControlCollection(form, this, field.Groups);

			if (Children.Count > 0)
			{
				// With no children there is nothing to select and the index stays at -1.
				UpdateActiveGroup();
			}

			OnClick = new DelegateCommand(p => Field.Click());
			OnDblClick = new DelegateCommand(p => TriggerEvent("OnDblClick", Field.OnDblClick));
			OnGotFocus = new DelegateCommand(p => TriggerEvent("OnGotFocus", Field.OnGotFocus));
			OnLostFocus = new DelegateCommand(p => TriggerEvent("OnLostFocus", Field.OnLostFocus));
			OnMouseEnter = new DelegateCommand(p => TriggerEvent("OnMouseEnter", Field.OnMouseEnter));
			OnMouseExit = new DelegateCommand(p => TriggerEvent("OnMouseExit", Field.OnMouseExit));
			OnSelChanged = new DelegateCommand(p =>
			{
				// The view model's index is copied back to the field only at runtime, and only
				// when it differs. A mismatch means the selection came from the view rather than
				// the field.
				if (!IsDesigner && m_ActiveGroupIndex != Field.ActiveGroupIndex)
				{
					Field.ActiveGroupIndex = m_ActiveGroupIndex;
				}

				TriggerEvent("OnSelChanged", Field.OnSelChanged);
			});
			OnSelChanging = new DelegateCommand<CommandTriggerResult>(p =>
			{
				// When the requested index already matches the field, the selection is not really
				// changing, so the script event is suppressed.
				if (m_ActiveGroupIndex == Field.ActiveGroupIndex)
				{
					p.Result = TriggerResult.DoNotFire;
				}
				else
				{
					p.Result = TriggerEvent("OnSelChanging", Field.OnSelChanging);
				}
			});
		}
		#endregion

		#region Properties
		public SmartNavGroupViewModel ActiveGroup
		{
			get
			{
				// The field index can point past the list after a removal, and the getter reports
				// that as no active group rather than throwing.
				if (m_ActiveGroupIndex < 0 || m_ActiveGroupIndex >= Groups.Count)
				{
					return null;
				}
				return Groups[m_ActiveGroupIndex];
			}
			set
			{
				if (value == null)
				{
					ActiveGroupIndex = -1;
				}
				else
				{
					// IndexOf returns -1 for a group that is not in Groups, which clears the
					// selection.
					ActiveGroupIndex = Groups.IndexOf(value);
				}
			}
		}

		public int ActiveGroupIndex
		{
			get { return m_ActiveGroupIndex; }
			set
			{
				if (value != m_ActiveGroupIndex)
				{
					// The old group is deselected before the index moves, so that only one group
					// has IsSelected set at any time.
					if (m_ActiveGroupIndex >= 0 && m_ActiveGroupIndex < m_Groups.Count)
					{
						m_Groups[m_ActiveGroupIndex].IsSelected = false;
					}

					m_ActiveGroupIndex = value;

					// An out-of-range value is still stored but selects nothing. ActiveGroup then
					// returns null for it.
					if (m_ActiveGroupIndex >= 0 && m_ActiveGroupIndex < m_Groups.Count)
					{
						m_Groups[m_ActiveGroupIndex].IsSelected = true;
					}

					OnPropertyChanged(nameof(ActiveGroupIndex));
					OnPropertyChanged(nameof(ActiveGroup));
				}
			}
		}

		/// <summary>
		/// MVVM binding property for border color
		/// </summary>		
		[Bindable]
		public Brush BorderColor
		{
			// A field without a border colour falls back to a fixed orange (255, 153, 51).
			get { return (Field.BorderColor ?? new LookColor(255, 153, 51)).ToSolidColorBrush(); }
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
		/// Gets the collection of groups/pages of the smart nav.
		/// </summary>
		public IList<SmartNavGroupViewModel> Groups
		{
			get
			{
				if (m_Groups == null)
				{
					// The cast wrapper is created once and the change handler is attached once.
					// After that, every add, remove or reorder in Children re-syncs the active
					// group.
					m_Groups = new ObservableCastCollection<ControlViewModel, SmartNavGroupViewModel>(
						Children,
						tabPageViewModel => tabPageViewModel,
						viewModel => (SmartNavGroupViewModel)viewModel);
					((INotifyCollectionChanged)m_Groups).CollectionChanged += OnGroupCollectionChanged;
				}

				return m_Groups;
			}
		}

		/// <summary>
		/// Gets a filtered collection of visible tab pages.
		/// </summary>
		public FilteredObservableCollection<SmartNavGroupViewModel> VisibleGroups
		{
			get
			{
				// A new filtered view is built on every read, so RefreshVisibleGroups refreshes a
				// fresh instance. The change notification afterwards is what makes bindings pick
				// up the new filter result.
				return new FilteredObservableCollection<SmartNavGroupViewModel>(
					Groups,
					group => group.Visible == Visibility.Visible);
			}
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
		public DelegateCommand OnMouseEnter
		{
			get;
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public DelegateCommand OnMouseExit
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
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public bool TabStop
		{
			get { return Field.TabStop; }
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public string ToolTipText
		{
			get { return !string.IsNullOrEmpty(Field.ToolTipText) ? Field.ToolTipText : null; }
		}
		#endregion

		#region Control views-model overrides
		/// <inheritdoc />
		protected override void OnFieldPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// Each field property change is re-raised under the same name on this view model. This
			// relies on the bindable properties sharing the field's property names.
			base.OnPropertyChanged(args.PropertyName);

			if (args.PropertyName == nameof(Field.ActiveGroupIndex))
			{
				UpdateActiveGroup();
			}
		}

		/// <inheritdoc />
		public override void ScaleControl()
		{
			base.ScaleControl();

			OnPropertyChanged(nameof(FontSize));
		}
		#endregion

		#region Helper methods
		private void OnGroupCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			UpdateActiveGroup();
		}

		private void UpdateActiveGroup()
		{
			// The field's index is the source of truth here. The local index is re-derived from
			// it, and an out-of-range value clears the selection.
			int activeGroupIndex = Field.ActiveGroupIndex;

			if (activeGroupIndex < 0 || activeGroupIndex >= Groups.Count)
			{
				ActiveGroup = null;
			}
			else
			{
				ActiveGroup = Groups[activeGroupIndex];
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Adds a group to the SmartNav
		/// </summary>
		/// <param name="name">The Name of the nav group</param>
		/// <param name="text">The text of the nav group</param>
		/// <param name="id">The Identifier of the field.</param>
		/// <returns>The new group</returns>
		[Callable(Description = "Add a group to the SmartNav field", DefaultName = "AddGroup")]
		public SmartNavGroupViewModel AddGroup(string name, string text, int? id = null)
		{
			// The new group reaches Groups through the field collection's change notifications.
			// Last() therefore assumes Add appends and that the view model was created
			// synchronously.
			Field.Groups.Add(name, text, id);

			return Groups.Last();
		}

		/// <summary>
		/// Removes a group from the SmartNav
		/// </summary>
		/// <param name="smartNavGroupViewModel">Smart nav group spefication</param>
		[Callable(Description = "Remove a group from the SmartNav field")]
		public void RemoveGroup(SmartNavGroupViewModel smartNavGroupViewModel)
		{
			Field.Groups.Remove(smartNavGroupViewModel.Field);
		}

		/// <summary>
		/// Moves the group to a new spot in the group collection
		/// </summary>
		/// <param name="smartNavGroupViewModel">The group to move</param>
		/// <param name="newIndex">The index in the collection to move to</param>
		[Callable(Description = "Reorder a group within the SmartNav groups collection")]
		public void ReorderGroup(SmartNavGroupViewModel smartNavGroupViewModel, int newIndex)
		{
			Field.Groups.Reorder(smartNavGroupViewModel.Field, newIndex);
		}

		/// <summary>
		/// Tells the SmartNav to synch the VisibleGroups property
		/// </summary>
		[Callable(Description = "Makes the VisibleGroups collection up with to date with the group collection")]
		public void RefreshVisibleGroups()
		{
			VisibleGroups.Refresh();
			OnPropertyChanged("VisibleGroups");
		}
		#endregion
	}
}
