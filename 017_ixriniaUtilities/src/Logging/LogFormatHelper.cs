/*
 * Turns raw payloads into readable log text. An XML string is split into one tag or text run per
 * line and indented. Binary or string data becomes a hex dump with ASCII and EBCDIC columns.
 * Properties and exception chains are merged into a message string. FormatBinary yields lines
 * lazily, so none of its work runs until the result is enumerated. Braces in XML output are
 * doubled, as composite formatting expects for literal braces.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ixrinia.Utilities.Logging
{
	public class LogFormatHelper
	{
		public static string FormatXml(string xml)
		{
			var stringBuilder = new StringBuilder(xml.Length);
			var indent = "";
			var length = xml.Length;
			var i = 0;
			// Each pass skips whitespace, reads one segment up to and including the next '>', and
			// writes it on its own line. The indent shrinks by four spaces before a closing tag
			// and grows after an opening tag that isn't self-closing; for "<a><b/></a>" the lines
			// are "<a>", "    <b/>" and "</a>".
			while(i < length)
			{
				while(i < length && char.IsWhiteSpace(xml[i])) ++i;
				var xmlTopOfLoopPosition = i;

				var hasStartElement = false;
				var hasEndElement = false;
				// Checking i < length - 1 keeps xml[i + 1] in range. A segment starting with text
				// instead of '<' sets neither flag and leaves the indent unchanged.
				if(i < length - 1 && xml[i] == '<')
				{
					if(xml[i + 1] == '/')
						hasEndElement = true;
					else if(char.IsLetter(xml[i + 1])) hasStartElement = true;
				}

				var stringBuilderXmlPart = new StringBuilder();
				while(i < length)
				{
                    var xmlCharacter = xml[i];

                    if(xmlCharacter == '{')
                    {
                        stringBuilderXmlPart.Append("{{");
                    }
                    else if (xmlCharacter == '}')
                    {
                        stringBuilderXmlPart.Append("}}");
                    }
                    else if(xmlCharacter != '\n' && xmlCharacter != '\r')
					{
                        stringBuilderXmlPart.Append(xmlCharacter);
						if(xml[i] == '>')
						{
							if(1 <= i - xmlTopOfLoopPosition && xml[i - 1] == '/') hasEndElement = true;
							break;
						}
					}

					i++;
				}

				if(!hasStartElement && hasEndElement && 4 <= indent.Length) indent = indent.Substring(0, indent.Length - 4);

				stringBuilder.Append(indent);
				stringBuilder.Append(stringBuilderXmlPart);
				stringBuilder.Append(Environment.NewLine);

				if(hasStartElement && !hasEndElement) indent = indent + "    ";

				// Steps past the '>' where the inner loop stopped. If the inner loop ran off the
				// end, this moves i past length and ends the outer loop.
				i++;
			}

			return stringBuilder.ToString();
		}

		public static IEnumerable<string> FormatData(string dataString, bool isSend)
		{
			var src = Encoding.ASCII;
			var dst = Encoding.Unicode;
			// The string is encoded as UTF-16 and converted to ASCII, so characters outside ASCII
			// become the encoder's replacement byte before the dump.
			var buffer = dst.GetBytes(dataString);
			var bytes = Encoding.Convert(dst, src, buffer);
			return FormatBinary(bytes, 0, bytes.Length, isSend);
		}

		public static IEnumerable<string> FormatBinary(byte[] buffer, int offset, int length, bool isSend,
			string prefix = "")
		{
			// From here length holds the exclusive end index, not a count. Offset 10 and length 20
			// on a 100-byte buffer give 30, which is also what the header prints, as 0030.
			length = Math.Min(buffer.Length, offset + length);

			if(length == 0)
				yield break;

            var transcoder = EBCDICTranscoders.Instance.Transcoder(37);

            var lineBuilder = new StringBuilder();

			if(!string.IsNullOrEmpty(prefix)) lineBuilder.Append(prefix + " ");
			// Without a prefix the header is 16 characters wide, matching the 16 spaces that start
			// each later line, so the hex columns line up.
			lineBuilder.Append(isSend
				? $"SEND ({length:0000}) ==> "
				: $"RECV ({length:0000}) <== ");
			for(int line = 0, i = offset; i < length; line++)
			{
				if(line > 0)
					lineBuilder = new StringBuilder("                ");

				var hexBuilder = new StringBuilder(50);
                var asciiBuilder = new StringBuilder(16);
                var ebcdicBuilder = new StringBuilder(16);

				// Sixteen bytes go on each line, with an extra space after the eighth splitting
				// the hex into two groups. The hex part is padded to column 75 before the ASCII
				// text and to column 93 before the EBCDIC text.
				for(var j = 0; i < length && j < 16; j++)
				{
                    //hex
                    var hexByte = string.Format("{0:X2}", buffer[i]);
					hexBuilder.Append(hexByte);
					hexBuilder.Append(' ');
					if(j == 7) hexBuilder.Append(' ');

                    //ascii
                    var asciiChar = (char)buffer[i];
                    asciiBuilder.Append(GetPrintableCharacter(asciiChar));

                    //ebcdic
                    var ebcdicChar = transcoder.EtoU(buffer[i], out var hadMapping);
                    ebcdicBuilder.Append(GetPrintableCharacter((char)ebcdicChar));
					i++;
				}

				lineBuilder.Append(hexBuilder);
				while(lineBuilder.Length < 75)
					lineBuilder.Append(' ');

				lineBuilder.Append(asciiBuilder);
				while(lineBuilder.Length < 93)
					lineBuilder.Append(' ');

				lineBuilder.Append(ebcdicBuilder);

				yield return lineBuilder.ToString();
			}
		}

        private static char GetPrintableCharacter(char ch)
        {
            // Keeps spaces, digits, punctuation and letters whose upper case is A to Z. Anything
            // else, such as a control byte or an accented letter like é, prints as '.'.
            if(!(ch == ' ' || char.IsDigit(ch) || char.IsPunctuation(ch)))
            {
                var upperChar = char.ToUpper(ch);
                if(!(upperChar >= 'A' && upperChar <= 'Z'))
                    ch = '.';
            }

            return ch;
        }

        private static string FormatProperties(KeyValuePair<string, object>[] properties)
        {
            var formattedPropertiesBuilder = new StringBuilder();
            // Only values are written, each in brackets, and keys are dropped:
            // ("id",5),("user","x") becomes "[5][x]".
            properties.ForEach(property => formattedPropertiesBuilder.Append($"[{property.Value}]"));
            return formattedPropertiesBuilder.ToString();
        }

        public static string CombinePropertiesAndMessage(KeyValuePair<string, object>[] properties, string message)
        {
            if (properties == null || properties.Length == 0) return message;
            return FormatProperties(properties) + " " + message;
        }

        public static IEnumerable<string> EnumerationException(Exception exception)
        {
	        // Yields one line per exception, outermost first, following InnerException until null;
	        // each line ends with a newline.
	        while(exception != null)
	        {
	        	yield return exception.GetType().FullName + " - " + exception.Message + Environment.NewLine;
	        	exception = exception.InnerException;
	        }
        }

	    private static string FormatException(Exception exception)
        {
            var stringBuilder = new StringBuilder();
            EnumerationException(exception).ForEach(line => stringBuilder.Append(line));
            return stringBuilder.ToString();
        }

        public static string CombineMessageAndException(string message, Exception exception)
        {
            // A null message with no exception gives an empty string. Otherwise the exception
            // chain goes on the lines after the message.
            if (message == null)
            {
                return exception == null ? string.Empty : FormatException(exception);
            }

            return exception == null ? message : message + Environment.NewLine + FormatException(exception);
        }
    }
}
