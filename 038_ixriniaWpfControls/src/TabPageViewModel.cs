using System;
using System.ComponentModel;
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
	/// Facet dependency wrapper on TabPageField
	/// </summary>
	public class TabPageViewModel : ControlViewModel<ITabPageField>, IWeakEventListener
	{
		#region Fields
		private Point m_AnimationOrigin;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="TabPageViewModel"/> class.
		/// </summary>
		/// <param name="form">Form owning the control.</param>
		/// <param name="field">Control field to wrap.</param>
		public TabPageViewModel(FormViewModel form, ITabPageField field) : base(form, field)
		{
			// The page's child controls come from the field's canvas. The cast assumes every tab
			// page field is also an IControlCanvas.
			Children = new ChildControlCollection(form, this, ((IControlCanvas)field).Children);

			OnClick = new DelegateCommand(p => Field.Click());
			OnDblClick = new DelegateCommand(p => TriggerEvent("OnDblClick", Field.OnDblClick));
			OnDrop = new DelegateCommand(FireOnDrop);
			OnMouseEnter = new DelegateCommand(p => TriggerEvent("OnMouseEnter", Field.OnMouseEnter));
			OnMouseExit = new DelegateCommand(p => TriggerEvent("OnMouseExit", Field.OnMouseExit));
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the Parent field.
		/// </summary>
		public sealed override ControlViewModelBase Parent
		{
			get => base.Parent;
			set
			{
				// The listener moves with the parent, so the old tab control's field cannot keep
				// raising image-list updates for this page. Weak events avoid a strong reference
				// from field to page.
				if (Parent is TabControlViewModel oldTabControl)
				{
					// An empty property name subscribes to all property changes. ReceiveWeakEvent
					// filters them down to ImageList.
					PropertyChangedEventManager.RemoveListener(oldTabControl.Field, this, string.Empty);
				}

				base.Parent = value;

				if (value is TabControlViewModel newTabControl)
				{
					PropertyChangedEventManager.AddListener(newTabControl.Field, this, string.Empty);
				}
			}
		}

		/// <summary>
		/// This cast throws if the parent is not a TabControlViewModel. The other members use an
		/// "as" cast and tolerate other parents.
		/// </summary>
		private TabControlViewModel TabControl => (TabControlViewModel)Parent;

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public bool AllowDrop
		{
			get { return Field.AllowDrop; }
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public Brush BackColor
		{
			get { return Field.BackColor?.ToSolidColorBrush(); }
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public Color BorderColor
		{
			get { return Field.BorderColor?.ToMediaColor() ?? Colors.Black; }
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public BorderStyle BorderStyle
		{
			get { return Field.BorderStyle; }
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public double BorderWidth
		{
			get { return Field.BorderWidth; }
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public string Caption
		{
			get { return Field.Caption; }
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
		public Brush ForeColor
		{
			get { return Field.ForeColor?.ToSolidColorBrush(); }
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public Brush HoverColor
		{
			get { return Field.HoverColor?.ToSolidColorBrush(); }
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public string HoverImage
		{
			// Without a separate hover image, the normal image is shown on hover.
			get { return GetImageListFile(Field.HoverImageIndex) ?? NormalImage; }
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public int Index
		{
			get { return Field.Index; }
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public bool IsNewTab
		{
			get { return false; }
		}

		/// <summary>
		/// Gets the MaterialDesignInXaml slide animation origin
		/// </summary>
		public Point MaterialAnimationOrigin
		{
			get { return m_AnimationOrigin; }
			set
			{
				m_AnimationOrigin = value;
				OnPropertyChanged(nameof(MaterialAnimationOrigin));
			}
		}

		/// <summary>
		/// Gets the Material Application.PrimaryColor filled rounded rectangle brush to use as the visual cue for highlighted tabs
		/// </summary>
		public Brush MaterialOnBrush
		{
			get { return Material.CreateBrush(Field.ForeColor, Material.OnPrimaryColor, 0); }
		}

		/// <summary>
		/// Gets the Material Application.PrimaryColor filled rounded rectangle brush to use as the visual cue for hover highlighted tabs
		/// </summary>
		public Brush MaterialOnHoverBrush
		{
			get { return Material.CreateBrush(Field.HoverColor, Material.OnPrimaryColor, 0); }
		}

		/// <summary>
		/// A tab colour equal to the system ControlLight colour is treated as unset, so the
		/// Material primary colour is used instead. Any other colour, including a null one, passes
		/// through unchanged.
		/// </summary>
		private LookColor NonDefaultTabColor =>
			Field.TabColor == null ||
			!Field.TabColor.IsSystemColor ||
			(ixrinia.Utilities.SystemColors)Field.TabColor.Index != ixrinia.Utilities.SystemColors.ButtonNotAsLightShadow
				? Field.TabColor
				: null;

		/// <summary>
		/// Gets the Material Application.PrimaryColor filled rounded rectangle brush to use as the visual cue for highlighted tabs
		/// </summary>
		public Brush MaterialBrush
		{
			get { return Material.CreateBrush(NonDefaultTabColor, Material.PrimaryColor, 0); }
		}

		/// <summary>
		/// Gets the Material Application.PrimaryColor filled rounded rectangle brush to use as the visual cue for hover highlighted tabs
		/// </summary>
		public Brush MaterialHoverBrush
		{
			// The last argument differs per state: 0 for normal, 0.9 for hover, 0.8 for focused
			// and 0.7 for pressed.
			get { return Material.CreateBrush(NonDefaultTabColor, Material.PrimaryColor, 0.9); }
		}

		/// <summary>
		/// Gets the Material Application.PrimaryColor filled rounded rectangle brush to use as the visual cue for highlighted tabs
		/// </summary>
		public Brush MaterialFocusedBrush
		{
			get { return Material.CreateBrush(NonDefaultTabColor, Material.PrimaryColor, 0.8); }
		}

		/// <summary>
		/// Gets the Material Application.PrimaryColor filled rounded rectangle brush to use as the visual cue for highlighted tabs
		/// </summary>
		public Brush MaterialPressedBrush
		{
			get { return Material.CreateBrush(NonDefaultTabColor, Material.PrimaryColor, 0.7); }
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public string NormalImage
		{
			get { return GetImageListFile(Field.ImageIndex); }
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public DelegateCommand OnClick { get; }

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public DelegateCommand OnDblClick { get; }

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public DelegateCommand OnDrop { get; }

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public DelegateCommand OnMouseEnter { get; }

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public DelegateCommand OnMouseExit { get; }

		/// <summary>
		/// Gets the tab page picture.
		/// </summary>
		[Bindable]
		public string Picture => MakeImage(Field.Picture, "");

		/// <summary>
		/// Gets the picture alignment.
		/// </summary>
		[Bindable]
		public PictureAlignment PictureAlignment { get { return Field.PictureAlignment; } }

		/// <summary>
		/// Gets the color to use for monochrome images.
		/// </summary>
		[Bindable]
		public PictureColor PictureColor { get { return Field.PictureColor; } }

		/// <summary>
		/// Gets the opacity to use for the image.
		/// </summary>
		[Bindable]
		public double PictureOpacity { get { return Field.PictureOpacity / 100.0; } }

		/// <summary>
		/// Gets the quality to use for the image.
		/// </summary>
		[Bindable]
		public PictureQuality PictureQuality { get { return Field.PictureQuality; } }

		/// <summary>
		/// Gets the size to use for the image.
		/// </summary>
		[Bindable]
		public PictureSize PictureSize { get { return Field.PictureSize; } }

		/// <summary>
		/// Gets the tiling options for the image.
		/// </summary>
		[Bindable]
		public PictureTile PictureTile { get { return Field.PictureTile; } }

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public Brush SelectedForeColor
		{
			get { return Field.SelectedForeColor?.ToSolidColorBrush(); }
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public string SelectedImage
		{
			get { return GetImageListFile(Field.SelectedImageIndex) ?? NormalImage; }
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public Brush TabColor
		{
			// Null unless the colour was set explicitly, so the template default applies. This is
			// different from NonDefaultTabColor, which also filters out ControlLight.
			get { return Field.HasPropertyValue(nameof(TabColor)) ? Field.TabColor.ToSolidColorBrush() : null; }
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public int TabImageWidth
		{
			get { return (Parent as TabControlViewModel)?.ImageList?.ImageWidth ?? 0; }
		}

		/// <summary>
		/// MVVM binding property
		/// </summary>
		[Bindable]
		public int TabImageHeight
		{
			get { return (Parent as TabControlViewModel)?.ImageList?.ImageHeight ?? 0; }
		}

		[Bindable]
		public Visibility TabImageVisibility
		{
			get
			{
				// The image slot is collapsed only when all three indexes are negative. Otherwise
				// it is visible only if the parent has an image list.
				if (Field.ImageIndex < 0 && Field.HoverImageIndex < 0 && Field.SelectedImageIndex < 0)
				{
					return Visibility.Collapsed;
				}

				return (Parent as TabControlViewModel)?.ImageList != null
					? Visibility.Visible
					: Visibility.Collapsed;
			}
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

		#region Event handlers
		private void FireOnDrop(object parameter)
		{
			if (parameter is string[] files)
			{
				// A non-array parameter clears the previous drop's files instead of keeping them,
				// so the script only sees this drop's files.
				Field.DroppedFiles = new Collection(files);
			}
			else
			{
				Field.DroppedFiles.Clear();
			}

			TriggerEvent("OnDrop", Field.OnDrop);
		}
		#endregion

		#region Control viewmodel base overrides

		protected override void OnFieldPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Unlike the two container view models, this calls the base handler rather than
			// re-raising the name directly.
			base.OnFieldPropertyChanged(sender, e);

			switch (e.PropertyName)
			{
				case nameof(ITabPageField.ImageIndex):
					OnPropertyChanged(nameof(NormalImage));
					OnPropertyChanged(nameof(TabImageVisibility));
					break;

				case nameof(ITabPageField.HoverImageIndex):
					OnPropertyChanged(nameof(HoverImage));
					OnPropertyChanged(nameof(TabImageVisibility));
					break;

				case nameof(ITabPageField.SelectedImageIndex):
					OnPropertyChanged(nameof(SelectedImage));
					OnPropertyChanged(nameof(TabImageVisibility));
					break;

				case nameof(ITabPageField.Visible):
					// Hiding or showing a page has to re-filter the parent's visible-page
					// collection, or the tab strip keeps its old set.
					TabControl.RefreshTabPages();
					break;
			}
		}
		#endregion
		
		#region Helper methods
		private string GetImageListFile(int index)
		{
			IImageListField imageList = (Parent as TabControlViewModel)?.ImageList;

			if (imageList == null)
			{
				return null;
			}

			var imageFiles = imageList.ImageList;

			// Out-of-range and negative indexes both return null. The image getters then fall back
			// to the normal image, or show nothing.
			if (index < 0 || index >= imageFiles.Count)
			{
				return null;
			}

			return imageFiles[index];
		}
		
		public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			if (e is PropertyChangedEventArgs propertyChangedEventArgs && sender == TabControl?.Field && propertyChangedEventArgs.PropertyName == nameof(ITabControlField.ImageList))
			{
				OnPropertyChanged(nameof(NormalImage));
				OnPropertyChanged(nameof(HoverImage));
				OnPropertyChanged(nameof(SelectedImage));
				OnPropertyChanged(nameof(TabImageVisibility));
				OnPropertyChanged(nameof(TabImageWidth));
				OnPropertyChanged(nameof(TabImageHeight));
			}

			// Returns true for every event, including ones it ignores. The weak event manager
			// treats the event as handled either way.
			return true;
		}
		#endregion
	}
}
