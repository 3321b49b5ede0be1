/*
 * Holds a deployment package: name, description, version, signing settings, last deploy time,
 * desktop shortcuts and a file list. Each file is stored as a root directory plus a path relative
 * to it. It is read from and written to a Package XML element. The file list changes through
 * AddFile and RemoveFile, which compare entries by root and path ignoring case. Validate fills
 * Errors and reports whether the name is usable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml.Linq;
using ixrinia.Resources;
using ixrinia.Utilities;
using DateTime = System.DateTime;

namespace ixrinia.IDE
{
	public class DeploymentPackage
	{
		private readonly List<File> m_Files = new List<File>();
		private readonly List<DesktopShortcut> m_Shortcuts = new List<DesktopShortcut>();

		public DeploymentPackage()
		{
		}

		/// <summary>
		/// Absent attributes keep the property defaults (empty strings, version "1.0.0"), except
		/// name, which becomes null when missing.
		/// </summary>
		public DeploymentPackage(XElement element)
		{
			this.Name = element.Attribute("name")?.Value;

			if (element.Attribute("description") != null)
				this.Description = element.Attribute("description")?.Value;

			if (element.Attribute("basedon") != null)
				this.BasedOn = element.Attribute("basedon")?.Value;

			if (element.Attribute("certificate") != null)
				this.SignCertificate = element.Attribute("certificate")?.Value;

			if (element.Attribute("version") != null)
				this.Version = element.Attribute("version")?.Value;

			if (element.Attribute("deployed") != null)
			{
				DateTime lastDeployed;
				// An unparseable deployed value leaves LastDeployed null instead of throwing.
				if (DateTime.TryParse(element.Attribute("deployed")?.Value, out lastDeployed))
					this.LastDeployed = lastDeployed;
			}

			var elemShortcuts = element.Element("Shortcuts");
			if (elemShortcuts != null)
			{
				// Any child element is read whatever its name; its text is the command line that
				// ToXElement writes from CommandLine, and a missing text or icon attribute gives
				// null.
				foreach (var elemShortcut in elemShortcuts.Elements())
				{
					var text = elemShortcut.Attribute("text")?.Value;
					var icon = elemShortcut.Attribute("icon")?.Value;
					m_Shortcuts.Add(new DesktopShortcut(text, icon, elemShortcut.Value));
				}
			}

			var elemFiles = element.Element("Files");
			if (elemFiles != null)
			{
				// The directory attribute becomes RootPath and the element text the relative
				// Filename, matching what ToXElement writes.
				foreach (var elemFile in elemFiles.Elements())
				{
					var directory = elemFile.Attribute("directory")?.Value;
					this.m_Files.Add(new File(directory, elemFile.Value));
				}
			}
		}

		/// <summary>
		/// Wraps the live list, so callers see later changes but must go through AddFile and
		/// RemoveFile to make them.
		/// </summary>
		public IList<File> Files => m_Files.AsReadOnly();

		/// <summary>
		/// Groups by the parent of each RootPath, not of the file, e.g. roots C:\data\pkg and
		/// C:\data\lib both land under C:\data; rebuilt on every read.
		/// </summary>
		public IDictionary<string, List<File>> FileMap =>
			this.Files.GroupBy((File file) => Path.GetDirectoryName(file.RootPath))
				.ToDictionary((IGrouping<string, File> file) => file.Key, (IGrouping<string, File> file) => file.ToList());

		public DateTime? LastDeployed { get; set; }

		public IList<DesktopShortcut> Shortcuts => this.m_Shortcuts.AsReadOnly();

		public String BasedOn { get; set; } = String.Empty;

		public string Description { get; set; } = String.Empty;

		public String Name { get; set; } = String.Empty;

		public String SignCertificate { get; set; } = String.Empty;

		public SecureString SignPassword { get; set; } = new SecureString();

		public String Version { get; set; } = "1.0.0";

		public IDictionary<String, String> Errors { get; } = new Dictionary<String, String>();

		/// <summary>
		/// The name is made relative to rootPath with PathResolver, then skipped if an entry with
		/// the same root and relative path, ignoring case, already exists.
		/// </summary>
		public void AddFile(String rootPath, String filename)
		{
			var pathResolver = new PathResolver { BasePath = rootPath };
			var relativeTo = pathResolver.AbsoluteToRelative(filename);
			var file = new File(rootPath, relativeTo);
			if (!this.m_Files.Contains(file, FileComparer.Default))
				this.m_Files.Add(file);
		}

		/// <summary>
		/// Uses the same conversion as AddFile, so an added entry compares equal under FileComparer
		/// and is removed.
		/// </summary>
		public void RemoveFile(String rootPath, String filename)
		{
			var pathResolver = new PathResolver { BasePath = rootPath };
			var relativeTo = pathResolver.AbsoluteToRelative(filename);
			var removeFile = new File(rootPath, relativeTo);
			this.m_Files.RemoveWhere(f => FileComparer.Default.Equals(f, removeFile));
		}

		public void AddShortcut(DesktopShortcut shortcut)
		{
			this.m_Shortcuts.Add(shortcut);
		}

		public void RemoveShortcut(DesktopShortcut shortcut)
		{
			this.m_Shortcuts.Remove(shortcut);
		}

		/// <summary>
		/// The clone gets its own lists, so later additions or removals do not affect the original,
		/// but SignPassword refers to the same SecureString. Errors starts empty.
		/// </summary>
		public DeploymentPackage Clone()
		{
			var clone = new DeploymentPackage
			{
				BasedOn = this.BasedOn,
				Description = this.Description,
				LastDeployed = this.LastDeployed,
				Name = this.Name,
				SignCertificate = this.SignCertificate,
				SignPassword = this.SignPassword,
				Version = this.Version
			};

			this.Shortcuts.ForEach(shortcut => clone.m_Shortcuts.Add(shortcut));
			this.Files.ForEach(file => clone.m_Files.Add(file));

			return clone;
		}

		/// <summary>
		/// Empty optional strings are left out, so reloading restores the defaults. The Shortcuts
		/// and Files elements are written even when empty.
		/// </summary>
		public XElement ToXElement()
		{
			var elemPackage = new XElement("Package", new XAttribute("name", this.Name));

			if (!String.IsNullOrEmpty(this.Description))
				elemPackage.Add(new XAttribute("description", this.Description));

			if (!String.IsNullOrEmpty(this.BasedOn))
				elemPackage.Add(new XAttribute("basedon", this.BasedOn));

			if (!String.IsNullOrEmpty(this.SignCertificate))
				elemPackage.Add(new XAttribute("certificate", this.SignCertificate));

			if (!String.IsNullOrEmpty(this.Version))
				elemPackage.Add(new XAttribute("version", this.Version));

			if (this.LastDeployed != null)
				elemPackage.Add(new XAttribute("deployed", this.LastDeployed));

			var elemShortcuts = new XElement("Shortcuts");
			this.m_Shortcuts.ForEach(shortcut =>
				elemShortcuts.Add(new XElement("Shortcut", shortcut.CommandLine,
					new XAttribute("text", shortcut.Text),
					new XAttribute("icon", shortcut.IconFile))));
			elemPackage.Add(elemShortcuts);

			var elemFiles = new XElement("Files");
			this.m_Files.ForEach(file =>
				elemFiles.Add(new XElement("File", file.Filename,
					new XAttribute("directory", file.RootPath))));
			elemPackage.Add(elemFiles);

			return elemPackage;
		}

		/// <summary>
		/// Earlier errors are cleared first, and only Name is checked, under the key "Name". A name
		/// containing a space, dot, at sign or any character invalid in a file name fails, e.g.
		/// "My.App".
		/// </summary>
		public Boolean Validate()
		{
			this.Errors.Clear();

			if (String.IsNullOrWhiteSpace(this.Name))
			{
				this.Errors["Name"] = UIStrings.NameIsMandatory;
			}
			else if (this.Name.IndexOfAny((new[] { ' ', '.', '@' }.Concat(Path.GetInvalidFileNameChars())).ToArray()) !=
			         -1)
			{
				this.Errors["Name"] = UIStrings.NameIsInvalid;
			}

			return this.Errors.Count == 0;
		}

		public struct File
		{
			public File(String rootPath, String filename)
			{
				this.RootPath = rootPath;
				this.Filename = filename;
			}

			public String RootPath { get; }
			public String Filename { get; }

			/// <summary>
			/// A null member is skipped, so a File with both members null hashes to 17.
			/// </summary>
			public override int GetHashCode()
			{
				var hash = 17;
				if (this.RootPath != null)
					hash = hash * 23 + this.RootPath.GetHashCode();
				if (this.Filename != null)
					hash = hash * 23 + this.Filename.GetHashCode();
				return hash;
			}
		}

		/// <summary>
		/// Two files are equal when both RootPath and Filename match ignoring case; AddFile and
		/// RemoveFile compare with the shared Default instance.
		/// </summary>
		public class FileComparer : IEqualityComparer<File>
		{
			public static FileComparer Default { get; } = new FileComparer();

			public Boolean Equals(File file1, File file2)
			{
				return String.Compare(file1.RootPath, file2.RootPath, StringComparison.OrdinalIgnoreCase) == 0 &&
				       String.Compare(file1.Filename, file2.Filename, StringComparison.OrdinalIgnoreCase) == 0;
			}

			public int GetHashCode(File file)
			{
				return file.GetHashCode();
			}
		}
	}
}
