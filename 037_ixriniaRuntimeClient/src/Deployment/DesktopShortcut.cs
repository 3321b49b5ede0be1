/*
 * Describes one desktop shortcut from the deployment configuration, read from and written to a
 * ShortCut XML element. The executable's file name decides whether CommandLine is built from the
 * solution, URL, connection and runnable settings or is just the extra arguments. The show
 * attribute's names normal, minimized and maximized map to and from the integers 1, 7 and 3.
 */
using System;
using System.Text;
using System.Xml.Linq;

namespace ixrinia.RuntimeClient.Deployment
{
	public class DesktopShortcut
	{
		private const string TextAttributeName = "text";
		private const string IconFileAttributeName = "icon";
		private const string ExecutableName = "executable";
		private const string SmartframeUrlAttributeName = "url";
		private const string StartupSolutionAttributeName = "solution";
		private const string StartupConnectionAttributeName = "connect";
		private const string StartupRunnableAttributeName = "startup";
		private const string AdditionalArgumentsAttributeName = "args";
		private const string ShowWindowAttributeName = "show";

		public string Text { get; set; }
		public string Executable { get; set; }
		/// <summary>
		/// Compares the lower-cased executable with the two known file names; any other value,
		/// including a full path to one of them, is Custom.
		/// </summary>
		public ExecutableType ExecutableType
		{
			get
			{
				switch (Executable.ToLower())
				{
					case SmartframeExeName:
						return ExecutableType.Smartframe;
					case SmartclientExeName:
						return ExecutableType.Smartclient;
					default:
						return ExecutableType.Custom;
				}
			}
		}
		public string IconFile { get; set; }
		public string StartupSolution { get; set; }
		public string SmartframeUrl { get; set; }
		public string StartupConnection { get; set; }
		public string StartupRunnable { get; set; }
		public string AdditionalArguments { get; set; }
		/// <summary>
		/// Custom executables get AdditionalArguments unchanged. Otherwise the parts follow in a
		/// fixed order, and the final Trim removes the first part's leading space. For a Smartframe
		/// shortcut with url u, solution s and runnable r, the result is --html="u" -i"s" -r"r".
		/// </summary>
		public string CommandLine
		{
			get
			{
				if (ExecutableType == ExecutableType.Custom)
					return AdditionalArguments;

				var sb = new StringBuilder();
				if (ExecutableType == ExecutableType.Smartframe && !string.IsNullOrEmpty(SmartframeUrl))
				{
					sb.Append(@" --html=""" + SmartframeUrl + "\"");
				}
				if (!string.IsNullOrEmpty(StartupSolution))
				{
					sb.Append(@" -i""" + StartupSolution + "\"");
				}
				if (!string.IsNullOrEmpty(AdditionalArguments))
				{
					sb.Append(" " + AdditionalArguments);
				}
				if (!string.IsNullOrEmpty(StartupConnection))
				{
					sb.Append(@" -c""" + StartupConnection + "\"");
				}
				// A runnable equal to the word startup, in any letter case, is left out of the
				// command line.
				if (!string.IsNullOrEmpty(StartupRunnable) && !string.Equals(StartupRunnable, StartupRunnableAttributeName, StringComparison.OrdinalIgnoreCase))
				{
					sb.Append(@" -r""" + StartupRunnable + "\"");
				}
				return sb.ToString().Trim();
			}
		}

		public int ShowWindow { get; set; } = DefaultShowWindow;

		public const string SmartframeExeName = "ixrinia.smartframe.exe";
		public const string SmartclientExeName = "ixrinia.client.exe";
		public const string Normal = "normal";
		public const string Minimized = "minimized";
		public const string Maximized = "maximized";

		private const int DefaultShowWindow = 1;

		private const int ShowNormalValue = 1;
		private const int ShowMinimizedValue = 7;
		private const int ShowMaximizedValue = 3;

		/// <summary>
		/// Only text and executable are set; the other string properties stay null until assigned.
		/// </summary>
		public DesktopShortcut(string text, string executable)
		{
			Text = text;
			Executable = executable;
		}

