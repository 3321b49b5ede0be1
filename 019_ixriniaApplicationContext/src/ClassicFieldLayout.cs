/*
 * Computes and stores the geometry of one field on a classic screen. SetCtrlSize picks a size from
 * the host field's class and type, mostly by measuring the visible text through CalculateTextSize
 * and adding fixed padding, and fills the Layout and Min values plus per-cell averages. Measured
 * sizes are cached in the property bag and reused while the field's AlignLength stays the same.
 * Assigning Left, Top, Width or Height records the value and has SetScalingProperties turn the
 * affected edges into row or column scaling anchors, which are also kept in the property bag.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
	/// <summary>
	/// State lives in two places: plain geometry on the instance (position, size, minimums,
	/// averages, align position) and cached sizing and scaling entries in PropertyBag under numeric
	/// keys.
	/// </summary>
	public class ClassicFieldLayout : FixedFieldLayoutBase, IClassicFieldLayout
	{
		private ClassicScreenLayout ScreenLayout => (ClassicScreenLayout)base.ScreenLayout;

		/// <summary>
		/// Returns the stored align position moved right by the text width of the caption from its
		/// first decimal symbol onward. Example: InternalAlignPos 100, caption "12.50" with "." as
		/// the symbol, and ".50" measuring 18 gives 118. Without the symbol the stored value comes
		/// back unchanged, and an unset position gives null.
		/// </summary>
		public int? AlignPos
		{
			get
			{
				int? xAlignPos = InternalAlignPos;
				if (xAlignPos.HasValue)
				{
					int index;
					// Ordinal search matches the symbol character by character, whatever the
					// current culture.
					if ((index = Field.Caption.IndexOf(Field.Screen.DecimalSymbol, StringComparison.Ordinal)) >= 0)
					{
						Size textExtent;
						// checked makes an overflowing sum throw instead of wrapping.
						checked
						{
							textExtent = TextExtentContext.Current.GetTextExtent(Font.Info, Field.Caption.Substring(index));
							xAlignPos = InternalAlignPos;
							return (xAlignPos + textExtent.Width);
						}
					}
					xAlignPos = InternalAlignPos;
					return xAlignPos;
				}
				return null;
			}
		}

		internal int? InternalAlignPos
		{
			get
			{
				return m_xAlignPos;
			}
			set
			{
				m_xAlignPos = value;
			}
		}

		/// <summary>
		/// The defaults report the last geometry computed or assigned in this class, not a bag
		/// entry.
		/// </summary>
		public override int LeftDefault => LayoutLeft;

		/// <summary>
		/// Stores the value on the base and in LayoutLeft, then recomputes the left and right
		/// anchors, because the right edge is Left + Width.
		/// </summary>
		public override int Left
		{
			set
			{
				base.Left = value;
				LayoutLeft = value;
				SetScalingProperties(left: true, top: false, right: true, bottom: false);
				// With no bag entry under the key GetTop reads, Top is assigned to itself so the
				// Top setter also runs and derives the top and bottom anchors.
				if (!PropertyBag.IsSet(102))
				{
					Top = Top;
				}
			}
		}

		public override int TopDefault => LayoutTop;

		public override int Top
		{
			set
			{
				base.Top = value;
				LayoutTop = value;
				SetScalingProperties(left: false, top: true, right: false, bottom: true);
				// Mirrors the Left setter: with no entry under the key GetLeft reads, Left is
				// reassigned so the column anchors get derived as well.
				if (!PropertyBag.IsSet(101))
				{
					Left = Left;
				}
			}
		}

		public override int HeightDefault => LayoutHeight;

		/// <summary>
		/// A new height moves the bottom edge, so the row anchors are recomputed.
		/// </summary>
		public override int Height
		{
			set
			{
				base.Height = value;
				LayoutHeight = value;
				SetScalingProperties(left: false, top: true, right: false, bottom: true);
			}
		}

		public override int WidthDefault => LayoutWidth;

		/// <summary>
		/// A new width moves the right edge, so the column anchors are recomputed.
		/// </summary>
		public override int Width
		{
			set
			{
				base.Width = value;
				LayoutWidth = value;
				SetScalingProperties(left: true, top: false, right: true, bottom: false);
			}
		}

		/// <summary>
		/// Marks that InitialLength, InitialWidth and InitialHeight hold a cached measurement;
		/// stored as a short 1 or 0.
		/// </summary>
		private bool HasInitialSize
		{
			get
			{
				return PropertyBag.Get(600, 0) != 0;
			}
			set
			{
				PropertyBag.Set(600, (short)(value ? 1u : 0u));
			}
		}

		/// <summary>
		/// AlignLength at the time of the cached measurement; a different length makes the cache
		/// miss.
		/// </summary>
		private int InitialLength
		{
			get
			{
				return PropertyBag.Get(603, 0);
			}
			set
			{
				PropertyBag.Set(603, value);
			}
		}

		private int InitialWidth
		{
			get
			{
				return PropertyBag.Get(601, 0);
			}
			set
			{
				PropertyBag.Set(601, value);
			}
		}

		private int InitialHeight
		{
			get
			{
				return PropertyBag.Get(602, 0);
			}
			set
			{
				PropertyBag.Set(602, value);
			}
		}

		/// <summary>
		/// The Layout values are the computed geometry that the Default properties return.
		/// </summary>
		internal int LayoutLeft
		{
			get
			{
				return m_x;
			}
			set
			{
				if (value != m_x)
				{
					m_x = value;
				}
			}
		}

		internal int LayoutTop
		{
			get
			{
				return m_y;
			}
			set
			{
				if (value != m_y)
				{
					m_y = value;
				}
			}
		}

		internal int LayoutWidth
		{
			get
			{
				return m_cx;
			}
			set
			{
				if (value != m_cx)
				{
					m_cx = value;
				}
			}
		}

		internal int LayoutHeight
		{
			get
			{
				return m_cy;
			}
			set
			{
				if (value != m_cy)
				{
					m_cy = value;
				}
			}
		}

		/// <summary>
		/// Smallest size the field is given; most sizing cases clamp it so it does not exceed the
		/// layout size.
		/// </summary>
		internal int MinWidth
		{
			get
			{
				return m_cxMin;
			}
			set
			{
				m_cxMin = value;
			}
		}

		internal int MinHeight
		{
			get
			{
				return m_cyMin;
			}
			set
			{
				m_cyMin = value;
			}
		}

		/// <summary>
		/// Size per character cell, MinWidth / AlignWidth, or 0 when AlignWidth is not positive.
		/// </summary>
		internal float AverageWidth
		{
			get
			{
				return m_cxAvg;
			}
			set
			{
				m_cxAvg = value;
			}
		}

		internal float AverageHeight
		{
			get
			{
				return m_cyAvg;
			}
			set
			{
				m_cyAvg = value;
			}
		}

		/// <summary>
		/// The Scaling entries hold the column or row, offset and minimum that SetScalingProperties
		/// gets for each edge; each reads 0 when unset.
		/// </summary>
		internal int ScalingLeftColumn
		{
			get
			{
				return PropertyBag.Get(500, 0);
			}
			set
			{
				PropertyBag.Set(500, value);
			}
		}

		internal int ScalingRightColumn
		{
			get
			{
				return PropertyBag.Get(501, 0);
			}
			set
			{
				PropertyBag.Set(501, value);
			}
		}

		internal int ScalingTopRow
		{
			get
			{
				return PropertyBag.Get(502, 0);
			}
			set
			{
				PropertyBag.Set(502, value);
			}
		}

		internal int ScalingBottomRow
		{
			get
			{
				return PropertyBag.Get(503, 0);
			}
			set
			{
				PropertyBag.Set(503, value);
			}
		}

		internal int ScalingLeftOffset
		{
			get
			{
				return PropertyBag.Get(504, 0);
			}
			set
			{
				PropertyBag.Set(504, value);
			}
		}

		internal int ScalingRightOffset
		{
			get
			{
				return PropertyBag.Get(505, 0);
			}
			set
			{
				PropertyBag.Set(505, value);
			}
		}

		internal int ScalingTopOffset
		{
			get
			{
				return PropertyBag.Get(506, 0);
			}
			set
			{
				PropertyBag.Set(506, value);
			}
		}

		internal int ScalingBottomOffset
		{
			get
			{
				return PropertyBag.Get(507, 0);
			}
			set
			{
				PropertyBag.Set(507, value);
			}
		}

		internal int ScalingLeftMin
		{
			get
			{
				return PropertyBag.Get(508, 0);
			}
			set
			{
				PropertyBag.Set(508, value);
			}
		}

		internal int ScalingRightMin
		{
			get
			{
				return PropertyBag.Get(509, 0);
			}
			set
			{
				PropertyBag.Set(509, value);
			}
		}

		internal int ScalingTopMin
		{
			get
			{
				return PropertyBag.Get(510, 0);
			}
			set
			{
				PropertyBag.Set(510, value);
			}
		}

		internal int ScalingBottomMin
		{
			get
			{
				return PropertyBag.Get(511, 0);
			}
			set
			{
				PropertyBag.Set(511, value);
			}
		}

		private int m_x { get; set; }

		private int m_y { get; set; }

		private int m_cx { get; set; }

		private int m_cy { get; set; }

		private int m_cxMin { get; set; }

		private int m_cyMin { get; set; }

		private float m_cxAvg { get; set; }

		private float m_cyAvg { get; set; }

		/// <summary>
		/// Null means no align position, and AlignPos then returns null.
		/// </summary>
		private int? m_xAlignPos { get; set; }

		public ClassicFieldLayout()
		{
		}

		/// <summary>
		/// Unlike the properties above, these let the caller choose the value returned when the key
		/// is absent.
		/// </summary>
		internal int GetScalingLeftColumn(int _default)
		{
			return PropertyBag.Get(500, _default);
		}

		internal int GetScalingRightColumn(int _default)
		{
			return PropertyBag.Get(501, _default);
		}

		internal int GetScalingTopRow(int _default)
		{
			return PropertyBag.Get(502, _default);
		}

		internal int GetScalingBottomRow(int _default)
		{
			return PropertyBag.Get(503, _default);
		}

		internal int GetScalingLeftOffset(int _default)
		{
			return PropertyBag.Get(504, _default);
		}

		internal int GetScalingRightOffset(int _default)
		{
			return PropertyBag.Get(505, _default);
		}

		internal int GetScalingTopOffset(int _default)
		{
			return PropertyBag.Get(506, _default);
		}

		internal int GetScalingBottomOffset(int _default)
		{
			return PropertyBag.Get(507, _default);
		}

		internal int GetScalingLeftMin(int _default)
		{
			return PropertyBag.Get(508, _default);
		}

		internal int GetScalingRightMin(int _default)
		{
			return PropertyBag.Get(509, _default);
		}

		internal int GetScalingTopMin(int _default)
		{
			return PropertyBag.Get(510, _default);
		}

		internal int GetScalingBottomMin(int _default)
		{
			return PropertyBag.Get(511, _default);
		}

		/// <summary>
		/// GetLeft and GetTop read the same keys that the Top and Left setters test with IsSet.
		/// </summary>
		internal int GetLeft(int _default)
		{
			return PropertyBag.Get(101, _default);
		}

		internal int GetTop(int _default)
		{
			return PropertyBag.Get(102, _default);
		}

		internal int GetWidth(int _default)
		{
			return PropertyBag.Get(103, _default);
		}

		internal int GetHeight(int _default)
		{
			return PropertyBag.Get(104, _default);
		}

		/// <summary>
		/// Zeroes the instance geometry and clears the align position; this override does not
		/// remove cached sizes or scaling anchors from the bag.
		/// </summary>
		public override void ResetLayout()
		{
			base.ResetLayout();
			m_x = 0;
			m_y = 0;
			m_cx = 0;
			m_cy = 0;
			m_cxMin = 0;
			m_cyMin = 0;
			m_cxAvg = 0f;
			m_cyAvg = 0f;
			m_xAlignPos = null;
		}

		/// <summary>
		/// The cast throws unless the argument is a ClassicFieldLayout.
		/// </summary>
		protected override void Copy(FixedFieldLayoutBase fieldLayout)
		{
			Copy((ClassicFieldLayout)fieldLayout);
		}

		/// <summary>
		/// Copies position, size and align position only; minimum and average sizes are not copied.
		/// </summary>
		private void Copy(ClassicFieldLayout fieldLayout)
		{
			m_x = fieldLayout.m_x;
			m_y = fieldLayout.m_y;
			m_cx = fieldLayout.m_cx;
			m_cy = fieldLayout.m_cy;
			m_xAlignPos = fieldLayout.m_xAlignPos;
			base.Copy(fieldLayout);
		}

		/// <summary>
		/// Rebuilds the font with its height and width scaled by percent; with no font it does
		/// nothing.
		/// </summary>
		public void ScaleFontByPercent(int percent)
		{
			if (Font == null)
			{
				return;
			}
			Win32Pinvoke.LOGFONT lpLogFont = new Win32Pinvoke.LOGFONT();
			// GetObject returns the number of bytes written, so the sizes must match for the
			// LOGFONT to be fully read.
			if (Marshal.SizeOf(typeof(Win32Pinvoke.LOGFONT)) == Win32Pinvoke.GetObject(Font.Handle, Marshal.SizeOf(typeof(Win32Pinvoke.LOGFONT)), lpLogFont))
			{
				// Example: lfHeight -16 at 75% gives 12. Integer division truncates, and the
				// height and any non-zero width are clamped to at least 1 so the font never
				// collapses to zero size. A zero width keeps the default aspect.
				int width = Math.Abs(lpLogFont.lfWidth) * percent / 100;
				int height = Math.Abs(lpLogFont.lfHeight) * percent / 100;
				lpLogFont.lfWidth = lpLogFont.lfWidth == 0 ? 0 : Math.Max(1, width);
				// A negative lfHeight asks GDI for the character height rather than the cell
				// height.
				lpLogFont.lfHeight = -Math.Max(1, height);
				FontHandle logFont = null;
				// Font is replaced only when creation succeeds; otherwise the old font stays.
				if (FontHandle.TryCreateFontFallback(lpLogFont, MaintainAspectRatio, ref logFont))
				{
					Font = FontHandle.Copy(logFont);
				}
			}
		}

		/// <summary>
		/// Restores the cached size when one exists for the current AlignLength and reports whether
		/// it did. Example: cached width 80 and a stored width of 79 under the key GetWidth reads;
		/// the stored width becomes 80 and the right-column anchor entry is removed.
		/// </summary>
		private bool CheckForExistingSize()
		{
			if (HasInitialSize && HostField.AlignLength == InitialLength)
			{
				LayoutWidth = InitialWidth;
				LayoutHeight = InitialHeight;
				checked
				{
					int storedWidth = PropertyBag.Get(103, 0);
					// A stored width of zero is left alone; only a shortfall of exactly one is
					// corrected.
					if (storedWidth != 0 && storedWidth == LayoutWidth - 1)
					{
						PropertyBag.Set(103, (short)(storedWidth + 1));
						PropertyBag.Remove(501);
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Measures the visible text, adds one to the height and caches the result; the cached
		/// height already includes that one, so a reused size is not grown again.
		/// </summary>
		private void CalculateMenuItemSize()
		{
			if (CheckForExistingSize())
			{
				return;
			}
			string text = HostField.VisibleText;
			// Empty text is measured as "0", giving the height of one character instead of zero.
			if (string.IsNullOrEmpty(text))
			{
				text = "0";
			}
			Size size = CalculateTextSize(text);
			size.Height++;
			LayoutWidth = size.Width;
			LayoutHeight = size.Height;
			HasInitialSize = true;
			InitialLength = HostField.AlignLength;
			InitialWidth = LayoutWidth;
			InitialHeight = LayoutHeight;
		}

		/// <summary>
		/// Measures nothing: on a cache miss it caches whatever LayoutWidth and LayoutHeight
		/// already hold.
		/// </summary>
		private void CalculateButtonSize()
		{
			if (!CheckForExistingSize())
			{
				HasInitialSize = true;
				InitialLength = HostField.AlignLength;
				InitialWidth = LayoutWidth;
				InitialHeight = LayoutHeight;
			}
		}

		/// <summary>
		/// Order matters: the Input or Hidden base size comes first, CustomSetControlSize may then
		/// replace it by type, and the averages are recomputed at the end from the final minimums.
		/// </summary>
		internal void SetCtrlSize()
		{
			checked
			{
				if (HostField.Class == FieldClass.Input || HostField.Class == FieldClass.Hidden)
				{
					// Example: CharWidth 8, AlignLength 10 and CharHeight 16 give 80 by 16, then
					// 86 by 22 for a multiline field or 80 by 17 otherwise.
					LayoutWidth = CharWidth * HostField.AlignLength;
					LayoutHeight = CharHeight;
					if (Field.HostField.Type == FieldType.Multiline)
					{
						LayoutWidth += 6;
						LayoutHeight += 6;
					}
					else
					{
						LayoutHeight++;
					}
					MinWidth = LayoutWidth;
					MinHeight = LayoutHeight;
					// Guards the division; a non-positive AlignWidth gives an average of 0.
					if (HostField.AlignWidth > 0)
					{
						AverageWidth = (float)MinWidth / (float)HostField.AlignWidth;
					}
					else
					{
						AverageWidth = 0f;
					}
					if (HostField.AlignHeight > 0)
					{
						AverageHeight = (float)MinHeight / (float)HostField.AlignHeight;
					}
					else
					{
						AverageHeight = 0f;
					}
				}
				CustomSetControlSize();
				bool isUnderlined = HostField.HostAttribute.IsUnderlined;
				// Underline or column separators supply the default used when key 114 is absent
				// from the bag.
				isUnderlined = (HostField.HostAttribute.IsColumnSeparators || isUnderlined);
				// Protected fields with that setting get one more unit of height; an entry under
				// the key GetHeight reads then overrides the height, while MinHeight still grows
				// by one.
				if (PropertyBag.Get(114, isUnderlined) && HostField.IsProtected)
				{
					LayoutHeight++;
					LayoutHeight = PropertyBag.Get(104, (short)LayoutHeight);
					MinHeight++;
				}
				// Recomputed because CustomSetControlSize and the step above can change the
				// minimums.
				if (HostField.AlignWidth > 0)
				{
					AverageWidth = (float)MinWidth / (float)HostField.AlignWidth;
				}
				else
				{
					AverageWidth = 0f;
				}
				if (HostField.AlignHeight > 0)
				{
					AverageHeight = (float)MinHeight / (float)HostField.AlignHeight;
				}
				else
				{
					AverageHeight = 0f;
				}
			}
		}

		/// <summary>
		/// Sets layout and minimum sizes by field type; most cases finish by clamping the minimums
		/// to the layout size.
		/// </summary>
		private void CustomSetControlSize()
		{
			switch (Field.HostField.Type)
			{
			case FieldType.Table:
			case FieldType.Application:
			{
				CalculateTextSize();
				checked
				{
					// At least one character cell per aligned character, even for shorter text.
					LayoutWidth = Math.Max(LayoutWidth, CharWidth * HostField.AlignLength);
					// Key 201 defaults to 0 here; zero adds 2 each way, any other value adds 6 and
					// puts the minimum width 4 above the measured width.
					if (PropertyBag.Get(201, (short)0) == 0)
					{
						MinWidth = LayoutWidth;
						MinHeight = LayoutHeight + 2;
						LayoutWidth += 2;
						LayoutHeight += 2;
					}
					else
					{
						MinWidth = LayoutWidth + 4;
						MinHeight = LayoutHeight + 6;
						LayoutWidth += 6;
						LayoutHeight += 6;
					}
					MinWidth = Math.Min(MinWidth, LayoutWidth);
					MinHeight = Math.Min(MinHeight, LayoutHeight);
					break;
				}
			}
			case FieldType.FieldSubset:
			{
				CalculateTextSize();
				checked
				{
					LayoutWidth = Math.Max(LayoutWidth, CharWidth * HostField.AlignLength);
					// For subsets the default of key 201 follows the screen's output border
					// setting; both branches add 6, differing only in the minimums.
					ixrinia.Fields.BorderStyle borderStyle = Field.Screen.HostScreen.ShowOutputBorders ? ixrinia.Fields.BorderStyle.Fixed3d : ixrinia.Fields.BorderStyle.None;
					if (PropertyBag.Get(201, (short)borderStyle) == 0)
					{
						MinWidth = LayoutWidth;
						MinHeight = LayoutHeight + 2;
						LayoutWidth += 6;
						LayoutHeight += 6;
					}
					else
					{
						MinWidth = LayoutWidth + 4;
						MinHeight = LayoutHeight + 6;
						LayoutWidth += 6;
						LayoutHeight += 6;
					}
					MinWidth = Math.Min(MinWidth, LayoutWidth);
					MinHeight = Math.Min(MinHeight, LayoutHeight);
					break;
				}
			}
			case FieldType.Multiline:
			case FieldType.Combobox:
			case FieldType.Date:
			case FieldType.ExpandableTable:
			case FieldType.TableDateScroller:
				CalculateTextSize();
				checked
				{
					LayoutWidth = Math.Max(LayoutWidth, CharWidth * HostField.AlignLength);
					LayoutWidth += 6;
					LayoutHeight += 6;
					MinWidth = LayoutWidth;
					MinHeight = LayoutHeight;
					// Multiline skips this block; the other four types get extra width, and their
					// AlignWidth is reset from Width.
					if (Field.HostField.Type == FieldType.Date || Field.HostField.Type == FieldType.Combobox || Field.HostField.Type == FieldType.TableDateScroller || Field.HostField.Type == FieldType.ExpandableTable)
					{
						// A static table scroller drops the measured text width for one cell per
						// aligned character plus 6, and may shrink to half of that.
						if (HostField.Class == FieldClass.StaticTableScroller)
						{
							LayoutWidth = CharWidth * HostField.AlignLength;
							LayoutWidth += 6;
							MinWidth = LayoutWidth / 2;
						}
						else
						{
							// Otherwise 14 more is added and the minimum follows the full width.
							LayoutWidth = LayoutWidth + 13 + 1;
							MinWidth = LayoutWidth;
						}
						bool addExtraWidth = true;
						HostField.AlignWidth = HostField.Width;
						Screen screen = Field.Screen;
						// AlignWidth gets one extra column unless a non-zapped submenu indicator
						// or hotspot on the same screen links to this field; the scan stops at the
						// first such link.
						for (int i = 0; i < screen.FieldCount; i = checked(i + 1))
						{
							if (!screen[i].HostField.IsZapped && (screen[i].HostField.Type == FieldType.SubmenuChoiceIndicator || screen[i].Class == FieldClass.HotSpot) && screen[i].Link != null && screen[i].Link == Field)
							{
								addExtraWidth = false;
								break;
							}
						}
						if (addExtraWidth)
						{
							checked
							{
								HostField.AlignWidth++;
							}
						}
					}
					MinWidth = Math.Min(MinWidth, LayoutWidth);
					MinHeight = Math.Min(MinHeight, LayoutHeight);
					break;
				}
			case FieldType.Graphics:
				checked
				{
					// Example: AlignWidth 10 and CharWidth 8 give a width of 86 and a minimum of
					// 43; the minimum height is at least two character rows plus 6.
					LayoutWidth = HostField.AlignWidth * CharWidth + 6;
					LayoutHeight = HostField.AlignHeight * CharHeight + 6;
					MinWidth = LayoutWidth / 2;
					MinHeight = Math.Max(CharHeight * 2 + 6, LayoutHeight / 2);
					MinWidth = Math.Min(MinWidth, LayoutWidth);
					MinHeight = Math.Min(MinHeight, LayoutHeight);
					break;
				}
			case FieldType.Picture:
				CalculateTextSize();
				checked
				{
					LayoutWidth = Math.Max(LayoutWidth, CharWidth * HostField.AlignLength);
					LayoutWidth += 18;
					LayoutHeight += 6;
					MinWidth = LayoutWidth;
					MinHeight = LayoutHeight;
					MinWidth = Math.Min(MinWidth, LayoutWidth);
					MinHeight = Math.Min(MinHeight, LayoutHeight);
					break;
				}
			case FieldType.ProgressBar:
				checked
				{
					// Fixed width of 17 and one character row plus 6 as height, whatever the text.
					LayoutWidth = 17;
					LayoutHeight = CharHeight;
					LayoutHeight += 6;
					MinWidth = LayoutWidth;
					MinHeight = LayoutHeight;
					MinWidth = Math.Min(MinWidth, LayoutWidth);
					MinHeight = Math.Min(MinHeight, LayoutHeight);
					break;
				}
			case FieldType.PushbuttonHotspotAction:
				checked
				{
					// A hotspot takes its linked field's height; the link's layout must be a
					// ClassicFieldLayout or the cast throws.
					if (HostField.Class == FieldClass.HotSpot)
					{
						LayoutWidth = 15;
						if (Field.Link != null)
						{
							LayoutHeight = ((ClassicFieldLayout)Field.Link.Layout).LayoutHeight;
						}
						else
						{
							LayoutHeight = CharHeight + 6;
						}
					}
					else if (HostField.Class != FieldClass.PushButtonSelect)
					{
						// Other button classes keep their current size, which is cached on first
						// use.
						CalculateButtonSize();
					}
					else
					{
						LayoutHeight = 1;
						LayoutWidth = 15;
					}
					// Both classes are raised to at least 17 by 17, so the widths of 15 set above
					// end up as 17.
					if (HostField.Class == FieldClass.HotSpot || HostField.Class == FieldClass.PushButtonSelect)
					{
						LayoutWidth = Math.Max(LayoutWidth, 17);
						LayoutHeight = Math.Max(LayoutHeight, 17);
					}
					MinWidth = LayoutWidth;
					MinHeight = LayoutHeight;
					break;
				}
			case FieldType.SubmenuChoiceIndicator:
				checked
				{
					// Sized like a hotspot: the linked field's height, or one character row plus
					// 6, with a floor of 17 on both sides.
					LayoutWidth = 15;
					if (Field.Link != null)
					{
						LayoutHeight = ((ClassicFieldLayout)Field.Link.Layout).LayoutHeight;
					}
					else
					{
						LayoutHeight = CharHeight + 6;
					}
					LayoutWidth = Math.Max(LayoutWidth, 17);
					LayoutHeight = Math.Max(LayoutHeight, 17);
					MinWidth = LayoutWidth;
					MinHeight = LayoutHeight;
					break;
				}
			case FieldType.MenuItem:
				checked
				{
					// The menu item height already carries one extra unit; 6 more is added here,
					// and MinHeight is 2 above the measured height.
					CalculateMenuItemSize();
					MinWidth = LayoutWidth;
					MinHeight = LayoutHeight + 2;
					LayoutWidth += 6;
					LayoutHeight += 6;
					MinWidth = Math.Min(MinWidth, LayoutWidth);
					MinHeight = Math.Min(MinHeight, LayoutHeight);
					break;
				}
			case FieldType.Progress:
				CalculateTextSize();
				checked
				{
					// Fixed height of 8; the minimum width is one character cell.
					LayoutWidth = CharWidth * HostField.AlignLength;
					LayoutHeight = 8;
					MinWidth = CharWidth;
					MinHeight = 8;
					MinWidth = Math.Min(MinWidth, LayoutWidth);
					MinHeight = Math.Min(MinHeight, LayoutHeight);
					break;
				}
			case FieldType.Radio:
				CalculateTextSize();
				checked
				{
					// Only the height grows, and the results go to the scaled character sizes;
					// MinWidth and MinHeight keep the values they held before this call.
					LayoutHeight += 3;
					CharWidthScaled = LayoutWidth;
					CharHeightScaled = LayoutHeight + 3;
					break;
				}
			case FieldType.CheckboxLabel:
			case FieldType.Label:
			{
				CalculateTextSize();
				checked
				{
					LayoutWidth = Math.Max(LayoutWidth, CharWidth * HostField.AlignLength);
					// Unprotected labels get 4 extra width, protected ones 2.
					if (!HostField.IsProtected)
					{
						LayoutWidth += 4;
					}
					else
					{
						LayoutWidth += 2;
					}
					LayoutHeight += 3;
					Field link = Field.Link;
					// Each edge shared with the linked field adds 2. Example: the same column and
					// the same row add 2 to the width and 2 to the height.
					if (link != null)
					{
						if (HostField.Column == link.HostField.Column)
						{
							LayoutWidth += 2;
						}
						if (HostField.Column + HostField.Width == link.HostField.Column + link.HostField.Width)
						{
							LayoutWidth += 2;
						}
						if (HostField.Row == link.HostField.Row)
						{
							LayoutHeight += 2;
						}
						if (HostField.Row + HostField.Height == link.HostField.Row + link.HostField.Height)
						{
							LayoutHeight += 2;
						}
					}
					MinWidth = LayoutWidth;
					MinHeight = LayoutHeight;
					MinWidth = Math.Min(MinWidth, LayoutWidth);
					MinHeight = Math.Min(MinHeight, LayoutHeight);
					break;
				}
			}
			case FieldType.Pushbutton:
			{
				CalculateTextSize();
				checked
				{
					LayoutWidth += 6;
					LayoutHeight += 6;
					// Pushbuttons may shrink to half their padded size.
					MinWidth = LayoutWidth / 2;
					MinHeight = LayoutHeight / 2;
					MinWidth = Math.Min(MinWidth, LayoutWidth);
					MinHeight = Math.Min(MinHeight, LayoutHeight);
					break;
				}
			}
			// Other types keep their size and use it as the minimum.
			default:
				MinWidth = LayoutWidth;
				MinHeight = LayoutHeight;
				break;
			}
		}

		/// <summary>
		/// Uses the cached size when AlignLength matches, otherwise measures the visible text and
		/// refills the cache. Unlike CheckForExistingSize, it skips the width correction for added
		/// fields.
		/// </summary>
		protected void CalculateTextSize()
		{
			if (HasInitialSize && HostField.AlignLength == InitialLength)
			{
				LayoutWidth = InitialWidth;
				LayoutHeight = InitialHeight;
				checked
				{
					if (!HostField.IsAdded)
					{
						int storedWidth = PropertyBag.Get(103, 0);
						if (storedWidth != 0 && storedWidth == LayoutWidth - 1)
						{
							PropertyBag.Set(103, (short)(storedWidth + 1));
							PropertyBag.Remove(501);
						}
					}
					return;
				}
			}
			string text = HostField.VisibleText;
			if (string.IsNullOrEmpty(text))
			{
				text = "0";
			}
			Size size = CalculateTextSize(text);
			LayoutWidth = size.Width;
			LayoutHeight = size.Height;
			HasInitialSize = true;
			InitialLength = HostField.AlignLength;
			InitialWidth = LayoutWidth;
			InitialHeight = LayoutHeight;
		}

		/// <summary>
		/// Converts the chosen edges into scaling anchors through the screen layout; an anchor is
		/// stored only when the conversion reports success, so on failure the earlier bag entries
		/// stay.
		/// </summary>
		private void SetScalingProperties(bool left, bool top, bool right, bool bottom)
		{
			int column = 0;
			int row = 0;
			int offset = 0;
			int minimum = 0;
			Size size = ScreenLayout.DefaultScreenSize();
			checked
			{
				int screenWidth = size.Width;
				int screenHeight = size.Height;
				int leftOffset = ScreenLayout.LeftOffset;
				int topOffset = ScreenLayout.TopOffset;
				// The reference size is the larger of the default screen size and this screen's
				// size, in each direction.
				if (Field.Screen.Width > screenWidth)
				{
					screenWidth = Field.Screen.Width;
				}
				if (Field.Screen.Height > screenHeight)
				{
					screenHeight = Field.Screen.Height;
				}
				int scaleWidth = screenWidth;
				int scaleHeight = screenHeight;
				// A popup whose HasPs is false scales against its own size instead.
				if (Field.Screen.Popup && !Field.Screen.HasPs)
				{
					scaleWidth = Field.Screen.Width;
					scaleHeight = Field.Screen.Height;
				}
				if (left)
				{
					int scaledLeft = Left;
					scaledLeft = ClassicScreenLayout.ScaleLeft(scaledLeft, leftOffset, screenWidth, scaleWidth);
					// Left and top edges pass -1, right and bottom pass 1; the column, row, offset
					// and minimum variables are shared, and each call overwrites them.
					if (ScreenLayout.XToScale(scaledLeft - 9, -1, ref column, ref offset, ref minimum))
					{
						ScalingLeftColumn = column;
						ScalingLeftOffset = offset;
						ScalingLeftMin = minimum;
					}
				}
				if (top)
				{
					int scaledTop = Top;
					scaledTop = ClassicScreenLayout.ScaleTop(scaledTop, topOffset, screenHeight, scaleHeight);
					if (ScreenLayout.YToScale(scaledTop - 4, -1, ref row, ref offset, ref minimum))
					{
						ScalingTopRow = row;
						ScalingTopOffset = offset;
						ScalingTopMin = minimum;
					}
				}
				if (right)
				{
					// The right and bottom edges are Left + Width and Top + Height; checked makes
					// an overflowing sum throw.
					int scaledRight = checked(Left + Width);
					scaledRight = ClassicScreenLayout.ScaleLeft(scaledRight, leftOffset, screenWidth, scaleWidth);
					if (ScreenLayout.XToScale(scaledRight - 9, 1, ref column, ref offset, ref minimum))
					{
						ScalingRightColumn = column;
						ScalingRightOffset = offset;
						ScalingRightMin = minimum;
					}
				}
				if (bottom)
				{
					int scaledBottom = checked(Top + Height);
					scaledBottom = ClassicScreenLayout.ScaleTop(scaledBottom, topOffset, screenHeight, scaleHeight);
					if (ScreenLayout.YToScale(scaledBottom - 4, 1, ref row, ref offset, ref minimum))
					{
						ScalingBottomRow = row;
						ScalingBottomOffset = offset;
						ScalingBottomMin = minimum;
					}
				}
			}
		}
	}
}
