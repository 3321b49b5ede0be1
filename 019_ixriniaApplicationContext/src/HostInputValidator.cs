/*
 * Checks whether text typed for a terminal field can be sent, based on the field's format check,
 * host code page, DBCS type and maximum length. FromHostField copies these settings from a
 * HostField. Validate then tries the full text and ever-shorter prefixes of it, running each
 * through CheckText (every character via CheckCharacter) and then CheckLength, and stops at the
 * first prefix that passes. ActualLength is left holding the length measured by the most recent
 * CheckLength call that got as far as measuring.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// HostInput validation helper
    /// </summary>
    public class HostInputValidator
    {
        /// <summary>
        /// Gets the actual length.
        /// </summary>
        /// <value>The actual length.</value>
        public int ActualLength { get; private set; }

        /// <summary>
        /// Gets or sets the DBCS Type.
        /// </summary>
        /// <value>The DBCS Type.</value>
        public DbcsType? DbcsType { get; set; }

        /// <summary>
        /// Gets or sets the format.
        /// </summary>
        /// <value>The format.</value>
        public Format Format { get; set; }

        /// <summary>
        /// Gets or sets the host CCSID.
        /// </summary>
        /// <value>The host code page.</value>
        public short HostCodePage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether content is from Host.
        /// </summary>
        /// <value><c>true</c> if this instance is from host; otherwise, <c>false</c>.</value>
        public bool IsFromHost { get; set; }

        /// <summary>
        /// Gets or sets the length of the max.
        /// </summary>
        /// <value>The length of the max.</value>
        public int MaxLength { get; set; }

        /// <summary>
        /// Returns a new HostInputValidator from a HostField
        /// </summary>
        /// <param name="field">field</param>
        /// <returns>a new HostInputValidator from a HostField</returns>
        public static HostInputValidator FromHostField(HostField field)
        {
            // The format check defaults to Format.None when the field does not set it, and None
            // accepts every character in CheckCharacter.
            HostInputValidator validator = new()
            {
                Format = (Format)field.GetShort(FieldPropertyCodes.FormatCheck, (short)Format.None),
                HostCodePage = (short)field.CCSID,
                IsFromHost = field.Screen?.ScreenData.IsFromHost ?? false
            };
            // DbcsType stays null for fields that are not host based, so CheckCharacter skips the
            // DBCS rules and CheckLength counts plain characters.
            if (field.IsHostBasedField)
            {
                validator.DbcsType = field.DBCSType;
            }

            // For any other field type MaxLength stays 0, which CheckLength treats as no limit.
            if (field.Type == FieldType.Scrollable || field.Type == FieldType.NonScrollable ||
                field.Type == FieldType.Input || field.Type == FieldType.EditableInvisible ||
                field.Type == FieldType.ChoiceText || field.Type == FieldType.ChoiceSelect)
            {
                validator.MaxLength = field.OutLength;
                // An explicit OutputLength overrides OutLength, but host-based fields are capped
                // at OutLength; for example, with OutLength 10 and OutputLength 15 a host-based
                // field gets 10 and any other field gets 15.
                if (field.IsSet(FieldPropertyCodes.OutputLength))
                {
                    validator.MaxLength = field.GetShort(FieldPropertyCodes.OutputLength);
                    if (field.IsHostBasedField)
                    {
                        validator.MaxLength = Math.Min(validator.MaxLength, field.OutLength);
                    }
                }
            }

            return validator;
        }

        /// <summary>
        /// Validates the specified text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="exception">The exception.</param>
        /// <returns><c>true</c> if text is sendable, otherwise <c>false</c></returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Legacy validation logic")]
        public bool Validate(ref string text, out Exception exception)
        {
            exception = null;
            string originalText = text;
            // text is cleared first, so if no prefix passes (or the input is empty) the caller
            // gets an empty string.
            text = string.Empty;
            // Prefixes come longest first, so the first one that passes is the longest valid one;
            // for "12a4" with Format.Numeric, "12a4" and "12a" fail and "12" is kept. A null input
            // throws once the enumeration starts, because the iterator reads its Length.
            foreach (string subText in ReverseEnumerateString(originalText))
            {
                string newText = string.Copy(subText);

                // CheckLength runs only when CheckText passes; otherwise ex is the character error
                // and the length check is skipped.
                if (CheckText(ref newText, out Exception ex) && CheckLength(newText, out ex))
                {
                    text = newText;
                    break;
                }
                // Only the first failure is kept, which is always the one from the full-length
                // text.
                exception ??= ex;
            }

            // The result is false whenever the full text failed, even when a shorter prefix passed
            // and was written back to text.
            return exception == null;
        }

        /// <summary>
        /// Validates the specified text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns><c>true</c> if text is sendable, otherwise <c>false</c></returns>
        public bool Validate(ref string text)
        {
            return Validate(ref text, out _);
        }

        /// <summary>
        /// Yields text.Substring(0, pos) for pos from text.Length down to 1; an empty string yields
        /// nothing.
        /// </summary>
        private IEnumerable<string> ReverseEnumerateString(string text)
        {
            for (int pos = text.Length; pos > 0; pos--)
            {
                yield return text.Substring(0, pos);
            }
        }

        private bool CheckText(ref string text, out Exception exception)
        {
            exception = null;

            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            string origText = string.Copy(text);
            string normText = text;
            try
            {
                // Composition to FormC can merge a base letter and a combining mark into one
                // character, so each character is judged in its composed form.
                normText = text.Normalize(NormalizationForm.FormC);
            }
            catch (Exception)
            {
                // fall back to original string
            }
            if (normText.Length > 0)
            {
                // The first normalized character is the reference for the MixedBefore rule in
                // CheckCharacter.
                char firstChar = normText[0];
                // Characters are paired by index in the original and normalized strings, and the
                // loop stops at the shorter of the two lengths.
                for (int i = 0; i < normText.Length && i < text.Length; i++)
                {
                    char origChar = text[i];
                    char cChar = normText[i];
                    // origChar goes in by ref so CheckCharacter can swap it for '?' when the host
                    // code page cannot encode the character.
                    if (!CheckCharacter(firstChar, cChar, ref origChar))
                    {
                        // Cut at the first invalid character and append its replacement
                        text = text.Remove(i);
                        text = text.Insert(i, origChar.ToString());

                        exception = new FieldTextInvalidException(origText);
                        return false;
                    }
                }
            }

            return true;
        }

        private bool CheckCharacter(char firstChar, char cChar, ref char outputChar)
        {
            bool checkOk = true;

            // Special case: '–' (U+2013, en dash) is always accepted
            if (cChar == 8211)
            {
                return checkOk;
            }

            // All format rules use char.IsNumber, char.IsLetter and char.IsWhiteSpace, which
            // accept Unicode characters beyond ASCII. A failure here does not return early, so the
            // host encoding checks below still run and may still replace outputChar.
            switch (Format)
            {
                case Format.Numeric:
                    if (!char.IsNumber(cChar))
                    {
                        checkOk = false;
                    }
                    break;

                case Format.Alpha:
                    if (!char.IsLetter(cChar) && " ,.-".IndexOf(cChar) < 0)
                    {
                        checkOk = false;
                    }
                    break;

                case Format.Alphanumeric:
                    if (!char.IsNumber(cChar) && ".,+-/".IndexOf(cChar) < 0 && !char.IsWhiteSpace(cChar))
                    {
                        checkOk = false;
                    }
                    break;

                // MustFill applies the same per-character rule as Numeric; no check in this class
                // requires the field to be filled.
                case Format.MustFill:
                    if (!char.IsNumber(cChar))
                    {
                        checkOk = false;
                    }
                    break;

                case Format.SignedNumeric:
                    if ("+-".IndexOf(cChar) < 0 && !char.IsNumber(cChar))
                    {
                        checkOk = false;
                    }
                    break;

                case Format.Date:
                    if ("/-.,".IndexOf(cChar) < 0 && !char.IsNumber(cChar) && !char.IsWhiteSpace(cChar))
                    {
                        checkOk = false;
                    }
                    break;

                case Format.Time:
                    // Time accepts digits, the separators ':' '.' ',' and space, and the letters
                    // a, m and p in either case; so "10:30 pm" passes and "10h30" fails on the
                    // 'h'.
                    if (":., aAmMpP".IndexOf(cChar) < 0 && !char.IsNumber(cChar) && !char.IsWhiteSpace(cChar))
                    {
                        checkOk = false;
                    }
                    break;

                default:
                    break;
            }

            // The encoding and DBCS rules apply only to content marked as from the host and only
            // when the field has a DbcsType.
            if (IsFromHost)
            {
                if (DbcsType != null)
                {
                    DbcsType type = DbcsType.Value;
                    // For every host code page except 13488, each character is transcoded to
                    // EBCDIC, and one that cannot be transcoded fails and is reported as '?'.
                    if (HostCodePage != 13488)
                    {
                        EBCDICTranscoders.UtoE(HostCodePage, cChar, out bool fail);
                        if (fail)
                        {
                            outputChar = '?';
                            checkOk = false;
                        }
                    }
                    if (ixrinia.Utilities.DBCS.IsDBCSCharacter(HostCodePage, cChar))
                    {
                        // Current char is DBCS
                        if (type == Utilities.DbcsType.SBCS)
                        {
                            checkOk = false;
                        }
                        // MixedBefore requires every character to match the first character in
                        // being DBCS or not; after a DBCS first character, a later single-byte
                        // character fails, and the reverse holds in the else branch. A first
                        // character of zero disables the rule.
                        if (type == Utilities.DbcsType.MixedBefore && firstChar != 0 &&
                            !ixrinia.Utilities.DBCS.IsDBCSCharacter(HostCodePage, firstChar))
                        {
                            checkOk = false;
                        }
                    }
                    else
                    {
                        // Current char is not DBCS: refused only by the DBCS-only types (017 DbcsType.None is 0xFF, a field without DBCS)
                        if (type == Utilities.DbcsType.DbcsOnly || type == Utilities.DbcsType.WDBCSOnly)
                        {
                            checkOk = false;
                        }
                        if (type == Utilities.DbcsType.MixedBefore && firstChar != 0 &&
                            ixrinia.Utilities.DBCS.IsDBCSCharacter(HostCodePage, firstChar))
                        {
                            checkOk = false;
                        }
                    }
                }
            }

            return checkOk;
        }

        /// <summary>
        /// Checks the length.
        /// </summary>
        /// <param name="text">The text to check.</param>
        /// <returns>True if string is ok</returns>
        public bool CheckLength(string text)
        {
            return CheckLength(text, out _);
        }

        private bool CheckLength(string text, out Exception exception)
        {
            exception = null;

            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            // MaxLength 0 is the value FromHostField leaves for field types that carry no length
            // limit.
            if (MaxLength == 0)
            {
                return true; // no max length so can't be out of limits
            }

            // A signed numeric value without '+', '-' or space gets a '+' for the check, so room
            // is kept for a sign; with MaxLength 3, "123" is measured as 4 and fails while "-12"
            // is 3 and passes.
            if (Format == Format.SignedNumeric && text.IndexOfAny("+- ".ToCharArray()) < 0)
            {
                text += "+";
            }

            if (DbcsType == null)
            {
                ActualLength = text.Length;
            }
            else
            {
                // Unicode host code pages are measured with UnicodeLength; other code pages are
                // measured in bytes, and only DBCS types other than WDBCSOnly count shift-out and
                // shift-in delimiters.
                if (CodePage.IsUnicodeCodePage(HostCodePage))
                {
                    ActualLength = ixrinia.Utilities.DBCS.UnicodeLength(HostCodePage, text);
                }
                else
                {
                    bool useSOSIDelimiters = DbcsType.Value != Utilities.DbcsType.WDBCSOnly;
                    ActualLength = ixrinia.Utilities.DBCS.ByteLength(HostCodePage, text, useSOSIDelimiters);
                }
            }

            // The exception carries the measured text, which includes any '+' added for a signed
            // numeric value.
            if (ActualLength > MaxLength)
            {
                DebugSingleton.Trace(LogCategory.Debug, "Attempting to send string of length {0} to field of length {1}", ActualLength, MaxLength);

                string message = string.Format(CultureInfo.CurrentCulture, ResourceStrings.SendStringTooLong, ActualLength, MaxLength);
                exception = new FieldTextInvalidException(text, message);
                return false;
            }

            return true;
        }
    }
}
