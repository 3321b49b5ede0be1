/*
 * Maps the screen bytes and key codes found in the log to presentation-space values. GetAttribute
 * turns one byte, plus the attribute stored from the last attribute byte, into a 16-bit word. The
 * low four bits of that word hold a colour index from the PS_ colour values, and the higher bits
 * hold the PS_ flags. InsightScreen calls it for every cell it fills. GetAidName turns a hex aid
 * code from a send line into a key name, and InsightScreen leaves the sent element out of its XML
 * when that name comes back empty.
 */
using System;

namespace Insight_Import_Tool
{
    class InsightConstants
    {
        /// <summary>
        /// Colour indexes 0 to 7; they occupy the low four bits of an attribute word, which
        /// GetAttribute reads and clears with the 0x00F and 0xFFF0 masks.
        /// </summary>
        public static byte PS_BLACK = 0;
        public static byte PS_BLUE = 1;
        public static byte PS_GREEN = 2;
        public static byte PS_CYAN = 3;
        public static byte PS_RED = 4;
        public static byte PS_MAGENTA = 5;
        public static byte PS_YELLOW = 6;
        public static byte PS_WHITE = 7;

        /// <summary>
        /// Single-bit flags above the colour nibble, so any of them can be ORed with one colour
        /// without overlap.
        /// </summary>
        public static ushort PS_ATTRIBUTE = ((ushort)0x0010);
        public static ushort PS_DISPLAY = ((ushort)0x0020);
        public static ushort PS_PROTECTED = ((ushort)0x0040);
        public static ushort PS_COLSEPS = ((ushort)0x0080);
        public static ushort PS_INTENSE = ((ushort)0x0100);
        public static ushort PS_REVERSE = ((ushort)0x0200);
        public static ushort PS_UNDERLINE = ((ushort)0x0400);
        public static ushort PS_BLINKING = ((ushort)0x0800);
        public static ushort PS_DBCS = ((ushort)0x1000);
        public static ushort PS_RESERVED1 = ((ushort)0x2000);
        public static ushort PS_NULLBYTE = ((ushort)0x4000);
        public static ushort PS_NODATA = ((ushort)0x8000);

