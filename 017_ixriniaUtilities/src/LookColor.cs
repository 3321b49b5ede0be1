/*
 * Holds a colour as either a fixed RGB value with alpha or a system colour index that is looked up
 * in a shared table each time its channels are read. LoadWindowsSystemColors refreshes that table,
 * so every existing system colour follows the desktop after the call. TryParse and ToString give
 * the text form. FromCOLORREF and ToCOLORREF give the numeric form, with the high bit marking an
 * index. LookColorConverter and LookColorMarshaler route strings, integers and native values
 * through those same methods.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace ixrinia.Utilities
{
    /// <summary>
    /// A colour as the product stores it: either an RGB value with alpha, or one of the Windows
    /// system colours (<see cref="SystemColors"/>) that is resolved when it is read. As a
    /// COLORREF a system colour is 0x80000000 | index (the OLE_COLOR form).
    /// </summary>
    [TypeConverter(typeof(LookColorConverter))]
    public class LookColor : IEquatable<LookColor>
    {
        #region constants

        /// <summary>
        /// Int forms of black and white; the upper-case names are aliases with the same values.
        /// </summary>
        public const int Black = 0x000000;
        public const int BLACK = Black;
        public const int White = 0xFFFFFF;
        public const int WHITE = White;

        /// <summary>
        /// COLORREF byte order, 0x00BBGGRR, so red sits in the low byte (RGB_RED is 0x0000FF) and
        /// blue in the third (RGB_BLUE is 0xFF0000).
        /// </summary>
        public const uint RGB_BLACK = 0x000000;
        public const uint RGB_DKRED = 0x000080;
        public const uint RGB_DKGREEN = 0x008000;
        public const uint RGB_DKYELLOW = 0x008080;
        public const uint RGB_DKBLUE = 0x800000;
        public const uint RGB_DKPINK = 0x800080;
        public const uint RGB_DKCYAN = 0x808000;
        public const uint RGB_GRAY = 0xC0C0C0;
        public const uint RGB_DKGRAY = 0x808080;
        public const uint RGB_RED = 0x0000FF;
        public const uint RGB_GREEN = 0x00FF00;
        public const uint RGB_YELLOW = 0x00FFFF;
        public const uint RGB_BLUE = 0xFF0000;
        public const uint RGB_PINK = 0xFF00FF;
        public const uint RGB_CYAN = 0xFFFF00;
        public const uint RGB_WHITE = 0xFFFFFF;
        /// <summary>
        /// Same value as RGB_GRAY.
        /// </summary>
        public const uint CL_SILVER = 0xC0C0C0;

        /// <summary>
        /// The high bit that ToCOLORREF sets and FromCOLORREF tests to tell an index from an RGB
        /// value.
        /// </summary>
        private const uint SystemColorFlag = 0x80000000;

        #endregion

        #region system colours

        /// <summary>
        /// RGB of each system colour by index; the Windows defaults until
        /// <see cref="LoadWindowsSystemColors"/> reads the current ones.
        /// </summary>
        private static readonly uint[] s_SystemColors =
        {
            0xC8C8C8, 0x000000, 0xD1B499, 0xDBCDBF, 0xF0F0F0, 0xFFFFFF, 0x646464, 0x000000, 0x000000,
            0x000000, 0xB4B4B4, 0xFCF7F4, 0xABABAB, 0xFF9933, 0xFFFFFF, 0xF0F0F0, 0xA0A0A0, 0x6D6D6D,
            0x000000, 0x544E43, 0xFFFFFF, 0x696969, 0xE3E3E3, 0x000000, 0xE1FFFF,
        };

        /// <summary>
        /// Alpha 0 with RGB 0. TryParse hands back this same instance for the name, which is
        /// harmless because every field is readonly.
        /// </summary>
        public static readonly LookColor Transparent = new LookColor(0, 0, 0, 0);

        /// <summary>
        /// Reads the current system colours of the desktop into the table used by system colours.
        /// </summary>
        public static void LoadWindowsSystemColors()
        {
            // A colour's position in this array is the table index it is stored under, so
            // reordering it changes what each index resolves to.
            var colors = new[]
            {
                System.Drawing.SystemColors.ScrollBar, System.Drawing.SystemColors.Desktop,
                System.Drawing.SystemColors.ActiveCaption, System.Drawing.SystemColors.InactiveCaption,
                System.Drawing.SystemColors.Menu, System.Drawing.SystemColors.Window,
                System.Drawing.SystemColors.WindowFrame, System.Drawing.SystemColors.MenuText,
                System.Drawing.SystemColors.WindowText, System.Drawing.SystemColors.ActiveCaptionText,
                System.Drawing.SystemColors.ActiveBorder, System.Drawing.SystemColors.InactiveBorder,
                System.Drawing.SystemColors.AppWorkspace, System.Drawing.SystemColors.Highlight,
                System.Drawing.SystemColors.HighlightText, System.Drawing.SystemColors.Control,
                System.Drawing.SystemColors.ControlDark, System.Drawing.SystemColors.GrayText,
                System.Drawing.SystemColors.ControlText, System.Drawing.SystemColors.InactiveCaptionText,
                System.Drawing.SystemColors.ControlLightLight, System.Drawing.SystemColors.ControlDarkDark,
                System.Drawing.SystemColors.ControlLight, System.Drawing.SystemColors.InfoText,
                System.Drawing.SystemColors.Info,
            };
            // Shares the lock with INDEXTORGB so a read never sees the table half refreshed.
            lock (s_SystemColors)
            {
                // Stops at the shorter of the two lengths, so a length mismatch never indexes past
                // either array.
                for (int i = 0; i < colors.Length && i < s_SystemColors.Length; i++)
                {
                    // Only R, G and B are stored; the desktop colour's alpha is dropped.
                    s_SystemColors[i] = ConvertToCOLORREF(colors[i].R, colors[i].G, colors[i].B);
                }
            }
        }

        /// <summary>
        /// The RGB COLORREF of the system colour with the given index (0 for an unknown index).
        /// </summary>
        public static uint INDEXTORGB(int index)
        {
            lock (s_SystemColors)
            {
                // An out-of-range index gives 0, which reads as black.
                return index >= 0 && index < s_SystemColors.Length ? s_SystemColors[index] : 0;
            }
        }

        #endregion

        /// <summary>
        /// Meaningful only when m_Index is -1; for a system colour it stays 0 and the table
        /// supplies the RGB.
        /// </summary>
        private readonly uint m_ColorRef;
        private readonly byte m_Alpha;
        /// <summary>
        /// -1 marks an RGB colour; 0 or more is the system colour index used by IsSystemColor, Rgb,
        /// ToCOLORREF and equality.
        /// </summary>
        private readonly int m_Index;

        #region construction

        /// <summary>
        /// Opaque black.
        /// </summary>
        public LookColor() : this(0, 0, 0)
        {
        }

        public LookColor(byte r, byte g, byte b) : this(r, g, b, 255)
        {
        }

        public LookColor(byte r, byte g, byte b, byte a)
        {
            // Packed as COLORREF: r=0x12, g=0x34, b=0x56 gives 0x563412.
            m_ColorRef = ConvertToCOLORREF(r, g, b);
            m_Alpha = a;
            m_Index = -1;
        }

        /// <summary>
        /// Stores only the index; R, G and B are resolved through INDEXTORGB on each read.
        /// </summary>
        public LookColor(SystemColors systemColor)
        {
            m_Index = (int)systemColor;
            m_Alpha = 255;
        }

        /// <summary>
        /// Builds the colour from any text <see cref="TryParse"/> accepts.
        /// </summary>
        public LookColor(string text)
        {
            if (!TryParse(text, out var color))
            {
                throw new FormatException($"'{text}' is not a colour.");
            }

            // A constructor cannot return the parsed instance, so its three fields are copied
            // instead.
            m_ColorRef = color.m_ColorRef;
            m_Alpha = color.m_Alpha;
            m_Index = color.m_Index;
        }

        public static LookColor RGB(byte r, byte g, byte b)
        {
            return new LookColor(r, g, b);
        }

        public static LookColor FromIndex(int index)
        {
            return new LookColor((SystemColors)index);
        }

        /// <summary>
        /// A COLORREF (0x00BBGGRR) or, with the high bit set, a system colour index.
        /// </summary>
        public static LookColor FromCOLORREF(uint colorRef)
        {
            if ((colorRef & SystemColorFlag) != 0)
            {
                // Only the low byte becomes the index, so 0x80000010 gives index 16.
                return FromIndex((int)(colorRef & 0xFF));
            }

            // Unpacks 0x00BBGGRR into separate channels; the result is opaque because this
            // overload sets alpha 255.
            return new LookColor((byte)(colorRef & 0xFF), (byte)((colorRef >> 8) & 0xFF), (byte)((colorRef >> 16) & 0xFF));
        }

        public static uint ConvertToCOLORREF(byte r, byte g, byte b)
        {
            return (uint)(r | (g << 8) | (b << 16));
        }

        public static uint ConvertToCOLORREF(LookColor color)
        {
            // A null colour gives 0, the same number as black.
            return color?.ToCOLORREF() ?? 0;
        }

        #endregion

        #region properties

        public bool IsSystemColor => m_Index >= 0;

        /// <summary>
        /// The system colour index, or -1 for an RGB colour.
        /// </summary>
        public int Index => m_Index;

        /// <summary>
        /// System colours look up the table on each access, so R, G and B change after
        /// LoadWindowsSystemColors.
        /// </summary>
        private uint Rgb => IsSystemColor ? INDEXTORGB(m_Index) : m_ColorRef;

        public byte R => (byte)(Rgb & 0xFF);
        public byte G => (byte)((Rgb >> 8) & 0xFF);
        public byte B => (byte)((Rgb >> 16) & 0xFF);
        public byte A => m_Alpha;

        #endregion

        #region conversions

        public uint ToCOLORREF()
        {
            // Alpha is not part of either form, so a partly transparent colour loses it in this
            // conversion.
            return IsSystemColor ? SystemColorFlag | (uint)m_Index : m_ColorRef;
        }

        public System.Drawing.Color ToDrawingColor()
        {
            return System.Drawing.Color.FromArgb(A, R, G, B);
        }

        /// <summary>
        /// RRGGBB, as written to the settings files.
        /// </summary>
        public string ToHexString()
        {
            // Written in R, G, B order, the reverse of the COLORREF byte order: RGB 0x12, 0x34,
            // 0x56 gives "123456".
            return $"{R:X2}{G:X2}{B:X2}";
        }

        /// <summary>
        /// #RRGGBB, or "transparent" for a fully transparent colour.
        /// </summary>
        public string ToHtmlColorString()
        {
            return A == 0 ? "transparent" : "#" + ToHexString();
        }

        /// <summary>
        /// The form <see cref="TryParse"/> reads back: the system colour's name, "Transparent",
        /// #RRGGBB, or #AARRGGBB when the colour is partly transparent.
        /// </summary>
        public override string ToString()
        {
            if (IsSystemColor)
            {
                // Uses the enum name, which TryParse reads back through Enum.TryParse.
                return ((SystemColors)m_Index).ToString();
            }

            if (A == 0)
            {
                return nameof(Transparent);
            }

            // Alpha 255 is left out; red at alpha 0x80 gives "#80FF0000".
            return A == 255 ? "#" + ToHexString() : $"#{A:X2}{ToHexString()}";
        }

        /// <summary>
        /// Reads #RRGGBB, RRGGBB, #AARRGGBB, a system colour name (ButtonFace), a colour name
        /// (Red, Transparent), or a decimal or 0x hexadecimal COLORREF.
        /// </summary>
        public static bool TryParse(string text, out LookColor color)
        {
            color = null;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            text = text.Trim();
            // Checked first, so "0x..." is always read as a COLORREF and never as a name or
            // #RRGGBB.
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                // 0x00BBGGRR, the COLORREF form the settings files use for their defaults.
                var isColorRef = uint.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var hexColorRef);
                color = isColorRef ? FromCOLORREF(hexColorRef) : null;
                return isColorRef;
            }

            var hex = text.StartsWith("#") ? text.Substring(1) : text;
            // Any 6 or 8 hex digits, with or without "#", are read as RRGGBB or AARRGGBB before
            // the decimal attempt, so "000255" is hex and only other lengths such as "255" reach
            // the decimal reading.
            if ((hex.Length == 6 || hex.Length == 8) && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var argb))
            {
                // Six digits leave the colour opaque; with eight, the top byte is alpha, so
                // "80FF0000" gives a=0x80, r=0xFF.
                var a = hex.Length == 8 ? (byte)(argb >> 24) : (byte)255;
                color = new LookColor((byte)(argb >> 16), (byte)(argb >> 8), (byte)argb, a);
                return true;
            }

            if (text.StartsWith("#"))
            {
                // Text with "#" that failed as hex is not tried as a number or a name.
                return false;
            }

            // NumberStyles.None takes plain digits only, with no sign or separators; the value is
            // then read as a COLORREF, so one with the high bit set becomes a system colour.
            if (uint.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var colorRef))
            {
                color = FromCOLORREF(colorRef);
                return true;
            }

            if (string.Equals(text, nameof(Transparent), StringComparison.OrdinalIgnoreCase))
            {
                color = Transparent;
                return true;
            }

            // Enum.IsDefined rejects numeric text that Enum.TryParse would otherwise accept for
            // undefined values.
            if (Enum.TryParse(text, true, out SystemColors systemColor) && Enum.IsDefined(typeof(SystemColors), systemColor))
            {
                color = new LookColor(systemColor);
                return true;
            }

            // Falls back to System.Drawing names such as "Red", keeping that colour's own alpha.
            var named = System.Drawing.Color.FromName(text);
            if (named.IsKnownColor)
            {
                color = new LookColor(named.R, named.G, named.B, named.A);
                return true;
            }

            return false;
        }

        #endregion

        #region equality

        public bool Equals(LookColor other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            // System colours compare by index and alpha only, since their m_ColorRef is not used.
            return m_Index == other.m_Index && m_Alpha == other.m_Alpha && (IsSystemColor || m_ColorRef == other.m_ColorRef);
        }

        public override bool Equals(object obj) => Equals(obj as LookColor);

        /// <summary>
        /// Kept in step with Equals: an index alone for system colours, and for RGB colours alpha
        /// is XORed into the unused top byte of the COLORREF.
        /// </summary>
        public override int GetHashCode() => IsSystemColor ? m_Index : (int)m_ColorRef ^ (m_Alpha << 24);

        public static bool operator ==(LookColor left, LookColor right) =>
            ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);

        public static bool operator !=(LookColor left, LookColor right) => !(left == right);

        #endregion
    }

    /// <summary>
    /// Converts <see cref="LookColor"/> from and to its text form and COLORREF numbers.
    /// </summary>
    public class LookColorConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Long is accepted on input but not offered by CanConvertTo.
            return sourceType == typeof(string) || sourceType == typeof(int) || sourceType == typeof(uint) ||
                   sourceType == typeof(long) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || destinationType == typeof(int) || destinationType == typeof(uint) ||
                   base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            switch (value)
            {
                case string text:
                    if (LookColor.TryParse(text, out var color))
                    {
                        return color;
                    }

                    throw new FormatException($"'{text}' is not a colour.");
                case int number:
                    // Unchecked, so a negative int, whose high bit is set, becomes a system
                    // colour.
                    return LookColor.FromCOLORREF(unchecked((uint)number));
                case uint number:
                    return LookColor.FromCOLORREF(number);
                case long number:
                    // Only the low 32 bits are kept.
                    return LookColor.FromCOLORREF(unchecked((uint)number));
            }

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value is LookColor color)
            {
                if (destinationType == typeof(string))
                {
                    return color.ToString();
                }

                if (destinationType == typeof(uint))
                {
                    return color.ToCOLORREF();
                }

                if (destinationType == typeof(int))
                {
                    // Unchecked, so a system colour comes out as a negative int.
                    return unchecked((int)color.ToCOLORREF());
                }
            }

            // Also handles values that are not LookColor and target types other than string, uint
            // and int.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// COM marshaler that passes a <see cref="LookColor"/> as an OLE_COLOR value.
    /// </summary>
    public class LookColorMarshaler : System.Runtime.InteropServices.ICustomMarshaler
    {
        /// <summary>
        /// The one instance GetInstance returns for every cookie; the marshaler keeps no state.
        /// </summary>
        private static readonly LookColorMarshaler s_Instance = new LookColorMarshaler();

        public static System.Runtime.InteropServices.ICustomMarshaler GetInstance(string cookie)
        {
            return s_Instance;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            // The value travels in the pointer-sized argument itself; only its low 32 bits are
            // read as a COLORREF.
            return LookColor.FromCOLORREF(unchecked((uint)pNativeData.ToInt64()));
        }

        public IntPtr MarshalManagedToNative(object ManagedObj)
        {
            // A null or non-LookColor object is passed as 0.
            return new IntPtr((ManagedObj as LookColor)?.ToCOLORREF() ?? 0);
        }

        /// <summary>
        /// No native memory is allocated for the value, so there is nothing to free.
        /// </summary>
        public void CleanUpNativeData(IntPtr pNativeData)
        {
        }

        public void CleanUpManagedData(object ManagedObj)
        {
        }

        public int GetNativeDataSize()
        {
            return sizeof(uint);
        }
    }
}
