/*
 * Reads the inspector window's width and height from the user settings at construction, falling
 * back to 500 by 400, and saves both whenever either changes. Without a settings object the sizes
 * still change but are never stored.
 */
using System.Globalization;
using System.Xml.Linq;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient.Inspector
{
	/// <summary>
	/// The inspector window's size, kept in the solution's user settings ("Inspector" section).
	/// </summary>
	public class InspectorOptions : ObservableObject
	{
		private const string SectionName = "Inspector";
		private const double DefaultWidth = 500;
		private const double DefaultHeight = 400;

		private readonly IUserSettings m_UserSettings;
		private double m_WindowWidth = DefaultWidth;
		private double m_WindowHeight = DefaultHeight;

		public InspectorOptions(IUserSettings userSettings)
		{
			m_UserSettings = userSettings;
			// With null settings the section is null; Read then returns the defaults.
			var section = userSettings?.GetSection(SectionName);
			m_WindowWidth = Read(section, "width", DefaultWidth);
			m_WindowHeight = Read(section, "height", DefaultHeight);
		}

		public double WindowWidth
		{
			get => m_WindowWidth;
			set
			{
				// Saves only when SetProperty reports a change, so assigning the same width writes
				// nothing.
				if (SetProperty(ref m_WindowWidth, value))
				{
					Save();
				}
			}
		}

		public double WindowHeight
		{
			get => m_WindowHeight;
			set
			{
				if (SetProperty(ref m_WindowHeight, value))
				{
					Save();
				}
			}
		}

		private void Save()
		{
			if (m_UserSettings == null)
			{
				return;
			}

			// Replaces the whole section with both sizes, in invariant culture so that Read parses
			// them back the same way.
			m_UserSettings.SetSection(SectionName, new XElement(SectionName,
				new XAttribute("width", WindowWidth.ToString(CultureInfo.InvariantCulture)),
				new XAttribute("height", WindowHeight.ToString(CultureInfo.InvariantCulture))));
			m_UserSettings.Save();
		}

		private static double Read(XElement section, string name, double defaultValue)
		{
			var text = (string)section?.Attribute(name);
			// Missing, unparsable or non-positive text gives the default: "0" or "abc" gives 500
			// for width, "612.5" gives 612.5.
			return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) && value > 0 ? value : defaultValue;
		}
	}
}