        /// <summary>
        /// Returns the attribute word for one cell. PS_PROTECTED is always set and never cleared
        /// here, so the result is never zero; InsightScreen depends on this when it stores a
        /// starting attribute.
        /// </summary>
        public static ushort GetAttribute(byte data, ushort storedAttribute)
        {
            ushort attribute = 0;

            attribute |= PS_PROTECTED;
            attribute |= PS_DISPLAY;

            // Attribute bytes get their look from the byte alone; storedAttribute is ignored on
            // this path.
            if (Util.IsAttributeByte(data))
            {
                // Each case adds one colour plus optional styling; for example 0x2D gives 0x40 |
                // 0x20 | PS_RED 4 | PS_UNDERLINE 0x400 | PS_REVERSE 0x200 = 0x0664.
                switch (data)
                {
                    case 0x20:
                        attribute |= PS_GREEN;
                        break;
                    case 0x21:
                        attribute |= PS_GREEN;
                        attribute |= PS_REVERSE;
                        break;
                    case 0x22:
                        attribute |= PS_WHITE;
                        break;
                    case 0x23:
                        attribute |= PS_WHITE;
                        attribute |= PS_REVERSE;
                        break;
                    case 0x24:
                        attribute |= PS_GREEN;
                        attribute |= PS_UNDERLINE;
                        break;
                    case 0x25:
                        attribute |= PS_GREEN;
                        attribute |= PS_UNDERLINE;
                        attribute |= PS_REVERSE;
                        break;
                    case 0x26:
                        attribute |= PS_WHITE;
                        attribute |= PS_UNDERLINE;
                        break;

                    case 0x28:
                        attribute |= PS_RED;
                        break;
                    case 0x29:
                        attribute |= PS_RED;
                        attribute |= PS_REVERSE;
                        break;
                    case 0x2A:
                        attribute |= PS_RED;
                        attribute |= PS_BLINKING;
                        break;
                    case 0x2B:
                        attribute |= PS_RED;
                        attribute |= PS_REVERSE;
                        attribute |= PS_BLINKING;
                        break;
                    case 0x2C:
                        attribute |= PS_RED;
                        attribute |= PS_UNDERLINE;
                        break;
                    case 0x2D:
                        attribute |= PS_RED;
                        attribute |= PS_UNDERLINE;
                        attribute |= PS_REVERSE;
                        break;
                    case 0x2E:
                        attribute |= PS_RED;
                        attribute |= PS_UNDERLINE;
                        attribute |= PS_BLINKING;
                        break;

                    case 0x30:
                        attribute |= PS_CYAN;
                        attribute |= PS_COLSEPS;
                        break;
                    case 0x31:
                        attribute |= PS_CYAN;
                        attribute |= PS_COLSEPS;
                        attribute |= PS_REVERSE;
                        break;
                    case 0x32:
                        attribute |= PS_YELLOW;
                        attribute |= PS_COLSEPS;
                        break;
                    case 0x33:
                        attribute |= PS_YELLOW;
                        attribute |= PS_COLSEPS;
                        attribute |= PS_REVERSE;
                        break;
                    case 0x34:
                        attribute |= PS_CYAN;
                        attribute |= PS_UNDERLINE;
                        break;
                    case 0x35:
                        attribute |= PS_CYAN;
                        attribute |= PS_UNDERLINE;
                        attribute |= PS_REVERSE;
                        break;
                    case 0x36:
                        attribute |= PS_YELLOW;
                        attribute |= PS_UNDERLINE;
                        break;

                    case 0x38:
                        attribute |= PS_MAGENTA;
                        break;
                    case 0x39:
                        attribute |= PS_MAGENTA;
                        attribute |= PS_REVERSE;
                        break;
                    case 0x3A:
                        attribute |= PS_BLUE;
                        break;
                    case 0x3B:
                        attribute |= PS_BLUE;
                        attribute |= PS_REVERSE;
                        break;
                    case 0x3C:
                        attribute |= PS_MAGENTA;
                        attribute |= PS_UNDERLINE;
                        break;
                    case 0x3D:
                        attribute |= PS_MAGENTA;
                        attribute |= PS_UNDERLINE;
                        attribute |= PS_REVERSE;
                        break;
                    case 0x3E:
                        attribute |= PS_BLUE;
                        attribute |= PS_UNDERLINE;
                        break;

                    // These four bytes pick no colour and drop PS_DISPLAY, leaving 0x0040;
                    // characters that inherit this are hidden by the else branch below.
                    case 0x27:
                    case 0x2F:
                    case 0x37:
                    case 0x3F:
                        attribute &= (ushort)~PS_DISPLAY;
                        break;

                    // Attribute bytes outside the listed cases fall back to green, 0x0062.
                    default:
                        attribute |= PS_GREEN;
                        break;
                }
            }
            else
            {
                // Inherit from last attribute.
                if ((storedAttribute & 0x00F) != 0)
                {
                    // Other bytes copy the colour nibble of the stored attribute, so text after a
                    // red attribute byte stays red.
                    attribute |= (ushort)(storedAttribute & 0x00F);
                }
                else if ((attribute & 0x00F) == 0)
                {
                    // With no stored colour, the character is shown green: 0x0020 | 0x0040 | 2 =
                    // 0x0062.
                    attribute |= PS_GREEN;
                }

                // When a stored attribute exists but lacks PS_DISPLAY, the character loses both
                // display and colour. Example: stored 0x0040 from byte 0x27 gives 0x0062 from the
                // step above, then 0x0042, then 0x0040.
                if (storedAttribute != 0 && (storedAttribute & PS_DISPLAY) == 0)
                {
                    // We had to intercept and manipulate this. Not sure why.
                    attribute &= (ushort)~PS_DISPLAY;
                    attribute &= (ushort)0xFFF0; // We have to do this to "select the color", otherwise spaces appear on the screen.
                }
            }

            return attribute;
        }

        /// <summary>
        /// Parses logAid as hex and names the key; Convert.ToByte throws FormatException for
        /// non-hex text and OverflowException above FF. Unknown codes return an empty string, which
        /// makes InsightScreen.ToXml skip the sent element.
        /// </summary>
        public static string GetAidName(string logAid)
        {
            byte aidVal = Convert.ToByte(logAid, 16);
            switch (aidVal)
            {
                // 0x31 is 49, so subtracting 48 numbers the keys from 1: "3A" is 58 and gives F10.
                case 0x31:
                case 0x32:
                case 0x33:
                case 0x34:
                case 0x35:
                case 0x36:
                case 0x37:
                case 0x38:
                case 0x39:
                case 0x3A:
                case 0x3B:
                case 0x3C:
                    // F1-F12 are  0x31 - 0x3C
                    return "F" + (aidVal - 48);
                // The second key bank restarts at 13: "B5" gives 0xB5 - 0xB1 + 13 = 17, so F17.
                case 0xB1:
                case 0xB2:
                case 0xB3:
                case 0xB4:
                case 0xB5:
                case 0xB6:
                case 0xB7:
                case 0xB8:
                case 0xB9:
                case 0xBA:
                case 0xBB:
                case 0xBC:
                    // F13-F24 are 0xB1 - 0xBC;
                    return "F" + (aidVal - 0xB1 + 13);
                case 0xbd: return "Clear";
                case 0xf1: return "Enter";
                case 0xf3: return "Help";
                case 0xf4: return "Page Up";
                case 0xf5: return "Page Down";
                case 0xf6: return "Print";
                case 0xf8: return "Record Backspace";
                default:
                    return "";
            }
        }
    }
}
