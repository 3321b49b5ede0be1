/*
 * Edits one graphical appearance scheme, listing its display categories in ordinal name order and
 * exposing the selected category's font and color settings for binding. Most getters read through
 * SelectedCategory, so the constructor selects the first sorted category. Colors are kept per host
 * color: the chosen foreground and background host colors index the category's color arrays, and
 * the brushes are derived from those entries. One static font view is shared by every instance and
 * is filtered to fixed-width fonts for categories that need them. Validation defers to the scheme,
 * refreshes the error image and raises ValidationOccurred with the scheme's error dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using ixrinia.Utilities.UI;
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.IDE.Helpers;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
	public class GraphicalSchemeViewModel : ViewModelBase, IDataValidator
	{
		/// <summary>
		/// Edits are written straight into this model or its categories; nothing is buffered here.
		/// </summary>
		readonly GraphicalAppearanceScheme m_Scheme;
		bool m_IsActive;
		DisplayAttribute m_SelectedCategory;

		/// <summary>
		/// Static, so the font view and its filter state are shared across instances.
		/// </summary>
		static CollectionViewSource s_Fonts;
		ObservableCollection<DisplayAttribute> m_SortedCategories;

		public DelegateCommand SelectForegroundColorCommand { get; private set; }
		public DelegateCommand SelectBackgroundColorCommand { get; private set; }
		public DelegateCommand ResetToDefaultsCommand { get; private set; }

		/// <summary>
		/// Every HostColors value, in the order Enum.GetValues returns them, which is by underlying
		/// value.
		/// </summary>
		public IList<HostColors> HostColors { get; } = Enum.GetValues(typeof(HostColors)).Cast<HostColors>().ToList();

		public GraphicalSchemeViewModel(GraphicalAppearanceScheme scheme)
		{
			m_Scheme = scheme;

			SelectForegroundColorCommand = new DelegateCommand(p => SelectForegroundColor());
			SelectBackgroundColorCommand = new DelegateCommand(p => SelectBackgroundColor());
			ResetToDefaultsCommand = new DelegateCommand(p => ResetToDefaults());

            // Most properties dereference SelectedCategory, so a category must be chosen before
            // the view binds. Selecting it also sets the green-on-black host color pair.
            SelectFirstCategory();
		}

		public GraphicalAppearanceScheme Scheme
		{
			get { return m_Scheme; }
		}

		public string Name
		{
			get { return m_Scheme.Name; }
			set
			{
				if(value != m_Scheme.Name)
				{
					m_Scheme.Name = value;
					OnPropertyChanged("Name");
				}
			}
		}

		public IList<DisplayAttribute> SortedCategories
		{
			get
			{
				if (m_SortedCategories != null)
					return m_SortedCategories;

				m_SortedCategories = new ObservableCollection<DisplayAttribute>(Scheme);

				bool isModified = true;
				// Bubble sort by ordinal ToString comparison: Move(i + 1, i) swaps neighbours, and
				// passes repeat until none swaps. Each pass spans the count of DisplayCategory
				// names, so one attribute per category is expected. Example: Input, Fields, Border
				// becomes Fields, Border, Input after pass one, Border, Fields, Input after pass
				// two, and pass three makes no swap.
				while (isModified == true)
				{
					isModified = false;
					for (int i = 0; i < Enum.GetNames(typeof(DisplayCategory)).Length - 1; i++)
					{
						if (string.Compare(m_SortedCategories[i].ToString(), m_SortedCategories[i + 1].ToString(), StringComparison.Ordinal) > 0)
						{
							m_SortedCategories.Move(i + 1, i);
							isModified = true;
						}
					}
				}

				return m_SortedCategories;
			}
		}

		public DisplayAttribute SelectedCategory
		{
			get { return m_SelectedCategory; }
			set
			{
				if(value != m_SelectedCategory)
				{
					m_SelectedCategory = value;

					OnPropertyChanged("SelectedCategory");
					// Resets to green-on-black for the new category. The empty property name then
					// tells bindings that every property may have changed, so the font and color
					// fields re-read from the new category.
					SelectGreenOnBlack();
					OnPropertyChanged("");
				}
			}
		}

		public string FontName
		{
			get { return SelectedCategory.FontName; }
			set
			{
				if (value != FontName)
				{
					SelectedCategory.FontName = value;
					OnPropertyChanged("FontName");
				}
			}
		}

		public ICollectionView FontNames
		{
			get
			{
				// The font view is static and so is shared by every scheme view model; it is
				// created and sorted by Name only once.
				if (s_Fonts == null)
				{
					s_Fonts = new CollectionViewSource { Source = InstalledFonts.AllFonts };

					s_Fonts.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
				}

				// The handler is removed before it is added so a repeated getter call never
				// attaches it twice. The filter follows whichever instance last read FontNames.
				if (SelectedCategory.UsesOnlyFixedFonts)
				{
					s_Fonts.Filter -= FilterMonospacedFonts;
					s_Fonts.Filter += FilterMonospacedFonts;
				}
				else
				{
					s_Fonts.Filter -= FilterMonospacedFonts;
				}

				return s_Fonts.View;
			}
		}

		public string FontSize
		{
			get
			{
				if (SelectedCategory.HasFont)
				{
					// Categories without a font show an empty size.
					return SelectedCategory.FontSize.ToString();
				}

				return String.Empty;
			}

			set
			{
				int newVal;
				// Text that isn't an integer, such as "12pt", or that equals the current size is
				// ignored without notice.
				if (Int32.TryParse(value, out newVal) && (newVal!=SelectedCategory.FontSize))
				{
					SelectedCategory.FontSize = newVal;
					OnPropertyChanged("FontSize");
				}
			}
		}

		public IList<int> FontSizes {get { return null; }}

		public bool IsFontBold
		{
			get { return SelectedCategory.IsFontBold; }
			set
			{
				if (value != IsFontBold)
				{
					SelectedCategory.IsFontBold = value;
					OnPropertyChanged("IsFontBold");
				}
			}
		}

		public bool IsFontItalic
		{
			get { return SelectedCategory.IsFontItalic; }
			set
			{
				if(value != IsFontItalic)
				{
					SelectedCategory.IsFontItalic = value;
					OnPropertyChanged("IsFontItalic");
				}
			}
		}

		public bool IsFontUnderline
		{
			get { return SelectedCategory.IsFontUnderline; }
			set
			{
				if (value != IsFontUnderline)
				{
					SelectedCategory.IsFontUnderline = value;
					OnPropertyChanged("IsFontUnderline");
				}
			}
		}

		public string LinkedFontMessage
		{
			get
			{
				if(SelectedCategory.HasLinkedFont)
				{
					// Names the category whose font this one follows.
					return String.Format(UIStrings.LinkedFontMessage, SelectedCategory.LinkedFontAttribute.Name);
				}

				return string.Empty;
			}
		}

		#region ForegroundColor
		HostColors m_SelectedForegroundHostColor;

		public HostColors SelectedForegroundHostColor
		{
			get { return m_SelectedForegroundHostColor; }
			set
			{
				// Also passes SchemeForegroundBrush, because the brush shown depends on which host
				// color is being edited.
				SetProperty(ref m_SelectedForegroundHostColor, value, 
					"SelectedForegroundHostColor", "SchemeForegroundBrush");
			}
		}

		public LookColor SchemeForegroundColor
		{
			// The host color's integer value indexes the category's per-host-color array, so that
			// array needs an entry for every value in use.
			get { return SelectedCategory.ForegroundColors[(int)SelectedForegroundHostColor]; }
			set
			{
				// Writes only the slot for the currently chosen host color.
				SelectedCategory.ForegroundColors[(int)SelectedForegroundHostColor] = value;
				OnPropertyChanged("SchemeForegroundColor");
				OnPropertyChanged("SchemeForegroundBrush");
			}
		}
		#endregion

		#region BackgroundColor
		HostColors m_SelectedBackgroundHostColor;

		public HostColors SelectedBackgroundHostColor
		{
			get { return m_SelectedBackgroundHostColor; }
			set
			{
				SetProperty(ref m_SelectedBackgroundHostColor, value,
					"SelectedBackgroundHostColor", "SchemeBackgroundBrush");
			}
		}

		public LookColor SchemeBackgroundColor
		{
			get { return SelectedCategory.BackgroundColors[(int)SelectedBackgroundHostColor]; }
			set
			{
				SelectedCategory.BackgroundColors[(int)SelectedBackgroundHostColor] = value;
				OnPropertyChanged("SchemeBackgroundColor");
				OnPropertyChanged("SchemeBackgroundBrush");
			}
		}
		#endregion

		#region Brushes
		public Brush SchemeForegroundBrush
		{
			get
			{
				// Categories with no foreground color, or with an empty slot, show as transparent.
				if (!SelectedCategory.HasForegroundColor)
				{
					return Brushes.Transparent;
				}

				if (SchemeForegroundColor == null)
				{
					return Brushes.Transparent;
				}

				return SchemeForegroundColor.ToSolidColorBrush();
			}
		}

		public Brush SchemeBackgroundBrush
		{
			get
			{
				// A category with no background color is drawn as a checkerboard. A white unit
				// square is overlaid by a light gray path covering its top-left and bottom-right
				// quarters. The 1×1 drawing is stretched to a 10-unit absolute viewport and tiled,
				// so each square is 5 units wide.
				if (!SelectedCategory.HasBackgroundColor)
				{
					GeometryDrawing checkerBoardBackground = new GeometryDrawing
					{
						Geometry = new RectangleGeometry(new System.Windows.Rect(0, 0, 1, 1)),
						Brush = Brushes.White,
					};

					GeometryDrawing grayTiles = new GeometryDrawing
					{
						Geometry = Geometry.Parse("M 0,0 L0,0.5 0.5,0.5 0.5,1 1,1 1,0.5 0.5,0.5 0.5,0"),
						Brush = new SolidColorBrush(Color.FromRgb(0xe2, 0xe2, 0xe2)),
					};

					DrawingGroup checkerBoard = new DrawingGroup();
					checkerBoard.Children.Add(checkerBoardBackground);
					checkerBoard.Children.Add(grayTiles);

					DrawingBrush checkerBoardBrush = new DrawingBrush
					{
						Viewport = new System.Windows.Rect(0, 0, 10, 10),
						ViewportUnits = BrushMappingMode.Absolute,
						TileMode = TileMode.Tile,
						Drawing = checkerBoard,
					};

					return checkerBoardBrush;
				}

				if (SchemeBackgroundColor == null)
				{
					return Brushes.Transparent;
				}

				return SchemeBackgroundColor.ToSolidColorBrush();
			}
		}
		#endregion

		public bool IsActive
		{
			get { return m_IsActive; }
			set
			{
				if (value != m_IsActive)
				{
					m_IsActive = value;
					OnPropertyChanged("IsActive");
					OnPropertyChanged("IsActiveImage");
				}
			}
		}

		public ImageSource IsActiveImage
		{
			get
			{
				if (IsActive == false)
					return null;

				return ResourceHelper.LoadImage("lookTickImage", "lookDefaultImage");
			}
		}

		void SelectForegroundColor()
		{
			SchemeForegroundColor = SelectColor(SchemeForegroundColor);
		}

		void SelectBackgroundColor()
		{
			SchemeBackgroundColor = SelectColor(SchemeBackgroundColor);
		}

		/// <summary>
		/// Opens the picker modally over the main window, starting at the current color. The picked
		/// color is returned only when the dialog returns true. Otherwise the original comes back,
		/// so cancelling rewrites the same value and still raises notifications.
		/// </summary>
		LookColor SelectColor(LookColor color)
		{
		    var app = (DeveloperApp) Application.Current;

		    var dlg = new ixrinia.Controls.ColorPickerDialog
			{
				StartingColor = color.ToMediaColor(),
				Owner = app.MainWindow
			};

			var result = dlg.ShowDialog();
			if(result.HasValue == true && result.Value == true)
			{
				return dlg.SelectedColor.ToLookColor();
			}

			return color;
		}

		void ResetToDefaults()
		{
			// Restores defaults for the selected category only, then refreshes every binding.
			Scheme.ApplyDefaults(SelectedCategory);

			OnPropertyChanged("");
			OnPropertyChanged("FontName");
		}

		public void SelectFirstCategory()
		{
			// Takes the first category in sorted order.
			SelectedCategory = SortedCategories[0];
		}

		public void SelectGreenOnBlack()
		{
			SelectedForegroundHostColor = ixrinia.Communications.HostColors.Green;
			SelectedBackgroundHostColor = ixrinia.Communications.HostColors.BlackHigh;
		}

		static void FilterMonospacedFonts(object sender, FilterEventArgs args)
		{
			// The view's source is InstalledFonts.AllFonts, so every item is expected to be a
			// FontInfo.
			var fontNameWithSizes = (InstalledFonts.FontInfo) args.Item;
			// Only fixed-width fonts pass while this handler is attached.
			args.Accepted = fontNameWithSizes.IsFixedWidth;
		}

		public ImageSource ErrorImage
		{
			get
			{
				// The error icon shows whenever the scheme's error dictionary has any entry.
				if (Errors.Count > 0)
				{
					return ResourceHelper.LoadImage("lookErrorImage", "lookDefaultImage");
				}

				return null;
			}
		}

		public IDictionary<string, string> Errors
		{
			get { return m_Scheme.Errors; }
		}

		/// <summary>
		/// The scheme's own Validate result is returned. ErrorImage is refreshed after it runs, and
		/// listeners receive the same Errors dictionary.
		/// </summary>
		public bool Validate()
		{
			var isValid = m_Scheme.Validate();
			OnPropertyChanged("ErrorImage");

			ValidationOccurred(this, new ValidationArgs(Errors));

			return isValid;
		}

		/// <summary>
		/// Starts with an empty delegate so it can be raised without a null check.
		/// </summary>
		public event EventHandler<ValidationArgs> ValidationOccurred = delegate { };
	}
}
