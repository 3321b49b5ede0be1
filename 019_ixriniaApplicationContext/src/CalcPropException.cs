/*
 * Runtime error of kind ErVariant raised when a property expression fails to parse. It carries the
 * parser's code and text plus the control and property involved.
 */
using System;
using System.Text;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
	public class CalcPropException : NewlookRuntimeEnumException<RuntimeErrors>
	{
		public ParserErrors SubErrorCode { get; private set; }
		public string SubErrorDescription { get; private set; }
		public string ControlName { get; private set; }
		public string PropertyName { get; private set; }

		public CalcPropException(Runtime.ParserException parserException, string controlName, string propertyName) : 
			base(RuntimeErrors.ErVariant)
		{
			SubErrorCode = parserException.ErrorCode;
			SubErrorDescription = parserException.ErrorDescription;
			ControlName = controlName;
			PropertyName = propertyName;
		}
		
		public override string Message
		{
			get
			{
				var message = new StringBuilder();
				// A null or blank control name prints as the bracketed UnnamedField text. Example:
				// control "Total" and property "Caption" give two prefixed lines followed by the
				// parser description, which is left out when blank.
				string id = !string.IsNullOrWhiteSpace(ControlName) ? ControlName : $"({UIStrings.UnnamedField})";
				message.AppendLine($"{UIStrings.ControlPrefix} {id}");
				message.AppendLine($"{UIStrings.PropertyPrefix} {PropertyName}");
				if (!String.IsNullOrWhiteSpace(SubErrorDescription))
				{
					message.Append(SubErrorDescription);
				}
				return message.ToString();
			}
		}
	}
}
