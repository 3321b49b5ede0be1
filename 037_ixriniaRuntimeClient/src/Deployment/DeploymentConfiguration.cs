/*
 * Reads and writes the deployment settings XML: a Deployment root element whose attributes give
 * the release feed location, name, title and update mode, with ShortCut elements under ShortCuts.
 * Loading goes only through TryLoadFromFile, which wraps the private parsing constructor and turns
 * any exception into a false result. Save writes the current values and every shortcut back in the
 * same layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

using ixrinia.Utilities;

namespace ixrinia.RuntimeClient.Deployment
{
	public class DeploymentConfiguration
	{
		public const string DeploymentConfigurationFileName = "deployment.config";
		/// <summary>
		/// Computed once when the class is first used, while DeploymentConfigurationFileExists
		/// checks the disk on every read.
		/// </summary>
		public static string DeploymentConfigurationFilePath { get; } = Path.Combine(AppPathResolver.BasePath, DeploymentConfigurationFileName);
		public static bool DeploymentConfigurationFileExists => File.Exists(DeploymentConfigurationFilePath);


		private const string DeploymentNodeName = "Deployment";
		private const string ShortCutsNodeName = "ShortCuts";
		private const string ShortCutNodeName = "ShortCut";
		private const string SquirrelUrlOrPathAttributeName = "squirrelurlorpath";
		private const string UpdateModeAttributeName = "updateMode";
		private const string NameAttributeName = "name";
		private const string TitleAttributeName = "title";

		public string SquirrelUrlOrPath { get; set; } = string.Empty;
		public DeploymentUpdateMode UpdateMode { get; set; }
		public string Name { get; set; } = string.Empty;
		public string Title { get; set; } = string.Empty;
		/// <summary>
		/// A read-only wrapper over the live list, so shortcuts added later through Add appear in
		/// it.
		/// </summary>
		public IReadOnlyList<DesktopShortcut> Shortcuts => m_ShortCuts.AsReadOnly();
		private readonly List<DesktopShortcut> m_ShortCuts = new List<DesktopShortcut>();

		public DeploymentConfiguration()
		{
		}

		public static bool TryLoadFromFile(string filepath, out DeploymentConfiguration? deploymentConfiguration)
		{
			return TryLoadFromFile(filepath, out deploymentConfiguration, out _);
		}

		/// <summary>
		/// Any exception from reading or parsing, such as a missing file or malformed XML, gives
		/// false, returns the exception and writes it to the console. On success the exception
		/// stays null.
		/// </summary>
		public static bool TryLoadFromFile(string filepath, out DeploymentConfiguration? deploymentConfiguration, 
			out Exception? exception)
		{
			deploymentConfiguration = null;
			exception = null;

			try
			{
				deploymentConfiguration = new DeploymentConfiguration(filepath);
				return true;
			}
			catch (Exception ex)
			{
				exception = ex;
				System.Console.WriteLine(exception);
				return false;
			}
		}

		private DeploymentConfiguration(string filepath)
		{
			var xmlDocument = XDocument.Load(filepath);
			if (xmlDocument.Root is not null)
			{
				// The XPath is absolute, so values are found only when the root element is
				// Deployment; a missing element or attribute leaves the property null.
				SquirrelUrlOrPath = xmlDocument.Root.XPathSelectElement($"/{DeploymentNodeName}")?.Attribute(SquirrelUrlOrPathAttributeName)?.Value!;
				Name = xmlDocument.Root.XPathSelectElement($"/{DeploymentNodeName}")?.Attribute(NameAttributeName)?.Value!;
				Title = xmlDocument.Root.XPathSelectElement($"/{DeploymentNodeName}")?.Attribute(TitleAttributeName)?.Value!;

				// An absent or unparsable updateMode keeps the enum's default value. This
				// Enum.TryParse overload matches names case-sensitively and also accepts numeric
				// strings.
				if (Enum.TryParse(xmlDocument.Root.XPathSelectElement($"/{DeploymentNodeName}")?.Attribute(UpdateModeAttributeName)?.Value, out DeploymentUpdateMode updateMode))
					this.UpdateMode = updateMode;

				// Each ShortCut element becomes one DesktopShortcut, in document order, with no
				// merging or deduplication.
				foreach(var node in xmlDocument.Root.XPathSelectElements($"/{DeploymentNodeName}/{ShortCutsNodeName}/{ShortCutNodeName}"))
				{
					m_ShortCuts.Add(new DesktopShortcut(node));
				}
			}
		}

		public void Add(DesktopShortcut desktopShortcut)
		{
			m_ShortCuts.Add(desktopShortcut);
		}

		public void Save(string filepath)
		{
			//<Deployment squirrelurlorpath ="A PATH OR URL TO THE DEPLOYMENT RELEASES" updateMode="Manual|Silent">
			//  <ShortCuts>
			//    <ShortCut text = "" executable="" icon="" url="" solution="" connect="" startup="" args=""/>
			//  </ShortCuts>
			//</Deployment>

			var xmlDocument = new XDocument();
			// Null strings are written as empty attributes and UpdateMode as its enum name, so
			// every attribute and the ShortCuts element are always present in the saved file.
			xmlDocument.Add(
				new XElement(DeploymentNodeName,
					new XAttribute(SquirrelUrlOrPathAttributeName, this.SquirrelUrlOrPath ?? string.Empty),
					new XAttribute(NameAttributeName, this.Name ?? string.Empty),
					new XAttribute(TitleAttributeName, this.Title ?? string.Empty),
					new XAttribute(UpdateModeAttributeName, this.UpdateMode),
					new XElement(ShortCutsNodeName,
						this.Shortcuts.Select(FromShortcut)
					)
				)
			);
			xmlDocument.Save(filepath);
		}

		private static XElement FromShortcut(DesktopShortcut shortcut)
		{
			return shortcut.ToXElement();
		}


	}
}
