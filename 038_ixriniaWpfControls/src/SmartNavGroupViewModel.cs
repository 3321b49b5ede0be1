/*
 * Wraps one group of a smart navigation field for WPF. It builds view models for the field's
 * children and turns click, double-click, drop and mouse actions into commands. It also converts
 * the field's colors into brushes, including a Material set that uses a button color only when
 * that color was explicitly set. Its first and last position among visible siblings is read from
 * its SmartNavViewModel parent, which it asks to refresh when its own visibility changes. The
 * selected state is kept in the view model, not in the field.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;

using ixrinia.Fields;
using ixrinia.Utilities.UI;
using ixrinia.Utilities;
using System.Linq;
using ixrinia.Objects;

namespace ixrinia.WpfControls
{
	public class SmartNavGroupViewModel : ControlViewModel<ISmartNavGroupField>
	{
		#region constructor(s)

		public SmartNavGroupViewModel(FormViewModel form, ISmartNavGroupField field) : base(form, field)
		{
			Children = new ChildControlCollection(form, this, field.Children);

			OnClick = new DelegateCommand(p => Field.Click());
			OnDblClick = new DelegateCommand(p => TriggerEvent("OnDblClick", Field.OnDblClick));
			OnDrop = new DelegateCommand(FireOnDrop);
			OnMouseEnter = new DelegateCommand(p => TriggerEvent("OnMouseEnter", Field.OnMouseEnter));
			OnMouseExit = new DelegateCommand(p => TriggerEvent("OnMouseExit", Field.OnMouseExit));

		}

		public bool AllowDrop => Field.AllowDrop;

		public Brush BackColor
		{
			get
			{
				var backColor = Field.BackColor;
				return backColor is null ? null : backColor.ToSolidColorBrush();
			}
		}

		public int Index
		{
			// An index that was never set reads as int.MaxValue, so in any ascending order it
			// comes after every set index.
			get => Field.HasPropertyValue((ushort)SmartNavGroupPropertyCodes.Index) ? Field.Index : int.MaxValue;
			set => Field.Index = value;
		}

		/// <summary>
		/// False when the parent is not a SmartNavViewModel or no child is visible. Otherwise this
		/// group is compared with the first visible child.
		/// </summary>
		public bool IsFirstVisibleGroup =>
			Parent is SmartNavViewModel parent &&
			this.Equals(parent.Children.FirstOrDefault(x => x.Visible == Visibility.Visible));

		/// <summary>
		/// Mirrors IsFirstVisibleGroup, but compares with the last visible child.
		/// </summary>
		public bool IsLastVisibleGroup =>
			Parent is SmartNavViewModel parent &&
			this.Equals(parent.Children.LastOrDefault(x => x.Visible == Visibility.Visible));

		public bool IsSelected
		{
			get { return m_IsSelected; }
			set
			{
				// Only SelectedVisibility is announced. IsSelected itself raises no change.
				if (value != m_IsSelected)
				{
					m_IsSelected = value;
					OnPropertyChanged(nameof(SelectedVisibility));
				}
			}
		}

		public Visibility SelectedVisibility => m_IsSelected ? Visibility.Visible : Visibility.Collapsed;

		public Brush ButtonBackColor => Field.ButtonBackColor.ToSolidColorBrush();

		/// <summary>
		/// The fore and selected brushes are null when their color is null.
		/// </summary>
		public Brush ButtonForeColor => (Brush)Field.ButtonForeColor?.ToSolidColorBrush();

		public Brush ButtonSelectedColor => (Brush)Field.ButtonSelectedColor?.ToSolidColorBrush();

		public string Caption => Field.Caption;

		public bool Enabled => Field.Enabled;

		/// <summary>
		/// Returns null unless the field has an explicit value, so the Material brushes receive
		/// null instead of the field's default color.
		/// </summary>
		private LookColor NonDefaultButtonForeColor => Field.HasPropertyValue(FieldPropertyCodes.ButtonForeColor) ? Field.ButtonForeColor : null;

		private LookColor NonDefaultButtonBackColor => Field.HasPropertyValue(FieldPropertyCodes.ButtonBackColor) ? Field.ButtonBackColor : null;

		// These properties are specific to Material styling
		public Brush MaterialOnBrush => Material.CreateBrush(NonDefaultButtonForeColor, Material.OnSurfaceColor);

		public Brush MaterialBrush => Material.CreateBrush(NonDefaultButtonBackColor, Material.SurfaceColor);

		/// <summary>
		/// Uses the primary Material color at 90 percent opacity, whatever colors the field has.
		/// </summary>
		public Brush MaterialHoverBrush => Material.CreateBrush(background: Material.PrimaryColor, backgroundOpacity: 0.9);

		public DelegateCommand OnClick { get; }

		public DelegateCommand OnDblClick { get; }

		public DelegateCommand OnDrop { get; }

		public DelegateCommand OnMouseEnter { get; }

		public DelegateCommand OnMouseExit { get; }

		public string ToolTipText => string.IsNullOrEmpty(Field.ToolTipText) ? null : Field.ToolTipText;

		private void FireOnDrop(object parameter)
		{
			// A string array from the drop replaces the dropped-file list, and any other payload
			// clears the old list, before the drop event is triggered.
			if (parameter is string[] files) { Field.DroppedFiles = new Collection(files); }
			else { Field.DroppedFiles.Clear(); }
			TriggerEvent("OnDrop", Field.OnDrop);
		}

		protected override void OnFieldPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			base.OnFieldPropertyChanged(sender, args);
			// Property names arrive as strings. Each case maps one field property to the view
			// properties built from it.
			switch (args.PropertyName)
			{
				case nameof(FieldPropertyCodes.Name):
					OnPropertyChanged(nameof(Caption));
					break;
				case nameof(FieldPropertyCodes.ButtonForeColor):
					// The Material brushes are announced again only while the Material skin is
					// active.
					if (SkinHelper.IsMaterial) { OnPropertyChanged(nameof(MaterialOnBrush)); }
					break;
				case nameof(FieldPropertyCodes.ButtonBackColor):
					if (SkinHelper.IsMaterial) { OnPropertyChanged(nameof(MaterialBrush)); }
					break;
				case nameof(FieldPropertyCodes.Visible):
					// The first and last visible flags depend on every sibling, so a visibility
					// change is passed to the parent's RefreshVisibleGroups.
					if (Parent is SmartNavViewModel parent) { parent.RefreshVisibleGroups(); }
					break;
			}
		}

		#endregion

		#region fields

		private bool m_IsSelected = false;

		#endregion
	}
}