		/// <summary>
		/// Missing attributes become empty strings, and a missing or unrecognised show value
		/// becomes 1.
		/// </summary>
		public DesktopShortcut(XElement element)
		{
			Text = element.Attribute(TextAttributeName)?.Value ?? string.Empty;
			Executable = element.Attribute(ExecutableName)?.Value ?? string.Empty;
			IconFile = element.Attribute(IconFileAttributeName)?.Value ?? string.Empty;
			SmartframeUrl = element.Attribute(SmartframeUrlAttributeName)?.Value ?? string.Empty;
			StartupSolution = element.Attribute(StartupSolutionAttributeName)?.Value ?? string.Empty;
			StartupConnection = element.Attribute(StartupConnectionAttributeName)?.Value ?? string.Empty;
			StartupRunnable = element.Attribute(StartupRunnableAttributeName)?.Value ?? string.Empty;
			ShowWindow = element.Attribute(ShowWindowAttributeName) != null ? ConvertToShowWindow(element.Attribute(ShowWindowAttributeName).Value) : DefaultShowWindow;
			AdditionalArguments = element.Attribute(AdditionalArgumentsAttributeName)?.Value ?? string.Empty;
		}

		public DesktopShortcut Clone()
		{
			// A shallow copy is enough because every field is a string or an int.
			return (DesktopShortcut)MemberwiseClone();
		}

		public XElement ToXElement()
		{
			// Text and executable are always written. Every other attribute is written only when
			// it holds non-blank text or, for show, a value other than 1, so a shortcut read with
			// show="normal" is saved without a show attribute.
			var element = new XElement("ShortCut", new XAttribute(TextAttributeName, Text), new XAttribute(ExecutableName, Executable));
			if (!string.IsNullOrWhiteSpace(IconFile))
				element.Add(new XAttribute(IconFileAttributeName, IconFile));
			if (!string.IsNullOrWhiteSpace(SmartframeUrl))
				element.Add(new XAttribute(SmartframeUrlAttributeName, SmartframeUrl));
			if (!string.IsNullOrWhiteSpace(StartupSolution))
				element.Add(new XAttribute(StartupSolutionAttributeName, StartupSolution));
			if (!string.IsNullOrWhiteSpace(StartupConnection))
				element.Add(new XAttribute(StartupConnectionAttributeName, StartupConnection));
			if (!string.IsNullOrWhiteSpace(StartupRunnable))
				element.Add(new XAttribute(StartupRunnableAttributeName, StartupRunnable));
			if (ShowWindow != DefaultShowWindow)
				element.Add(new XAttribute(ShowWindowAttributeName, ConvertFromShowWindow(ShowWindow)));
			if (!string.IsNullOrWhiteSpace(AdditionalArguments))
				element.Add(new XAttribute(AdditionalArgumentsAttributeName, AdditionalArguments));
			return element;
		}

		public override string ToString()
		{
			return "Text: '" + Text + "', Executable: '" + Executable + "', CommandLine: '" + CommandLine + "', IconFile: '" + IconFile + "'";
		}

		private int ConvertToShowWindow(string value)
		{
			// Matches the three names ignoring case; an empty or unknown name falls back to 1, the
			// same as normal.
			if (string.IsNullOrEmpty(value))
				return DefaultShowWindow;

			switch (value.ToLower())
			{
				case Normal:
					return ShowNormalValue;
				case Minimized:
					return ShowMinimizedValue;
				case Maximized:
					return ShowMaximizedValue;
				default:
					return DefaultShowWindow;
			}
		}

		/// <summary>
		/// Values other than 1, 7 and 3 give an empty string; ToXElement never passes 1 because
		/// that is the default.
		/// </summary>
		private string ConvertFromShowWindow(int value)
		{
			switch (value)
			{
				case ShowNormalValue:
					return Normal;
				case ShowMinimizedValue:
					return Minimized;
				case ShowMaximizedValue:
					return Maximized;
				default:
					return string.Empty;
			}
		}
	}
}
